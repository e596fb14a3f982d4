using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Obj = UnityEngine.Object;

// J11 defenders, J12 medic, J14 small effects, on the battle level built by Level.Build().
public class DefenderTests
{
    // Weapon clips as the host plays them (example/Program.cs): a clip lasts 0.3 s, raises
    // InstantiadBullet at 0.2 s, starts when its shooting bool is on and loops while it stays on.
    static readonly Type[] Weapons = { typeof(M1Controller), typeof(SniperController), typeof(UnitBazController), typeof(UnitArmordController),
        typeof(MGController), typeof(EnemyM1Controller), typeof(BazookaController), typeof(ArmoredController) };
    static Dictionary<MonoBehaviour, float> clips = new Dictionary<MonoBehaviour, float>();

    static void Step()
    {
        Host.Frame(Play.Dt);
        var next = new Dictionary<MonoBehaviour, float>();
        foreach (var type in Weapons)
            foreach (MonoBehaviour w in Obj.FindObjectsOfType(type))
            {
                bool on = w.GetComponent<Animator>().GetBool(type == typeof(MGController) ? "Placed" : "Attacking");
                if (!clips.TryGetValue(w, out float t)) { if (!on) continue; t = 0; }
                float now = t + Time.deltaTime;
                if (t < 0.2f && now >= 0.2f) w.gameObject.SendMessage("InstantiadBullet");
                if (now >= 0.3f) { if (!on) continue; now -= 0.3f; }
                next[w] = now;
            }
        clips = next;
    }

    // Runs frames for up to the given seconds until the condition holds.
    static bool Run(float seconds, Func<bool> until = null, Action each = null)
    {
        for (int n = 0; n < seconds / Play.Dt; n++)
        {
            if (until != null && until()) return true;
            Step();
            each?.Invoke();
        }
        return until?.Invoke() ?? true;
    }

    static void Start(string units = "0,3,2,1,5,")
    {
        Play.Reset();
        clips.Clear();
        PlayerPrefs.SetString("SelectedUnits", units);
        Level.Build();
        Step();
    }

    static void NoErrors() => Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception") || l.StartsWith("Error"));
    static void Upgrade(string key) => Level.Upgrades.upgradesDic[key] = true;

    // A soldier button, the mouse aimed at a free spot, a left click.
    static Unit Place(int slot, Vector3 at)
    {
        Level.Mouse.soldiersButtons[slot].onClick.Invoke();
        var u = Level.Mouse.currentUnit;
        Play.AimAt(at);
        Run(0.15f);
        Input.PressMouseButton(0); Step(); Input.SetMouseButton(0, false);
        Assert.True(Level.Mouse.currentUnit == null && u.IsPlaced());
        return u;
    }

    // A walking enemy as the WaveSpawner sends it (on lane 1), or a standing target with its weapon off.
    static EnemyUnit Foe(EnemyUnit prefab, Vector3 at, bool walk = false)
    {
        var e = Obj.Instantiate(prefab, at, Quaternion.identity);
        e.pathSelecter = 1;
        if (walk) e.SetPlaced(true);
        else foreach (var c in e.GetComponents<MonoBehaviour>()) if (!(c is EnemyUnit)) c.enabled = false;
        return e;
    }
    static EnemyUnit Armoured(float x, float y, float z) => Foe(Level.EnemyArmoredPrefab, new Vector3(x, y, z));
    static float Hp(EnemyUnit e) => e.IsDead() ? 0 : e.maxHealth * e.healthbar.transform.GetChild(1).GetComponent<Image>().fillAmount;

