using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// J5 (Core, MoneySystem) and J6 (commander abilities) on the battle level that Level.Build lays out.
public class BaseTests
{
    const int AirDrop = 0, MineAbility = 1, Bomber = 2, Wire = 3, Tsar = 4;
    readonly Dictionary<MonoBehaviour, float> clips = new Dictionary<MonoBehaviour, float>();
    static Core Core => Level.Core;

    static void Start()
    {
        Play.Reset();
        Level.Build();
        Play.Frames(1);
    }

    /// <summary>A rifleman (or `prefab`) on lane `lane`; walking ones head for point `next` (or the lane's first).</summary>
    static EnemyUnit Enemy(int lane, float z, int next = 0, bool walk = true, int health = 40, EnemyUnit prefab = null)
    {
        var e = Object.Instantiate(prefab ?? Level.EnemyM1Prefab, new Vector3(Level.Paths[lane - 1].position.x, 0.5f, z), Quaternion.identity);
        e.pathSelecter = lane;
        e.maxHealth = health;
        if (walk) e.SetPlaced(true);
        if (next > 0) e.SetPathCount(next);
        return e;
    }

    static EnemyUnit Standing(float x, float z, int health = 40)
    {
        var e = Enemy(16, z, walk: false, health: health);
        e.transform.position = new Vector3(x, 0.5f, z);
        return e;
    }

    static float Fill(EnemyUnit e) => e.healthbar.transform.GetChild(1).GetComponent<Image>().fillAmount;
    static Button SpeedButton(int i) => Level.Canvas.GetChild(3).GetChild(i).GetComponent<Button>();
    static void Ability(int i) => Level.AbilityButtons[i].onClick.Invoke();
    static Transform Marker(int i) => Level.CanvasWorld.GetChild(0).GetChild(i);
    static Color Shown(int marker) => Marker(marker).GetChild(0).GetComponent<Image>().color;
    static Color Point(int ability) => Level.Canvas.GetChild(6).GetChild(ability + 1).Find("GreenPoint").GetComponent<Image>().color;

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
    static void Aim(Vector3 at) { Play.AimAt(at); Play.Frames(3); }

    /// <summary>Runs frames, sending the weapon clips' InstantiadBullet events, until done or the time is up.</summary>
    bool Run(float seconds, Func<bool> done = null)
    {
        for (int i = 0; i < Math.Ceiling(seconds / Play.Dt); i++)
        {
            if (done != null && done()) return true;
            Host.Frame(Play.Dt);
            Clip<EnemyM1Controller>();
            Clip<M1Controller>();
            Clip<ArmoredController>();
            Clip<BazookaController>();
        }
        return done != null && done();
    }

    void Clip<T>() where T : MonoBehaviour
    {
        foreach (var w in Object.FindObjectsOfType<T>())
        {
            bool on = w.GetComponent<Animator>().GetBool("Attacking");
            if (!clips.TryGetValue(w, out float t)) { if (!on) continue; t = 0; }
            float now = t + Time.deltaTime;
            if (t < 0.2f && now >= 0.2f) w.gameObject.SendMessage("InstantiadBullet");
            if (now >= 0.3f) clips.Remove(w); else clips[w] = now;
        }
    }

