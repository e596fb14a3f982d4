/*
 * Runs a pre-battle loadout screen. ChangeInside switches tab panels, and ChangeDescription shows
 * or hides a shared description panel. The entry passed to SetChoicesHover is highlighted and
 * described by SelectChoicesHover. Equip puts a sprite into the first empty slot of five soldier
 * or five upgrade slots, mirrors it in the final images, and attaches a red remove button whose
 * click calls Remove for the same sprite and entry. Both keep the full markers and the start
 * button in step with the slots, and SetSelectedPref saves the chosen indexes to PlayerPrefs.
 * Start must run first, since it allocates the slot arrays and finds every tagged object used
 * later.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChoicesController : MonoBehaviour
{
    /// <summary>
    /// Tab panels. Each panel's parent must have an Image as its first child, and that Image's own
    /// first child must be a Text; together they form the tab header.
    /// </summary>
    public GameObject[] insides;
    private ChoicesHover currentChoicesHover;
    private ChoicesHover oldChoicesHover;

    /// <summary>
    /// Parallel five-slot arrays. A null sprite marks an empty slot, and the int array holds the
    /// equipped entry's index for the same slot.
    /// </summary>
    private Sprite[] selectedSoldiers;
    private int[] selectedSoldersIndex;
    private Sprite[] selectedVehicles;
    private Sprite[] selectedPlanes;
    public Sprite[] selectedUpgrades;
    private int[] selectedUpgradesIndex;

    /// <summary>
    /// Template found by tag in Start and cloned once for each equipped entry.
    /// </summary>
    private RectTransform removeButton;

    //Final 
    public Image[] finalSoldiers;
    /// <summary>
    /// Both final arrays must hold exactly as many images as the five slots. Equip indexes them by
    /// slot position, and Remove indexes the slot arrays by their length.
    /// </summary>
    public Image[] finalUpgrades;

    public Transform desTransform;

    private Image imageui;
    private Image imageuiChild;
    private Text nameUi;
    private Text details;
    private Text shortDetails;
    private Text howToUseUI;
    private Text howToUseDetailsUI;
    private RectTransform equipImage;

    public Button startBattleButton;

    //Checks if choices are full
    public Image soldiersCheckFull;
    /// <summary>
    /// Enabled when all five slots of its set are filled, and disabled again when a removal leaves
    /// a gap.
    /// </summary>
    public Image upgradesCheckFull;

    private CanvasManager canvasManager;

    // Start is called before the first frame update
    private void Start()
    {
        // Each tagged object must exist in the scene when Start runs, or GetComponent on the null
        // result throws.
        removeButton = GameObject.FindGameObjectWithTag("RemoveButton").GetComponent<RectTransform>();

        selectedSoldiers = new Sprite[5];
        selectedSoldersIndex = new int[5];
        selectedVehicles = new Sprite[2];
        selectedPlanes = new Sprite[2];
        selectedSoldiers = new Sprite[5];
        selectedUpgrades = new Sprite[5];
        selectedUpgradesIndex = new int[5];

        // The description panel is read by child position: 0 is the image (with an image child), 1
        // the name, 2 the details, 3 the short details, and 4 the how-to-use text with its detail
        // child. Reordering these children breaks every lookup below.
        desTransform = GameObject.FindGameObjectWithTag("ChoicesDescription").transform;
        imageui = desTransform.GetChild(0).GetComponent<Image>();
        imageuiChild = desTransform.GetChild(0).GetChild(0).GetComponent<Image>();
        nameUi = desTransform.GetChild(1).GetComponent<Text>();
        details = desTransform.GetChild(2).GetComponent<Text>();
        shortDetails = desTransform.GetChild(3).GetComponent<Text>();
        howToUseUI = desTransform.GetChild(4).GetComponent<Text>();
        howToUseDetailsUI = desTransform.GetChild(4).GetChild(0).GetComponent<Text>();
        equipImage = GameObject.FindGameObjectWithTag("EquipButton").GetComponent<RectTransform>();

        // Start stays locked until Equip finds both slot sets full.
        startBattleButton.interactable = false;

        canvasManager = GameObject.FindGameObjectWithTag("CanvasManager").GetComponent<CanvasManager>();
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Shows or hides every description element together. The equip button is pushed off screen to
    /// (2000,2000) either way, so showing the panel does not bring it back.
    /// </summary>
    public void ChangeDescription(bool value)
    {
        imageui.enabled = value;
        imageuiChild.enabled = value;
        nameUi.enabled = value;
        details.enabled = value;
        shortDetails.enabled = value;
        howToUseUI.enabled = value;
        howToUseDetailsUI.enabled = value;
        //Set Equip Button position to somewhere far away
        equipImage.position = new Vector3(2000, 2000, 0);
    }

    /// <summary>
    /// True only when no soldier slot is null. Equip and Remove use it to toggle the full marker
    /// and the start button.
    /// </summary>
    public bool IsSoldierFull()
    {
        foreach (Sprite soldier in selectedSoldiers)
        {
            if (soldier == null)
            {
                return false;
            }
        }

        return true;
    }

    public bool IsUpgradesFull()
    {
        foreach (Sprite upgrad in selectedUpgrades)
        {
            if (upgrad == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Activates the panel at index and deactivates the rest. The active tab's header gets full
    /// alpha and bold text, and the others get half alpha and normal text. An index outside the
    /// array leaves every panel inactive. Switching tabs also hides the description and clears the
    /// current entry's tint.
    /// </summary>
    public void ChangeInside(int index)
    {
        //Change Inside
        for (var i = 0; i < insides.Length; i++)
        {
            if (i == index)
            {
                insides[i].SetActive(true);
                var image = insides[i].transform.parent.GetChild(0).GetComponent<Image>();
                var color = image.color;
                color.a = 255;
                image.color = color;
                image.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Bold;

                ChangeDescription(false);

                if (currentChoicesHover != null)
                {
                    // When the entry's first child is not a Button, the tint sits on that child
                    // image; otherwise the entry's own Image is reset.
                    if (currentChoicesHover.transform.childCount > 0
                        && currentChoicesHover.transform.GetChild(0).GetComponent<Button>() == null)
                    {
                        currentChoicesHover.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    }
                    else
                    {
                        currentChoicesHover.transform.GetComponent<Image>().color = Color.white;
                    }
                }
            }
            else
            {
                insides[i].SetActive(false);
                var image = insides[i].transform.parent.GetChild(0).GetComponent<Image>();
                var color = image.color;
                color.a = 0.5f;
                image.color = color;
                image.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Normal;
            }
        }
    }

    /// <summary>
    /// The previous entry is kept so SelectChoicesHover can clear its tint.
    /// </summary>
    public void SetChoicesHover(ChoicesHover ch)
    {
        oldChoicesHover = currentChoicesHover;
        currentChoicesHover = ch;
    }

    /// <summary>
    /// Unity's bool conversion is false for a missing or destroyed entry. Equipped entries are
    /// ignored. Otherwise the old entry's image, and its first child image unless that child is a
    /// Button, go back to white before the new entry fills in its details.
    /// </summary>
    public void SelectChoicesHover()
    {
        if (currentChoicesHover)
        {
            if (!currentChoicesHover.isEquiped)
            {
                //Deselect old
                if (oldChoicesHover)
                {
                    Debug.Log("TEST");
                    oldChoicesHover.GetComponent<Image>().color = Color.white;
                    //If it has a child (change colour)
                    if (oldChoicesHover.transform.childCount > 0
                        && oldChoicesHover.transform.GetChild(0).GetComponent<Button>() == null)
                    {
                        oldChoicesHover.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    }
                }

                //Select New
                currentChoicesHover.SetDetails();
            }
        }
    }

    /// <summary>
    /// num selects the category: 0 is soldiers, 1 (vehicles) and 2 (planes) only log, and any other
    /// value is treated as an upgrade. When every slot of the category is already filled, the loop
    /// changes nothing and the entry is not marked equipped.
    /// </summary>
    public void Equip(int num, Sprite s, ChoicesHover ch)
    {
        // The first equipped canvas's scale is applied componentwise to each remove button clone.
        // For example, a clone scale of (1,1) with a canvas scale of (0.5,0.5) gives (0.5,0.5).
        Vector2 originalScale = canvasManager.equipedCanvass[0].transform.localScale;
        if (num == 0)
        {
            //Soldiers
            for (var i = 0; i < selectedSoldiers.Length; i++)
            {
                if (selectedSoldiers[i] == null)
                {
                    selectedSoldiers[i] = s;
                    selectedSoldersIndex[i] = ch.index ;
                    finalSoldiers[i].sprite = s;
                    Color c = finalSoldiers[i].color;
                    c.a = 1f;
                    finalSoldiers[i].color = c;

                    // After sizing to the sprite, the slot is shrunk by 11 pixels per axis, so a
                    // 64x64 sprite ends up 53x53. Upgrade slots shrink by 10 instead.
                    finalSoldiers[i].SetNativeSize();

                    finalSoldiers[i].GetComponent<RectTransform>().sizeDelta -= new Vector2(11, 11);
                    ch.SetToEquiped(true);

                    var removebtn = Instantiate(removeButton, ch.equipImage.position, Quaternion.identity)
                        .GetComponent<Button>();
                    var removeTransform = removebtn.transform;
                    removeTransform.localScale = (Vector2)removeTransform.localScale * originalScale;
                    removebtn.GetComponent<Image>().color = Color.red;
                    // The lambda captures this sprite, entry and button, so the click removes what
                    // was added here. Remove then locates the slot by comparing sprites.
                    removebtn.name = s.ToString();
                    // Assigning parent this way keeps the world position the clone was spawned at,
                    // which is the entry's equip button position.
                    removebtn.transform.parent = ch.transform;
                    removebtn.onClick.AddListener(() => Remove(0, s, ch, removebtn));
                    ch.SetRemoveButton(removebtn);

                    // The equip button is moved off screen rather than disabled.
                    ch.equipImage.position = new Vector3(2000, 2000, 0);

                    currentChoicesHover.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    break;
                }
            }

            if (IsSoldierFull())
            {
                Debug.Log("Soldier is full");
                soldiersCheckFull.enabled = true;
            }
        }
        else if (num == 1)
        {
            Debug.Log("Equip Vehicle");
        }
        else if (num == 2)
        {
            Debug.Log("Equip Plane");
        }
        else
        {
            //Upgrade
            for (var i = 0; i < selectedUpgrades.Length; i++)
            {
                if (selectedUpgrades[i] == null)
                {
                    selectedUpgrades[i] = s; 
                    selectedUpgradesIndex[i] = ch.index;
                    finalUpgrades[i].sprite = s;
                    Color c = finalUpgrades[i].color;
                    c.a = 1f;
                    finalUpgrades[i].color = c;
                    finalUpgrades[i].SetNativeSize();
                    finalUpgrades[i].GetComponent<RectTransform>().sizeDelta -= new Vector2(10, 10);
                    ch.SetToEquiped(true);

                    var removebtn = Instantiate(removeButton, ch.equipImage.position, Quaternion.identity).GetComponent<Button>();
                    var removeTransform = removebtn.transform;
                    removeTransform.localScale = (Vector2)removeTransform.localScale * originalScale;
                    removebtn.GetComponent<Image>().color = Color.red;
                    removebtn.name = s.ToString();
                    removebtn.transform.parent = ch.transform;
                    ch.SetRemoveButton(removebtn);
                    removebtn.onClick.AddListener(() => Remove(3, s, ch, removebtn));

                    ch.equipImage.position = new Vector3(2000, 2000, 0);

                    currentChoicesHover.GetComponent<Image>().color = Color.white;
                    break;
                }
            }

            if (IsUpgradesFull())
            {
                upgradesCheckFull.enabled = true;
            }
        }

        // Checked after every call, including vehicle and plane ones, so the start button unlocks
        // once both sets hold five sprites.
        if (IsUpgradesFull() && IsSoldierFull())
        {
            Debug.Log("You can Start");
            startBattleButton.interactable = true;
        }
    }

    /// <summary>
    /// Clears every slot whose final image shows sprite s, since the loop does not stop at the
    /// first match. It hides the slot with zero alpha, unmarks the entry, and destroys the button b
    /// that made the call. num values match Equip, with 1 and 2 only logging.
    /// </summary>
    public void Remove(int num, Sprite s, ChoicesHover ch, Button b)
    {
        if (num == 0)
        {
            Debug.Log("Remove Soldier");
            for (var i = 0; i < finalSoldiers.Length; i++)
            {
                if (finalSoldiers[i] != null && finalSoldiers[i].sprite == s)
                {
                    selectedSoldiers[i] = null;
                    finalSoldiers[i].sprite = null;
                    Color c = finalSoldiers[i].color;
                    c.a = 0f;
                    finalSoldiers[i].color = c;
                    ch.SetToEquiped(false);
                    Destroy(b.gameObject);
                    currentChoicesHover.GetComponent<Image>().color = Color.white;
                }
            }

            if (!IsSoldierFull())
            {
                Debug.Log("Soldier isn't full");
                soldiersCheckFull.enabled = false;
            }
        }
        else if (num == 1)
        {
            Debug.Log("Remove Vehicle");
        }
        else if (num == 2)
        {
            Debug.Log("Remove Plane");
        }
        else
        {
            //Upgrade
            Debug.Log("Remove Upgrade");
            for (var i = 0; i < finalUpgrades.Length; i++)
            {
                if (finalUpgrades[i] != null)
                {
                    if (finalUpgrades[i].sprite == s)
                    {
                        Debug.Log("Sprite equal");
                        selectedUpgrades[i] = null;
                        finalUpgrades[i].sprite = null;
                        Color c = finalUpgrades[i].color;
                        c.a = 0f;
                        finalUpgrades[i].color = c;
                        ch.SetToEquiped(false);
                        Destroy(b.gameObject);
                        Debug.Log("Destroy: " + b);
                        currentChoicesHover.GetComponent<Image>().color = Color.white;
                    }
                    else
                    {
                        Debug.Log("Sprite Not equal");
                    }
                }
            }

            if (!IsUpgradesFull())
            {
                upgradesCheckFull.enabled = false;
            }
        }

        // Locks the start button whenever either set has an empty slot after the removal.
        if (!IsUpgradesFull() || !IsSoldierFull())
        {
            Debug.Log("You can't Start");
            startBattleButton.interactable = false;
        }
    }

    /// <summary>
    /// Writes each index list as comma-joined text with a trailing comma; for example, indexes
    /// 2,0,4,1,3 become "2,0,4,1,3,". A slot never filled holds 0. PlayerPrefs writes reach disk on
    /// Save or a normal quit.
    /// </summary>
    public void SetSelectedPref()
    {
        string unitsPref = "";
        for (var i = 0; i < selectedSoldersIndex.Length; i++)
        {
            unitsPref = unitsPref + selectedSoldersIndex[i] + ",";
        }
        PlayerPrefs.SetString("SelectedUnits", unitsPref);

        string upgradesPref = "";
        for (var i = 0; i < selectedUpgradesIndex.Length; i++)
        {
            upgradesPref = upgradesPref + selectedUpgradesIndex[i] + ",";
        }
        PlayerPrefs.SetString("SelectedUpgrades", upgradesPref);
        
    }
}