    // J11: each shooter notices riflemen walking into range, aims at them, fires on the clip's event until
    // each dies (paid for), empties its magazine and reloads it. Counts are enough to need a reload.
    [Theory]
    [InlineData(0, 3)] // rifleman: 8 rounds, 4 hits a kill
    [InlineData(1, 5)] // machine gunner: 30 rounds, 7 hits
    [InlineData(2, 6)] // sniper: 5 rounds, 1 hit
    [InlineData(3, 2)] // bazooka: 1 rocket
    [InlineData(4, 7)] // armoured car: 20 rounds, 3 hits
    public void ShooterKillsEnemiesEnteringRangeAndReloads(int slot, int count)
    {
        Start("0,3,2,1,6,");
        var u = Place(slot, new Vector3(-14, 0, -50));
        int capacity = u.magazine, money = Level.Money.money;
        Assert.True(capacity > 0);
        var foes = new List<EnemyUnit>();
        bool noticed = false, aimed = false, emptied = false, reloaded = false;
        var turning = slot == 1 ? u.transform.GetChild(1) : u.transform;
        Assert.True(Run(200, () => foes.Count == count && foes.All(f => f.IsDead()), () =>
        {
            if (foes.Count < count && foes.All(f => f.IsDead())) foes.Add(Foe(Level.EnemyM1Prefab, new Vector3(-7.75f, 0.5f, -80), true));
            noticed |= u.enemies.Count > 0;
            var near = foes.Where(f => !f.IsDead()).OrderBy(f => (f.transform.position - u.transform.position).magnitude).FirstOrDefault();
            if (near != null && u.enemies.Contains(near.gameObject))
                aimed |= Vector3.Angle(turning.forward, near.transform.position - turning.position) < 3;
            if (u.magazine <= 0) emptied = true;
            else if (emptied && u.magazine == capacity) reloaded = true;
        }));
        Assert.True(noticed && aimed && emptied && reloaded);
        Assert.Equal(money + 10 * count, Level.Money.money);
        Assert.False(u.IsDead());
        NoErrors();
    }

    // Targeting: the nearest enemy listed, not the first; the sniper an armoured one first, wherever it is;
    // a rock on the block layer along the barrel with one enemy listed does not stop the MG or the sniper.
    [Fact]
    public void ShootersTakeTheNearestTheSniperAnArmouredOneAndFireBesideRocks()
    {
        Start();
        var m1 = Place(0, new Vector3(-30, 0, -60));
        var far = Foe(Level.EnemyM1Prefab, new Vector3(-30, 0, -47));
        Run(0.3f);
        var near = Foe(Level.EnemyM1Prefab, new Vector3(-22, 0, -60));
        var sniper = Place(2, new Vector3(-30, 0, 20));
        var rifleman = Foe(Level.EnemyM1Prefab, new Vector3(-24, 0, 20));
        Run(0.3f);
        var armoured = Armoured(-30, 0, 40);
        Assert.True(Run(10, () => near.IsDead()));
        Run(0.5f);
        Assert.False(far.IsDead());
        Assert.Equal(far.transform, m1.GetComponent<M1Controller>().myTarget);
        Assert.Equal(armoured.transform, sniper.GetComponent<SniperController>().myTarget);
        Assert.True(Run(5, () => Hp(armoured) < 250));
        Assert.Equal(40, Hp(rifleman));

        Level.Money.Add(600);
        foreach (var slot in new[] { 1, 2 })
        {
            var u = Place(slot, new Vector3(30, 0, -40 + 40 * slot));
            var rock = new GameObject("Rock") { tag = "Block", layer = Level.BlockLayer };
            rock.transform.position = u.transform.position + new Vector3(-3, 1, 0);
            rock.AddComponent<BoxCollider>().size = new Vector3(1, 4, 4);
            var foe = Foe(Level.EnemyM1Prefab, u.transform.position + new Vector3(-10, 0, 0));
            Assert.True(Run(5, () => foe.IsDead()));
        }
        NoErrors();
    }

    // Accuracy bands of the rifleman: inside a third of twice its range every shot aims at the head, in the
    // middle band only some do; the wider-aim upgrade (T1I4) widens the bands by 1.4.
    [Fact]
    public void RiflemanAimsByDistanceBandAndWiderAimWidensThem()
    {
        Start();
        var seen = new HashSet<M1Bullet>();
        List<bool> Shots(Unit u, EnemyUnit target)   // for the next 8 shots: aimed at the head?
        {
            var aims = new List<bool>();
            Run(20, () => aims.Count >= 8, () =>
            {
                foreach (var b in Obj.FindObjectsOfType<M1Bullet>().Where(seen.Add))
                    if ((b.transform.position - u.transform.position).magnitude < 3)
                        aims.Add(Vector3.Angle(b.transform.forward, target.transform.position + Vector3.up * 2 - b.transform.position) < 1);
            });
            return aims;
        }
        Assert.All(Shots(Place(0, new Vector3(-30, 0, -60)), Armoured(-22, 0, -60)), Assert.True);
        var m1 = Place(0, new Vector3(-30, 0, 20));
        var target = Armoured(-17, 0, 20);
        var middle = Shots(m1, target);
        Assert.True(middle.Contains(false) && middle.Contains(true));
        Upgrade("T1I4");
        Assert.All(Shots(m1, target), Assert.True);
        NoErrors();
    }

