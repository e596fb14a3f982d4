/*
 * Holds the player's money and shows it in a text label. Add makes the label count up one per
 * frame from the old amount, while Sub updates it at once. Add also asks the MouseController to
 * recheck which units and upgrades are affordable.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneySystem : MonoBehaviour
{

    public int money;
    public Text moneyText;

    private MouseController mouseController;
    private int shownMoney;




    private void Start()
    {
        moneyText.text = money.ToString();
        shownMoney = money;
        mouseController = GameObject.FindGameObjectWithTag("MouseController").GetComponent<MouseController>();
    }

    private void Update()
    {

        if (shownMoney < money)
        {
            shownMoney += 1;
            moneyText.text = shownMoney.ToString();

        }
        
    }

    public bool Check(int moneyValue)
    {
        if (money >= moneyValue)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public void Sub(int v)
    {
        Debug.Log("MONEY SUB: "+v);
        money -= v;
        moneyText.text = money.ToString();
    }

    public void Add(int v)
    {
        money += v;

        // Setting the shown value to the old total starts the count-up; e.g. 100 plus 30 shows
        // 100, then climbs to 130 over 30 frames.
        shownMoney = money - v;
        mouseController.CheckUnitMoney();
        mouseController.CheckUpgradeMoney();
    }
}
