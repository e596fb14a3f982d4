/*
 * Lets the player inspect, equip and remove one entry of a choices list with the mouse. The
 * pointer handlers record whether the pointer is over this entry, and Update acts only then: a
 * left click passes the entry to the ChoicesController, two quick left clicks equip an unequipped
 * soldier or upgrade entry, and a right click removes a soldier or upgrade entry once
 * SetRemoveButton has supplied a button. SetDetails fills a shared description panel with this
 * entry's texts and sprite and rewires a shared equip button to it, passing slot 0 for soldiers, 1
 * vehicles, 2 planes and 3 upgrades.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class ChoicesHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    enum Type
    {
        Soldiers,
        Vehicles,
        Planes,
        Upgrades
    }

    /// <summary>
    /// Chooses the slot number sent to the controller and how SetDetails places the equip button.
    /// </summary>
    [SerializeField]
    private Type choicesType;

    public int index;

    public bool isEquiped;

    public Sprite imageSprite;
    public string name;
    public string LongDes;
    public string shortDes;
    public string howToUse;
    public string howToUseDetails;

    public Transform desTransform;
    public RectTransform equipImage;
    public RectTransform removeImage;
    private ChoicesController cc;

    private Image imageui;
    private Text nameUi;
    private Text details;
    private Text shortDetails;
    private Text howToUseUI;
    private Text howToUseDetailsUI;
    private ChoicesHover currentChoicesHover;

    private Button removeButton;
    private Image imageBorderui;
    

    private CanvasManager canvasManager;

    private int tabTimes;
    private float resetTimer;

    // Start is called before the first frame update
    void Start()
    {

       cc = FindObjectOfType<ChoicesController>();
       equipImage = GameObject.FindGameObjectWithTag("EquipButton").GetComponent<RectTransform>();
       removeImage = GameObject.FindGameObjectWithTag("RemoveButton").GetComponent<RectTransform>();
       desTransform = GameObject.FindGameObjectWithTag("ChoicesDescription").transform;
        // Replaces any inspector sprite with this object's own Image sprite; the three public
        // references above are likewise overwritten by tag lookups.
        imageSprite = this.GetComponent<Image>().sprite;
        
        // Panel children are read by position: 0 image, 1 name, 2 long text, 3 short text, 4
        // how-to-use, whose first child holds its details.
        imageui = desTransform.GetChild(0).GetComponent<Image>();
        nameUi = desTransform.GetChild(1).GetComponent<Text>();
        details = desTransform.GetChild(2).GetComponent<Text>();
        shortDetails = desTransform.GetChild(3).GetComponent<Text>();
        howToUseUI = desTransform.GetChild(4).GetComponent<Text>();
        howToUseDetailsUI = desTransform.GetChild(4).GetChild(0).GetComponent<Text>();
        resetTimer = .2f;

        canvasManager = GameObject.FindGameObjectWithTag("CanvasManager").GetComponent<CanvasManager>();
    }

    public void SetRemoveButton(Button b)
    {
        removeButton = b;
    }

    /// <summary>
    /// Clears the click count resetTimer seconds after a click, so the second click must come
    /// within 0.2 s of the first: at 0.1 s apart the count reaches 2, while at 0.3 s it has already
    /// dropped to 0 and the second click only brings it back to 1.
    /// </summary>
    IEnumerator ResetTabTimes()
    {
        yield return new WaitForSeconds(resetTimer);
        tabTimes = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // This is the instance's own field, so among all entries running Update only the one
            // under the pointer reacts.
            if (currentChoicesHover != null)
            {
                StartCoroutine(ResetTabTimes());
                tabTimes++;
                cc.SetChoicesHover(currentChoicesHover);
                cc.SelectChoicesHover();
            }
        }

        if (Input.GetMouseButtonDown(1))
        {
            // Removal needs a button from SetRemoveButton; Vehicles and Planes have no remove
            // action.
            if (currentChoicesHover != null && removeButton!=null)
            {
                Debug.Log("RIGHT CLICK");
                switch (choicesType)
                {
                    case Type.Soldiers:
                        cc.Remove(0, imageSprite, this, removeButton);
                        break;
                    case Type.Vehicles:
                        break;
                    case Type.Planes:
                        break;
                    case Type.Upgrades:
                        cc.Remove(3, imageSprite, this, removeButton);
                        break;
                    default:
                        break;
                }
            }
        }

        // The count is cleared at once, so one double click equips once; Vehicles and Planes have
        // no double-click action.
        if (tabTimes >= 2)
        {
            tabTimes = 0;
            Debug.Log("Double click!");
            if (!isEquiped)
            {
                switch (choicesType)
                {
                    case Type.Soldiers:
                        cc.Equip(0, imageSprite, this);
                        break;
                    case Type.Vehicles:
                        break;
                    case Type.Planes:
                        break;
                    case Type.Upgrades:
                        cc.Equip(3, imageSprite, this);
                        break;
                    default:
                        break;
                }
            }
        }      
    }

    public void SetToEquiped(bool value)
    {
        isEquiped = value;
    }

    public void SetDetails()
    {
        cc.ChangeDescription(true);
        nameUi.text = name;
        details.text = LongDes;
        shortDetails.text = shortDes;
        howToUseUI.text = howToUse;
        howToUseDetailsUI.text = howToUseDetails;
        // Offsets are multiplied by the first equipped canvas's scale; at scale 1 the Soldiers
        // case puts the button 28.5 right of and 40.5 below this entry.
        Vector2 canvSize = canvasManager.equipedCanvass[0].transform.localScale;
        Vector3 pos = this.transform.GetComponent<RectTransform>().position;

        switch (choicesType)
        {
            case Type.Soldiers:
                imageui.sprite = imageSprite;
                this.transform.GetChild(0).GetComponent<Image>().color = Color.green;
                equipImage.position = pos - new Vector3(-28.5f * canvSize.x, 40.5f * canvSize.y, 0);
                imageui.SetNativeSize();
                imageui.rectTransform.sizeDelta -= new Vector2(5, 5);
                break;
            default:
                imageui.sprite = imageSprite;
                this.GetComponent<Image>().color = Color.green;
                imageui.SetNativeSize();
                equipImage.position = pos - new Vector3(-31.5f * canvSize.x, 40.5f * canvSize.y, 0);
                break;
        }

        Button b = equipImage.GetComponent<Button>();
        // The button is shared by every entry; without clearing it, one click would also equip
        // every entry shown before.
        b.onClick.RemoveAllListeners();

        switch (choicesType)
        {
            case Type.Soldiers:
                // The lambda reads imageSprite when the button is clicked, not when the listener
                // is added.
                b.onClick.AddListener(() => {cc.Equip(0, imageSprite, this); });
                    break;
            case Type.Vehicles:
                b.onClick.AddListener(() => { cc.Equip(1, imageSprite, this); });
                break;
            case Type.Planes:
                b.onClick.AddListener(() => { cc.Equip(2, imageSprite, this);});
                break;
            case Type.Upgrades:
                b.onClick.AddListener(() => { cc.Equip(3, imageSprite, this); });
                break;
            default:
                break;
        }
    }

    public void SetDetailsToRemove()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        currentChoicesHover = this;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        currentChoicesHover = null;
    }
}
