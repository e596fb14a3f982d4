// Plays the host for the battle level: builds it, sets the input of each frame, runs the player loop
// and sends the weapon clips' animation events. Prints the state once per game second, then whether
// the level was won or lost. `dotnet run -- --log` also shows the game's Debug.Log output.
using System;
using System.Collections.Generic;
using UnityEngine;

Debug.unityLogger.logEnabled = Array.IndexOf(args, "--log") >= 0;
PlayerPrefs.DeleteAll();
// As ChoicesController.SetSelectedPref saves them: indices into allUnits (Level.Units), and upgrades
// as a tier digit and an index digit, each entry followed by a comma.
PlayerPrefs.SetString("SelectedUnits", "0,3,2,1,5,");        // rifleman, machine gunner, sniper, bazooka, medic tent
PlayerPrefs.SetString("SelectedUpgrades", "10,20,21,32,34,"); // grenade, double magazine, wide blast, rapid fire, war bonds
PlayerPrefs.SetString("Tutorial", "false");
Level.Build();

const float FrameTime = 0.02f, GameTimeLimit = 900f;
// Every weapon clip lasts ClipLength and raises InstantiadBullet at ClipEvent; it starts when the
// animator's shooting bool is on and loops while it stays on.
const float ClipLength = 0.3f, ClipEvent = 0.2f;
var clips = new Dictionary<MonoBehaviour, float>();
var next = new Dictionary<MonoBehaviour, float>();

// Defenders to place, by soldier slot (0 and 1 by keys 1 and 2, the others by their buttons), beside the road.
var plan = new (int slot, Vector3 at)[]
{
    (0, new Vector3(-12, 0, -30)), (1, new Vector3(12, 0, 40)), (0, new Vector3(-12, 0, 0)), (2, new Vector3(13, 0, 10)),
    (3, new Vector3(-12, 0, 20)), (4, new Vector3(-18, 0, 8)), (0, new Vector3(12, 0, -20)), (1, new Vector3(-12, 0, -15)),
};
int placed = 0, step = 0;
float gameTime = 0, nextPrint = 0, talk = 0;

for (int frame = 0; frame < 200000 && gameTime < GameTimeLimit; frame++)
{
    Input.SetKey(KeyCode.Alpha1, false);
    Input.SetKey(KeyCode.Alpha2, false);
    var mouse = Level.Mouse;
    if (placed < plan.Length)
    {
        var (slot, at) = plan[placed];
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(at));
        if (step == 0)
        {
            if (frame > 0 && mouse.currentUnit == null && Level.Money.Check(mouse.units[slot].unitPrice) && Time.timeScale > 0)
            {
                if (slot == 0) Input.PressKey(KeyCode.Alpha1);
                else if (slot == 1) Input.PressKey(KeyCode.Alpha2);
                else mouse.soldiersButtons[slot].onClick.Invoke();
                step = 1;
            }
        }
        else if (++step == 6)
            Input.PressMouseButton(0);          // place it once it has followed the mouse there
        else if (step == 8)
        {
            if (mouse.currentUnit != null) Input.PressMouseButton(1); // could not stand there: cancel
            step = 0;
            placed++;
        }
    }

    // The commander's dialogue: the continue button, every two seconds while the box is open.
    if (Level.Dialogue.anim.GetBool("IsOpen") && (talk += FrameTime) >= 2f)
    {
        talk = 0;
        Level.DialogueNext.onClick.Invoke();
    }

    Host.Frame(FrameTime);

    next.Clear();
    Animate<M1Controller>("Attacking");
    Animate<SniperController>("Attacking");
    Animate<UnitBazController>("Attacking");
    Animate<UnitArmordController>("Attacking");
    Animate<MGController>("Placed");
    Animate<EnemyM1Controller>("Attacking");
    Animate<BazookaController>("Attacking");
    Animate<ArmoredController>("Attacking");
    (clips, next) = (next, clips);

    gameTime += Time.deltaTime;
    if (Level.Win.activeSelf || Level.Core.coreHealth <= 0) break;
    if (gameTime >= nextPrint)
    {
        nextPrint += 1;
        Status();
    }
}

Status();
Console.WriteLine(Level.Win.activeSelf ? "Level won: the last wave is beaten."
    : Level.Core.coreHealth <= 0 ? "Level lost: the base has fallen (" + Level.Core.gameOverText.text + ")."
    : "Stopped at the time limit.");

void Status()
{
    var ws = Level.Spawner;
    Console.WriteLine($"{gameTime,4:0}s  wave {ws.nextWave + 1}/{ws.waves.Length} {ws.state,-8}  enemies {GameObject.FindGameObjectsWithTag("EnemyUnit").Length,2}"
        + $"  defenders {GameObject.FindGameObjectsWithTag("Unit").Length,2}  base {Level.Core.coreHealth,3}  money {Level.Money.money,4}  points {Level.Core.CommanderPoints(),4}");
}

void Animate<T>(string shootingBool) where T : MonoBehaviour
{
    foreach (var weapon in UnityEngine.Object.FindObjectsOfType<T>())
    {
        bool on = weapon.GetComponent<Animator>().GetBool(shootingBool);
        if (!clips.TryGetValue(weapon, out float t))
        {
            if (!on) continue;
            t = 0;
        }
        float now = t + Time.deltaTime;
        if (t < ClipEvent && now >= ClipEvent) weapon.gameObject.SendMessage("InstantiadBullet");
        if (now >= ClipLength)
        {
            if (!on) continue;
            now -= ClipLength;
        }
        next[weapon] = now;
    }
}