    // Magazine and reload with the active upgrades as their click sets them on a unit: double magazine
    // refills twice the capacity, rapid fire cuts 0.5 s between shots, slowing bullets slow the enemy hit.
    [Fact]
    public void ActiveUpgradesDoubleTheMagazineFireFasterAndSlow()
    {
        Start();
        var m1 = Place(0, new Vector3(-30, 0, -60));
        var target = Armoured(-22, 0, -60);
        var shots = new List<float>();
        int last = m1.magazine;
        Action count = () => { if (m1.magazine < last) shots.Add(Time.time); last = m1.magazine; };
        float Gap() { float g = shots.Zip(shots.Skip(1), (a, b) => b - a).Min(); shots.Clear(); return g; }
        Assert.True(Run(20, () => m1.magazine == 8 && shots.Count >= 8, count));   // emptied and refilled
        Assert.Equal(m1.fireRate, Gap(), 1);
        Assert.Equal(2, target.speed);
        m1.fireRate -= 0.5f;
        m1.doubleMag = true;
        m1.canSlow = true;
        Assert.True(Run(20, () => m1.magazine == 16, count));
        Assert.Equal(0.5f, Gap(), 1);
        Assert.True(Run(3, () => target.speed < 2));
        Assert.Equal(1, target.speed);   // 2 less the unit's slowing of 2, floored at 1
        NoErrors();
    }

    // The bazooka's rocket hurts every enemy around the hit by distance: full inside a third of its radius,
    // half inside a half, a third out to the edge. T2I1 doubles the radius (and divides by 1.5), T3I0 slows.
    [Fact]
    public void RocketHurtsEnemiesAroundTheHitInBands()
    {
        Start();
        Place(3, new Vector3(-30, 0, -40));
        var foes = new[] { 0f, 1.2f, -2.3f, 4.5f, -7f }.Select(dz => Armoured(-22, 0, -40 + dz)).ToArray();
        float[] Blast()
        {
            var before = foes.Select(Hp).ToArray();
            Assert.True(Run(8, () => Hp(foes[0]) < before[0]));
            return foes.Select((f, i) => before[i] - Hp(f)).ToArray();
        }
        Assert.Equal(new[] { 60f, 60f, 30f, 20f, 0f }, Blast().Select(h => MathF.Round(h, 1)));
        Assert.All(foes, f => Assert.Equal(2, f.speed));
        Upgrade("T2I1");
        Upgrade("T3I0");
        Assert.Equal(new[] { 40f, 40f, 40f, 13.3f, 13.3f }, Blast().Select(h => MathF.Round(h, 1)));
        Assert.All(foes, f => Assert.Equal(1, f.speed));
        NoErrors();
    }

    // The bicycle, placed on its own path, rides at the nearest enemy in range and blows up there, hurting
    // the enemies around by distance bands; the reinforced bicycle (T2I2) starts with 150 health.
    [Fact]
    public void BicycleRidesAtAnEnemyAndBlowsUp()
    {
        Start("0,3,2,4,5,");
        var bike = Place(3, new Vector3(7, 0.5f, -40));
        Assert.Equal(bike.maxHealth, bike.health);
        var foes = new[] { 0f, 1.5f, -3f, 5f, -7f }.Select(dz => Armoured(1, 0.5f, -40 + dz)).ToArray();
        Assert.True(Run(5, () => bike == null));
        Assert.Equal(new[] { 170f, 170f, 210f, 223.3f, 250f }, foes.Select(f => MathF.Round(Hp(f), 1)));
        Upgrade("T2I2");
        Assert.Equal(150, Place(3, new Vector3(7, 0.5f, 20)).health);
        NoErrors();
    }

    // A defender killed by enemy fire: its bar follows the damage, it dies once, the base counts it (each
    // dead defender is worth 100 commander points to AddPoints, with the M key's 50), and it is removed.
    [Fact]
    public void DefenderKilledByEnemyFireIsCountedAndRemoved()
    {
        Start();
        var m1 = Place(0, new Vector3(-12, 0, -40));
        Foe(Level.EnemyArmoredPrefab, new Vector3(-7.75f, 0.5f, -40), true);
        var bar = m1.healthbar.transform.parent.GetComponent<Canvas>();
        Play.Key(KeyCode.U);    // bars hidden: the hits still reach the fill
        Assert.True(Run(10, () => m1.health < m1.maxHealth && !m1.IsDead()));
        Assert.False(bar.enabled);
        Play.Key(KeyCode.U);
        Assert.True(bar.enabled);
        Assert.Equal(m1.health / m1.maxHealth, m1.healthbar.fillAmount, 3);
        Assert.True(Run(20, () => m1.IsDead()));
        Assert.True(m1.GetComponent<Animator>().GetBool("Dead") && m1.rangeObject == null);
        Run(1);
        Play.Key(KeyCode.M);
        Assert.Equal(150, Level.Core.CommanderPoints());
        Assert.True(Run(5, () => m1 == null));
        NoErrors();
    }

