// Plays the host as a player plays the game: starts at the main menu, changes an option, picks the
// loadout on the select screen, starts the battle through the loading screen, then plays the battle
// level. Sets the input of each frame, runs the player loop and sends the weapon clips' animation
// events. Prints each menu step, then the state once per game second, then whether the level was won
// or lost. `dotnet run -- --log` also shows the game's Debug.Log output.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

const float FrameTime = 0.02f, GameTimeLimit = 900f;
Debug.unityLogger.logEnabled = Array.IndexOf(args, "--log") >= 0;
PlayerPrefs.DeleteAll();
Menu.Build();
Host.Frame(FrameTime);
Console.WriteLine("Scene " + SceneManager.GetActiveScene().name);

// Options: the master volume slider to half, saved and applied; Escape closes the screen.
Menu.OptionsButton.onClick.Invoke();
Menu.Options.audioSlider.value = 0.5f;
Key(KeyCode.Escape);
Level.MasterMixer.GetFloat("AudioVol", out float volume);
Console.WriteLine($"Options: volume 0.5 saved as {PlayerPrefs.GetFloat("Audio")}, mixer at {volume:0.0} dB, screen closed: {!Menu.OptionsCanvas.enabled}");

// The select screen: rifleman, machine gunner and sniper by double clicks, the bicycle bomber taken
// back out with its red remove button, the bazooka by the equip button, the medic tent by a double
// click; then the upgrades tab: grenade, double magazine, wide blast, rapid fire, war bonds.
Menu.PlayButton.onClick.Invoke();
foreach (var i in new[] { 0, 3, 2, 4 }) DoubleClick(Menu.Soldiers[i]);
Menu.Soldiers[4].GetComponentInChildren<Button>().onClick.Invoke();
Console.WriteLine($"Select: {Menu.Soldiers[4].name} removed, start button interactable: {Menu.StartButton.interactable}");
ClickThenEquip(Menu.Soldiers[1]);
DoubleClick(Menu.Soldiers[5]);
Menu.TabButtons[1].onClick.Invoke();
foreach (var code in new[] { 10, 20, 21, 32, 34 }) DoubleClick(Array.Find(Menu.Upgrades, u => u.index == code));
Console.WriteLine($"Select: ten slots full, start button interactable: {Menu.StartButton.interactable}");

// Start: the loadout is saved and the battle loads behind the loading screen until a key is pressed.
Menu.StartButton.onClick.Invoke();
Console.WriteLine($"Start: SelectedUnits \"{PlayerPrefs.GetString("SelectedUnits")}\", SelectedUpgrades \"{PlayerPrefs.GetString("SelectedUpgrades")}\", Tutorial {PlayerPrefs.GetString("Tutorial")}");
Level.MasterMixer.GetFloat("AudioVol", out volume);
Console.WriteLine($"Loading: mixer muted at {volume} dB");
var manager = Menu.Manager;
for (int i = 0; i < 10 && manager.loadingImage.sprite != manager.anyKeySprite; i++)
{
    Host.Frame(FrameTime);
    Console.WriteLine("Loading: " + manager.progressText.text);
}
Console.WriteLine(manager.loadingImage.sprite == manager.anyKeySprite ? "Loading: the any-key image shows; a key is pressed" : "Loading: stuck");
Key(KeyCode.Space);
Host.Frame(FrameTime);
Level.MasterMixer.GetFloat("AudioVol", out volume);
Console.WriteLine($"Scene {SceneManager.GetActiveScene().name} active; volume back at {volume:0.0} dB");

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

void Key(KeyCode key)
{
    Input.PressKey(key);
    Host.Frame(FrameTime);
    Input.SetKey(key, false);
}

// The pointer over a choice (the EventSystem's enter and exit), and left clicks on it.
void Clicks(ChoicesHover choice, int clicks)
{
    choice.OnPointerEnter(new PointerEventData(EventSystem.current));
    for (int i = 0; i < clicks; i++)
    {
        Input.PressMouseButton(0);
        Host.Frame(FrameTime);
        Input.SetMouseButton(0, false);
    }
    choice.OnPointerExit(new PointerEventData(EventSystem.current));
    for (int i = 0; i < 15; i++) Host.Frame(FrameTime);
}

void DoubleClick(ChoicesHover choice) => Clicks(choice, 2);

void ClickThenEquip(ChoicesHover choice)
{
    Clicks(choice, 1);
    Menu.EquipButton.onClick.Invoke();
}
