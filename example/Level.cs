/*
 * Builds the Battle scene from code each time it loads. A sceneLoaded handler runs four stages
 * inside Host.Load: world geometry and lanes, then prefab objects, then canvases with the managers
 * wired to them, then the shell pool. Each stage stores what it makes in static fields, and later
 * stages hand those fields to components, so the stages must run in this order. Button listeners
 * are lambdas that read the static fields when clicked, not when built, so a button can refer to
 * Core or Dialogue before that field is assigned. Small helpers such as Go, Btn, Box, Ball and
 * Body keep each object's setup to one call.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the battle level in code as its scene and prefabs hold it: the objects the scripts find by
/// tag, the children they index, the fields the scene sets, and the prefabs they instantiate. Art
/// (sprites, clips, meshes) is blank. MouseController reads the loadout from PlayerPrefs when it
/// wakes; Build saves DefaultUnits and DefaultUpgrades when none is saved.
///
/// Build loads the scene "Battle" (build index 1, after "MainMenu"), which clears the scene first;
/// loading it again (Core.ReloadLevel) builds it again. The static fields below point to the objects
/// of the last build. Register registers both scenes; each is built when it loads (Menu.Build starts
/// at the menu).
///
/// Layout: the road runs along z from the enemies' side (z -90) to the base (Core at z 50); its 32
/// lanes Path1..Path32 lie 0.5 apart across it (x -7.75 .. 7.75). Lanes 29-32 run on the bicycle
/// strip (x 6..8), the rest on the EnemyPath strip (x -8..6). Both strips stand 0.5 above the ground
/// (tagged CanPlaceOn, top at y 0), so a unit placed closer than 0.6 to the road overlaps it.
/// Range triggers sit on the Ignore Raycast layer, so rays cast from inside them pass through.
/// </summary>
public static class Level
{
    /// <summary>
    /// Build passes this name to LoadScene, OnSceneLoaded filters on it and Register passes it to
    /// SetBuildScenes, so one edit renames the scene in all three places.
    /// </summary>
    public const string SceneName = "Battle";
    /// <summary>
    /// Masks are built as 1 &lt;&lt; layer: GroundLayer 8 gives 256, BlockLayer 10 gives 1024, and
    /// Ground plus Unit gives 256 + 512 = 768. Layer 2 is Unity's built-in Ignore Raycast layer.
    /// </summary>
    public const int IgnoreRaycastLayer = 2, GroundLayer = 8, UnitLayer = 9, BlockLayer = 10;
    /// <summary>
    /// StartMoney seeds MoneySystem.money; BaseHealth sets both Core.coreHealth and Core.maxHealth,
    /// so the base starts at full health.
    /// </summary>
    public const int StartMoney = 600, BaseHealth = 100;

    // Scene objects
    public static Core Core;
    /// <summary>
    /// Every field in this group is reassigned by each build. Between loads they still refer to the
    /// previous build's objects.
    /// </summary>
    public static MoneySystem Money;
    public static MouseController Mouse;
    public static UpgradesManager Upgrades;
    public static WaveSpawner Spawner;
    public static DialogueManager Dialogue;
    public static TutorialManager Tutorial;
    public static CanvasManager CanvasManager;
    public static ObjectPooler Pooler;
    public static Button DialogueNext, TutorialNext;
    /// <summary>
    /// AbilityButtons has five entries, one per ability. BarbwireSlots has four, one per wire
    /// position. TabButtons has three, one per tab.
    /// </summary>
    public static Button[] AbilityButtons, BarbwireSlots, TabButtons;
    public static Transform Canvas, CanvasWorld, CameraRig;
    public static Camera Camera;
    public static Options Options;
    public static Canvas OptionsCanvas;
    public static GameObject Ground, Road, BicycleRoad, Win, PauseMenu, RestartButton, HoverUI;
    /// <summary>
    /// Holds the 32 lane roots. Index i is named and tagged "Path" + (i + 1), and the same array
    /// becomes the WaveSpawner's spawn points.
    /// </summary>
    public static Transform[] Paths;

    // Prefabs (assets outside the scene). Defenders in allUnits order: the saved "SelectedUnits"
    // indices point into Units.
    public static Unit M1Prefab, BazookaPrefab, SniperPrefab, MGPrefab, BicyclePrefab, MedicPrefab, ArmoredPrefab, M1ParaPrefab;
    /// <summary>
    /// Holds the seven selectable defenders in UnitNames order. The paratrooper is left out, so it
    /// can't be picked in the loadout and reaches the field only through LandingUnitPrefab.
    /// </summary>
    public static Unit[] Units;
    public static MedicSoldierController MedicSoldierPrefab;
    /// <summary>
    /// Holds the enemy prefabs the waves list. The paratrooper among them is deployed by
    /// LandingPlanePrefab, not by the waves.
    /// </summary>
    public static EnemyUnit EnemyM1Prefab, EnemyBazookaPrefab, EnemyArmoredPrefab, EnemyBicyclePrefab, EnemyM1ParaPrefab;
    public static LandingPlane LandingPlanePrefab;
    public static LandingUnit LandingUnitPrefab;
    public static BomberPlane BomberPlanePrefab;
    public static TsarPlane TsarPlanePrefab;
    public static Bomb BombPrefab;
    public static TsarBomb TsarBombPrefab;
    public static Mine MinePrefab;
    public static Barbwire BarbwirePrefab;
    public static Rigidbody GrenadePrefab;
    /// <summary>
    /// ShellPrefab removes itself after 2 seconds through destroyMe. PooledShellPrefab has no
    /// timer, because the ObjectPooler keeps and reuses its copies.
    /// </summary>
    public static Shell ShellPrefab, PooledShellPrefab;
    public static M1Bullet M1BulletPrefab;
    public static MGBullet MGBulletPrefab;
    public static SniperBullet SniperBulletPrefab;
    public static USBazBullet USBazBulletPrefab;
    public static UnitArmordBullet UnitArmordBulletPrefab;
    public static EnemyM1Bullet EnemyM1BulletPrefab;
    public static GRBazBullet GRBazBulletPrefab;
    public static EnemyArmoredBullet EnemyArmoredBulletPrefab;
    /// <summary>Upgrades by tier and index: UpgradePrefabs[1][0] is "Upgrade_T2_I0", saved as "20".</summary>
    public static Upgrade[][] UpgradePrefabs;
    /// <summary>
    /// A separate Avtivable Upgrade handed to UpgradesManager.activeUpgrade. It is not one of the
    /// seventeen entries in UpgradePrefabs.
    /// </summary>
    public static Upgrade ActiveUpgradePrefab;
    /// <summary>
    /// Each effect prefab here carries a destroyMe timer set in BuildPrefabs, for example 0.2
    /// seconds for MuzzleFlash and 3 seconds for WaveUI.
    /// </summary>
    public static GameObject MuzzleFlash, Blood, Explosion, HealEffect, UpgradeEffect, AwardText, WaveUI;
    /// <summary>
    /// The AudioSource prefab that every sound-playing bullet, bomb and controller receives as
    /// audioSourcePrefab. Its object lives 2 seconds.
    /// </summary>
    public static AudioSource AudioPrefab;
    /// <summary>The audio mixers: assets that both scenes' scripts share.</summary>
    public static readonly AudioMixer MasterMixer = new AudioMixer(), MusicMixer = new AudioMixer();

    /// <summary>The defenders' names, in Units order; the menu's choices show them too.</summary>
    public static readonly string[] UnitNames = { "Rifleman", "Bazooka", "Sniper", "Machine gunner", "Bicycle bomber", "Medic tent", "Armoured car" };
    /// <summary>The upgrades' titles by tier and index, as UpgradePrefabs holds them; the menu's choices show them too.</summary>
    public static readonly string[][] UpgradeTitles =
    {
        new[] { "Grenade", "Field rations", "Medical drop", "Time to prepare", "Marksmanship" },
        new[] { "Double magazine", "Wide blast", "Reinforced bicycle", "Trained medics", "Spare parts", "Bipods", "Slowing rounds" },
        new[] { "Concussion rockets", "Field hospital", "Rapid fire", "Scopes", "War bonds" },
    };

    /// <summary>The loadout Build saves when none is saved: rifleman, machine gunner, sniper,
    /// bazooka, medic tent; grenade, double magazine, wide blast, rapid fire, war bonds.</summary>
    public const string DefaultUnits = "0,3,2,1,5,", DefaultUpgrades = "10,20,21,32,34,";

    /// <summary>
    /// Seeds PlayerPrefs before loading the scene, so MouseController finds a loadout when it
    /// wakes. A loadout that is already saved is never overwritten.
    /// </summary>
    public static void Build()
    {
        // Each key is checked on its own. A save holding units but no upgrades gets only
        // DefaultUpgrades, and its units are kept.
        if (!PlayerPrefs.HasKey("SelectedUnits")) PlayerPrefs.SetString("SelectedUnits", DefaultUnits);
        if (!PlayerPrefs.HasKey("SelectedUpgrades")) PlayerPrefs.SetString("SelectedUpgrades", DefaultUpgrades);
        // Must run before LoadScene, so OnSceneLoaded is subscribed by the time sceneLoaded fires
        // for the new scene.
        Register();
        SceneManager.LoadScene(SceneName);
    }

    /// <summary>Registers the scenes by build index, each built through sceneLoaded when it loads.</summary>
    public static void Register()
    {
        // Removing before adding keeps exactly one subscription however often Register runs.
        // Removing a handler that isn't subscribed does nothing. Without the removal, every call
        // to Build would add another handler, and one load would build the level twice.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Same single-subscription rule for the menu's handler. Both handlers receive every scene
        // load and each filters by its own scene name.
        SceneManager.sceneLoaded -= Menu.OnSceneLoaded;
        SceneManager.sceneLoaded += Menu.OnSceneLoaded;
        // The order of arguments gives the build indices: the menu scene first, then Battle.
        SceneManager.SetBuildScenes(Menu.SceneName, SceneName);
    }

    /// <summary>
    /// sceneLoaded fires for every scene, whichever mode it was loaded in. Only the Battle scene is
    /// built here, and the mode argument is ignored.
    /// </summary>
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != SceneName) return;
        // Inside Host.Load the scripts wake only once everything is built and set, as in a scene.
        Host.Load(() =>
        {
            // Created first so that the UI buttons built later have an EventSystem to receive
            // pointer input.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // BuildPrefabs reads nothing from the world, but BuildCanvases reads Paths, CameraRig
            // and Camera, and the prefab fields, so these calls keep this order.
            BuildWorld();
            BuildPrefabs();
            BuildCanvases();
            BuildManagers();
        });
    }

    // ---------------------------------------------------------------- world

    static void BuildWorld()
    {
        // The rig stands at z -20. The camera below it is placed in the rig's local space: local
        // (0, 60, -40) puts it at world (0, 60, -60), looking down the road at (0, 0, 10).
        CameraRig = Go("CameraRig", null, new Vector3(0, 0, -20)).transform;
        // CameraManager must sit on the rig object, because BuildCanvases fetches it with
        // CameraRig.GetComponent and passes it to OptionsScreen.
        CameraRig.gameObject.AddComponent<KeyboardInputManager>();
        CameraRig.gameObject.AddComponent<CameraManager>();
        var cam = Go("Main Camera", CameraRig, new Vector3(0, 60, -40), "MainCamera");
        Camera = cam.AddComponent<Camera>();
        // OptionsScreen later takes the PostProcessLayer and the StressReceiver from this camera
        // with GetComponent, so both must stay on it.
        cam.AddComponent<PostProcessLayer>();
        cam.AddComponent<StressReceiver>();
        Camera.fieldOfView = 60;
        cam.transform.LookAt(new Vector3(0, 0, 10));

        // Centre y -0.5 and height 1 put the ground's top at y 0. It spans 300 by 300 and sits on
        // GroundLayer, which is what the ground masks of Mouse, Core and Upgrades hit.
        Ground = Go("Ground", null, new Vector3(0, -0.5f, 0), "CanPlaceOn", GroundLayer);
        Box(Ground, Vector3.zero, new Vector3(300, 1, 300), false);
        Ground.AddComponent<MeshRenderer>();
        // Centre (-1, 0, -22.5) and size 14 by 1 by 135 span x -8 to 6, y -0.5 to 0.5 and z -90 to
        // 45. Its top is 0.5 above the ground.
        Road = Go("Road", null, new Vector3(-1, 0, -22.5f), "EnemyPath", GroundLayer);
        Box(Road, Vector3.zero, new Vector3(14, 1, 135), false);
        Road.AddComponent<MeshRenderer>();
        // Centre x 7 and width 2 span x 6 to 8, the strip beside the main road, with the same
        // length and height as the main road.
        BicycleRoad = Go("BicycleRoad", null, new Vector3(7, 0, -22.5f), "EnemyPathBicycle", GroundLayer);
        Box(BicycleRoad, Vector3.zero, new Vector3(2, 1, 135), false);
        BicycleRoad.AddComponent<MeshRenderer>().enabled = false; // shown only while a bicycle is carried

        // Lane i: its root (index 0 of GetComponentsInChildren) is the spawn point, then ten points up
        // the road. After point 10 an enemy heads for the Core; the eleventh point, at the base, only
        // makes the lane long enough that it reaches the Core before it counts as at the lane's end
        // and fires at the base.
        Paths = new Transform[32];
        // Each lane sits at x = -7.75 + 0.5i. Lane 1 (i 0) is at -7.75, lane 29 (i 28) is at 6.25
        // on the bicycle strip, and lane 32 (i 31) is at 7.75.
        for (int i = 0; i < 32; i++)
        {
            float x = -7.75f + 0.5f * i;
            // The root sits on the road's top (y 0.5) at its far end (z -90), where WaveSpawner
            // spawns enemies.
            Paths[i] = Go("Path" + (i + 1), null, new Vector3(x, 0.5f, -90), "Path" + (i + 1)).transform;
            for (int k = 1; k <= 10; k++)
                Go("Point" + k, Paths[i], new Vector3(0, 0, 13 * k));
            // The position is set after parenting and in world space, so Point11 lies at x 0 for
            // every lane. All 32 lanes meet at the Core's position (0, 0.5, 50).
            Go("Point11", Paths[i]).transform.position = new Vector3(0, 0.5f, 50);
        }

        // Both markers are found by their tags. They stand 40 up, beyond both ends of the road: z
        // -130 before the spawn end (-90) and z 160 past the base (50).
        Go("LandingProjector", null, new Vector3(0, 40, -130), "LandingProjector");
        Go("LandingEnd", null, new Vector3(0, 40, 160), "LandingEnd");
    }

    // ---------------------------------------------------------------- prefabs

    static void BuildPrefabs()
    {
        // Effect makes a prefab that destroys itself after the given time: 0.2 seconds for the
        // flash, and 1.5 seconds for blood and explosions.
        MuzzleFlash = Effect("MuzzleFlash", 0.2f);
        Blood = Effect("BloodImpact", 1.5f);
        Explosion = Effect("Explosion", 1.5f);
        HealEffect = Effect("HealEffect", 1f);
        UpgradeEffect = Effect("UpgradeEffect", 1f);
        AwardText = Effect("AwardText", 1f);
        // AwardText and WaveUI get their Text children here. The WaveUI Number child starts with
        // no text.
        Go<Text>("Text", AwardText.transform).text = "+$";
        WaveUI = Effect("WaveUI", 3f);
        Go<Text>("Label", WaveUI.transform).text = "Wave";
        Go<Text>("Number", WaveUI.transform);
        var audio = Effect("AudioSource", 2f);
        // The AudioSource is added to the Effect object, so every spawned audio source disappears
        // 2 seconds after it appears.
        AudioPrefab = audio.AddComponent<AudioSource>();

        // The casing gets a rigidbody with gravity but no collider, so it falls without hitting
        // anything and is removed by destroyMe.
        var shell = Host.Prefab("Shell");
        Body(shell, false, true);
        shell.AddComponent<destroyMe>().deathtimer = 2f;
        ShellPrefab = shell.AddComponent<Shell>();
        // The pool's casing, reused rather than destroyed, so it has no destroyMe.
        var pooledShell = Host.Prefab("PooledShell");
        // Same body as Shell, but without destroyMe. It lives until the pool takes it back.
        Body(pooledShell, false, true);
        PooledShellPrefab = pooledShell.AddComponent<Shell>();

        // Bullet gives each projectile a rigidbody without gravity and a 0.3 trigger sphere. The
        // force values rise with weapon weight: 5 for rifles and MG, 8 for armoured cars, 10 for
        // the sniper, 20 for bazookas.
        M1BulletPrefab = Bullet<M1Bullet>("M1Bullet"); M1BulletPrefab.bloodImpact = Blood; M1BulletPrefab.force = 5;
        MGBulletPrefab = Bullet<MGBullet>("MGBullet"); MGBulletPrefab.bloodImpact = Blood; MGBulletPrefab.force = 5;
        SniperBulletPrefab = Bullet<SniperBullet>("SniperBullet"); SniperBulletPrefab.bloodImpact = Blood; SniperBulletPrefab.force = 10;
        UnitArmordBulletPrefab = Bullet<UnitArmordBullet>("UnitArmordBullet"); UnitArmordBulletPrefab.bloodImpact = Blood; UnitArmordBulletPrefab.force = 8;
        // Bazooka rounds set no bloodImpact. Instead they carry a damageRadius of 6 and the
        // Explosion effect.
        USBazBulletPrefab = Bullet<USBazBullet>("USBazBullet");
        USBazBulletPrefab.damageRadius = 6; USBazBulletPrefab.force = 20; USBazBulletPrefab.explosion = Explosion;
        USBazBulletPrefab.explosionsAudio = Sounds(); USBazBulletPrefab.audioSourcePrefab = AudioPrefab;
        EnemyM1BulletPrefab = Bullet<EnemyM1Bullet>("EnemyM1Bullet"); EnemyM1BulletPrefab.bloodImpact = Blood; EnemyM1BulletPrefab.force = 5;
        EnemyArmoredBulletPrefab = Bullet<EnemyArmoredBullet>("EnemyArmoredBullet"); EnemyArmoredBulletPrefab.bloodImpact = Blood; EnemyArmoredBulletPrefab.force = 8;
        GRBazBulletPrefab = Bullet<GRBazBullet>("GRBazBullet");
        GRBazBulletPrefab.damageRadius = 6; GRBazBulletPrefab.force = 20; GRBazBulletPrefab.explosion = Explosion;
        // The German bazooka round fills shooting, while the US round fills explosionsAudio; each
        // type has its own field. Each call to Sounds gives them separate arrays of two clips.
        GRBazBulletPrefab.shooting = Sounds(); GRBazBulletPrefab.audioSourcePrefab = AudioPrefab;

        // Body returns the grenade's Rigidbody, and that Rigidbody becomes GrenadePrefab, the type
        // M1Controller.grenade takes. Its sphere is solid rather than a trigger, so it lands and
        // rolls.
        var grenade = Host.Prefab("Grenade");
        GrenadePrefab = Body(grenade, false, true);
        Ball(grenade, 0.2f, false);
        var g = grenade.AddComponent<Grenade>(); g.damage = 40; g.force = 10; g.radious = 6; g.effect = Explosion;

        // Bombs use a trigger sphere of radius 0.4. By comparison, the bomb does 80 damage over 7,
        // the Tsar bomb 300 over 30, and the mine 120 over 6.
        var bomb = Host.Prefab("Bomb");
        Body(bomb, false, true); Ball(bomb, 0.4f, true);
        BombPrefab = bomb.AddComponent<Bomb>();
        BombPrefab.damage = 80; BombPrefab.force = 30; BombPrefab.radious = 7; BombPrefab.effect = Explosion;
        BombPrefab.explosionsAudio = Sounds(); BombPrefab.audioSourcePrefab = AudioPrefab;
        var tsarBomb = Host.Prefab("TsarBomb");
        Body(tsarBomb, false, true); Ball(tsarBomb, 1f, true);
        TsarBombPrefab = tsarBomb.AddComponent<TsarBomb>();
        TsarBombPrefab.damage = 300; TsarBombPrefab.force = 50; TsarBombPrefab.radious = 30; TsarBombPrefab.effect = Explosion;
        // The mine has no rigidbody, only a trigger sphere of radius 1, so it stays where it is
        // placed.
        var mine = Host.Prefab("Mine");
        mine.AddComponent<MeshRenderer>(); Ball(mine, 1f, true);
        MinePrefab = mine.AddComponent<Mine>();
        MinePrefab.damage = 120; MinePrefab.force = 30; MinePrefab.radious = 6; MinePrefab.effect = Explosion;
        var wire = Host.Prefab("Barbwire");
        // The trigger box is 16 wide, as wide as both strips together (x -8 to 8). Centre y 1 and
        // height 2 span 0 to 2 above the wire's origin.
        wire.AddComponent<MeshRenderer>(); Box(wire, new Vector3(0, 1, 0), new Vector3(16, 2, 2), true);
        BarbwirePrefab = wire.AddComponent<Barbwire>();
        BarbwirePrefab.slowPerc = 0.4f;

        // Defenders. The range trigger is the last child and starts inactive (SetPlaced turns it on);
        // the range image is moved under the world canvas by Unit.Start.
        Transform b, s;
        // Defender takes price, health and range in that order, here 100, 100 and 15. The out
        // arguments b and s receive that unit's projectors and are reused for each unit in turn.
        M1Prefab = Defender(UnitNames[0], "M1", 100, 100, 15, out b, out s);
        M1Prefab.damage = 10; M1Prefab.bulletSpeed = 40; M1Prefab.fireRate = 1f;
        M1(M1Prefab, b, s);
        // The paratrooper gets the rifleman's "M1" type, stats and controller. para: true adds a
        // Parachute child, hides the range image and leaves out PlaceableBuilding, because it is
        // dropped rather than placed.
        M1ParaPrefab = Defender("Paratrooper", "M1", 100, 100, 15, out b, out s, para: true);
        M1ParaPrefab.damage = 10; M1ParaPrefab.bulletSpeed = 40; M1ParaPrefab.fireRate = 1f;
        M1(M1ParaPrefab, b, s);

        BazookaPrefab = Defender(UnitNames[1], "Bazooka", 200, 100, 15, out b, out s);
        BazookaPrefab.damage = 60; BazookaPrefab.bulletSpeed = 25; BazookaPrefab.fireRate = 3f;
        var baz = BazookaPrefab.gameObject.AddComponent<UnitBazController>();
        // shellProjector is null because a bazooka ejects no casing. One round per magazine with a
        // 3-second reload means it fires once per reload.
        baz.bullet = USBazBulletPrefab; baz.shell = ShellPrefab; baz.bulletProjector = b; baz.shellProjector = null;
        baz.magazineCapacity = 1; baz.relaodingDelay = 3; baz.sound = new AudioClip();

        // At 25 the sniper has the longest range. Its blockLayerMask is 1 << 10 = 1024, the
        // BlockLayer.
        SniperPrefab = Defender(UnitNames[2], "Sniper", 250, 80, 25, out b, out s);
        SniperPrefab.damage = 60; SniperPrefab.bulletSpeed = 40; SniperPrefab.fireRate = 2.5f;
        var sn = SniperPrefab.gameObject.AddComponent<SniperController>();
        sn.bullet = SniperBulletPrefab; sn.shell = ShellPrefab; sn.muzzleFlash = MuzzleFlash; sn.bulletProjector = b; sn.shellProjector = s;
        sn.magazineCapacity = 5; sn.relaodingDelay = 3; sn.waitAnimationToShoot = 0.1f;
        sn.shooting = Sounds(); sn.reloading = Sounds(); sn.audioSourcePrefab = AudioPrefab; sn.blockLayerMask = 1 << BlockLayer;

        // gun: true adds a Gun child 1.5 up and puts the projectors under it at height 0. That
        // keeps them at the same world height as the other units, but lets the MG turn the gun
        // alone.
        MGPrefab = Defender(UnitNames[3], "MG", 300, 150, 18, out b, out s, gun: true);
        MGPrefab.damage = 6; MGPrefab.bulletSpeed = 40; MGPrefab.fireRate = 0.5f;
        var mg = MGPrefab.gameObject.AddComponent<MGController>();
        mg.bullet = MGBulletPrefab; mg.shell = ShellPrefab; mg.muzzleFlash = MuzzleFlash; mg.bulletProjector = b; mg.shellProjector = s;
        // The MG has the deepest magazine (30) and the longest reload (4 seconds), and it slows
        // what it hits by slowingPercentage 0.2.
        mg.magazineCapacity = 30; mg.relaodingDelay = 4; mg.waitAnimationToShoot = 0.1f; mg.slowingPercentage = 0.2f;
        mg.shooting = Sounds(); mg.reloading = Sounds(); mg.audioSourcePrefab = AudioPrefab; mg.blockLayerMask = 1 << BlockLayer;

        // The bicycle has no gun, so its Unit keeps default damage and fire rate. Its harm comes
        // from the controller's explosion: 80 damage over radius 6, at speed 4.
        BicyclePrefab = Defender(UnitNames[4], "Bicycle", 150, 50, 10, out b, out s);
        var bike = BicyclePrefab.gameObject.AddComponent<UnitBicycleController>();
        bike.radious = 6; bike.damage = 80; bike.force = 30; bike.speed = 4; bike.explosion = Explosion;
        bike.explosionsAudio = Sounds(); bike.audioSourcePrefab = AudioPrefab;

        // The medic soldier is a prefab of its own, which the tent instantiates. Its layerMask
        // limits it to GroundLayer.
        var medic = Host.Prefab("Medic");
        medic.AddComponent<Animator>();
        Go("Model", medic.transform).AddComponent<MeshRenderer>();
        MedicSoldierPrefab = medic.AddComponent<MedicSoldierController>();
        MedicSoldierPrefab.speed = 4; MedicSoldierPrefab.healRate = 1.5f; MedicSoldierPrefab.layerMask = 1 << GroundLayer;
        MedicPrefab = Defender(UnitNames[5], "Medic", 200, 200, 12, out b, out s);
        var tent = MedicPrefab.gameObject.AddComponent<MedicTentController>();
        // GetComponent finds the SphereCollider even though the Range object is inactive, so the
        // tent shares the unit's range sphere of radius 12.
        tent.medicSoldier = MedicSoldierPrefab; tent.range = MedicPrefab.rangeObject.GetComponent<SphereCollider>(); tent.searchRate = 0.2f;

        // The armoured car is the dearest unit at 500, with the most health at 400 and range 18.
        ArmoredPrefab = Defender(UnitNames[6], "Armored", 500, 400, 18, out b, out s);
        ArmoredPrefab.damage = 15; ArmoredPrefab.bulletSpeed = 40; ArmoredPrefab.fireRate = 0.5f;
        var arm = ArmoredPrefab.gameObject.AddComponent<UnitArmordController>();
        arm.bullet = UnitArmordBulletPrefab; arm.shell = ShellPrefab; arm.muzzleFlash = MuzzleFlash; arm.bulletProjector = b; arm.shellProjector = s;
        arm.magazineCapacity = 20; arm.relaodingDelay = 3; arm.shooting = Sounds(); arm.reloading = Sounds(); arm.audioSourcePrefab = AudioPrefab;

        // The order must match UnitNames and the saved "SelectedUnits" indices. For example "3" in
        // DefaultUnits picks MGPrefab.
        Units = new[] { M1Prefab, BazookaPrefab, SniperPrefab, MGPrefab, BicyclePrefab, MedicPrefab, ArmoredPrefab };

        // Enemies. Children end with dust, health bar and range trigger (disabled until SetPlaced),
        // as the controllers index them from the end.
        EnemyM1ParaPrefab = Enemy("EnemyParatrooper", 3, 40, 4, 30, 10, 10, out b, out s, para: true);
        EnemyM1(EnemyM1ParaPrefab, b, s);
        var plane = Host.Prefab("LandingPlane");
        Go("Model", plane.transform).AddComponent<MeshRenderer>();
        LandingPlanePrefab = plane.AddComponent<LandingPlane>();
        // The landing plane carries the enemy paratrooper prefab. LandingUnitPrefab carries the
        // friendly one.
        LandingPlanePrefab.units = new[] { EnemyM1ParaPrefab.gameObject }; LandingPlanePrefab.speed = 12;

        EnemyM1Prefab = Enemy("EnemyRifleman", 3, 40, 4, 30, 10, 10, out b, out s);
        EnemyM1(EnemyM1Prefab, b, s);
        // The enemy bazooka is slower (2.5) and hits hard (40 per round). It fires every 4 seconds
        // from a one-round magazine and pays 20 when killed.
        EnemyBazookaPrefab = Enemy("EnemyBazooka", 2.5f, 60, 40, 20, 12, 20, out b, out s);
        var ebaz = EnemyBazookaPrefab.gameObject.AddComponent<BazookaController>();
        ebaz.bullet = GRBazBulletPrefab; ebaz.shell = ShellPrefab; ebaz.bulletProjector = b; ebaz.shellProjector = null;
        ebaz.fireRate = 4; ebaz.relaodingDelay = 3; ebaz.magazineCapacity = 1; ebaz.sound = new AudioClip();
        // The enemy armoured car has 250 health, is the slowest enemy at speed 2, and pays 50.
        EnemyArmoredPrefab = Enemy("EnemyArmoured", 2, 250, 8, 35, 12, 50, out b, out s);
        var earm = EnemyArmoredPrefab.gameObject.AddComponent<ArmoredController>();
        earm.bullet = EnemyArmoredBulletPrefab; earm.shell = ShellPrefab; earm.muzzleFlash = MuzzleFlash; earm.bulletProjector = b; earm.shellProjector = s;
        earm.fireRate = 0.6f; earm.relaodingDelay = 3; earm.magazineCapacity = 15;
        earm.shooting = Sounds(); earm.reloading = Sounds(); earm.audioSourcePrefab = AudioPrefab;
        // damage and bulletSpeed are 0 because the enemy bicycle doesn't shoot. Its controller
        // explodes for 50 over radius 6, and at speed 5 it is the fastest enemy.
        EnemyBicyclePrefab = Enemy("EnemyBicycle", 5, 30, 0, 0, 3, 15, out b, out s);
        var ebike = EnemyBicyclePrefab.gameObject.AddComponent<BicycleController>();
        ebike.radious = 6; ebike.damage = 50; ebike.force = 30; ebike.explosion = Explosion;
        ebike.explosionsAudio = Sounds(); ebike.audioSourcePrefab = AudioPrefab;

        // The friendly air drop, given to Core.lp. It carries M1ParaPrefab.
        var landing = Host.Prefab("LandingUnit");
        Go("Model", landing.transform).AddComponent<MeshRenderer>();
        LandingUnitPrefab = landing.AddComponent<LandingUnit>();
        LandingUnitPrefab.units = new[] { M1ParaPrefab.gameObject }; LandingUnitPrefab.speed = 15;
        // Both bomber types carry one bomb prefab each. The Tsar plane flies slower (12) than the
        // bomber (15).
        var bomber = Host.Prefab("BomberPlane");
        Go("Model", bomber.transform).AddComponent<MeshRenderer>();
        BomberPlanePrefab = bomber.AddComponent<BomberPlane>();
        BomberPlanePrefab.bomb = BombPrefab; BomberPlanePrefab.speed = 15;
        var tsar = Host.Prefab("TsarPlane");
        Go("Model", tsar.transform).AddComponent<MeshRenderer>();
        TsarPlanePrefab = tsar.AddComponent<TsarPlane>();
        TsarPlanePrefab.bomb = TsarBombPrefab; TsarPlanePrefab.speed = 12;

        // Upgrades: the object name "Upgrade_T<tier>_I<index>" gives the key the units read in
        // upgradesDic; the Upgrade's own name field is its title in UpgradeTitles, which the hover
        // panel shows. No script reads T1I1, T2I4, T2I5 or T3I3: those four only keep the indices in line.
        UpgradePrefabs = new[]
        {
            new[] { Up(1, 0, UpgradeType.Passive, UpgradeTarget.M1, 150),
                    Up(1, 1, UpgradeType.Passive, UpgradeTarget.All, 100),
                    Up(1, 2, UpgradeType.Passive, UpgradeTarget.M1, 200),
                    Up(1, 3, UpgradeType.Passive, UpgradeTarget.Begin, 100),
                    Up(1, 4, UpgradeType.Passive, UpgradeTarget.M1, 150) },
            new[] { Up(2, 0, UpgradeType.Avtivable, UpgradeTarget.All, 100),
                    Up(2, 1, UpgradeType.Passive, UpgradeTarget.Bazooka, 250),
                    Up(2, 2, UpgradeType.Passive, UpgradeTarget.Bicycle, 150),
                    Up(2, 3, UpgradeType.Passive, UpgradeTarget.Medic, 200),
                    Up(2, 4, UpgradeType.Passive, UpgradeTarget.Armored, 150),
                    Up(2, 5, UpgradeType.Passive, UpgradeTarget.Mg, 150),
                    Up(2, 6, UpgradeType.Avtivable, UpgradeTarget.All, 120) },
            new[] { Up(3, 0, UpgradeType.Passive, UpgradeTarget.Bazooka, 250),
                    Up(3, 1, UpgradeType.Passive, UpgradeTarget.Medic, 200),
                    Up(3, 2, UpgradeType.Avtivable, UpgradeTarget.All, 150),
                    Up(3, 3, UpgradeType.Passive, UpgradeTarget.Sniper, 150),
                    Up(3, 4, UpgradeType.Passive, UpgradeTarget.Begin, 100) },
        };
        // Only the MeshRenderer and Upgrade type are set here. Tier, target and price are left at
        // their defaults.
        var carried = Host.Prefab("ActiveUpgrade");
        carried.AddComponent<MeshRenderer>();
        ActiveUpgradePrefab = carried.AddComponent<Upgrade>();
        ActiveUpgradePrefab.upgradeType = UpgradeType.Avtivable;
    }

    /// <summary>
    /// One setup shared by the rifleman and the paratrooper, so the two stay identical: 8 rounds, a
    /// 2-second reload and a grenade.
    /// </summary>
    static void M1(Unit u, Transform b, Transform s)
    {
        var c = u.gameObject.AddComponent<M1Controller>();
        c.bullet = M1BulletPrefab; c.shell = ShellPrefab; c.grenade = GrenadePrefab; c.muzzleFlash = MuzzleFlash;
        c.bulletProjector = b; c.shellProjector = s; c.magazineCapacity = 8; c.relaodingDelay = 2;
        c.shooting = Sounds(); c.reloading = Sounds(); c.audioSourcePrefab = AudioPrefab;
    }

    /// <summary>
    /// One setup shared by the enemy rifleman and paratrooper. Unlike defenders, whose fireRate
    /// lives on Unit, enemies set fireRate on the controller, here 1.2.
    /// </summary>
    static void EnemyM1(EnemyUnit e, Transform b, Transform s)
    {
        var c = e.gameObject.AddComponent<EnemyM1Controller>();
        c.bullet = EnemyM1BulletPrefab; c.shell = ShellPrefab; c.muzzleFlash = MuzzleFlash; c.bulletProjector = b; c.shellProjector = s;
        c.fireRate = 1.2f; c.relaodingDelay = 2; c.magazineCapacity = 6;
        c.shooting = Sounds(); c.reloading = Sounds(); c.audioSourcePrefab = AudioPrefab;
    }

    /// <summary>Children: Model, [Gun], BulletProjector, ShellProjector (under the Gun for the MG,
    /// which turns child 1), Healthbar (Canvas, Healthbar; Back, Fill), RangeImg, [Parachute], Range.</summary>
    static Unit Defender(string name, string type, int price, int health, float range,
        out Transform bullet, out Transform shell, bool gun = false, bool para = false)
    {
        // Host.Prefab provides the root. The children are added in the order the summary lists,
        // because scripts index them by position.
        var root = Host.Prefab(name);
        root.tag = "Unit";
        root.layer = UnitLayer;
        // A paratrooper's box clears its feet, where its landing ray starts; the others reach just
        // below them, so a bicycle touches the ground it may not stand on.
        Box(root, new Vector3(0, para ? 1.15f : 1f, 0), new Vector3(1.2f, 2.2f, 1.2f), true);
        // Centre 1 and height 2.2 make the box span y -0.1 to 2.1 from the feet; the paratrooper's
        // 1.15 gives 0.05 to 2.25. The body is kinematic without gravity, so physics forces never
        // move it.
        Body(root, true, false);
        root.AddComponent<Animator>();
        root.AddComponent<AudioSource>();
        var model = Go("Model", root.transform).AddComponent<MeshRenderer>();
        var holder = gun ? Go("Gun", root.transform, new Vector3(0, 1.5f, 0)).transform : root.transform;
        // With a gun the projectors sit at height 0 under a Gun that is 1.5 up; without one they
        // sit 1.5 up on the root. Either way they end up 1.5 above the feet.
        float h = gun ? 0 : 1.5f;
        bullet = Go("BulletProjector", holder, new Vector3(0, h, 0.8f)).transform;
        shell = Go("ShellProjector", holder, new Vector3(0.3f, h, 0.3f)).transform;
        // The Fill image, not the Healthbar component, becomes Unit.healthbar. Back only sits
        // behind it.
        var bar = Go("Healthbar", root.transform, new Vector3(0, 3, 0));
        bar.AddComponent<Canvas>();
        bar.AddComponent<Healthbar>();
        Go<Image>("Back", bar.transform);
        var fill = Go<Image>("Fill", bar.transform);
        var rangeImg = Go("RangeImg", root.transform);
        rangeImg.AddComponent<Image>();
        // The scale is twice the range, the diameter of the range sphere: 30 for the rifleman's
        // 15, and 50 for the sniper's 25.
        rangeImg.transform.localScale = Vector3.one * range * 2;
        var chute = para ? Go("Parachute", root.transform, new Vector3(0, 3, 0)) : null;
        // The Range object sits on the Ignore Raycast layer, so rays cast from inside the trigger
        // pass through it.
        var rangeObj = Go("Range", root.transform, Vector3.zero, null, IgnoreRaycastLayer);
        Ball(rangeObj, range, true);
        rangeObj.AddComponent<UnitRange>();
        rangeObj.SetActive(false);

        var u = root.AddComponent<Unit>();
        u.unitType = type; u.unitName = name; u.unitPrice = price; u.maxHealth = health;
        u.healthbar = fill; u.rangeImg = rangeImg.transform; u.rangeObject = rangeObj; u.parachuteGO = chute;
        // Every defender is pushed by forces (applyForce), uses the shared HealEffect and has
        // slowingSpeed 2.
        u.applyForce = true; u.healEffect = HealEffect; u.slowingSpeed = 2;
        // The paratrooper gets no PlaceableBuilding, so it can't be placed by hand; every other
        // defender gets one with its model renderer.
        if (para)
            rangeImg.SetActive(false);
        else
            root.AddComponent<PlaceableBuilding>().gm = new Renderer[] { model };
        return u;
    }

    /// <summary>Children: Model, BulletProjector, ShellProjector, [Parachute], Dust, Healthbar
    /// (Canvas, Healthbar; Back, Fill), Range. A paratrooper's collider waits for its landing.</summary>
    static EnemyUnit Enemy(string name, float speed, int health, float damage, int bulletSpeed, float range, int money,
        out Transform bullet, out Transform shell, bool para = false)
    {
        // Enemies stay on layer 0 and are told apart from defenders by the "EnemyUnit" tag.
        var root = Host.Prefab(name);
        root.tag = "EnemyUnit";
        // Taller than 2, as the defenders: the lane-change ray, 2 above the feet, meets an enemy ahead.
        Box(root, new Vector3(0, 1.1f, 0), new Vector3(1.2f, 2.2f, 1.2f), true).enabled = !para;
        // Centre 1.1 and height 2.2 span y 0 to 2.2, so a ray at height 2 runs inside the box. The
        // body is kinematic but uses gravity.
        Body(root, true, true);
        root.AddComponent<Animator>();
        root.AddComponent<AudioSource>();
        Go("Model", root.transform).AddComponent<MeshRenderer>();
        bullet = Go("BulletProjector", root.transform, new Vector3(0, 1.5f, 0.8f)).transform;
        shell = Go("ShellProjector", root.transform, new Vector3(0.3f, 1.5f, 0.3f)).transform;
        var chute = para ? Go("Parachute", root.transform, new Vector3(0, 3, 0)) : null;
        // Dust is placed after the projectors and any parachute, so it stays third from the end,
        // where the controllers count from.
        var dust = Go("Dust", root.transform);
        var bar = Go("Healthbar", root.transform, new Vector3(0, 3, 0));
        bar.AddComponent<Canvas>();
        var hb = bar.AddComponent<Healthbar>();
        Go<Image>("Back", bar.transform);
        Go<Image>("Fill", bar.transform);
        var rangeObj = Go("Range", root.transform, Vector3.zero, null, IgnoreRaycastLayer);
        // Only the collider is disabled, not the object, unlike the defenders, whose whole Range
        // object is inactive.
        Ball(rangeObj, range, true).enabled = false;
        rangeObj.AddComponent<EnemyRange>();

        var e = root.AddComponent<EnemyUnit>();
        e.speed = speed; e.maxHealth = health; e.damage = damage; e.bulletSpeed = bulletSpeed; e.moneyValue = money;
        // Every enemy keeps its body for 3 seconds after death (waitAfterDie) and shows AwardText
        // when it pays out.
        e.healthbar = hb; e.lp = LandingPlanePrefab; e.parachuteGO = chute; e.awardText = AwardText; e.waitAfterDie = 3; e.dust = dust;
        return e;
    }

    /// <summary>
    /// tier starts at 1, so the title is UpgradeTitles[tier - 1][index]. For example Up(2, 6, ...)
    /// makes "Upgrade_T2_I6" titled "Slowing rounds". An index past the title array throws
    /// IndexOutOfRangeException.
    /// </summary>
    static Upgrade Up(int tier, int index, UpgradeType type, UpgradeTarget target, int price)
    {
        var u = Host.Prefab("Upgrade_T" + tier + "_I" + index).AddComponent<Upgrade>();
        u.name = UpgradeTitles[tier - 1][index]; u.upgradeType = type; u.upgradeTarget = target; u.price = price;
        return u;
    }

    // ---------------------------------------------------------------- canvases

    static void BuildCanvases()
    {
        // Screen canvas. Core takes child 12 as the pause menu and child (count - 4) as the blinking
        // image, so the order below matters.
        var canvas = Go("Canvas", null, Vector3.zero, "Canvas");
        // Tagged "Canvas" so that scripts can find it by tag.
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        Canvas = canvas.transform;
        var moneyText = Go<Text>("Money", Canvas);                                      // 0
        var healthText = Go<Text>("Health", Canvas);                                    // 1
        var pointsText = Go<Text>("CommanderPoints", Canvas);                           // 2
        var speed = Go("Speed", Canvas);                                                // 3
        var timeText = Go<Text>("Time", speed.transform);
        // These lambdas read Core when clicked. Core is only assigned further down this method,
        // which works because nothing can click before the build ends.
        Btn(speed.transform, "Play", () => Core.StartGame());
        Btn(speed.transform, "SpeedUp", () => Core.SpeedUpTime(0.5f));

        // Tab adds a child of Canvas with a Header and Title, so each tab takes exactly one Canvas
        // child index.
        var soldiers = Tab("SoldiersTab", "Soldiers");                                  // 4
        var soldierButtons = new Button[5];
        var unitPoints = new Image[5];
        // The five slots stand for loadout positions, not Units indices: unitIndex i is the i-th
        // selected unit. The buttons get no listener here; MouseController receives them through
        // soldiersButtons.
        for (int i = 0; i < 5; i++)
        {
            var slot = Go("Slot" + i, soldiers);
            soldierButtons[i] = Btn(slot.transform, "Button", null);
            soldierButtons[i].gameObject.AddComponent<UnitHover>().unitIndex = i;
            Go<Image>("Picture", slot.transform);
            unitPoints[i] = GreenPoint(slot.transform);
        }
        var upgradesTab = Tab("UpgradesTab", "Upgrades");                               // 5
        var upgradeButtons = new Button[5];
        var upgradePoints = new Image[5];
        var upgradeCooldowns = new Image[5];
        // Upgrade slots work like soldier slots, plus a Cooldown image per slot that goes to
        // UpgradesManager.cooldownImages.
        for (int i = 0; i < 5; i++)
        {
            var slot = Go("Slot" + i, upgradesTab);
            upgradeButtons[i] = Btn(slot.transform, "Button", null);
            upgradeButtons[i].gameObject.AddComponent<UpgradeHover>().upgradeIndex = i;
            Go<Image>("Picture", slot.transform);
            upgradePoints[i] = GreenPoint(slot.transform);
            upgradeCooldowns[i] = Go<Image>("Cooldown", slot.transform);
        }
        // Abilities: 0 air drop, 1 mine, 2 bomber, 3 barbed wire, 4 Tsar, matching Core's cooldown
        // slots (the Tsar shares slot 0) and the prices below.
        var abilities = Tab("AbilitiesTab", "Abilities");                               // 6
        string[] abilityNames = { "Air drop", "Mine", "Air bomber", "Barbed wire", "Tsar bomb" };
        int[] prices = { 100, 75, 150, 50, 300 };
        // Each lambda passes its price from the same array that becomes Core.abilitiesPrices and
        // the hover prices. Changing prices[4] (300) therefore changes the Tsar's cost, hover and
        // check together.
        UnityAction[] calls = { () => Core.AirDrop(prices[0]), () => Core.Mine(prices[1]), () => Core.AirBomber(prices[2]),
                                () => Core.Barbwire(prices[3]), () => Core.Tsar(prices[4]) };
        AbilityButtons = new Button[5];
        var abilityPoints = new Image[5];
        // Only four cooldown images are stored. The Tsar slot's Cooldown object is still built but
        // left out, so Core.cooldownImages lines up with the four cooldownTimes.
        var abilityCooldowns = new Image[4];
        for (int i = 0; i < 5; i++)
        {
            var slot = Go("Slot" + i, abilities);
            AbilityButtons[i] = Btn(slot.transform, "Button", calls[i]);
            var hover = AbilityButtons[i].gameObject.AddComponent<AbilityHover>();
            hover.abilityName = abilityNames[i]; hover.abilityPrice = prices[i];
            Go<Image>("Picture", slot.transform);
            abilityPoints[i] = GreenPoint(slot.transform);
            var cd = Go<Image>("Cooldown", slot.transform);
            if (i < 4) abilityCooldowns[i] = cd;
        }

        var wave = Go("WavePanel", Canvas);                                             // 7
        Go<Text>("Waiting", wave.transform).text = "Next wave in";
        var waveText = Go<Text>("Countdown", wave.transform);
        var waveCount = Go<Text>("WaveCount", wave.transform);

        var dialogue = Go("Dialogue", Canvas);                                          // 8
        var dialogueAnim = dialogue.AddComponent<Animator>();
        var commanderImage = Go<Image>("Commander", dialogue.transform);
        var commanderName = Go<Text>("Name", dialogue.transform);
        var sentence = Go<Text>("Sentence", dialogue.transform);
        // DialogueNext is assigned only here; no shown code reads it.
        DialogueNext = Btn(dialogue.transform, "Continue", () => Dialogue.DisplayNextSentence());

        var over = Go("GameOver", Canvas);                                              // 9
        var gameOverText = Go<Text>("Text", over.transform);
        // The restart button starts hidden and is handed to Core.restartButton.
        RestartButton = Btn(over.transform, "Restart", () => Core.ReloadLevel()).gameObject;
        RestartButton.SetActive(false);

        Win = Go("Win", Canvas);                                                        // 10
        Go<Text>("Text", Win.transform).text = "Victory!";
        Btn(Win.transform, "Restart", () => Core.ReloadLevel());
        Win.SetActive(false);

        // Tagged "HoverUI". Its Text sits three levels down: Panel, then Frame, then Text.
        HoverUI = Go("HoverUI", Canvas, Vector3.zero, "HoverUI");                       // 11
        Go<Text>("Text", Go("Frame", Go("Panel", HoverUI.transform).transform).transform);

        PauseMenu = Go("PauseMenu", Canvas);                                            // 12
        Btn(PauseMenu.transform, "Resume", () => Core.ResumeGame());
        Btn(PauseMenu.transform, "Restart", () => Core.ReloadLevel());
        Btn(PauseMenu.transform, "Options", () => CanvasManager.OpenCanvas(OptionsCanvas));
        Btn(PauseMenu.transform, "Exit", () => Core.ExitApplication());
        PauseMenu.SetActive(false);

        // The Canvas ends with 17 children (0 to 16), and 17 - 4 = 13 is Blinking. Adding a child
        // after Tabs would make count - 4 point at Flash instead.
        Go<Image>("Blinking", Canvas).enabled = false;                                  // 13 = count - 4
        var flash = Go<Image>("Flash", Canvas);                                         // 14

        var tutorial = Go("Tutorial", Canvas);                                          // 15
        // The tutorial has its own Canvas component, the one TutorialManager.tutorialCanvas
        // receives.
        var tutorialCanvas = tutorial.AddComponent<Canvas>();
        var tutorialImage = Go("Image", tutorial.transform);
        tutorialImage.AddComponent<RectTransform>();
        var mainImage = tutorialImage.AddComponent<Image>();
        var next = Go("Next", tutorialImage.transform);
        next.AddComponent<RectTransform>();
        TutorialNext = Btn(next.transform, "Button", () => Tutorial.SetImage());
        // The manager is added after its Next button. The button's lambda reads Tutorial only when
        // clicked, so the order doesn't matter for it.
        Tutorial = tutorial.AddComponent<TutorialManager>();
        Tutorial.tutorialImages = Sprites(10); Tutorial.tutorialCanvas = tutorialCanvas; Tutorial.mainImage = mainImage;
        Tutorial.imagesPos = new Vector3[10];
        // The ten positions run left to right from x -300 to 240 in steps of 60, all at y 100.
        for (int i = 0; i < 10; i++) Tutorial.imagesPos[i] = new Vector3(-300 + 60 * i, 100, 0);

        var tabs = Go("Tabs", Canvas);                                                  // 16
        TabButtons = new Button[3];
        // t copies i because a C# for-loop variable is one variable for all iterations. Capturing
        // i directly would make every tab call ChangeTabs(3).
        for (int i = 0; i < 3; i++) { int t = i; TabButtons[i] = Btn(tabs.transform, "Tab" + i, () => Mouse.ChangeTabs(t)); }

        // World canvas: child 0 holds the barbed-wire slots, the air-drop marker and the bomber marker.
        var world = Go("CanvasWorld", null, Vector3.zero, "CanvasWorld");
        world.AddComponent<Canvas>();
        CanvasWorld = world.transform;
        var holder = Go("Abilities", CanvasWorld).transform;
        var slots = Go("BarbwireSlots", holder);
        BarbwireSlots = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            // v copies i for the same reason, so slot 2 calls InstantiateBarbwire(2), not 4.
            int v = i;
            BarbwireSlots[i] = Btn(slots.transform, "Slot" + i, () => Core.InstantiateBarbwire(v));
            // Set in world space after parenting. The four slots lie on the road's top (y 0.5) at
            // z -50, -30, -10 and 10.
            BarbwireSlots[i].transform.position = new Vector3(0, 0.5f, -50 + 20 * i);
        }
        slots.SetActive(false);
        var drop = Go("AirDropMarker", holder);
        Go<Image>("DropA", drop.transform, new Vector3(-3, 0, 0));
        Go<Image>("DropB", drop.transform, new Vector3(3, 0, 0));
        Go<Image>("Arrow", drop.transform, new Vector3(0, 0, 3));
        Go<Image>("DropEnd", drop.transform, new Vector3(0, 0, -3));
        drop.SetActive(false);
        var bomb = Go("BomberMarker", holder);
        Go<Image>("Start", bomb.transform, new Vector3(0, 0, -8));
        Go<Image>("Middle", bomb.transform);
        Go<Image>("End", bomb.transform, new Vector3(0, 0, 8));
        bomb.SetActive(false);

        // Base: the Core with its money, the commander and his car beside it.
        var core = Go("Core", null, new Vector3(0, 0.5f, 50), "Core");
        Box(core, new Vector3(0, 2, 0), new Vector3(8, 4, 4), false);
        // MoneySystem sits on the Core's object and shows its total in the Money text, child 0.
        Money = core.AddComponent<MoneySystem>();
        Money.money = StartMoney; Money.moneyText = moneyText;
        Core = core.AddComponent<Core>();
        Core.coreHealth = BaseHealth; Core.maxHealth = BaseHealth;
        Core.healthText = healthText; Core.gameOverText = gameOverText; Core.flashImage = flash; Core.restartButton = RestartButton;
        Core.timeText = timeText; Core.commanderPointsText = pointsText;
        Core.commanderObjects = new[] { BarbwirePrefab.gameObject };
        // These are the HUD objects Core can show or hide together: the three tabs, the three
        // counters, the speed panel, the wave panel and the tab bar.
        Core.uiElements = new[] { soldiers.gameObject, upgradesTab.gameObject, abilities.gameObject, moneyText.gameObject,
                                  healthText.gameObject, pointsText.gameObject, speed, wave, tabs };
        Core.layerMaskGorund = 1 << GroundLayer;
        Core.lp = LandingUnitPrefab; Core.tsarPlane = TsarPlanePrefab; Core.bomberPlane = BomberPlanePrefab; Core.mine = MinePrefab;
        Core.cooldownImages = abilityCooldowns;
        // Seconds per ability slot: air drop 30, mine 20, bomber 30, barbed wire 15. The Tsar uses
        // slot 0's.
        Core.cooldownTimes = new float[] { 30, 20, 30, 15 };
        Core.abilitiesPrices = prices;
        Core.abilityGreenPoints = abilityPoints;
        // The commander stands at x -8 and the car at x 8, both at z 52, just behind the Core.
        Core.commanderAnim = Go("Commander", null, new Vector3(-8, 0, 52)).AddComponent<Animator>();
        Core.carAnim = Go("Car", null, new Vector3(8, 0, 52)).AddComponent<Animator>();

        CanvasManager = Go("CanvasManager", null, Vector3.zero, "CanvasManager").AddComponent<CanvasManager>();

        var dm = Go("DialogueManager");
        Dialogue = dm.AddComponent<DialogueManager>();
        Dialogue.commanderImageSprite = commanderImage; Dialogue.commanderNameText = commanderName;
        Dialogue.dialogueText = sentence; Dialogue.anim = dialogueAnim;
        // global:: is needed because inside Level the name Dialogue means the DialogueManager
        // field, which hides the Dialogue type.
        dm.AddComponent<DialogueTrigger>().dialogue = new global::Dialogue
        {
            commanderName = "Commander",
            commanderImage = new Sprite(),
            sentences = new[] { "Soldier, the enemy is coming down the road.",
                                "Place your men beside it, never on it, and hold the base.",
                                "Good luck." },
        };

        // The upgrade manager: every key the units read.
        var um = Go("UpgradesManager", null, Vector3.zero, "UpgradesManager");
        // Every upgrade key the units read is collected here.
        Upgrades = um.AddComponent<UpgradesManager>();
        var names = new System.Collections.Generic.List<UpgradesManager.UpgradeDetails>();
        foreach (var tier in UpgradePrefabs)
            foreach (var u in tier)
            {
                // For example "Upgrade_T2_I6" splits into "Upgrade", "T2" and "I6", giving the key
                // "T2I6". There are seventeen keys, in tier order then index order.
                var parts = u.gameObject.name.Split('_');
                names.Add(new UpgradesManager.UpgradeDetails { name = parts[1] + parts[2] });
            }
        Upgrades.upgrades = names.ToArray();
        Upgrades.activeUpgrade = ActiveUpgradePrefab;
        // Ground plus Unit is 256 + 512 = 768, so upgrade placement can hit both the ground and
        // units.
        Upgrades.layerMaskGorund = (1 << GroundLayer) | (1 << UnitLayer);
        // Five equal 10-second cooldowns, one per upgrade slot, matching the five images in
        // upgradeCooldowns.
        Upgrades.cooldownTimes = new float[] { 10, 10, 10, 10, 10 };
        Upgrades.cooldownImages = upgradeCooldowns;
        Upgrades.effect = UpgradeEffect;

        // MouseController reads the loadout when it wakes, once the scene is built.
        Mouse = Go("MouseController", null, Vector3.zero, "MouseController").AddComponent<MouseController>();
        // allUnits and allUnitsImage both have Units.Length entries (seven), so a saved index
        // picks the same unit and picture.
        Mouse.allUnits = Units;
        Mouse.allUnitsImage = Sprites(Units.Length);
        Mouse.allUpgradesTier1 = UpgradePrefabs[0]; Mouse.allUpgradesImageTier1 = Sprites(UpgradePrefabs[0].Length);
        Mouse.allUpgradesTier2 = UpgradePrefabs[1]; Mouse.allUpgradesImageTier2 = Sprites(UpgradePrefabs[1].Length);
        Mouse.allUpgradesTier3 = UpgradePrefabs[2]; Mouse.allUpgradesImageTier3 = Sprites(UpgradePrefabs[2].Length);
        // insides are the three tab panels, in the same order as TabButtons' indices 0 to 2 that
        // ChangeTabs receives.
        Mouse.insides = new[] { soldiers.gameObject, upgradesTab.gameObject, abilities.gameObject };
        Mouse.soldiersButtons = soldierButtons; Mouse.unitGreenPoints = unitPoints;
        Mouse.upgradesButtons = upgradeButtons; Mouse.upgradeGreenPoints = upgradePoints;
        Mouse.layerMaskGorund = 1 << GroundLayer;
        Mouse.upgradesManager = Upgrades;

        // Waves, spawning on the lane roots.
        var ws = Go("WaveSpawner", null, Vector3.zero, "WaveSpawner");
        ws.AddComponent<AudioSource>();
        Spawner = ws.AddComponent<WaveSpawner>();
        Spawner.waveText = waveText; Spawner.waveTextCount = waveCount;
        // Enemies spawn at the 32 lane roots on the road's far end, with 10 seconds between waves.
        Spawner.spawnPoints = Paths; Spawner.win = Win; Spawner.waveUI = WaveUI; Spawner.timeBetweenWaves = 10;
        Spawner.arrows = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // The three arrows sit 3 up near the spawn end, at x -6, 0 and 6, z -85, and start
            // hidden.
            Spawner.arrows[i] = Go("Arrow" + i, null, new Vector3(-6 + 6 * i, 3, -85));
            Spawner.arrows[i].SetActive(false);
        }
        // Arguments are name, rate, drop count, time, award, then enemy groups. For example
        // "Armour" sends 10 riflemen, 3 bazookas and 2 armoured cars (15 enemies), with 2 drops
        // over 25 seconds, and pays 250.
        Spawner.waves = new[]
        {
            Wave("Scouts", 1f, 0, 20, 100, (EnemyM1Prefab, 6)),
            Wave("Riders", 1f, 1, 20, 150, (EnemyM1Prefab, 6), (EnemyBicyclePrefab, 2)),
            Wave("Rockets", 1.2f, 1, 25, 200, (EnemyM1Prefab, 8), (EnemyBazookaPrefab, 3)),
            Wave("Armour", 1.2f, 2, 25, 250, (EnemyM1Prefab, 10), (EnemyBazookaPrefab, 3), (EnemyArmoredPrefab, 2)),
            Wave("Assault", 1.5f, 3, 30, 300, (EnemyM1Prefab, 16), (EnemyBicyclePrefab, 3), (EnemyBazookaPrefab, 4), (EnemyArmoredPrefab, 3)),
        };

        // The options screen that the pause menu opens, a canvas of its own with Back, Restart, MainMenu
        // and Quit. It lies after the Core, whose Update reads Escape while the screen is still open and
        // leaves it to Options to close.
        Options = OptionsScreen(CameraRig.GetComponent<CameraManager>(), Camera, out OptionsCanvas);
        // Each scene adds its own navigation buttons, because OptionsScreen makes only the
        // settings controls.
        Btn(OptionsCanvas.transform, "Back", () => CanvasManager.CloseCanvas());
        Btn(OptionsCanvas.transform, "Restart", () => Options.ApplicationReload());
        Btn(OptionsCanvas.transform, "MainMenu", () => Options.ApplicationMainMenu());
        Btn(OptionsCanvas.transform, "Quit", () => Options.ApplicationQuit());
    }

    static void BuildManagers()
    {
        // The shell pool and its spawner.
        var pooler = Go("ObjectPooler");
        // The pool has one entry: ten pooled casings under the tag "Shells".
        Pooler = pooler.AddComponent<ObjectPooler>();
        Pooler.pools.Add(new ObjectPooler.Pool { tag = "Shells", prefab = PooledShellPrefab.gameObject, type = ObjectPooler.Pooltype.GameObject, size = 10 });
        // The ShellSpawner stands off the road at (40, 5, 60) and carries SpawningTest.
        Go("ShellSpawner", null, new Vector3(40, 5, 60)).AddComponent<SpawningTest>();
    }

    /// <summary>
    /// The tab is created under Canvas, so each call adds the next Canvas child index.
    /// </summary>
    static Transform Tab(string name, string title)
    {
        var tab = Go(name, Canvas).transform;
        var header = Go<Image>("Header", tab);
        Go<Text>("Title", header.transform).text = title;
        return tab;
    }

    /// <summary>
    /// Each green point gets an Animator. The point is returned to fill the unit, upgrade and
    /// ability point arrays.
    /// </summary>
    static Image GreenPoint(Transform slot)
    {
        var point = Go<Image>("GreenPoint", slot);
        point.gameObject.AddComponent<Animator>();
        return point;
    }

    /// <summary>
    /// The tuples are split into the parallel arrays enemies and count, both groups.Length long;
    /// groups[i].count is how many of groups[i].enemy. With no groups both arrays are empty.
    /// </summary>
    static WaveSpawner.Wave Wave(string name, float rate, int drops, int time, int award, params (EnemyUnit enemy, int count)[] groups)
    {
        var w = new WaveSpawner.Wave { name = name, rate = rate, dropDownNumber = drops, waveTime = time, waveAward = award };
        w.enemies = new EnemyUnit[groups.Length];
        w.count = new int[groups.Length];
        for (int i = 0; i < groups.Length; i++) { w.enemies[i] = groups[i].enemy; w.count[i] = groups[i].count; }
        return w;
    }

    /// <summary>The options screen both scenes hold: its canvas, hidden until opened, with the dropdowns
    /// and sliders that call Options as the scenes wire them, on the mixers and the camera.</summary>
    internal static Options OptionsScreen(CameraManager rig, Camera cam, out Canvas canvas)
    {
        // The canvas starts disabled and appears only when opened. The Options component sits on
        // its own object, outside the canvas.
        var root = Go("OptionsCanvas");
        canvas = root.AddComponent<Canvas>();
        canvas.enabled = false;
        root.AddComponent<CanvasScaler>();
        var o = Go("Options").AddComponent<Options>();
        // Drop gives each dropdown count placeholder options named after it, such as "Texture 0"
        // to "Texture 3". With count 0, as for Resolution, it starts empty.
        Dropdown Drop(string name, UnityAction<int> set, int count)
        {
            var d = Go<Dropdown>(name, root.transform);
            for (int i = 0; i < count; i++) d.options.Add(new Dropdown.OptionData(name + " " + i));
            d.onValueChanged.AddListener(set);
            return d;
        }
        Slider Slide(string name, float min, float max, float value, UnityAction<float> set)
        {
            // value is set before the listener is added, so setting the start value doesn't call
            // the setter during the build.
            var sl = Go<Slider>(name, root.transform);
            sl.minValue = min; sl.maxValue = max; sl.value = value;
            sl.onValueChanged.AddListener(set);
            return sl;
        }
        o.resolutionDropdwon = Drop("Resolution", o.SetResolution, 0);
        o.TextureDropdown = Drop("Texture", o.ChangeTexture, 4);
        o.ppDropdown = Drop("PostProcessing", o.ChangePP, 2);
        o.cameraShakeDropdown = Drop("Clouds", o.ChangeClouds, 2);
        o.shadowsDropdown = Drop("Shadows", o.ChangeShadows, 2);
        o.antiAliasingDropdown = Drop("AntiAliasing", o.ChangeAntiAliasing, 4);
        // Both volume sliders run from 0.0001 to 1 and start at 0.8 for master and 0.15 for music.
        o.audioSlider = Slide("Volume", 0.0001f, 1, 0.8f, o.SetVolume);
        o.musicSlider = Slide("Music", 0.0001f, 1, 0.15f, o.SetMusicVolume);
        // The camera speed and FOV sliders aren't stored on Options; only their texts are.
        Slide("CameraSpeed", 0.5f, 2, 1, o.SetCameraSpeed);
        Slide("CameraFOV", 0, 1, 0.5f, o.SetCameraFOV);
        o.cameraSpeedText = Go<Text>("CameraSpeedText", root.transform);
        o.cameraFocalLengthext = Go<Text>("CameraFOVText", root.transform);
        o.masterMixer = MasterMixer; o.musicMixer = MusicMixer;
        // These are the components BuildWorld added to the camera, looked up here by type.
        o.cloudsProjector = cam.GetComponent<StressReceiver>(); o.postProccessing = cam.GetComponent<PostProcessLayer>();
        o.cameraManager = rig;
        return o;
    }

    // ---------------------------------------------------------------- helpers

    internal static GameObject Go(string name, Transform parent = null, Vector3 position = default, string tag = null, int layer = 0)
    {
        // SetParent with false keeps the local values, and localPosition is then set. With no
        // parent, position is world space. A null tag keeps the default, and layer is always set,
        // 0 unless given.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        if (tag != null) go.tag = tag;
        go.layer = layer;
        return go;
    }

    /// <summary>
    /// Creates the object and returns the added component instead of the GameObject.
    /// </summary>
    internal static T Go<T>(string name, Transform parent, Vector3 position = default) where T : Component
        => Go(name, parent, position).AddComponent<T>();

    /// <summary>
    /// A null onClick adds no listener, for buttons that MouseController or another script wires
    /// itself.
    /// </summary>
    internal static Button Btn(Transform parent, string name, UnityAction onClick)
    {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// The object gets destroyMe with the given lifetime, so every instance removes itself.
    /// </summary>
    static GameObject Effect(string name, float life)
    {
        var go = Host.Prefab(name);
        go.AddComponent<destroyMe>().deathtimer = life;
        return go;
    }

    /// <summary>
    /// The rigidbody is non-kinematic and has no gravity, with a trigger sphere of radius 0.3, so a
    /// bullet flies straight and reports hits without colliding.
    /// </summary>
    static T Bullet<T>(string name) where T : Component
    {
        var go = Host.Prefab(name);
        Body(go, false, false);
        Ball(go, 0.3f, true);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Returns the collider so that callers can change it further, as Enemy does with enabled.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        var c = go.AddComponent<BoxCollider>();
        c.center = center; c.size = size; c.isTrigger = trigger;
        return c;
    }

    static SphereCollider Ball(GameObject go, float radius, bool trigger)
    {
        var c = go.AddComponent<SphereCollider>();
        c.radius = radius; c.isTrigger = trigger;
        return c;
    }

    static Rigidbody Body(GameObject go, bool kinematic, bool gravity)
    {
        var rb = go.AddComponent<Rigidbody>();
        rb.isKinematic = kinematic; rb.useGravity = gravity;
        return rb;
    }

    /// <summary>
    /// Each call makes n new sprites, so picture arrays never share entries.
    /// </summary>
    internal static Sprite[] Sprites(int n)
    {
        var s = new Sprite[n];
        for (int i = 0; i < n; i++) s[i] = new Sprite();
        return s;
    }

    /// <summary>
    /// Each call returns a new array of two clips, so no two components share a sound array.
    /// </summary>
    static AudioClip[] Sounds() => new[] { new AudioClip(), new AudioClip() };
}