    // Passive rifleman upgrades: with T1I0 an emptied magazine throws one grenade, which bursts on the road
    // and hurts enemies by distance; with T1I2 a paratrooper that lands heals the defenders around it, and the
    // bar shows the share healed. At X2.5 a step longer than the 0.1 landing window still lands.
    [Fact]
    public void GrenadeOnEmptyMagazineAndHealingOnLanding()
    {
        Start();
        Upgrade("T1I0");
        var rifle = Place(0, new Vector3(-9, 0, 0));
        Armoured(-7.75f, 0.5f, -12);
        var hit = Foe(Level.EnemyM1Prefab, new Vector3(-4.7f, 0.5f, -41.5f));
        var grazed = Foe(Level.EnemyM1Prefab, new Vector3(-4.7f, 0.5f, -45.5f));
        int grenades = 0;
        float thrownFrom = -1;   // the grenade's distance from the rifleman's projector, a frame after the throw
        Assert.True(Run(15, () => hit.IsDead(), () =>
        {
            var thrown = Obj.FindObjectsOfType<Grenade>();
            if (thrown.Length > 0 && thrownFrom < 0)
                thrownFrom = Vector3.Distance(thrown[0].transform.position, rifle.GetComponent<M1Controller>().bulletProjector.position);
            grenades = Math.Max(grenades, thrown.Length);
        }));
        Assert.Equal(1, grenades);
        Assert.InRange(thrownFrom, 0, 1);
        Assert.Equal(40 - 40 / 3f, Hp(grazed), 2);

        var wounded = Place(1, new Vector3(-30, 0, 20));    // machine gunner, 150
        wounded.TakeDamage(120, 0, Vector3.zero);
        Unit Drop(float x, float y = 6)   // as LandingUnit drops one
        {
            var para = Obj.Instantiate(Level.M1ParaPrefab, new Vector3(x, y, 20), Quaternion.identity);
            para.landing = true;
            Assert.True(Run(5, () => para.IsPlaced()));
            return para;
        }
        var first = Drop(-27);
        Assert.True(first.parachuteGO == null && first.rangeObject.activeSelf && wounded.health == 30);
        Upgrade("T1I2");
        Drop(-33);
        Assert.Equal(105, wounded.health);
        Assert.Equal(0.7f, wounded.healthbar.fillAmount, 3);
        for (int i = 0; i < 2; i++) Level.Canvas.GetChild(3).GetChild(2).GetComponent<Button>().onClick.Invoke();  // X2.5
        Drop(-45, 6.11f);   // steps of 0.125 go from 0.11 above the ground to below it
        NoErrors();
    }

    // J12: a placed tent sends out a medic; the medic walks to the wounded defender in range, heals it in
    // ticks until it is whole and walks back to the tent.
    [Fact]
    public void MedicWalksToTheWoundedHealsInTicksAndWalksBack()
    {
        Start();
        var tent = Place(4, new Vector3(-20, 0, 0)).GetComponent<MedicTentController>();
        var unit = Place(0, new Vector3(-20, 0, 11));
        unit.TakeDamage(60, 0, Vector3.zero);
        var medic = tent.medicSoldier;
        float closest = 99, ticks = 0, last = unit.health;
        Assert.True(Run(30, () => unit.health == unit.maxHealth, () =>
        {
            closest = Math.Min(closest, (medic.transform.position - unit.transform.position).magnitude);
            if (unit.health != last) { ticks++; last = unit.health; }
        }));
        Assert.True(closest < 3 && ticks > 2);
        Assert.True(Run(5, () => (medic.transform.position - tent.transform.position).magnitude < 3.5f));
        Run(1);
        Assert.False(medic.GetComponent<Animator>().GetBool("Moving"));
        NoErrors();
    }

