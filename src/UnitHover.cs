/*
 * Shows the shared HoverUI panel, found by tag, with the name and price of the Unit at unitIndex
 * in MouseController.units. The panel is shown while the pointer is over this UI element and
 * hidden when it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class UnitHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private MouseController mouseController;
    public int unitIndex;
    private Unit currentUnit;
    private GameObject hoverUI;
    void Start()
    {
        mouseController = GameObject.FindGameObjectWithTag("MouseController").GetComponent<MouseController>();
        hoverUI = GameObject.FindGameObjectWithTag("HoverUI");
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
        // Read once in Start, so unitIndex must be a valid index into units by then.
        currentUnit = mouseController.units[unitIndex];
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hoverUI.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = currentUnit.unitName + "\n" + currentUnit.unitPrice + "$";
        // Places the panel 37.5 units right of and 70 units above this element.
        hoverUI.transform.position = transform.position + new Vector3(37.5f, 70f, 0);
        hoverUI.transform.GetChild(0).gameObject.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
    }

}
