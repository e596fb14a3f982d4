/*
 * Handles the player's in-game input for carrying, placing and selecting units, and sets up the
 * unit and upgrade bars. Awake reads the saved slot choices from PlayerPrefs, fills the five-slot
 * units and upgrads arrays, wires each button and colours the affordability dots. Start then
 * collects the ground objects that get tinted while a unit is carried. Each frame, Update routes
 * clicks and the 1 and 2 keys: InstantiateUnit spawns a copy into currentUnit, FollowMousePosition
 * moves it along the ground raycast or cancels it, and PlaceUnit charges the price and releases
 * it. Whether selectedUnit and currentUnit are set decides what a left click does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MouseController : MonoBehaviour
{
    /// <summary>
    /// Each tier's upgrade array and image array are read with the same index, so a position in one
    /// must match the same position in the other.
    /// </summary>
    public Upgrade[] allUpgradesTier1;

    public Sprite[] allUpgradesImageTier1;

    public Upgrade[] allUpgradesTier2;

    public Sprite[] allUpgradesImageTier2;

    public Upgrade[] allUpgradesTier3;

    public Sprite[] allUpgradesImageTier3;

    /// <summary>
    /// Each entry is one tab: ChangeTabs treats child 0 as its header image, whose own first child
    /// holds a Text, and every later child as tab content.
    /// </summary>
    public GameObject[] insides;
    [Header("Soldiers buttons")]
    public Button[] soldiersButtons;
    [Header("Units green point"), Space(10)]
    public Image[] unitGreenPoints;
    [Header("Upgrades buttons"), Space(10)]
    public Button[] upgradesButtons;
    [Header("Upgrades green point"), Space(10)]
    public Image[] upgradeGreenPoints;

    [Header("All game units")]
    public Unit[] allUnits;

    [Header("All game units images")]
    public Sprite[] allUnitsImage;

    /// <summary>
    /// Limits the placement raycast in FollowMousePosition to these layers.
    /// </summary>
    [Space(10)]
    public LayerMask layerMaskGorund;
    [Header("Selected Upgrades")]
    public Upgrade[] upgrads;
    [Header("selected units")]
    public Unit[] units;

    /// <summary>
    /// The unit being carried before placement; non-null means a placement is in progress, and
    /// unitPB is its PlaceableBuilding.
    /// </summary>
    public Unit currentUnit;
    PlaceableBuilding unitPB;

    /// <summary>
    /// An already placed unit the player clicked on, with its range image shown; DeSelectUnit
    /// clears it.
    /// </summary>
    public GameObject selectedUnit;

    public MoneySystem moneySystem;

    public UpgradesManager upgradesManager;

    List<GameObject> CanPlaceOnGrounds;

    GameObject CanPlaceOnBicycle;

    /// <summary>
    /// Captured in InstantiateUnit from the first CanPlaceOnGrounds object, and written back to the
    /// ground or to the bicycle path on place or cancel.
    /// </summary>
    Color mainGroundColor;

    Core core;

    void Awake()
    {
        moneySystem = GameObject.FindGameObjectWithTag("Core").GetComponent<MoneySystem>();
        core = GameObject.FindGameObjectWithTag("Core").GetComponent<Core>();
        // Must run before the two Check calls, which loop over the units and upgrads arrays that
        // it creates.
        GetEquippedSoldiers();
        // Set green points
        CheckUnitMoney();
        CheckUpgradeMoney();
    }
    void Start()
    {
        CanPlaceOnGrounds = new List<GameObject>();
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("CanPlaceOn"))
        {
            CanPlaceOnGrounds.Add(go);
        }
        // Its renderer is switched on only while a Bicycle unit is carried.
        CanPlaceOnBicycle = GameObject.FindGameObjectWithTag("EnemyPathBicycle");
    }

    void Update()
    {

        if (Input.GetMouseButtonDown(0))
        {
            if (selectedUnit != null)
            {
                // A click on a UI element leaves the selection alone, so pressing a button does
                // not drop the selected unit.
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    DeSelectUnit();
                    DetectObject();
                }
            }
            else if (currentUnit == null)
            {
                DetectObject();
            }
            else if (currentUnit != null)
            {
                // placeAble follows the last Placeable or NotPlaceable call in
                // FollowMousePosition; a click on a bad spot does nothing and the unit stays
                // carried.
                if (unitPB.placeAble)
                    PlaceUnit();
            }
        }

        // Right click also cancels a carried unit, but FollowMousePosition handles that case.
        if (Input.GetMouseButtonDown(1))
        {
            if (selectedUnit != null)
            {
                DeSelectUnit();
            }
        }

        // Keys 1 and 2 give the first two slots, 0 and 1, as the soldier buttons number them.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            InstantiateUnit(0);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            InstantiateUnit(1);
        }
        // Runs after the key checks, so a unit spawned by a key press starts following the mouse
        // in the same frame.
        if (currentUnit != null)
        {
            FollowMousePosition();
            if (Input.GetKeyDown(KeyCode.R))
            {
                // Each R press turns the carried unit a quarter turn around the vertical axis.
                currentUnit.transform.Rotate(0, 90, 0);
            }

        }
    }

    private void GetEquippedSoldiers()
    {
        // Get the saved units indexes from a string 
        string[] unitsIndexes = PlayerPrefs.GetString("SelectedUnits").Split(char.Parse(","));
        // Always five slots, however many indexes were saved.
        units = new Unit[5];
        // Using the indexes to get the units from all units 
        for (int i = 0; i < unitsIndexes.Length - 1; i++)
        {
            // Split keeps the empty piece after a trailing comma and the loop stops one short of
            // it; e.g. "3,0,4," gives four pieces and fills slots 0 to 2 with allUnits[3],
            // allUnits[0] and allUnits[4].
            units[i] = allUnits[int.Parse(unitsIndexes[i])];
            // A per-iteration copy, so each button's listener keeps its own slot; a lambda
            // capturing i itself would share the one loop variable and see its final value.
            int unitIndex = i;

            // Add action to each button of soldiers to make user instantiate unit
            soldiersButtons[i].onClick.AddListener(() =>
            {
                InstantiateUnit(unitIndex);
            });

            // Set the images for  the unitsButton
            Image img = soldiersButtons[i].transform.parent.GetChild(1).GetComponent<Image>();

            // The saved number also indexes allUnitsImage; the picture sits in the second child of
            // the button's parent.
            img.sprite = allUnitsImage[int.Parse(unitsIndexes[i])];
            img.SetNativeSize();
        }

        upgrads = new Upgrade[5];
        // Get units upgradesIndexes    
        string[] upgradesIndexes = PlayerPrefs.GetString("SelectedUpgrades").Split(char.Parse(","));
        for (int i = 0; i < upgradesIndexes.Length - 1; i++)
        {
            // Each saved code is read as two single digits, tier then entry; e.g. "21" gives tier
            // 2, entry 1. Any tier other than 1 or 2 uses the tier 3 arrays.
            int Tier = int.Parse(upgradesIndexes[i].Substring(0, 1));
            int indexOfUpgrade = int.Parse(upgradesIndexes[i].Substring(1, 1));

            // This condition checks the Upgrade Tier and indexOfUpgrade to set the correct image and details
            if (Tier == 1)
            {
                upgrads[i] = allUpgradesTier1[indexOfUpgrade];
                Image img = upgradesButtons[i].transform.parent.GetChild(1).GetComponent<Image>();
                img.sprite = allUpgradesImageTier1[indexOfUpgrade];
                img.SetNativeSize();
            }
            else if (Tier == 2)
            {
                upgrads[i] = allUpgradesTier2[indexOfUpgrade];
                Image img = upgradesButtons[i].transform.parent.GetChild(1).GetComponent<Image>();
                img.sprite = allUpgradesImageTier2[indexOfUpgrade];
                img.SetNativeSize();
            }
            else
            {
                upgrads[i] = allUpgradesTier3[indexOfUpgrade];
                Image img = upgradesButtons[i].transform.parent.GetChild(1).GetComponent<Image>();
                img.sprite = allUpgradesImageTier3[indexOfUpgrade];
                img.SetNativeSize();
            }

            // Passive upgrades are bought on click; activable ones are passed to the upgrades
            // manager, which spawns a copy to carry. A type matching neither gets no listener.
            if (upgrads[i].GetType() == UpgradeType.Passive)
            {
                // Per-slot copy for the listener, as with unitIndex.
                int upgradeNum = i;
                // Add action to the button according to the type of the upgrade
                upgradesButtons[i].onClick.AddListener(() =>
                {
                    // Sets The green point of the upgrade
                    upgradesManager.PurchasePassiveUpgrade(upgradeNum, upgradesButtons[upgradeNum].transform.parent.GetChild(1).GetComponent<Image>(), upgrads[upgradeNum].price);

                });
            }
            else if (upgrads[i].GetType() == UpgradeType.Avtivable)
            {
                int upgradeNum = i;
                // Add action to the button according to the type of the upgrade
                upgradesButtons[i].onClick.AddListener(() =>
                {
                    upgradesManager.PurchaseActiveUpgrade(upgradeNum, upgrads[upgradeNum].GetComponent<Upgrade>().price, upgradesButtons[upgradeNum].transform.parent.GetChild(1).GetComponent<Image>());
                });
            }

            // Every loaded upgrade, whatever its type, is appended to the manager's list in slot
            // order; the purchase methods look up activeUpgrades by the slot index they receive.
            upgradesManager.activeUpgrades.Add(upgrads[i]);
        }


    }

    private void DetectObject()
    {
        RaycastHit hit;
        // Only a hit on an object with a placed Unit counts. A miss, or a hit on a carried unit,
        // leaves selectedUnit null, since both callers reach this with it already null.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform.GetComponent<Unit>() != null && hit.transform.GetComponent<Unit>().IsPlaced())
        {
            selectedUnit = hit.transform.gameObject;
            hit.transform.GetComponent<Unit>().EnableRangeImg(true);
        }
    }

    private void DeSelectUnit()
    {
        // The null check lets DeSelectUnit be called when nothing is selected, e.g. when
        // cancelling a carried unit.
        if (selectedUnit != null)
            selectedUnit.GetComponent<Unit>().EnableRangeImg(false);
        selectedUnit = null;
    }

    private void FollowMousePosition()
    {

        // Makes it easier to know where you can place
        if (currentUnit.unitType == "Bicycle")
        {
            Debug.Log("GGGGGG");
            CanPlaceOnBicycle.GetComponent<MeshRenderer>().enabled = true;
            CanPlaceOnBicycle.GetComponent<Renderer>().material.color = Color.green;
        }
        else
        {
            foreach (GameObject go in CanPlaceOnGrounds)
            {
                go.GetComponent<Renderer>().material.color = Color.green;
            }
        }

        // Get the place where the mouse hits on, then sets the mouse position to the position we are hit on
        RaycastHit hit;

        // A miss leaves the unit where it last was and its placeable state unchanged.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000, layerMaskGorund))
        {
            if (hit.collider != null)
            {

                // Sets the unit placment status
                if (hit.collider.tag == "CanPlaceOn")
                {
                    unitPB.Placeable();
                    currentUnit.transform.position = hit.point;
                }
                else if (hit.collider.tag == "EnemyPath")
                {
                    if (currentUnit.unitType == "Bicycle") // if the unit was bicycle adds the bicycle collider first in order to enable placement
                        unitPB.colliders.Add(currentUnit.mainCollider);

                    unitPB.NotPlaceable();
                    currentUnit.transform.position = hit.point;
                }
                else if (hit.collider.tag == "EnemyPathBicycle")
                {
                    if (currentUnit.unitType == "Bicycle")  // if the unit was bicycle removes the collider of the path that the bicycle will be placed on
                        unitPB.colliders.Clear();

                    unitPB.Placeable();
                    currentUnit.transform.position = hit.point;
                }
            }
        }

        // When the player wants to put it down it remove the color and destroy it
        if (Input.GetMouseButtonDown(1))
        {
            if (currentUnit.unitType == "Bicycle")
            {
                CanPlaceOnBicycle.GetComponent<MeshRenderer>().enabled = false;
                CanPlaceOnBicycle.GetComponent<Renderer>().material.color = mainGroundColor;
            }
            else
            {
                foreach (GameObject go in CanPlaceOnGrounds)
                {
                    go.GetComponent<Renderer>().material.color = mainGroundColor;
                }
            }

            Destroy(currentUnit.rangeImg.gameObject);

            DeSelectUnit();
            Destroy(currentUnit.gameObject);
            currentUnit = null;
        }
    }

    // Sets the unit to the place where it was put and then enable the function of it and enable the canvas
    private void PlaceUnit()
    {
        if (currentUnit.unitType == "Bicycle")
        {
            CanPlaceOnBicycle.GetComponent<MeshRenderer>().enabled = false;
            CanPlaceOnBicycle.GetComponent<Renderer>().material.color = mainGroundColor;
        }
        else
        {
            foreach (GameObject go in CanPlaceOnGrounds)
            {
                go.GetComponent<Renderer>().material.color = mainGroundColor;
            }
        }

        // The placed flag lets DetectObject select this unit later. The price is taken only now,
        // and the dots are then refreshed for the new balance.
        currentUnit.SetPlaced(true);
        currentUnit.EnableRangeCollider(false);
        unitPB.enabled = false;
        currentUnit.EnableRangeImg(false);
        moneySystem.Sub(currentUnit.Price());
        currentUnit = null;
        CheckUnitMoney();
        CheckUpgradeMoney();
    }

    // Creates the unit's game object
    public void InstantiateUnit(int unit_id)
    {
        if (core.GetGameStatus()) // if the game ending don't instantiate unit
            return;
        if (units[unit_id] == null) // an empty slot holds no unit
            return;

        if (currentUnit == null && selectedUnit == null && Time.timeScale > 0)  // only when no unit is being placed or selected and the game is not paused
        {
            // Check the id of the unit and if you have the money for it
            if (unit_id == 0 && moneySystem.Check(units[0].unitPrice))
            {

                // Each of the five branches does the same for its slot: copy the prefab, carry it
                // and keep its PlaceableBuilding. If the money check fails, nothing is spawned.
                Unit unitGameObject = Instantiate(units[0]);
                currentUnit = unitGameObject;

                unitPB = unitGameObject.GetComponent<PlaceableBuilding>();
            }
            if (unit_id == 1 && moneySystem.Check(units[1].unitPrice))
            {
                Unit unitGameObject = Instantiate(units[1]);
                currentUnit = unitGameObject;

                unitPB = unitGameObject.GetComponent<PlaceableBuilding>();
            }
            if (unit_id == 2 && moneySystem.Check(units[2].unitPrice))
            {
                Unit unitGameObject = Instantiate(units[2]);
                currentUnit = unitGameObject;

                unitPB = unitGameObject.GetComponent<PlaceableBuilding>();
            }
            if (unit_id == 3 && moneySystem.Check(units[3].unitPrice))
            {
                Unit unitGameObject = Instantiate(units[3]);
                currentUnit = unitGameObject;

                unitPB = unitGameObject.GetComponent<PlaceableBuilding>();
            }
            if (unit_id == 4 && moneySystem.Check(units[4].unitPrice))
            {
                Unit unitGameObject = Instantiate(units[4]);
                currentUnit = unitGameObject;

                unitPB = unitGameObject.GetComponent<PlaceableBuilding>();
            }
            // Runs even when nothing was spawned. Because no unit is carried at this point, the
            // ground is untinted, so the untinted colour is saved.
            mainGroundColor = CanPlaceOnGrounds[0].GetComponent<Renderer>().material.color;
        }
    }


    /// <summary>
    /// Colours each filled slot's dot green if its price is affordable and red if not. "Change" is
    /// reset to false every call and set true only when the colour flips; e.g. a red dot whose
    /// price becomes affordable turns green with Change true, and the next call at the same money
    /// sets Change false.
    /// </summary>
    public void CheckUnitMoney()
    {
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] == null)
                continue;
            Animator anim = unitGreenPoints[i].GetComponent<Animator>();
            anim.SetBool("Change", false);
            if (moneySystem.Check(units[i].unitPrice))
            {
                if (unitGreenPoints[i].color != Color.green)
                {
                    unitGreenPoints[i].color = Color.green;
                    anim.SetBool("Change", true);
                }
            }
            else
            {
                if (unitGreenPoints[i].color != Color.red)
                {
                    unitGreenPoints[i].color = Color.red;
                    anim.SetBool("Change", true);
                }
            }
        }
    }

    /// <summary>
    /// Same green and red dot logic as CheckUnitMoney, applied to the upgrade slots and their
    /// prices.
    /// </summary>
    public void CheckUpgradeMoney()
    {
        for (int i = 0; i < upgrads.Length; i++)
        {
            if (upgrads[i] == null)
                continue;
            Animator anim = upgradeGreenPoints[i].GetComponent<Animator>();
            anim.SetBool("Change", false);
            if (moneySystem.Check(upgrads[i].price))
            {
                if (upgradeGreenPoints[i].color != Color.green)
                {
                    upgradeGreenPoints[i].color = Color.green;
                    anim.SetBool("Change", true);
                }
            }
            else
            {
                if (upgradeGreenPoints[i].color != Color.red)
                {
                    upgradeGreenPoints[i].color = Color.red;
                    anim.SetBool("Change", true);
                }
            }
        }
    }

    /// <summary>
    /// The tab at index gets its content shown and a bold, opaque header; every other tab has its
    /// content hidden and a half-transparent header with normal text. An index outside the array
    /// hides every tab.
    /// </summary>
    public void ChangeTabs(int index)
    {
        // Changes to the tabs
        if (core.GetGameStatus()) // if the game ending don't change tabs
            return;
        for (int i = 0; i < insides.Length; i++)
        {
            if (i == index)
            {
                for (int j = 1; j < insides[i].transform.childCount; j++)
                {
                    insides[i].transform.GetChild(j).gameObject.SetActive(true);
                }
                Image img = insides[i].transform.GetChild(0).GetComponent<Image>();
                Color imgColor = img.color;
                imgColor.a = 255;
                img.color = imgColor;
                img.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Bold;
            }
            else
            {
                for (int j = 1; j < insides[i].transform.childCount; j++)
                {
                    insides[i].transform.GetChild(j).gameObject.SetActive(false);
                }
                Image img = insides[i].transform.GetChild(0).GetComponent<Image>();
                Color imgColor = img.color;
                imgColor.a = 0.5f;
                img.color = imgColor;
                img.transform.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Normal;
            }

        }

        // Switching tabs also drops any upgrade the player is carrying.
        upgradesManager.DestoryActiveUpgrade();
    }
}
