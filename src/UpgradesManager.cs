using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UpgradesManager : MonoBehaviour
{

    public List<Upgrade> activeUpgrades;

    public UpgradeDetails[] upgrades;
    public Dictionary<string, bool> upgradesDic = new Dictionary<string, bool>();

    public Upgrade activeUpgrade;

    Upgrade upgradeGO;

    public LayerMask layerMaskGorund;

    Renderer[] oldUnit;

    MoneySystem moneySystem;

    [Space(10)]
    public float[] cooldownTimes;

    float[] cooldownTimesStatic;

    public Image[] cooldownImages;

    int currentActivePrice;

    int currentIndex;

    Image currentImage;

    public GameObject effect;

    MouseController mouseController;

    // Start is called before the first frame update
    void Start()
    {
        if (SceneManager.GetActiveScene().buildIndex > 0)  // if in first scene don't find mouse controller
        {
            mouseController = GameObject.FindGameObjectWithTag("MouseController").GetComponent<MouseController>();
        }

        moneySystem = GameObject.FindGameObjectWithTag("Core").GetComponent<MoneySystem>();

        // Holds the full cooldown of each upgrade so the fill image can show the fraction left;
        // sized for five slots.
        cooldownTimesStatic = new float[5];

        for (int i = 0; i <= cooldownTimes.Length - 1; i++)
        {
            cooldownTimesStatic[i] = cooldownTimes[i];
        }
        UpdateDic();
    }

    // Update is called once per frame
    void Update()
    {
        if (upgradeGO)
        {
            FollowMousePosition();
        }

        UpgradesCooldown();
    }

    // Add upgrade to dictionary in order to get values
    public void PurchasePassiveUpgrade(int index, Image img, int price)
    {
        // An upgrade can be bought only when affordable and its cooldown has run out.
        if (moneySystem.money >= price && cooldownTimes[index] <= 0)
        {
            string name = activeUpgrades[index].transform.name;
            var names = name.Split(char.Parse("_"));
            // Upgrade object names are split on underscores and the second and third parts are
            // joined to form the key, e.g. "x_T2_I0" gives "T2I0".
            string UpName = names[1] + names[2];

            for (int i = 0; i < upgrades.Length; i++)
            {
                if (upgrades[i].name == UpName)
                {
                    upgrades[i].status = true;
                }
                UpdateDic();
            }
            img.color = Color.green;
            // The purchase is permanent for the match, so its button is disabled.
            img.transform.parent.GetChild(0).GetComponent<Button>().interactable = false;
            moneySystem.Sub(price);
            mouseController.CheckUnitMoney();
            mouseController.CheckUpgradeMoney();
        }
    }

    // Prepares the upgrade
    public void PurchaseActiveUpgrade(int index, int price, Image img)
    {
        if (moneySystem.money >= price && cooldownTimes[index] <= 0)
        {
            currentActivePrice = price;
            currentIndex = index;
            currentImage = img;

            // Set the upgrade color to demonstrate that this is the selected upgrade
            img.color = Color.cyan;

            // Get the upgrade name
            string name = activeUpgrades[index].transform.name;
            var names = name.Split(char.Parse("_"));
            string UpName = names[1] + names[2];

            // Instantiate it, dropping one still carried
            DestoryActiveUpgrade();
            upgradeGO = Instantiate(activeUpgrade);
            upgradeGO.name = UpName;
        }
    }

    void UpdateDic()
    {
        upgradesDic.Clear();
        // The dictionary is rebuilt from scratch, since Add would fail on a name already present.
        for (int i = 0; i < upgrades.Length; i++)
        {
            upgradesDic.Add(upgrades[i].name, upgrades[i].status);
        }
    }

    void FollowMousePosition()
    {
        // Get the place where the mouse hits on, then sets the mouse position to the position we are hit on
        RaycastHit hit;

        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000, layerMaskGorund))
        {
            if (hit.collider != null)
            {
                // If the upgrade is speed or double ammo, you have to place it on a unit
                if (hit.collider.tag == "Unit")
                {
                    upgradeGO.transform.position = hit.point;
                    oldUnit = hit.transform.GetComponentsInChildren<Renderer>();
                    foreach (Renderer child in oldUnit)
                    {
                        child.material.color = Color.green;
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        Debug.Log(upgradeGO.name + " and index: " + currentIndex);
                        Unit unit = hit.transform.GetComponent<Unit>();
                        // Sets the status for every upgrade
                        if (upgradeGO.name == "T2I0" && !unit.doubleMag)
                        {
                            CutMoneyResetCoolDown();
                            InstantiateEffect(hit.transform.position);
                            unit.doubleMag = true;
                            DestoryActiveUpgrade();
                        }
                        else if (upgradeGO.name == "T3I2" && unit.OrgenalFireRate() == unit.fireRate)
                        {
                            CutMoneyResetCoolDown();
                            InstantiateEffect(hit.transform.position);
                            // Lowers the time between shots by 0.5, e.g. 1.5 becomes 1.0.
                            unit.fireRate = unit.fireRate - 0.5f;
                            DestoryActiveUpgrade();
                        }
                        else if (upgradeGO.name == "T2I6" && !unit.canSlow)
                        {
                            CutMoneyResetCoolDown();
                            InstantiateEffect(hit.transform.position);
                            unit.canSlow = true;
                            DestoryActiveUpgrade();
                        }
                    }
                }
                else // change the collor of the unit back to normal
                {
                    if (oldUnit != null)
                    {
                        foreach (Renderer child in oldUnit)
                        {
                            child.material.color = Color.white;
                        }
                    }
                }
            }

            // If the hit collider is not null and the upgrade is another type you can just follow the mouse
            if (hit.collider != null && hit.collider.tag != "Unit")
            {
                upgradeGO.transform.position = hit.point;
            }
        }

        // Right-click cancels the targeted upgrade without charging or starting its cooldown.
        if (Input.GetMouseButtonDown(1))
        {
            // Change the upgrade button to nomral color and remove the upgradeGO
            currentImage.color = Color.white;
            Destroy(upgradeGO.gameObject);
            if (oldUnit != null && oldUnit.Length != 0)
            {
                foreach (Renderer child in oldUnit)
                {
                    child.material.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Takes the upgrade's price, restarts the cooldown for the slot being used and clears its cyan
    /// selection colour.
    /// </summary>
    void CutMoneyResetCoolDown()
    {
        moneySystem.Sub(currentActivePrice);
        // Reset cool down
        cooldownTimes[currentIndex] = cooldownTimesStatic[currentIndex];
        currentImage.color = Color.white;
    }

    public void InstantiateEffect(Vector3 pos)
    {
        if (effect)
        {
            Instantiate(effect, pos, Quaternion.identity);
        }
    }

    public void DestoryActiveUpgrade()
    {
        if (upgradeGO)
        {
            Destroy(upgradeGO.gameObject);
            if (oldUnit != null && oldUnit.Length != 0)
            {
                foreach (Renderer child in oldUnit)
                {
                    child.material.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Counts each cooldown down by frame time and shows the fraction left on its fill image, e.g.
    /// 3 of 12 seconds gives 0.25.
    /// </summary>
    void UpgradesCooldown()
    {
        // Cool down the upgrades one by one
        for (int i = 0; i <= cooldownTimes.Length - 1; i++)
        {
            if (cooldownTimes[i] > 0)
            {
                cooldownTimes[i] -= Time.deltaTime;
                cooldownImages[i].fillAmount = cooldownTimes[i] / cooldownTimesStatic[i];
            }
        }
    }

    [System.Serializable]
    public struct UpgradeDetails
    {
        public string name;
        public bool status;
    }
}