    // J5: enemy fire at the end of the lane lowers the base's health and its text (the armoured car's and the
    // bazooka's too); at 0 the game is over, and the restart button reloads the level at speed 1.
    [Fact]
    public void EnemyFireBringsTheBaseDownAndRestartReloadsTheLevel()
    {
        foreach (bool car in new[] { true, false })
        {
            Start();
            var e = Enemy(15, 35, next: 11, prefab: car ? Level.EnemyArmoredPrefab : Level.EnemyBazookaPrefab);
            Assert.True(Run(30, () => Core.coreHealth < Level.BaseHealth));
            Assert.Equal(Level.BaseHealth - (int)e.damage, Core.coreHealth);
        }
        Start();
        Assert.Equal("100", Core.healthText.text);
        for (int lane = 14; lane <= 17; lane++) Enemy(lane, 35, next: 11);

        Assert.True(Run(30, () => Core.coreHealth < Level.BaseHealth));
        Assert.Equal(Core.coreHealth.ToString(), Core.healthText.text);
        Assert.True(Core.commanderAnim.GetBool("Panic"));
        Assert.Equal("", Core.gameOverText.text);

        Assert.True(Run(120, () => Core.coreHealth <= 0));
        Run(0.1f);
        Assert.Equal("GameOver!", Core.gameOverText.text);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Level.RestartButton.activeSelf);
        SpeedButton(2).onClick.Invoke();
        Assert.Equal(0f, Time.timeScale);

