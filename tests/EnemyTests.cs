using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// J10: enemies on the battle level (Level.Build), driven frame by frame; the host sends each weapon
// clip's InstantiadBullet event as example/Program.cs does.
public class EnemyTests
{
    const float ClipLength = 0.3f, ClipEvent = 0.2f;
    static Dictionary<MonoBehaviour, float> clips = new Dictionary<MonoBehaviour, float>();

    static void Step(int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            Host.Frame(Play.Dt);
            var next = new Dictionary<MonoBehaviour, float>();
            Animate<M1Controller>(next); Animate<EnemyM1Controller>(next);
            Animate<BazookaController>(next); Animate<ArmoredController>(next);
            clips = next;
        }
    }

    static void Animate<T>(Dictionary<MonoBehaviour, float> next) where T : MonoBehaviour
    {
        foreach (var weapon in Object.FindObjectsOfType<T>())
        {
            bool on = weapon.GetComponent<Animator>().GetBool("Attacking");
            if (!clips.TryGetValue(weapon, out float t)) { if (!on) continue; t = 0; }
            float now = t + Time.deltaTime;
            if (t < ClipEvent && now >= ClipEvent) weapon.gameObject.SendMessage("InstantiadBullet");
            if (now >= ClipLength) { if (!on) continue; now -= ClipLength; }
            next[weapon] = now;
        }
    }

    static bool Until(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Step();
        return done();
    }

    static void Start()
    {
        Play.Reset();
        clips.Clear();
        Level.Build();
        Step(2);
    }

    // Soldier slots of the default loadout: 0 rifleman, 4 medic tent.
    static Unit Carry(int slot, Vector3 at)
    {
        Level.Mouse.soldiersButtons[slot].onClick.Invoke();
        Play.AimAt(at);
        Step(5);
        return Level.Mouse.currentUnit;
    }

    static Unit Place(int slot, Vector3 at)
    {
        var u = Carry(slot, at);
        // A tent without its medic: a defender that neither shoots nor heals, so hits stay counted.
        if (slot == 4) u.GetComponent<MedicTentController>().enabled = false;
        Input.PressMouseButton(0); Step(); Input.SetMouseButton(0, false);
        Assert.True(u.IsPlaced());
        return u;
    }

    // As WaveSpawner.SpawnEnemy does.
    static EnemyUnit Spawn(EnemyUnit prefab, int lane)
    {
        var e = Object.Instantiate(prefab, Level.Paths[lane - 1].position, Quaternion.identity);
        e.pathSelecter = lane;
        e.SetPlaced(true);
        return e;
    }

    static bool OnLane(Transform t, int lane) => t != null && t.parent == Level.Paths[lane - 1];

    [Fact]
    public void EnemiesWalkShootTheBaseDieAndCallParatroopersThroughTheLoop()
    {
        Start();
        var tentA = Place(4, new Vector3(12, 0, -30));
        var tentB = Place(4, new Vector3(9.5f, 0, 40));
        Place(0, new Vector3(-12, 0, -60));     // kills the air-drop enemy below
        Place(0, new Vector3(-12, 0, 52));      // guards the base
        var e = Spawn(Level.EnemyM1Prefab, 24);
        var bike = Spawn(Level.EnemyBicyclePrefab, 30);
        var bar = e.healthbar;
        var fill = bar.transform.GetChild(1).GetComponent<Image>();

        var targets = new List<Transform>();
        bool emptiedOnA = false, releasedA = false, reloadedForB = false, barLevel = false;
        float blast = -1, paid = 0;
        Vector3 bikeAt = default;
        while (!e.IsDead() && Time.time < 120)
        {
            float bBefore = tentB.health; int money = Level.Money.money;
            Step();
            if (!targets.Contains(e.target)) targets.Add(e.target);
            if (e.target == tentA.transform && e.Magazine() == 0) emptiedOnA = true;
            if (emptiedOnA && e.target != tentA.transform && tentA.TargetMe() == null) releasedA = true;
            if (e.target == tentB.transform && !reloadedForB) reloadedForB = releasedA && e.Magazine() > 0;
            if (bike) bikeAt = bike.transform.position;
            else if (blast < 0) blast = bBefore - tentB.health;
            if (bar && fill.fillAmount < 1 && bar.GetComponent<Canvas>().enabled)
                barLevel = Math.Abs(e.transform.eulerAngles.y) > 1 && bar.transform.eulerAngles == Vector3.zero;
            if (e.IsDead()) paid = Level.Money.money - money;
        }

        // Lane 24 point by point, then the base; the two tents beside it were aimed at on the way.
        var points = targets.Where(t => OnLane(t, 24)).Select(t => t.name);
        Assert.Equal(Enumerable.Range(1, 10).Select(k => "Point" + k), points);
        Assert.Equal(Level.Core.transform, targets.Last());
        Assert.Contains(tentA.transform, targets);
        Assert.True(tentA.health < tentA.maxHealth);
        Assert.True(emptiedOnA && releasedA && reloadedForB);   // one magazine, released, reloaded on the move
        Assert.True(tentB.health < tentB.maxHealth - blast);     // shot after the bicycle's blast
        // The bicycle blew up at its lane's last point, 2.8 from tent B: the half band of its damage.
        Assert.True(Vector3.Distance(bikeAt, Level.Paths[29].GetChild(9).position) < 0.7f);
        Assert.Equal(Level.EnemyBicyclePrefab.GetComponent<BicycleController>().damage / 2, blast);
        // At the lane's end it shot the base, then the rifleman there killed it.
        Assert.True(e.IsDead() && e.LastPointInPath());
        Assert.True(Level.Core.coreHealth < Level.BaseHealth);
        Assert.True(barLevel);
        Assert.Equal(e.moneyValue, paid);
        Assert.Equal("Untagged", e.tag);
        Assert.Contains(Object.FindObjectsOfType<destroyMe>(), d => d.name == "AwardText(Clone)"
            && Vector3.Distance(d.transform.position, e.transform.position + Vector3.up * 5) < 1);
        Play.Key(KeyCode.M);                                     // folds the kills into commander points
        Assert.Equal((int)(50 + 0.3f * e.moneyValue), (int)Level.Core.CommanderPoints());
        Step(Mathf.CeilToInt(e.waitAfterDie / Time.timeScale / Play.Dt) + 1);
        Assert.True(e == null);

        // An air-drop enemy killed by the rifleman calls a plane; its three paratroopers land on the road.
        var drop = Spawn(Level.EnemyM1Prefab, 2);
        drop.SetAirDrop();
        Assert.True(Until(() => drop.IsDead(), 2000));
        var plane = Object.FindObjectOfType<LandingPlane>();
        Assert.True(Vector3.Distance(drop.transform.position, plane.dropPosition) < 0.5f);
        Assert.Equal(drop.pathCount, plane.nextTarget);
        Func<EnemyUnit[]> paras = () => Object.FindObjectsOfType<EnemyUnit>().Where(u => u.name == "EnemyParatrooper(Clone)").ToArray();
        Assert.True(Until(() => paras().Length == 3, 1000));
        Assert.All(paras(), p => Assert.True(p.landing && p.transform.position.y > 25));
        Assert.True(Until(() => paras().All(p => !p.landing), 1500));
        var landed = paras();
        Assert.Equal(new[] { 1, 2, 3 }, landed.Select(p => p.pathSelecter).OrderBy(n => n));
        foreach (var p in landed)
        {
            Assert.True(p.IsPlaced() && p.parachuteGO == null && p.cc.enabled);
            Assert.InRange(p.transform.position.y, 0.5f, 1f);
            Assert.InRange(p.transform.position.x, -8f, 6f);
        }
        var start = landed.ToDictionary(p => p, p => p.pathCount);
        // The rifleman shoots at them, so one walking on along its lane is enough.
        Assert.True(Until(() => landed.Any(p => p && !p.IsDead() && p.pathCount > start[p] && OnLane(p.target, p.pathSelecter)), 500));
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }

    // J10 rule: at X2.5 a frame's step (0.6) is longer than twice the plane's 0.2 drop window; the plane
    // still stops over the drop point and drops its paratroopers.
    [Fact]
    public void LandingPlaneDropsWhenItsStepIsLongerThanTheDropWindow()
    {
        Start();
        for (int i = 0; i < 2; i++) Level.Canvas.GetChild(3).GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2.5f, Time.timeScale);
        // As a killed air-drop enemy calls it, 60.3 from the drop point: 100 steps end 0.3 short of it.
        var plane = Object.Instantiate(Level.LandingPlanePrefab, new Vector3(0, 40, -130), Quaternion.identity);
        plane.dropPosition = new Vector3(0, 10, -69.7f);
        plane.unitCount = 3;
        plane.nextTarget = 3;
        Assert.True(Until(() => Object.FindObjectsOfType<EnemyUnit>().Count(u => u.landing) == 3, 300));
    }

    // Runs frames until done, calling watch after each; false if it never got done.
    static bool Run(Func<bool> done, Action watch, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) { Step(); watch(); }
        return done();
    }

    [Fact]
    public void EnemyClaimsOnePlacedDefenderAndFreesItWhenEmptyOrKilled()
    {
        Start();
        var e = Spawn(Level.EnemyM1Prefab, 24);
        var g = Spawn(Level.EnemyM1Prefab, 4);
        var guard = Place(0, new Vector3(-14, 0, 20));
        Until(() => Time.time > 2, 200);
        var f = Spawn(Level.EnemyM1Prefab, 22);
        // A tent still carried beside the lane is listed but not aimed at: the enemy walks on.
        var tent = Carry(4, new Vector3(12, 0, -50));
        Assert.True(Until(() => e.units.Contains(tent.gameObject), 1000));
        float z = e.transform.position.z;
        Step(10);
        Assert.True(OnLane(e.target, 24) && e.transform.position.z > z);
        Input.PressMouseButton(0); Step(); Input.SetMouseButton(0, false);
        Step();
        Assert.Equal(tent.transform, e.target);
        Assert.Equal(e, tent.TargetMe());

        // Another enemy passing the claimed tent drops it; the first frees it once its magazine is empty.
        bool fAimed = false, fSaw = false;
        Assert.True(Run(() => tent.TargetMe() == null, () =>
        {
            fAimed |= f.target == tent.transform;
            fSaw |= f.transform.position.z > tent.transform.position.z;
        }));
        Assert.True(fSaw && !fAimed && !f.units.Contains(tent.gameObject));
        Assert.Equal(0, e.Magazine());
        Assert.DoesNotContain(tent.gameObject, e.units);
        Step();
        Assert.True(OnLane(e.target, 24));

        // An enemy killed by the defender it aims at frees it as it dies.
        bool claimed = false;
        Assert.True(Run(() => g.IsDead(), () => claimed |= guard.TargetMe() == g));
        Assert.True(claimed);
        Assert.Null(guard.TargetMe());
    }

    static void Seed(bool high)
    {
        for (int s = 1; ; s++)
        {
            Random.InitState(s);
            if (Random.value >= 0.5f == high) { Random.InitState(s); return; }
        }
    }

    static GameObject Block(int lane, float z)
    {
        var rock = new GameObject("Rock") { tag = "Block" };
        rock.transform.position = new Vector3(Level.Paths[lane - 1].position.x, 0.5f, z);
        var box = rock.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1.5f, 0); box.size = new Vector3(0.4f, 3, 0.4f);
        return rock;
    }

    // Steps until the enemy turns off its way (its point index drops); gives the index before.
    static int UntilDodge(EnemyUnit e, bool? high = null)
    {
        int before = e.pathCount;
        for (int i = 0; i < 1500 && e.pathCount >= before; i++)
        {
            before = e.pathCount;
            if (high != null) Seed(high.Value);
            Step();
        }
        Assert.Equal(before - 1, e.pathCount);
        return before;
    }

    [Fact]
    public void EnemiesChangeLaneWhenBlockedStayWithinTheLanesAndNotWhenSlowed()
    {
        Start();
        // The pool's spawner draws from Random each fixed step, before the enemies: Seed sets theirs.
        Object.FindObjectOfType<SpawningTest>().enabled = false;
        // A bicycle catching up with a rifleman takes a neighbouring lane from the point behind.
        var man = Spawn(Level.EnemyM1Prefab, 16);
        Until(() => Time.time > 2, 200);
        var bike = Spawn(Level.EnemyBicyclePrefab, 16);
        int at = UntilDodge(bike);
        Assert.True(at > 1 && (OnLane(bike.target, 15) || OnLane(bike.target, 17)));
        Assert.Equal("Point" + (at - 1), bike.target.name);
        Object.Destroy(bike.gameObject); Object.Destroy(man.gameObject);

        // Blocked on the outer lanes, a step outwards keeps the lane; a slowed enemy does not dodge.
        Block(1, -62); Block(32, -50); Block(8, -56);
        var first = Spawn(Level.EnemyM1Prefab, 1);
        var last = Spawn(Level.EnemyM1Prefab, 32);
        var slowed = Spawn(Level.EnemyM1Prefab, 8);
        at = UntilDodge(first, true);
        Assert.Equal("Point" + (at - 1), first.target.name);
        Assert.True(OnLane(first.target, 1));
        Assert.True(Until(() => slowed.transform.position.z > -59, 500));
        slowed.SlowEffect(1);
        at = UntilDodge(last, false);
        Assert.True(OnLane(last.target, 32));
        Assert.True(slowed.transform.position.z > -55 && OnLane(slowed.target, 8) && slowed.pathCount == 3);
        Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
    }

    static void Shoot(EnemyUnit target, int damage, float slowing)
    {
        var b = Object.Instantiate(Level.M1BulletPrefab);
        b.transform.position = target.transform.position + new Vector3(-3, 1, 0);
        b.transform.LookAt(target.transform.position + Vector3.up);
        b.SetDamage(damage); b.SetSlowing(slowing); b.SetSpeed(40);
    }

    // Speed over a frame; of two frames, as a frame that reaches a point does not move.
    static float Pace(EnemyUnit e, int frames = 2)
    {
        var p = e.transform.position;
        Step();
        float v = (e.transform.position - p).magnitude / Time.deltaTime;
        return frames > 1 ? Math.Max(v, Pace(e, frames - 1)) : v;
    }

    [Fact]
    public void SlowingHitsAndBarbedWireSlowForAWhileAndTheBarFollowsHits()
    {
        Start();
        var bike = Spawn(Level.EnemyBicyclePrefab, 1);
        var car = Spawn(Level.EnemyArmoredPrefab, 8);
        var man = Spawn(Level.EnemyM1Prefab, 30);
        Object.Instantiate(Level.BarbwirePrefab, new Vector3(12, 0.5f, -70), Quaternion.identity);
        var fill = bike.healthbar.transform.GetChild(1).GetComponent<Image>();
        var canvas = bike.healthbar.GetComponent<Canvas>();
        Step(30);
        Assert.False(canvas.enabled);

        // A slowing hit takes its amount off the speed, never below 1, and is not stacked.
        Shoot(bike, 6, 2); Shoot(car, 6, 2);
        Assert.True(Until(() => bike.speed < 5, 10));
        float hit = Time.time;
        Step(3);
        Assert.Equal(3f, Pace(bike), 2);
        Assert.Equal(1f, Pace(car), 2);
        Assert.Equal(24f / 30, fill.fillAmount, 4);
        Assert.True(canvas.enabled);
        Play.Key(KeyCode.U);
        Assert.False(canvas.enabled);
        Shoot(bike, 6, 1);
        Step(5);
        Assert.Equal(3f, Pace(bike), 2);
        Assert.Equal(18f / 30, fill.fillAmount, 4);
        Assert.False(canvas.enabled);
        // Three seconds after the first hit both are back to their speed.
        Until(() => Time.time > hit + 2.8f, 200);
        Assert.Equal(3f, Pace(bike), 2);
        Until(() => Time.time > hit + 3.1f, 20);
        Assert.Equal(5f, Pace(bike), 2);
        Assert.Equal(2f, Pace(car), 2);

        // Barbed wire keeps 40% of the speed while inside, and gives it back three seconds after.
        Assert.True(Until(() => man.speed < 3, 800));
        Assert.Equal(3 * Level.BarbwirePrefab.slowPerc, Pace(man), 2);
        Assert.True(Until(() => man.transform.position.z > -68.4f, 300));
        float left = Time.time;
        Until(() => Time.time > left + 2.7f, 200);
        Assert.Equal(3 * Level.BarbwirePrefab.slowPerc, Pace(man), 2);
        Until(() => Time.time > left + 3.2f, 20);
        Assert.Equal(3f, Pace(man), 2);
    }

    [Fact]
    public void BazookaAndArmouredFireAMagazinePerDefenderReloadOnTheMoveAndRocketsHurtInBands()
    {
        Start();
        Level.Money.money = 1000;
        var a = Place(4, new Vector3(12, 0, -30));
        var a2 = Place(4, new Vector3(12, 0, -26));
        var b = Place(4, new Vector3(12, 0, 10));
        var c = Place(4, new Vector3(-12, 0, -30));
        var d = Place(4, new Vector3(-12, 0, 10));
        var baz = Spawn(Level.EnemyBazookaPrefab, 24);
        var car = Spawn(Level.EnemyArmoredPrefab, 8);
        int bazFull = baz.GetComponent<BazookaController>().magazineCapacity;
        int carFull = car.GetComponent<ArmoredController>().magazineCapacity;
        bool bazEmptied = false, bazReloaded = false, carEmptied = false, carReloaded = false;
        Assert.True(Run(() => b.health < b.maxHealth && d.health < d.maxHealth, () =>
        {
            bazEmptied |= baz.target == a.transform && baz.Magazine() == 0;
            carEmptied |= car.target == c.transform && car.Magazine() == 0;
            if (baz.target == b.transform && !bazReloaded) bazReloaded = bazEmptied && a.TargetMe() == null && baz.Magazine() == bazFull;
            if (car.target == d.transform && !carReloaded) carReloaded = carEmptied && c.TargetMe() == null && car.Magazine() == carFull;
        }, 4000));
        Assert.True(bazReloaded && carReloaded);
        Assert.True(c.health < c.maxHealth);
        // The rocket burst at tent A, which took more than tent A2, 4 further on: the third band.
        Assert.Equal(a2.maxHealth - baz.damage / 3, a2.health, 3);
        Assert.True(a.health < a2.health);
    }
}
