using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PlacementTests
{
    static readonly Vector3 Free = new Vector3(-14, 0, -30), Free2 = new Vector3(-14, 0, 0), OnRoad = new Vector3(-2, 0.5f, -30);

    static void Build(string units = null, string upgrades = null)
    {
        Play.Reset();
        if (units != null) PlayerPrefs.SetString("SelectedUnits", units);
        if (upgrades != null) PlayerPrefs.SetString("SelectedUpgrades", upgrades);
        Level.Build();
        Play.Frames(1);
    }

    /// <summary>A soldier button pressed with the mouse on a spot, then a left click there.</summary>
    static Unit Place(int slot, Vector3 at)
    {
        Play.AimAt(at);
        Level.Mouse.soldiersButtons[slot].onClick.Invoke();
        Play.Frames(5);
        var unit = Level.Mouse.currentUnit;
        Play.Click();
        return unit;
    }

    /// <summary>The carried upgrade moved onto a unit's body and clicked.</summary>
    static void Apply(Unit unit)
    {
        Play.AimAt(unit.transform.position + Vector3.up);
        Play.Frames(2);
        Play.Click();
        Play.Frames(1);
    }

    /// <summary>Every upgrade starts on its cooldown: waits it out.</summary>
    static void WaitCooldowns() => Play.Seconds(Level.Upgrades.cooldownTimes.Max() + 0.1f);

    /// <summary>An enemy rifleman that stands still on the road, too tough to die.</summary>
    static EnemyUnit Enemy(Vector3 at)
    {
        var enemy = Object.Instantiate(Level.EnemyM1Prefab, at, Quaternion.identity);
        enemy.pathSelecter = 1; enemy.maxHealth = 100000; enemy.speed = 0;
        return enemy;
    }

    static Color Tint(Unit u) => u.GetComponent<PlaceableBuilding>().gm[0].material.color;
    static Image Picture(Button b) => b.transform.parent.GetChild(1).GetComponent<Image>();
    static int Carried() => Object.FindObjectsOfType<Upgrade>().Length;
    static Text Hover() => Level.HoverUI.transform.GetChild(0).GetComponentInChildren<Text>();

    // J7: a soldier button creates the unit, it follows the mouse (white on free ground, red on the enemy
    // path, where a click does not place it); a click on free ground places it and takes its price, which
    // the money text then shows; the hover panel shows the unit's name and price.
    [Fact]
    public void SoldierButtonCarriesUnitThatAClickPlacesOnFreeGroundForItsPrice()
    {
        Build();
        var mouse = Level.Mouse;
        var hover = mouse.soldiersButtons[3].GetComponent<UnitHover>();
        hover.OnPointerEnter(new PointerEventData(EventSystem.current));
        Assert.True(Level.HoverUI.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Bazooka\n200$", Hover().text);
        hover.OnPointerExit(new PointerEventData(EventSystem.current));
        Assert.False(Level.HoverUI.transform.GetChild(0).gameObject.activeSelf);

        Play.AimAt(Free);
        mouse.soldiersButtons[3].onClick.Invoke();
        Play.Frames(5);
        var unit = mouse.currentUnit;
        Assert.Equal("Bazooka", unit.unitType);
        Assert.Equal(Free.x, unit.transform.position.x, 2);
        Assert.Equal(Free.z, unit.transform.position.z, 2);
        Assert.Equal(Color.white, Tint(unit));
        Assert.Equal(Color.green, Level.Ground.GetComponent<Renderer>().material.color);

        Play.AimAt(OnRoad);
        Play.Frames(5);
        Assert.Equal(Color.red, Tint(unit));
        Play.Click();
        Assert.Same(unit, mouse.currentUnit);
        Assert.False(unit.IsPlaced());
        Assert.Equal(Level.StartMoney, Level.Money.money);

        Play.AimAt(Free);
        Play.Frames(5);
        Play.Click();
        Assert.Null(mouse.currentUnit);
        Assert.True(unit.IsPlaced());
        Assert.Equal(Free.x, unit.transform.position.x, 2);
        Assert.Equal(Level.StartMoney - 200, Level.Money.money);
        Assert.Equal(Color.white, Level.Ground.GetComponent<Renderer>().material.color);
        Play.Frames(Level.StartMoney);
        Assert.Equal((Level.StartMoney - 200).ToString(), Level.Money.moneyText.text);
    }

    // J7 rules: a right click cancels a carried unit for free; a unit is red over a placed one; markers turn
    // red for what the money no longer buys, and such a unit is not created.
    [Fact]
    public void RightClickCancelsAndUnaffordableUnitsAreNotCreated()
    {
        Build();
        var mouse = Level.Mouse;
        Play.AimAt(Free);
        Play.Key(KeyCode.Alpha1);                       // slot 0: rifleman
        Play.Frames(3);
        Assert.Equal("M1", mouse.currentUnit.unitType);
        Play.Click(1);
        Play.Key(KeyCode.Alpha2);                       // slot 1: machine gunner, 300
        Play.Frames(3);
        var mg = mouse.currentUnit;
        Assert.Equal("MG", mg.unitType);
        var img = mg.rangeImg;
        Play.Click(1);
        Play.Frames(1);
        Assert.Null(mouse.currentUnit);
        Assert.True(mg == null && img == null);
        Assert.Equal(Level.StartMoney, Level.Money.money);

        var placed = Place(1, Free);
        Assert.True(placed.IsPlaced());
        Play.AimAt(Free2);
        mouse.soldiersButtons[3].onClick.Invoke();      // bazooka, 200
        Play.Frames(3);
        var baz = mouse.currentUnit;
        Play.AimAt(Free + new Vector3(0.5f, 0, 0));       // over the machine gunner
        Play.Frames(3);
        Assert.Equal(Color.red, Tint(baz));
        Play.Click();
        Assert.Same(baz, mouse.currentUnit);
        Play.AimAt(Free2);
        Play.Frames(3);
        Assert.Equal(Color.white, Tint(baz));
        Play.Click();
        Assert.True(baz.IsPlaced());
        Assert.Equal(Level.StartMoney - 500, Level.Money.money);

        // 100 left: the rifleman (100) is affordable, the others are not.
        Assert.Equal(Color.green, mouse.unitGreenPoints[0].color);
        for (int i = 1; i < 5; i++) Assert.Equal(Color.red, mouse.unitGreenPoints[i].color);
        mouse.soldiersButtons[2].onClick.Invoke();      // sniper, 250
        Play.Frames(2);
        Assert.Null(mouse.currentUnit);
        Assert.Equal(2, Object.FindObjectsOfType<Unit>().Length);
    }

    // J7 rule: a loadout saved with fewer than five soldiers and upgrades fills those slots; the markers
    // still follow the money and a key for an empty slot creates nothing.
    [Fact]
    public void FewerThanFiveSavedFillTheirSlotsAndEmptySlotsCreateNothing()
    {
        Build("0,", "10,");
        var mouse = Level.Mouse;
        Assert.Equal(Color.green, mouse.unitGreenPoints[0].color);
        Assert.Equal(Color.green, mouse.upgradeGreenPoints[0].color);
        Play.AimAt(Free);
        Play.Key(KeyCode.Alpha2);
        Play.Frames(2);
        Assert.Null(mouse.currentUnit);
        Play.Key(KeyCode.Alpha1);
        Play.Frames(2);
        Assert.Equal("M1", mouse.currentUnit.unitType);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }

    // J7 rules: a bicycle may stand only on its own path (red on the ground and on the enemy path), which
    // shows while it is carried; R turns it a quarter.
    [Fact]
    public void BicycleStandsOnlyOnItsOwnPathAndRTurnsIt()
    {
        Build("4,0,3,2,1,");
        var mouse = Level.Mouse;
        var strip = Level.BicycleRoad.GetComponent<MeshRenderer>();
        Play.AimAt(Free);
        mouse.soldiersButtons[0].onClick.Invoke();
        Play.Frames(5);
        var bike = mouse.currentUnit;
        Assert.True(strip.enabled);
        Assert.Equal(Color.red, Tint(bike));
        Play.Click();
        Assert.False(bike.IsPlaced());

        Play.AimAt(OnRoad);
        Play.Frames(5);
        Assert.Equal(Color.red, Tint(bike));
        Play.AimAt(new Vector3(7, 0.5f, -30));
        Play.Frames(5);
        Assert.Equal(Color.white, Tint(bike));
        Play.Key(KeyCode.R);
        Assert.Equal(90f, bike.transform.eulerAngles.y, 2);
        Play.Frames(1);
        Play.Click();
        Assert.True(bike.IsPlaced());
        Assert.False(strip.enabled);
        Assert.Equal(Level.StartMoney - 150, Level.Money.money);
    }

    // J7: the hover panel shows an upgrade's and an ability's name and price.
    [Fact]
    public void HoverPanelShowsUpgradeAndAbilityNameAndPrice()
    {
        Build();
        var data = new PointerEventData(EventSystem.current);
        var up = Level.Mouse.upgradesButtons[1].GetComponent<UpgradeHover>();
        up.OnPointerEnter(data);
        Assert.Equal("Double magazine\n100$", Hover().text);
        up.OnPointerExit(data);
        Assert.False(Level.HoverUI.transform.GetChild(0).gameObject.activeSelf);
        var ab = Level.AbilityButtons[2].GetComponent<AbilityHover>();
        ab.OnPointerEnter(data);
        Assert.True(Level.HoverUI.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Air bomber\n150CP", Hover().text);
    }

    // J7/J8: ChangeTabs shows one tab's slots, hides the others and drops a carried upgrade.
    [Fact]
    public void ChangeTabsSwitchesTabsAndDropsACarriedUpgrade()
    {
        Build();
        var soldiers = Level.Mouse.insides[0].transform;
        var upgrades = Level.Mouse.insides[1].transform;
        Level.TabButtons[1].onClick.Invoke();
        Assert.True(upgrades.GetChild(1).gameObject.activeSelf);
        Assert.False(soldiers.GetChild(1).gameObject.activeSelf);
        Assert.True(soldiers.GetChild(0).gameObject.activeSelf);
        Assert.Equal(FontStyle.Bold, upgrades.GetChild(0).GetComponentInChildren<Text>().fontStyle);
        Assert.Equal(0.5f, soldiers.GetChild(0).GetComponent<Image>().color.a);

        WaitCooldowns();
        Level.Mouse.upgradesButtons[1].onClick.Invoke();
        Play.Frames(1);
        Assert.Equal(1, Carried());
        Level.TabButtons[0].onClick.Invoke();
        Play.Frames(1);
        Assert.Equal(0, Carried());
        Assert.True(soldiers.GetChild(1).gameObject.activeSelf);
        Assert.False(upgrades.GetChild(1).gameObject.activeSelf);
        Assert.Equal(Level.StartMoney, Level.Money.money);
    }

    // J8: a passive upgrade's button takes the money, sets its flag (the rifleman then throws a grenade on
    // an empty magazine) and disables the button; an active upgrade carried to a placed unit and clicked
    // doubles its magazine, takes its price and starts its cooldown.
    [Fact]
    public void UpgradeButtonsBuyPassiveFlagsAndCarryActiveUpgradesToAUnit()
    {
        Build();
        var mouse = Level.Mouse;
        var ups = Level.Upgrades;
        var rifle = Place(0, Free);
        WaitCooldowns();
        mouse.upgradesButtons[0].onClick.Invoke();       // grenade, 150
        Assert.Equal(Level.StartMoney - 250, Level.Money.money);
        Assert.True(ups.upgradesDic["T1I0"]);
        Assert.False(mouse.upgradesButtons[0].interactable);
        Assert.Equal(Color.green, Picture(mouse.upgradesButtons[0]).color);

        // An enemy stands in the rifleman's range; the clip's event fires each shot.
        Enemy(new Vector3(-4, 0.5f, -30));
        var anim = rifle.GetComponent<Animator>();
        int grenades = 0;
        for (int i = 0; i < 800 && grenades == 0; i++)
        {
            Play.Frames(1);
            if (anim.GetBool("Attacking")) rifle.gameObject.SendMessage("InstantiadBullet");
            grenades = Object.FindObjectsOfType<Grenade>().Length;
        }
        Assert.Equal(1, grenades);
        Assert.Equal(0, rifle.Magazine());

        var doubleMag = mouse.upgradesButtons[1];          // double magazine, 100
        doubleMag.onClick.Invoke();
        Assert.Equal(Color.cyan, Picture(doubleMag).color);
        Apply(rifle);
        Assert.True(rifle.doubleMag);
        Assert.Equal(0, Carried());
        Assert.Equal(Level.StartMoney - 350, Level.Money.money);
        Assert.Equal(Color.white, Picture(doubleMag).color);
        Assert.InRange(ups.cooldownTimes[1], 9.9f, 10f);
        float started = Time.time - (10f - ups.cooldownTimes[1]);
        Play.Seconds(3);                                   // the empty magazine reloads, doubled
        Assert.Equal(2 * rifle.GetComponent<M1Controller>().magazineCapacity, rifle.Magazine());
        Assert.Equal(1f - (Time.time - started) / 10f, ups.cooldownImages[1].fillAmount, 2);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }

    // J8 rules: every upgrade starts on its cooldown and its button does nothing until it ends; a right
    // click drops a carried upgrade for free; once applied, its cooldown blocks it again.
    [Fact]
    public void CooldownBlocksUpgradesAndRightClickDropsOneForFree()
    {
        Build();
        var mouse = Level.Mouse;
        var ups = Level.Upgrades;
        var rifle = Place(0, Free);
        mouse.upgradesButtons[0].onClick.Invoke();
        mouse.upgradesButtons[1].onClick.Invoke();
        Play.Frames(1);
        Assert.Equal(0, Carried());
        Assert.False(ups.upgradesDic["T1I0"]);
        Assert.True(mouse.upgradesButtons[0].interactable);
        Assert.Equal(Level.StartMoney - 100, Level.Money.money);

        WaitCooldowns();
        var picture = Picture(mouse.upgradesButtons[1]);
        mouse.upgradesButtons[1].onClick.Invoke();
        Play.AimAt(rifle.transform.position + Vector3.up);
        Play.Frames(2);
        Play.Click(1);
        Play.Frames(1);
        Assert.Equal(0, Carried());
        Assert.Equal(Color.white, picture.color);
        Assert.False(rifle.doubleMag);
        Assert.Equal(Level.StartMoney - 100, Level.Money.money);

        mouse.upgradesButtons[1].onClick.Invoke();      // no cooldown after a cancel
        Apply(rifle);
        Assert.True(rifle.doubleMag);
        Assert.Equal(Level.StartMoney - 200, Level.Money.money);
        mouse.upgradesButtons[1].onClick.Invoke();
        Play.Frames(1);
        Assert.Equal(0, Carried());
        Assert.Equal(Color.white, picture.color);
    }

    // J8 rules: an upgrade needs the money (passive or active); the last upgrade of the manager's list is
    // bought like the others; the markers follow the money.
    [Fact]
    public void UpgradesNeedTheMoneyAndTheLastListedOneIsBought()
    {
        Build();
        var mouse = Level.Mouse;
        var ups = Level.Upgrades;
        Place(1, Free);                                  // 300
        Place(3, Free2);                                 // 200
        WaitCooldowns();
        Assert.Equal(100, Level.Money.money);
        Assert.Equal(Color.red, mouse.upgradeGreenPoints[2].color);
        mouse.upgradesButtons[2].onClick.Invoke();      // wide blast, 250
        mouse.upgradesButtons[3].onClick.Invoke();      // rapid fire, 150 (active)
        Play.Frames(1);
        Assert.False(ups.upgradesDic["T2I1"]);
        Assert.True(mouse.upgradesButtons[2].interactable);
        Assert.Equal(0, Carried());
        Assert.Equal(100, Level.Money.money);

        Assert.Equal("T3I4", ups.upgrades[ups.upgrades.Length - 1].name);
        Assert.Equal(Color.green, mouse.upgradeGreenPoints[4].color);
        mouse.upgradesButtons[4].onClick.Invoke();      // war bonds, 100
        Assert.True(ups.upgradesDic["T3I4"]);
        Assert.False(mouse.upgradesButtons[4].interactable);
        Assert.Equal(0, Level.Money.money);
        Assert.Equal(Color.red, mouse.upgradeGreenPoints[4].color);
        Assert.Equal(Color.red, mouse.unitGreenPoints[0].color);
    }

    // J8 rule: a click on a unit the carried upgrade does not fit (it has it already) neither applies nor
    // charges it; the upgrade stays carried and goes on to a unit it fits.
    [Fact]
    public void UpgradeClickedOnAUnitThatHasItChargesNothing()
    {
        Build();
        var mouse = Level.Mouse;
        var first = Place(0, Free);
        var second = Place(0, Free2);
        WaitCooldowns();
        mouse.upgradesButtons[1].onClick.Invoke();
        Apply(first);
        Assert.True(first.doubleMag);
        Assert.Equal(Level.StartMoney - 300, Level.Money.money);

        WaitCooldowns();
        mouse.upgradesButtons[1].onClick.Invoke();
        Apply(first);
        Play.Click();
        Assert.Equal(1, Carried());
        Assert.Equal(Level.StartMoney - 300, Level.Money.money);
        Assert.True(Level.Upgrades.cooldownTimes[1] <= 0);
        Apply(second);
        Assert.True(second.doubleMag);
        Assert.Equal(0, Carried());
        Assert.Equal(Level.StartMoney - 400, Level.Money.money);
    }

    // J8: rapid fire shortens a unit's time between shots; slowing rounds make its bullets slow.
    [Fact]
    public void RapidFireAndSlowingRoundsChangeTheUnitTheyAreGivenTo()
    {
        Build(null, "32,26,10,20,34,");
        var mouse = Level.Mouse;
        var rifle = Place(0, Free);
        WaitCooldowns();
        mouse.upgradesButtons[0].onClick.Invoke();
        Apply(rifle);
        Assert.Equal(rifle.OrgenalFireRate() - 0.5f, rifle.FireRate());
        mouse.upgradesButtons[1].onClick.Invoke();
        Apply(rifle);
        Assert.True(rifle.canSlow);
        Assert.Equal(Level.StartMoney - 100 - 150 - 120, Level.Money.money);

        Enemy(new Vector3(-4, 0.5f, -30));
        var anim = rifle.GetComponent<Animator>();
        M1Bullet bullet = null;
        for (int i = 0; i < 200 && bullet == null; i++)
        {
            Play.Frames(1);
            if (anim.GetBool("Attacking")) rifle.gameObject.SendMessage("InstantiadBullet");
            bullet = Object.FindObjectOfType<M1Bullet>();
        }
        Assert.Equal(rifle.slowingSpeed, bullet.slowing);
    }
}