        var old = Core;
        Level.RestartButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("false", PlayerPrefs.GetString("Tutorial"));
        Assert.True(old == null);
        Play.Frames(1);
        Assert.Equal(Level.BaseHealth, Core.coreHealth);
        Assert.Equal("100", Core.healthText.text);
        Assert.Equal("", Core.gameOverText.text);
        Assert.False(Level.RestartButton.activeSelf);
        Assert.False(Core.GetGameStatus());
    }

    // J5: kills pay money, counted up on the money text, and commander points (30% of their value) when
    // points are added; the ability markers turn green or red with the points; N takes 50.
    [Fact]
    public void KillsPayMoneyAndCommanderPointsThatColourTheMarkers()
    {
        Start();
        Level.Mouse.soldiersButtons[0].onClick.Invoke();
        Aim(new Vector3(-12, 0, -65));
        Play.Click();
        Assert.Equal(Level.StartMoney - Level.M1Prefab.unitPrice, Level.Money.money);
        Run(3);
        Assert.Equal(Level.Money.money.ToString(), Level.Money.moneyText.text);

        var a = Enemy(1, -90); var b = Enemy(2, -92);
        Assert.True(Run(60, () => a.IsDead() && b.IsDead()));
        int money = Level.StartMoney - Level.M1Prefab.unitPrice + 2 * a.moneyValue;
        Assert.Equal(money, Level.Money.money);
        Run(0.1f);
        Assert.InRange(int.Parse(Level.Money.moneyText.text), money - 2 * a.moneyValue + 1, money - 1);
        Run(1);
        Assert.Equal(money.ToString(), Level.Money.moneyText.text);

        Assert.Equal(0f, Core.CommanderPoints());
        for (int i = 0; i < 5; i++) Assert.Equal(Color.red, Point(i));
        Play.Key(KeyCode.M);
        float points = 50 + (int)(2 * a.moneyValue * 0.3f);
        Assert.Equal(points, Core.CommanderPoints());
        Assert.Equal(points.ToString(), Core.commanderPointsText.text);
        Assert.Equal(Color.green, Point(Wire));
        Assert.Equal(Color.red, Point(MineAbility));
        Play.Key(KeyCode.N);
        Assert.Equal(points - 50, Core.CommanderPoints());
        Assert.Equal(Color.red, Point(Wire));
    }

    // J5 rule: AddPoints keeps a smaller share of larger totals (dead defenders count 100 each) and pays
    // each kill once.
    [Fact]
    public void AddPointsKeepsASmallerShareOfLargerTotals()
    {
        var cases = new (float enemyValue, int unitsDead, int expected)[]
        {
            (0, 3, 350), (1200, 0, 410), (2000, 0, 455), (5000, 0, 620), (10000, 0, 610),
        };
        foreach (var (value, dead, expected) in cases)
        {
            Start();
            Core.EnemyDeadCP(value);
            for (int i = 0; i < dead; i++) Core.UnitDead();
            Play.Key(KeyCode.M);
            Assert.Equal(expected, Core.CommanderPoints());
            Play.Key(KeyCode.M);
            Assert.Equal(expected + 50, Core.CommanderPoints());
        }
    }

    // J5 rule: Escape pauses and resumes at the saved speed but not while a canvas is open; the speed
    // steps by 0.5 and wraps past 2.5, Play drops it to X1, neither works while paused; U toggles the UI
    // and the health bars.
    [Fact]
    public void EscapePausesAtTheSavedSpeedAndTheSpeedStepsWrap()
    {
        Start();
        Assert.Equal(1.5f, Time.timeScale);
        Assert.Equal("X1.5", Core.timeText.text);
        var speeds = new List<string>();
        for (int i = 0; i < 4; i++) { SpeedButton(2).onClick.Invoke(); speeds.Add(Core.timeText.text); }
        Assert.Equal(new[] { "X2", "X2.5", "X1", "X1.5" }, speeds);
        SpeedButton(2).onClick.Invoke();

        Play.Key(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Level.PauseMenu.activeSelf);
        SpeedButton(2).onClick.Invoke();
        SpeedButton(1).onClick.Invoke();
        Assert.Equal(0f, Time.timeScale);
        Play.Key(KeyCode.Escape);
        Assert.Equal(2f, Time.timeScale);
        Assert.False(Level.PauseMenu.activeSelf);

        var canvas = new GameObject("Options").AddComponent<Canvas>();
        Level.CanvasManager.OpenCanvas(canvas);
        Play.Key(KeyCode.Escape);
        Assert.Equal(2f, Time.timeScale);
        Level.CanvasManager.CloseCanvas();
        Play.Key(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Level.PauseMenu.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2f, Time.timeScale);
        SpeedButton(1).onClick.Invoke();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("X1", Core.timeText.text);

        var bar = Standing(0, -30).healthbar.GetComponent<Canvas>();
        Play.Key(KeyCode.U);
        Assert.False(Core.healthUIEnable);
        Assert.False(bar.enabled);
        Assert.All(Core.uiElements, ui => Assert.False(ui.activeSelf));
        Play.Key(KeyCode.U);
        Assert.True(Core.healthUIEnable);
        Assert.True(bar.enabled);
        Assert.All(Core.uiElements, ui => Assert.True(ui.activeSelf));
    }

    // J5: the money text shows the balance from the start, a payment at once, and counts up a gain.
    [Fact]
    public void MoneyShowsTheBalanceAndCountsUpGains()
    {
        Start();
        var money = Level.Money;
        Play.Frames(85);
        Assert.Equal("600", money.moneyText.text);
        Assert.True(money.Check(600));
        Assert.False(money.Check(601));
        money.Sub(100);
        Play.Frames(5);
        Assert.Equal("500", money.moneyText.text);
        money.Add(30);
        Play.Frames(1);
        Assert.Equal("501", money.moneyText.text);
        Play.Frames(40);
        Assert.Equal("530", money.moneyText.text);
    }

    // J6: with enough points and the cooldown over, each ability goes off and spends its price: the Tsar
    // bomb hits the middle, the bomber bombs the path it was aimed at, a mine goes off under an enemy, the
    // wire slows an enemy inside it and the air drop lands two defenders. Too few points, a running
    // cooldown, a click where the ability cannot go or a right click spend nothing.
    [Fact]
    public void CommanderAbilitiesGoOffWithPointsAndHitTheEnemies()
    {
        Start();
        Run(21);
        Ability(AirDrop);
        Assert.False(Marker(1).gameObject.activeSelf);
        for (int i = 0; i < 14; i++) Play.Key(KeyCode.M);
        Assert.Equal(700f, Core.CommanderPoints());

        var near = Standing(-3, 5); var far = Standing(-3, -40);
        Ability(Tsar);
        Assert.Equal(400f, Core.CommanderPoints());
        Ability(AirDrop);
        Assert.False(Marker(1).gameObject.activeSelf);
        float tilt = 0;   // the bomb is dropped nose down, -90 degrees about x
        Assert.True(Run(20, () =>
        {
            var bomb = Object.FindObjectOfType<TsarBomb>();
            if (bomb != null) tilt = bomb.transform.eulerAngles.x;
            return near.IsDead();
        }));
        Assert.Equal(270f, tilt, 1);
        Assert.Equal(1f, Fill(far));

        var target = Standing(0, -20);
        var bombs = new HashSet<Bomb>();
        Ability(Bomber);
        Aim(new Vector3(0, 0.5f, -20));
        Assert.Equal(Color.white, Shown(2));
        Play.Click();
        Assert.False(Marker(2).gameObject.activeSelf);
        Assert.Equal(250f, Core.CommanderPoints());
        var bomber = Object.FindObjectOfType<BomberPlane>();
        Near(new Vector3(0, 0.5f, -12), bomber.dropPosition);
        Assert.True(Run(20, () => { bombs.UnionWith(Object.FindObjectsOfType<Bomb>()); return target.IsDead() && bombs.Count == 3 && bombs.All(b => b == null); }));
        Assert.Equal(1f, Fill(far));

        Ability(MineAbility);
        var mine = Object.FindObjectOfType<Mine>();
        Aim(new Vector3(-20, 0, -50));
        Assert.Equal(Color.red, mine.GetComponent<Renderer>().material.color);
        Aim(new Vector3(-0.25f, 0.5f, -50));
        Assert.Equal(Color.white, mine.GetComponent<Renderer>().material.color);
        Play.Click(1);
        Assert.False(mine.gameObject.activeSelf);
        Assert.Equal(250f, Core.CommanderPoints());
        Ability(MineAbility);
        mine = Object.FindObjectOfType<Mine>();
        Aim(new Vector3(-0.25f, 0.5f, -50));
        Play.Click();
        Assert.True(mine.placed);
        Assert.Equal(175f, Core.CommanderPoints());
        var walker = Enemy(16, -90);
        Run(2);
        Assert.True(mine != null);
        Assert.True(Run(20, () => walker.IsDead()));
        Assert.True(mine == null);

        Ability(Wire);
        Assert.True(Marker(0).gameObject.activeSelf);
        Level.BarbwireSlots[2].onClick.Invoke();
        Assert.False(Marker(0).gameObject.activeSelf);
        Assert.Equal(125f, Core.CommanderPoints());
        var slowed = Enemy(20, -25, next: 7);
        Assert.True(Run(10, () => slowed.speed < 3));
        Assert.Equal(3 * Level.BarbwirePrefab.slowPerc, slowed.speed, 4);
        float z = slowed.transform.position.z;
        Run(0.2f);
        Assert.InRange(slowed.transform.position.z - z, 0.3f, 0.4f);
        Assert.True(Run(10, () => slowed.transform.position.z > -8));
        Run(3.5f);
        Assert.Equal(3f, slowed.speed);

        Assert.True(Run(30, () => Core.cooldownTimes[AirDrop] <= 0));
        Ability(AirDrop);
        Aim(new Vector3(0, 0.5f, 0));
        Assert.Equal(Color.red, Shown(1));
        Play.Click();
        Assert.True(Marker(1).gameObject.activeSelf);
        Aim(new Vector3(-20, 0, 0));
        Assert.Equal(Color.white, Shown(1));
        Play.Click();
        Assert.False(Marker(1).gameObject.activeSelf);
        Assert.Equal(25f, Core.CommanderPoints());
        Ability(Bomber);
        Assert.False(Marker(2).gameObject.activeSelf);
        Assert.True(Run(30, () => Object.FindObjectsOfType<Unit>().Count(u => u.IsPlaced()) == 2));
        foreach (var u in Object.FindObjectsOfType<Unit>())
        {
            Assert.True(u.parachuteGO == null);
            Assert.InRange(u.transform.position.y, -0.1f, 0.1f);
            Assert.InRange(u.transform.position.x, -24, -16);
        }
    }

    // J6 rule: bombs, mines and the Tsar bomb hurt enemies in bands of their radius (full, half, a third,
    // none); a bomb goes off only on the enemy path, a mine only once placed.
    [Fact]
    public void ExplosionsDamageInBandsOfTheirRadius()
    {
        Start();
        var bands = new[] { 1f, 0.5f, 1 / 3f, 0f };
        void Check(float damage, float[] at, Action drop, float z)
        {
            var es = at.Select(x => Standing(x, z, 600)).ToArray();
            drop();
            Run(4);
            for (int i = 0; i < 4; i++) Assert.Equal(1 - damage * bands[i] / 600, Fill(es[i]), 3);
        }
        Check(Level.BombPrefab.damage, new[] { 1f, -2.4f, 5f, -7.3f }, () => Object.Instantiate(Level.BombPrefab, new Vector3(0, 10, -40), Quaternion.identity), -40);
        Check(Level.MinePrefab.damage, new[] { 1f, -2.5f, 4f, -6.4f }, () => Object.Instantiate(Level.MinePrefab, new Vector3(0, 0.5f, -60), Quaternion.identity).placed = true, -60);
        Check(Level.TsarBombPrefab.damage, new[] { 0f, -12f, 20f, -32f }, () => Object.Instantiate(Level.TsarBombPrefab, new Vector3(0, 12, 20), Quaternion.identity), 20);

        var grounded = Standing(-20, 0, 600);
        var off = Object.Instantiate(Level.BombPrefab, new Vector3(-20.5f, 10, 0), Quaternion.identity);
        var idle = Object.Instantiate(Level.MinePrefab, new Vector3(0, 0.5f, -80), Quaternion.identity);
        var stepper = Standing(0.5f, -80, 600);
        Run(4);
        Assert.True(off != null);
        Assert.True(off.transform.position.y < -5);
        Assert.True(idle != null);
        Assert.Equal(1f, Fill(grounded));
        Assert.Equal(1f, Fill(stepper));
    }

    // J6 rule: the cooldown fills its image with the share left and blocks the ability until it is over;
    // abilities do nothing while paused; R turns the bomber's run across the path.
    [Fact]
    public void CooldownsFillAndBlockAndRTurnsTheBomberRun()
    {
        Start();
        for (int i = 0; i < 10; i++) Play.Key(KeyCode.M);
        Run(21);
        Play.Key(KeyCode.Escape);
        Ability(Bomber);
        Ability(Wire);
        Assert.False(Marker(2).gameObject.activeSelf);
        Assert.False(Marker(0).gameObject.activeSelf);
        Play.Key(KeyCode.Escape);

        Ability(Bomber);
        Aim(new Vector3(-1, 0.5f, -20));
        Play.Key(KeyCode.R);
        Assert.Equal(90f, Marker(2).eulerAngles.y);
        Play.Click();
        var bomber = Object.FindObjectOfType<BomberPlane>();
        Near(new Vector3(-9, 0.5f, -20), bomber.dropPosition);
        Near(new Vector3(7, 0.5f, -20), bomber.lastDrop);
        Assert.Equal(3, bomber.unitCount);
        Assert.Equal(350f, Core.CommanderPoints());
        Assert.True(Core.cooldownTimes[MineAbility] <= 0);

        Run(10);
        Assert.InRange(Core.cooldownImages[Bomber].fillAmount, 0.45f, 0.55f);
        Assert.Equal(Core.cooldownTimes[Bomber] / 30f, Core.cooldownImages[Bomber].fillAmount, 4);
        Ability(Bomber);
        Assert.False(Marker(2).gameObject.activeSelf);
        Run(11);
        Assert.InRange(Core.cooldownImages[Bomber].fillAmount, -0.01f, 0.01f);
        Ability(Bomber);
        Assert.True(Marker(2).gameObject.activeSelf);
    }
}
