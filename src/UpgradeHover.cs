/*
 * Shows the shared HoverUI panel, found by tag, with the name and price of the Upgrade at
 * upgradeIndex in MouseController.upgrads. The panel is shown while the pointer is over this UI
 * element and hidden when it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class UpgradeHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private MouseController mouseController;
    public int upgradeIndex;
    private Upgrade currentUpgrade;
    private GameObject hoverUI;
    void Start()
    {
        mouseController = GameObject.FindGameObjectWithTag("MouseController").GetComponent<MouseController>();
        hoverUI = GameObject.FindGameObjectWithTag("HoverUI");
        // Every instance hides the panel in Start, so the panel begins hidden whichever instance's
        // Start runs first.
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
        // Read once in Start, so upgradeIndex must be a valid index into upgrads by then.
        currentUpgrade = mouseController.upgrads[upgradeIndex];
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hoverUI.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = currentUpgrade.name + "\n" + currentUpgrade.price + "$";
        // Places the panel 37.5 units right of and 70 units above this element.
        hoverUI.transform.position = transform.position + new Vector3(37.5f, 70f, 0);
        hoverUI.transform.GetChild(0).gameObject.SetActive(true);

    }
    public void OnPointerExit(PointerEventData eventData)
    {
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
    }
}
