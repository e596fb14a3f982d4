/*
 * Shows one shared tooltip, found by the HoverUI tag, while the pointer is over this element: it
 * fills in the ability's name and price, moves the tooltip beside the element and hides it again
 * when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityHover : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler
{
    public string abilityName;
    public int abilityPrice;
    private GameObject hoverUI;

    void Start()
    {
        hoverUI = GameObject.FindGameObjectWithTag("HoverUI");
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The text sits three children deep; an abilityName of Rocket with price 50 reads Rocket,
        // a line break, then 50CP.
        hoverUI.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = abilityName + "\n" + abilityPrice + "CP";
        hoverUI.transform.position = transform.position + new Vector3(37.5f, 70, 0);
        hoverUI.transform.GetChild(0).gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoverUI.transform.GetChild(0).gameObject.SetActive(false);
    }
}
