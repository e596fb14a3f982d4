/*
 * Exercises the main menu, the loadout selection screen and the options screen, together with the
 * battle scene's pause options, by invoking button handlers and simulated keys, clicks and frames.
 * Small helpers read mixer volumes in decibels, read saved preferences, and click named child
 * buttons. Each test starts with Play.Reset and builds its scene through Menu.Build or
 * Level.Build. It then checks the scene's public fields, PlayerPrefs, QualitySettings and Screen
 * after each step. Fields shared by the J2 and J3 helpers are refilled by BuildLoadout or
 * BuildOptions, and xUnit creates a fresh class instance for each test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.QualitySettings;

// J1 main menu, J2 loadout selection, J3 options, on the scenes as the example builds them.
public class MenuTests
{
    /// <summary>
    /// The bool that GetFloat returns is ignored, so only the out value is checked.
    /// </summary>
    static float Get(AudioMixer m, string n) { m.GetFloat(n, out var v); return v; }
    /// <summary>
    /// Converts a linear volume to decibels as 20 times log10, so 1 gives 0 and 0.5 gives about
    /// -6.02.
    /// </summary>
    static float Db(float v) => Mathf.Log10(v) * 20;
    static string Pref(string key) => PlayerPrefs.GetString(key);
    static string Active => SceneManager.GetActiveScene().name;

    static void Click(Transform parent, string button) => parent.Find(button).GetComponent<Button>().onClick.Invoke();

    /// <summary>Escape, the pause menu's Options, then that button of the battle's options screen.</summary>
    static void BattleOption(string button)
    {
        Play.Key(KeyCode.Escape);
        Click(Level.PauseMenu.transform, "Options");
        Click(Level.OptionsCanvas.transform, button);
    }

    static void BuildMenu(bool start = true)
    {
        Menu.Build();
        // One frame lets the menu run its start code before the test acts.
        if (start) Play.Frames(1);
    }

    // J1: the main menu

    [Fact]
    public void J1_LoadLevelShowsProgressAndWaitsForAKey()
    {
        // Runs the same flow once with the tutorial toggle on and once with it off, resetting in
        // between.
        foreach (var tutorial in new[] { true, false })
        {
            Play.Reset();
            BuildMenu();
            var mm = Menu.Manager;
            Menu.PlayButton.onClick.Invoke();  // the select screen
            mm.tutorialToggle.isOn = tutorial;
            mm.LoadLevel(1);  // its start button
            // Loading saves the toggle as the string "true" or "false", mutes AudioVol to -80 dB,
            // shows the loading screen and hides the select canvas.
            Assert.Equal((tutorial ? "true" : "false", -80f, true, false),
                (Pref("Tutorial"), Get(mm.mixer, "AudioVol"), mm.loadingScreen.activeSelf, Menu.SelectCanvas.enabled));
            Assert.Contains(mm.loadingScreen.GetComponent<Image>().sprite, mm.loadingImages);

            Play.Frames(2);
            // After two frames the progress is about a third, so the text starts "33.3", and the
            // any-key sprite is not shown yet.
            Assert.Equal((true, "33.3", false), (mm.slider.value is > 0.3f and < 0.4f, mm.progressText.text[..4], mm.loadingImage.sprite == mm.anyKeySprite));
            Play.Frames(2);
            Assert.Equal((1f, "100%"), (mm.slider.value, mm.progressText.text));
            Assert.Equal((mm.anyKeySprite, new Vector2(300, 40)), (mm.loadingImage.sprite, mm.loadingImage.rectTransform.sizeDelta));
            // Two seconds at full progress still leave the menu scene active, so the switch waits
            // for a key.
            Play.Seconds(2);
            Assert.Equal("MainMenu", Active);

            Play.Key(KeyCode.Space);
            // The destroyed menu manager compares equal to null under Unity's object equality once
            // the battle scene replaces it.
            Assert.Equal(("Battle", true), (Active, mm == null && Level.Core != null));
            Play.Frames(1);  // the battle's Options set the volume back
            // The battle's options reset the master volume to the 0.8 default instead of the -80
            // dB mute.
            Assert.Equal(Db(0.8f), Get(Level.MasterMixer, "AudioVol"));
        }
    }

    [Fact]
    public void J1_StartUnpausesButtonsToggleCanvasesOpenUrlQuit()
    {
        Play.Reset();
        // The time scale is set to zero before building, so the assertion below shows that
        // starting the menu sets it back to 1.
        Time.timeScale = 0;
        BuildMenu();
        var mm = Menu.Manager;
        Assert.Equal(1f, Time.timeScale);
        mm.ChangeMenuCanvas(); mm.OptionsMenu();
        Assert.True(Menu.SelectCanvas.enabled && Menu.OptionsCanvas.enabled);
        // A second call of each method turns its canvas off again, so both methods toggle.
        mm.ChangeMenuCanvas(); mm.OptionsMenu();
        Assert.False(Menu.SelectCanvas.enabled || Menu.OptionsCanvas.enabled);
        Click(mm.MainMenu.transform, "Website");
        Click(mm.MainMenu.transform, "Exit");
        Assert.Equal((Menu.WebsiteUrl, true), (Application.openedURL, Application.quitRequested));
    }

    // J2: loadout selection

    ChoicesController cc; Button equip, start; Transform des;
    /// <summary>
    /// These fields are filled by BuildLoadout and used by the J2 helpers.
    /// </summary>
    ChoicesHover[] soldiers, upgrades;

    void BuildLoadout()
    {
        BuildMenu();
        Menu.PlayButton.onClick.Invoke();
        (cc, equip, start, des, soldiers, upgrades) = (Menu.Choices, Menu.EquipButton, Menu.StartButton, Menu.Description, Menu.Soldiers, Menu.Upgrades);
    }

    static void Enter(ChoicesHover ch) => ch.OnPointerEnter(new PointerEventData(null));
    static void Exit(ChoicesHover ch) => ch.OnPointerExit(new PointerEventData(null));
    static void ClickOn(ChoicesHover ch, int button = 0) { Enter(ch); Play.Click(button); Exit(ch); }
    /// <summary>
    /// Two clicks inside one hover count as a double click, and the 0.3 s wait keeps the next click
    /// from pairing with them.
    /// </summary>
    static void DoubleClick(ChoicesHover ch) { Enter(ch); Play.Click(); Play.Click(); Exit(ch); Play.Seconds(0.3f); }
    void ClickThenEquipButton(ChoicesHover ch) { ClickOn(ch); Play.Click(); equip.onClick.Invoke(); Play.Seconds(0.3f); }
    /// <summary>
    /// Each remove button sits under its choice, so their number shows whether the choice is
    /// equipped.
    /// </summary>
    static Button[] RemoveButtons(ChoicesHover ch) => ch.GetComponentsInChildren<Button>();

    [Fact]
    public void J2_TenEquippedChoicesUnlockStartAndAreSaved()
    {
        Play.Reset();
        BuildLoadout();
        // Five soldiers are equipped, three by double click and two through the equip button, but
        // start stays locked until the upgrades are filled too.
        foreach (var i in new[] { 4, 2, 0 }) DoubleClick(soldiers[i]);
        foreach (var i in new[] { 1, 3 }) ClickThenEquipButton(soldiers[i]);
        Assert.False(start.interactable);
        cc.ChangeInside(1);  // the upgrades tab
        foreach (var i in new[] { 0, 1, 2 }) DoubleClick(upgrades[i]);
        foreach (var i in new[] { 3, 4 }) ClickThenEquipButton(upgrades[i]);
        Assert.True(start.interactable);

        // A right click, mouse button 1, unequips the choice, clears its slot and destroys its
        // remove button.
        ClickOn(upgrades[1], 1);  // a right click takes it out
        Assert.Equal((false, null, 0), (start.interactable, cc.finalUpgrades[1].sprite, RemoveButtons(upgrades[1]).Length));
        // The freed slot takes upgrades[5], bringing the count back to ten.
        DoubleClick(upgrades[5]);
        Assert.True(start.interactable);
        var slots = cc.finalUpgrades.Select(s => s.sprite).ToArray();
        DoubleClick(upgrades[5]);  // already equipped: nothing changes
        Assert.Equal(slots, cc.finalUpgrades.Select(s => s.sprite).ToArray());
        var remove = Assert.Single(RemoveButtons(upgrades[5]));
        cc.ChangeInside(0);  // the last clicked choice loses its highlight, its remove button stays red
        Assert.Equal((Color.white, Color.red), (upgrades[5].GetComponent<Image>().color, remove.GetComponent<Image>().color));

        cc.SetSelectedPref();
        // Saved ids follow slot order with a trailing comma, so the second upgrade entry is the
        // one for upgrades[5], which refilled slot 1.
        Assert.Equal(("4,2,0,1,3,", "10,20,12,13,14,"), (Pref("SelectedUnits"), Pref("SelectedUpgrades")));
    }

    [Fact]
    public void J2_SlowClicksOnlySelectAndTabsSwitch()
    {
        Play.Reset();
        BuildLoadout();
        var ch = soldiers[2];
        // The 0.3 s gap between the two clicks makes this a plain selection.
        Enter(ch); Play.Click(); Play.Seconds(0.3f); Play.Click(); Exit(ch);  // too slow for a double click
        Play.Seconds(0.3f);
        Assert.Equal((false, null), (ch.isEquiped, cc.finalSoldiers[0].sprite));
        var texts = des.GetComponentsInChildren<Text>();
        // The description shows exactly five enabled texts, in this order.
        Assert.Equal(new[] { ch.name, ch.LongDes, ch.shortDes, ch.howToUse, ch.howToUseDetails }, texts.Where(t => t.enabled).Select(t => t.text));
        var picture = des.GetChild(0).GetComponent<Image>();
        Assert.Equal((ch.GetComponent<Image>().sprite, new Vector2(59, 75), Color.green),
            (picture.sprite, picture.rectTransform.sizeDelta, ch.transform.GetChild(0).GetComponent<Image>().color));
        // The equip button is placed at a fixed offset of (28.5, -40.5) from the selected choice.
        Assert.Equal(ch.transform.position + new Vector3(28.5f, -40.5f, 0), equip.transform.position);

        cc.ChangeInside(1);
        Assert.Equal((false, true, 0.5f), (cc.insides[0].activeSelf, cc.insides[1].activeSelf, cc.insides[0].transform.parent.GetChild(0).GetComponent<Image>().color.a));
        // Switching tabs hides the description texts and parks the equip button far off at (2000,
        // 2000).
        Assert.True(texts.All(t => !t.enabled) && equip.transform.position == new Vector3(2000, 2000, 0));
    }

    [Fact]
    public void J2_RemoveButtonTakesOutItsPick()
    {
        Play.Reset();
        BuildLoadout();
        // Halving the canvas scale halves the remove button's offset below.
        Menu.SelectCanvas.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        for (int i = 0; i < 5; i++) DoubleClick(soldiers[i]);
        var ch = soldiers[2];
        var remove = Assert.Single(RemoveButtons(ch));
        // With five soldiers equipped, the full marker shows.
        Assert.Equal((true, Color.red), (cc.soldiersCheckFull.enabled, remove.GetComponent<Image>().color));
        // (14.25, -20.25) is half of the equip button's (28.5, -40.5) offset, matching the 0.5
        // canvas scale.
        Assert.Equal((ch.transform.position + new Vector3(14.25f, -20.25f, 0), new Vector3(0.5f, 0.5f, 0)),
            (remove.transform.position, remove.transform.lossyScale));  // under the choice, as big as on its canvas

        remove.onClick.Invoke();
        var slot = cc.finalSoldiers[2];
        // Removing the pick also makes its slot transparent and hides the full marker.
        Assert.Equal((false, 0, null, 0f, false), (ch.isEquiped, RemoveButtons(ch).Length, slot.sprite, slot.color.a, cc.soldiersCheckFull.enabled));
        Assert.Equal(new Vector2(53, 69), cc.finalSoldiers[0].rectTransform.sizeDelta);
    }

    // J3: options

    Options o; AudioMixer master = Level.MasterMixer, music = Level.MusicMixer;
    /// <summary>
    /// These are read from the main camera by BuildOptions.
    /// </summary>
    PostProcessLayer pp; StressReceiver clouds;
    /// <summary>
    /// Single throws unless every CanvasScaler shares one scale factor.
    /// </summary>
    static float UiScale => UnityEngine.Object.FindObjectsOfType<CanvasScaler>().Select(c => c.scaleFactor).Distinct().Single();

    void BuildOptions()
    {
        BuildMenu();
        o = Menu.Options;
        (pp, clouds) = (Camera.main.GetComponent<PostProcessLayer>(), Camera.main.GetComponent<StressReceiver>());
    }

    [Fact]
    public void J3_DefaultsSavedSettingsAndEachChange()
    {
        Play.Reset();
        Screen.SetResolution(1920, 1080, true);
        (shadows, masterTextureLimit) = (ShadowQuality.All, 0);
        BuildOptions();
        // Fewer than four processors selects the low default set.
        bool low = SystemInfo.processorCount < 4;
        Assert.Equal(low ? new[] { "1", "2", "2", "3" } : new[] { "0", "0", "1", "1" }, new[] { "shadows", "texture", "pp", "antiAlaising" }.Select(Pref));
        Assert.Equal((low ? ShadowQuality.Disable : ShadowQuality.All, low ? 2 : 0, low ? 0 : 4, !low),
            (shadows, masterTextureLimit, antiAliasing, pp.enabled));
        // The defaults are 0.8 for master volume and 0.15 for music.
        Assert.Equal((Db(0.8f), Db(0.15f)), (Get(master, "AudioVol"), Get(music, "MusicVol")));
        Assert.Equal(new[] { "1280 x 720", "1920 x 1080" }, o.resolutionDropdwon.options.Select(x => x.text));

        // Saved settings, a fresh start: each one is applied, the texture and 8x anti-aliasing at
        // index 0 too, where the dropdowns do not change.
        Host.Reset();
        // On a low machine pp "1" enables post-processing, and elsewhere "2" disables it, so the
        // expected pp.enabled equals low.
        foreach (var (k, v) in new[] { ("shadows", "0"), ("texture", "0"), ("pp", low ? "1" : "2"), ("antiAlaising", "0"), ("resSet", "Yes") })
            PlayerPrefs.SetString(k, v);
        PlayerPrefs.SetInt("clouds", 1);
        PlayerPrefs.SetInt("Res", 0);
        PlayerPrefs.SetFloat("Audio", 0.5f);
        PlayerPrefs.SetFloat("music", 0.3f);
        (shadows, masterTextureLimit, antiAliasing) = (ShadowQuality.Disable, 2, 2);
        BuildOptions();
        Assert.Equal((ShadowQuality.All, 0, 8, low, false), (shadows, masterTextureLimit, antiAliasing, pp.enabled, clouds.enabled));
        Assert.Equal((Db(0.5f), Db(0.3f), 0.5f, 0.3f), (Get(master, "AudioVol"), Get(music, "MusicVol"), o.audioSlider.value, o.musicSlider.value));
        // The saved Res index 0 selects 1280 x 720, whose UI scale is 0.65.
        Assert.Equal((1280, 720, 0.65f), (Screen.width, Screen.height, UiScale));

        // The player picks each option in turn: applied and saved.
        for (int v = 3; v >= 0; v--)
        {
            // Setting a dropdown's value fires its change handler, so each index is applied and
            // saved immediately.
            o.antiAliasingDropdown.value = o.TextureDropdown.value = v;
            // Anti-aliasing indices 0 to 3 map to 8, 4, 2 and 0, and the texture index is used as
            // the texture limit.
            Assert.Equal((new[] { 8, 4, 2, 0 }[v], v, v + "", v + ""), (antiAliasing, masterTextureLimit, Pref("antiAlaising"), Pref("texture")));
        }
        // An index outside the table falls back to 8x and is saved as "0".
        o.ChangeAntiAliasing(7);
        Assert.Equal((8, "0"), (antiAliasing, Pref("antiAlaising")));
        foreach (var v in new[] { 1, 0 })
        {
            o.shadowsDropdown.value = o.cameraShakeDropdown.value = o.ppDropdown.value = v;
            Assert.Equal((v == 0 ? ShadowQuality.All : ShadowQuality.Disable, v == 0, v == 0), (shadows, clouds.enabled, pp.enabled));
            // Index 0 turns all three on, and the pp preference stores the index plus one.
            Assert.Equal((v + "", v, v == 0 ? "1" : "2"), (Pref("shadows"), PlayerPrefs.GetInt("clouds"), Pref("pp")));
        }
        (o.audioSlider.value, o.musicSlider.value) = (1f, 0.5f);
        // A volume of 1 maps to 0 dB, and the raw slider values are saved.
        Assert.Equal((0f, Db(0.5f), 1f, 0.5f), (Get(master, "AudioVol"), Get(music, "MusicVol"), PlayerPrefs.GetFloat("Audio"), PlayerPrefs.GetFloat("music")));
        o.resolutionDropdwon.value = 1;
        Assert.Equal((1920, 1080, 1, 1f), (Screen.width, Screen.height, PlayerPrefs.GetInt("Res"), UiScale));
    }

    [Fact]
    public void J3_CloudsRepairResolutionFilterAndUiScaleSteps()
    {
        Play.Reset();
        // An out-of-range clouds value is repaired to 0 on build.
        PlayerPrefs.SetInt("clouds", 5);
        var kept = Screen.resolutions;
        int[] widths = { 800, 1100, 1400, 1500, 1650, 1920 };  // then too narrow, and too slow a refresh rate
        // 640 is too narrow and 1024 runs at only 30 Hz, so neither may reach the dropdown.
        Screen.resolutions = widths.Append(640).Append(1024).Select(w => new Resolution { width = w, height = 600, refreshRate = w == 1024 ? 30 : 60 }).ToArray();
        BuildOptions();
        Screen.resolutions = kept;
        Assert.Equal(0, PlayerPrefs.GetInt("clouds"));
        Assert.Equal(widths.Select(w => w + " x 600"), o.resolutionDropdwon.options.Select(x => x.text));
        // Each listed width has its own UI scale step.
        var scales = new[] { 0.45f, 0.58f, 0.65f, 0.8f, 0.9f, 1f };
        for (int i = 0; i < widths.Length; i++)
        {
            o.SetResolution(i);
            Assert.Equal((widths[i], i, scales[i]), (Screen.width, PlayerPrefs.GetInt("Res"), UiScale));
        }

        // The saved index 5 on a display with a single mode: that mode is taken.
        Host.Reset();
        // The loop left index 5 saved, so a single available mode forces index 0.
        Screen.resolutions = new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 } };
        BuildOptions();
        Screen.resolutions = kept;
        Assert.Equal((1280, 0), (Screen.width, PlayerPrefs.GetInt("Res")));
        // Restores the resolution that other tests expect.
        Screen.SetResolution(1920, 1080, true);
    }

    [Fact]
    public void J3_PauseMenuOptionsKeysCameraAndSceneButtons()
    {
        Play.Reset();
        Level.Build();
        Play.Frames(1);
        var (cm, canvas) = (Level.CanvasManager, Level.OptionsCanvas);
        o = Level.Options;
        Play.Key(KeyCode.Escape);  // the pause menu, and its options button
        Click(Level.PauseMenu.transform, "Options");
        Assert.Equal((0f, true), (Time.timeScale, canvas.enabled));
        Play.Key(KeyCode.Escape);  // closes the screen, the game stays paused
        // Escape closes only the options screen, and the time scale stays at zero.
        Assert.Equal((false, 0, 0f), (canvas.enabled, cm.equipedCanvass.Count, Time.timeScale));
        Play.Key(KeyCode.K);
        // The K key does not write the shadows preference.
        Assert.False(PlayerPrefs.HasKey("shadows"));

        var rig = Level.CameraRig.GetComponent<CameraManager>();
        o.SetCameraSpeed(2f);
        // A factor of 2 gives an inOustSpeed of 10 and a lateralSpeed of 40, and the label reads
        // "10".
        Assert.Equal((10f, 40f, "10"), (rig.inOustSpeed, rig.lateralSpeed, o.cameraSpeedText.text));
        var focal = Camera.main.focalLength;
        o.SetCameraFOV(1f);
        // A FOV setting of 1 scales the focal length by 1.5.
        Assert.Equal(focal * 1.5f, Camera.main.focalLength, 3);

        PlayerPrefs.SetString("Tutorial", "true");
        Play.Key(KeyCode.Escape);  // resumes, so the next Escape pauses again
        BattleOption("Quit");
        Assert.True(Application.quitRequested);
        Click(canvas.transform, "Restart");
        // Restart reloads the battle at a time scale of 1 and writes "false" to Tutorial.
        Assert.Equal(("Battle", 1f, "false"), (Active, Time.timeScale, Pref("Tutorial")));
        // The old Options died with the reloaded scene, and the new scene has its own.
        Assert.True(o == null && Level.Options != null);
        Play.Frames(1);
        BattleOption("MainMenu");
        // The MainMenu button loads the menu scene at a time scale of 1.
        Assert.Equal(("MainMenu", 1f, true), (Active, Time.timeScale, Menu.Manager != null));
    }
}