    // Medic rule: a medic whose weakest listed defender is claimed by another tent's medic leaves it to that
    // medic; it heals no one from afar.
    [Fact]
    public void MedicLeavesADefenderClaimedByAnotherTentsMedic()
    {
        Start();
        var tentA = Place(4, new Vector3(-20, 0, 0)).GetComponent<MedicTentController>();
        var x = Place(0, new Vector3(-28, 0, 0));
        var y = Place(0, new Vector3(-20, 0, 11));
        x.TakeDamage(60, 0, Vector3.zero);
        y.TakeDamage(40, 0, Vector3.zero);
        Assert.True(Run(5, () => x.Healer() == tentA.medicSoldier && tentA.woundedUnits.Contains(y)));
        var tentB = Place(4, new Vector3(-20, 0, 22)).GetComponent<MedicTentController>();
        Assert.True(Run(5, () => y.Healer() == tentB.medicSoldier));
        y.TakeDamage(40, 0, Vector3.zero);   // now the weakest in tent A's list too
        int remote = 0;
        float last = y.health;
        Assert.True(Run(30, () => y.health == y.maxHealth, () =>
        {
            if (y.health == last) return;
            last = y.health;
            if (new[] { tentA, tentB }.All(t => (t.medicSoldier.transform.position - y.transform.position).magnitude > 3)) remote++;
        }));
        Assert.Equal(0, remote);
        NoErrors();
    }

    // Medic rules: the weakest listed defender first; a tick heals 35% of what is missing, or makes it whole
    // from 75%; with T2I3 a tick below 75% heals half of what is missing; T3I1 triples the tent's range.
    [Fact]
    public void MedicHealsTheWeakestFirstByItsRulesAndUpgrades()
    {
        Start();
        Place(4, new Vector3(-20, 0, 0));
        var units = new[] { (-20f, 8f, 70f), (-28f, 0f, 40f), (-20f, -22f, 50f) }.Select(p =>
        {
            var u = Place(0, new Vector3(p.Item1, 0, p.Item2));
            u.TakeDamage(p.Item3, 0, Vector3.zero);
            return u;
        }).ToArray();
        var ticks = new List<string>();
        var last = units.Select(u => u.health).ToArray();
        Action watch = () =>
        {
            for (int i = 0; i < 3; i++)
                if (units[i].health != last[i]) ticks.Add("ABC"[i] + (last[i] = units[i].health).ToString());
        };
        Assert.True(Run(60, () => ticks.Count == 7, watch));
        Assert.Equal("A54 B74 A70 B83 A80 B100 A100", string.Join(" ", ticks));
        Upgrade("T2I3");
        Upgrade("T3I1");
        units[0].TakeDamage(70, 0, Vector3.zero);
        watch();
        ticks.Clear();
        Assert.True(Run(30, () => ticks.Count == 5, watch));
        Assert.Equal("A65 C75 A82 C100 A100", string.Join(" ", ticks));
        NoErrors();
    }

    // J14: destroyMe removes its object after its timer of game time, so not while paused; a menu soldier
    // starts shooting after a whole one to four seconds; a defender's health bar stays level as it turns.
    [Fact]
    public void EffectsExpireMenuSoldiersShootAndBarsStayLevel()
    {
        Start();
        var m1 = Place(0, new Vector3(-30, 0, -60));
        Foe(Level.EnemyM1Prefab, new Vector3(-22, 0, -52));
        Run(1);
        Assert.True(Vector3.Angle(m1.transform.forward, Vector3.forward) > 30);
        Assert.True(Vector3.Angle(m1.healthbar.transform.parent.forward, Vector3.forward) < 0.1f);
        var fx = Obj.Instantiate(Level.Explosion);   // 1.5 s
        Run(0.9f);                                   // 1.35 s at the level's speed of 1.5
        Time.timeScale = 0;
        Run(5);
        Assert.True(fx != null);
        Time.timeScale = 1;
        Run(0.2f);
        Assert.True(fx == null);

        Play.Reset();
        var anims = new List<Animator>();
        Host.Load(() =>
        {
            for (int i = 0; i < 8; i++)
            {
                var go = new GameObject("MenuSoldier");
                anims.Add(go.AddComponent<Animator>());
                go.AddComponent<MenuUnit>();
            }
        });
        var started = new float[8];
        Run(5, null, () => { for (int i = 0; i < 8; i++) if (started[i] == 0 && anims[i].GetBool("Shoot")) started[i] = Time.time; });
        Assert.All(started, t => { Assert.InRange(t, 1, 4 + 2 * Play.Dt); Assert.InRange(t - MathF.Floor(t), 0, 2 * Play.Dt); });
        Assert.True(started.Select(MathF.Floor).Distinct().Count() > 1);
    }
}
