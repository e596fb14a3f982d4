using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.QualitySettings;

// J1 main menu, J2 loadout selection, J3 options, each screen laid out as its scene holds it.
public class MenuTests : IDisposable
{
    // The host registers the scenes and builds each one when it loads.
    Action<int> buildScene;
    public MenuTests() { SceneManager.SetBuildScenes("MainMenu", "Level"); SceneManager.sceneLoaded += Loaded; }
    void Loaded(Scene s, LoadSceneMode m) => buildScene?.Invoke(s.buildIndex);
    public void Dispose() => SceneManager.sceneLoaded -= Loaded;

    static T UI<T>(Transform parent = null, string tag = "Untagged") where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform)) { tag = tag };
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
    static CanvasManager NewCanvasManager() => new GameObject("CanvasManager") { tag = "CanvasManager" }.AddComponent<CanvasManager>();
    static float Get(AudioMixer m, string n) { m.GetFloat(n, out var v); return v; }
    static float Db(float v) => Mathf.Log10(v) * 20;
    static string Pref(string key) => PlayerPrefs.GetString(key);
    static string Active => SceneManager.GetActiveScene().name;

    // J1: the main menu

    MainMenuManager mm;
    Canvas select, options;
    Sprite[] images = Enumerable.Range(0, 6).Select(i => new Sprite()).ToArray();

    void BuildMenu(bool tutorial) => Host.Load(() =>
    {
        mm = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
        mm.MainMenu = UI<Canvas>();
        mm.SelectMenu = select = UI<Canvas>();
        mm.optionsMenu = options = UI<Canvas>();
        select.enabled = options.enabled = false;
        var loading = mm.loadingScreen = UI<Image>().gameObject;
        loading.SetActive(false);
        mm.loadingImages = images;
        mm.loadingImage = UI<Image>(loading.transform);
        mm.anyKeySprite = new Sprite { rect = new Rect(0, 0, 300, 40) };
        mm.slider = UI<Slider>(loading.transform);
        mm.progressText = UI<Text>(loading.transform);
        mm.tutorialToggle = UI<Toggle>(select.transform);
        mm.tutorialToggle.isOn = tutorial;
        mm.mixer = new AudioMixer();
    });

    [Fact]
    public void J1_LoadLevelShowsProgressAndWaitsForAKey()
    {
        foreach (var tutorial in new[] { true, false })
        {
            Play.Reset();
            buildScene = i => { if (i == 0) BuildMenu(tutorial); else new GameObject("Battlefield"); };
            SceneManager.LoadScene(0);
            Play.Frames(1);
            mm.ChangeMenuCanvas();  // the play button opens the select screen
            mm.LoadLevel(1);  // its start button
            Assert.Equal((tutorial ? "true" : "false", -80f, true, false),
                (Pref("Tutorial"), Get(mm.mixer, "AudioVol"), mm.loadingScreen.activeSelf, select.enabled));
            Assert.Contains(mm.loadingScreen.GetComponent<Image>().sprite, images);

            Play.Frames(2);
            Assert.Equal((true, "33.3", false), (mm.slider.value is > 0.3f and < 0.4f, mm.progressText.text[..4], mm.loadingImage.sprite == mm.anyKeySprite));
            Play.Frames(2);
            Assert.Equal((1f, "100%"), (mm.slider.value, mm.progressText.text));
            Assert.Equal((mm.anyKeySprite, new Vector2(300, 40)), (mm.loadingImage.sprite, mm.loadingImage.rectTransform.sizeDelta));
            Play.Seconds(2);
            Assert.Equal(("MainMenu", null), (Active, GameObject.Find("Battlefield")));

            Play.Key(KeyCode.Space);
            Assert.Equal(("Level", true), (Active, GameObject.Find("Battlefield") != null && mm == null));
        }
    }

    [Fact]
    public void J1_StartUnpausesButtonsToggleCanvasesOpenUrlQuit()
    {
        Play.Reset();
        Time.timeScale = 0;
        BuildMenu(false);
        Play.Frames(1);
        Assert.Equal(1f, Time.timeScale);
        mm.ChangeMenuCanvas(); mm.OptionsMenu();
        Assert.True(select.enabled && options.enabled);
        mm.ChangeMenuCanvas(); mm.OptionsMenu();
        Assert.False(select.enabled || options.enabled);
        mm.OpenUrl("https://example.org");
        mm.ExitApplication();
        Assert.Equal(("https://example.org", true), (Application.openedURL, Application.quitRequested));
    }

    // J2: loadout selection

    ChoicesController cc; Canvas selectCanvas; Button equip, start; Transform des;
    ChoicesHover[] soldiers, upgrades; Image[] headers = new Image[2];

    static readonly FieldInfo ChoiceType = typeof(ChoicesHover).GetField("choicesType", BindingFlags.NonPublic | BindingFlags.Instance);

    static ChoicesHover Choice(Transform inside, int type, int index)
    {
        var img = UI<Image>(inside);
        img.sprite = new Sprite { rect = new Rect(0, 0, 64, 80) };
        img.transform.position = new Vector3(100 + 60 * index, 300 - 100 * type, 0);
        if (type == 0) UI<Image>(img.transform);  // a soldier's portrait
        var ch = img.gameObject.AddComponent<ChoicesHover>();
        ChoiceType.SetValue(ch, Enum.ToObject(ChoiceType.FieldType, type));
        ch.index = index;
        (ch.name, ch.LongDes, ch.shortDes, ch.howToUse, ch.howToUseDetails) = ("N" + index, "L", "S", "H", "D");
        return ch;
    }

    void BuildLoadout() => Host.Load(() =>
    {
        var root = (selectCanvas = UI<Canvas>()).transform;
        NewCanvasManager().OpenCanvas(selectCanvas);
        des = UI<Image>(root, "ChoicesDescription").transform;
        UI<Image>(UI<Image>(des).transform);  // the picture, then name, long, short and how-to texts
        for (int i = 0; i < 4; i++) UI<Text>(des);
        UI<Text>(des.GetChild(4));
        equip = UI<Image>(root, "EquipButton").gameObject.AddComponent<Button>();
        UI<Image>(root, "RemoveButton").gameObject.AddComponent<Button>();
        cc = new GameObject("ChoicesController").AddComponent<ChoicesController>();
        cc.startBattleButton = start = UI<Button>(root);
        Image[] Slots() => Enumerable.Range(0, 5).Select(i => UI<Image>(root)).ToArray();
        (cc.finalSoldiers, cc.finalUpgrades) = (Slots(), Slots());
        (cc.soldiersCheckFull, cc.upgradesCheckFull) = (UI<Image>(root), UI<Image>(root));
        cc.soldiersCheckFull.enabled = cc.upgradesCheckFull.enabled = false;
        cc.insides = new GameObject[2];
        for (int t = 0; t < 2; t++)
        {
            var tab = UI<Image>(root).transform;  // a tab: its header with a label, then six choices inside
            UI<Text>((headers[t] = UI<Image>(tab)).transform);
            var inside = (cc.insides[t] = UI<Image>(tab).gameObject).transform;
            var chs = Enumerable.Range(0, 6).Select(i => Choice(inside, t == 0 ? 0 : 3, i)).ToArray();
            if (t == 0) soldiers = chs; else upgrades = chs;
        }
        cc.insides[1].SetActive(false);
    });

    static void Enter(ChoicesHover ch) => ch.OnPointerEnter(new PointerEventData(null));
    static void Exit(ChoicesHover ch) => ch.OnPointerExit(new PointerEventData(null));
    static void ClickOn(ChoicesHover ch, int button = 0) { Enter(ch); Play.Click(button); Exit(ch); }
    static void DoubleClick(ChoicesHover ch) { Enter(ch); Play.Click(); Play.Click(); Exit(ch); Play.Seconds(0.3f); }
    void ClickThenEquipButton(ChoicesHover ch) { ClickOn(ch); Play.Click(); equip.onClick.Invoke(); Play.Seconds(0.3f); }
    static Button[] RemoveButtons(ChoicesHover ch) => ch.GetComponentsInChildren<Button>();

    [Fact]
    public void J2_TenEquippedChoicesUnlockStartAndAreSaved()
    {
        Play.Reset();
        BuildLoadout();
        foreach (var i in new[] { 4, 2, 0 }) DoubleClick(soldiers[i]);
        foreach (var i in new[] { 1, 3 }) ClickThenEquipButton(soldiers[i]);
        Assert.False(start.interactable);
        cc.ChangeInside(1);  // the upgrades tab
        foreach (var i in new[] { 0, 1, 2 }) DoubleClick(upgrades[i]);
        foreach (var i in new[] { 3, 4 }) ClickThenEquipButton(upgrades[i]);
        Assert.True(start.interactable);

        ClickOn(upgrades[1], 1);  // a right click takes it out
        Assert.Equal((false, null, 0), (start.interactable, cc.finalUpgrades[1].sprite, RemoveButtons(upgrades[1]).Length));
        DoubleClick(upgrades[5]);
        Assert.True(start.interactable);
        var slots = cc.finalUpgrades.Select(s => s.sprite).ToArray();
        DoubleClick(upgrades[5]);  // already equipped: nothing changes
        Assert.Equal(slots, cc.finalUpgrades.Select(s => s.sprite).ToArray());
        Assert.Single(RemoveButtons(upgrades[5]));

        cc.SetSelectedPref();
        Assert.Equal(("4,2,0,1,3,", "0,5,2,3,4,"), (Pref("SelectedUnits"), Pref("SelectedUpgrades")));
    }

    [Fact]
    public void J2_SlowClicksOnlySelectAndTabsSwitch()
    {
        Play.Reset();
        BuildLoadout();
        var ch = soldiers[2];
        Enter(ch); Play.Click(); Play.Seconds(0.3f); Play.Click(); Exit(ch);  // too slow for a double click
        Play.Seconds(0.3f);
        Assert.Equal((false, null), (ch.isEquiped, cc.finalSoldiers[0].sprite));
        var texts = des.GetComponentsInChildren<Text>();
        Assert.Equal(new[] { "N2", "L", "S", "H", "D" }, texts.Where(t => t.enabled).Select(t => t.text));
        var picture = des.GetChild(0).GetComponent<Image>();
        Assert.Equal((ch.GetComponent<Image>().sprite, new Vector2(59, 75), Color.green),
            (picture.sprite, picture.rectTransform.sizeDelta, ch.transform.GetChild(0).GetComponent<Image>().color));
        Assert.Equal(ch.transform.position + new Vector3(28.5f, -40.5f, 0), equip.transform.position);

        cc.ChangeInside(1);
        Assert.Equal((false, true, 0.5f), (cc.insides[0].activeSelf, cc.insides[1].activeSelf, headers[0].color.a));
        Assert.True(texts.All(t => !t.enabled) && equip.transform.position == new Vector3(2000, 2000, 0));
    }

    [Fact]
    public void J2_RemoveButtonTakesOutItsPick()
    {
        Play.Reset();
        BuildLoadout();
        selectCanvas.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        for (int i = 0; i < 5; i++) DoubleClick(soldiers[i]);
        var ch = soldiers[2];
        var remove = Assert.Single(RemoveButtons(ch));
        Assert.Equal((true, Color.red), (cc.soldiersCheckFull.enabled, remove.GetComponent<Image>().color));
        Assert.Equal((ch.transform.position + new Vector3(14.25f, -20.25f, 0), new Vector3(0.5f, 0.5f, 0)),
            (remove.transform.position, remove.transform.lossyScale));  // under the choice, as big as on its canvas

        remove.onClick.Invoke();
        var slot = cc.finalSoldiers[2];
        Assert.Equal((false, 0, null, 0f, false), (ch.isEquiped, RemoveButtons(ch).Length, slot.sprite, slot.color.a, cc.soldiersCheckFull.enabled));
        Assert.Equal(new Vector2(53, 69), cc.finalSoldiers[0].rectTransform.sizeDelta);
    }

    // J3: options

    Options o; CanvasManager cm; Canvas canvas; CanvasScaler[] scalers; AudioMixer master, music;
    PostProcessLayer pp; StressReceiver clouds; CameraManager rig;

    // Each dropdown and slider calls its Options method on a change, as the scene wires them.
    void BuildOptions(bool start = true)
    {
        Host.Load(() =>
        {
            cm = NewCanvasManager();
            var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            (pp, clouds) = (cam.AddComponent<PostProcessLayer>(), cam.AddComponent<StressReceiver>());
            rig = new GameObject("CameraRig").AddComponent<CameraManager>();
            canvas = UI<Canvas>();
            scalers = new[] { canvas.gameObject.AddComponent<CanvasScaler>(), UI<Canvas>().gameObject.AddComponent<CanvasScaler>() };
            o = new GameObject("Options").AddComponent<Options>();
            Dropdown Drop(UnityAction<int> set, int count)
            {
                var d = UI<Dropdown>(canvas.transform);
                d.AddOptions(Enumerable.Repeat("", count).ToList());
                d.onValueChanged.AddListener(set);
                return d;
            }
            Slider Slide(float value, UnityAction<float> set)
            {
                var s = UI<Slider>(canvas.transform);
                (s.minValue, s.value) = (0.0001f, value);
                s.onValueChanged.AddListener(set);
                return s;
            }
            o.resolutionDropdwon = Drop(o.SetResolution, 0);
            (o.shadowsDropdown, o.ppDropdown, o.cameraShakeDropdown) = (Drop(o.ChangeShadows, 2), Drop(o.ChangePP, 2), Drop(o.ChangeClouds, 2));
            (o.TextureDropdown, o.antiAliasingDropdown) = (Drop(o.ChangeTexture, 4), Drop(o.ChangeAntiAliasing, 4));
            (o.audioSlider, o.musicSlider) = (Slide(0.8f, o.SetVolume), Slide(0.15f, o.SetMusicVolume));
            (o.masterMixer, o.musicMixer) = (master, music) = (new AudioMixer(), new AudioMixer());
            (o.cloudsProjector, o.postProccessing, o.cameraManager) = (clouds, pp, rig);
            (o.cameraSpeedText, o.cameraFocalLengthext) = (UI<Text>(canvas.transform), UI<Text>(canvas.transform));
        });
        if (start) Play.Frames(1);
    }

    [Fact]
    public void J3_DefaultsSavedSettingsAndEachChange()
    {
        Play.Reset();
        Screen.SetResolution(1920, 1080, true);
        (shadows, masterTextureLimit) = (ShadowQuality.All, 0);
        BuildOptions();
        bool low = SystemInfo.processorCount < 4;
        Assert.Equal(low ? new[] { "1", "2", "2", "3" } : new[] { "0", "0", "1", "1" }, new[] { "shadows", "texture", "pp", "antiAlaising" }.Select(Pref));
        Assert.Equal((low ? ShadowQuality.Disable : ShadowQuality.All, low ? 2 : 0, low ? 0 : 4, !low),
            (shadows, masterTextureLimit, antiAliasing, pp.enabled));
        Assert.Equal((Db(0.8f), Db(0.15f)), (Get(master, "AudioVol"), Get(music, "MusicVol")));
        Assert.Equal(new[] { "1280 x 720", "1920 x 1080" }, o.resolutionDropdwon.options.Select(x => x.text));

        // Saved settings, a fresh start: each one is applied.
        Host.Reset();
        foreach (var (k, v) in new[] { ("shadows", "0"), ("texture", "1"), ("pp", low ? "1" : "2"), ("antiAlaising", "2"), ("resSet", "Yes") })
            PlayerPrefs.SetString(k, v);
        PlayerPrefs.SetInt("clouds", 1);
        PlayerPrefs.SetInt("Res", 0);
        PlayerPrefs.SetFloat("Audio", 0.5f);
        PlayerPrefs.SetFloat("music", 0.3f);
        shadows = ShadowQuality.Disable;
        BuildOptions();
        Assert.Equal((ShadowQuality.All, 1, 2, low, false), (shadows, masterTextureLimit, antiAliasing, pp.enabled, clouds.enabled));
        Assert.Equal((Db(0.5f), Db(0.3f), 0.5f, 0.3f), (Get(master, "AudioVol"), Get(music, "MusicVol"), o.audioSlider.value, o.musicSlider.value));
        Assert.Equal((1280, 720, 0.65f), (Screen.width, Screen.height, scalers[1].scaleFactor));

        // The player picks each option in turn: applied and saved.
        for (int v = 3; v >= 0; v--)
        {
            o.antiAliasingDropdown.value = o.TextureDropdown.value = v;
            Assert.Equal((new[] { 8, 4, 2, 0 }[v], v, v + "", v + ""), (antiAliasing, masterTextureLimit, Pref("antiAlaising"), Pref("texture")));
        }
        o.ChangeAntiAliasing(7);
        Assert.Equal((8, "0"), (antiAliasing, Pref("antiAlaising")));
        foreach (var v in new[] { 1, 0 })
        {
            o.shadowsDropdown.value = o.cameraShakeDropdown.value = o.ppDropdown.value = v;
            Assert.Equal((v == 0 ? ShadowQuality.All : ShadowQuality.Disable, v == 0, v == 0), (shadows, clouds.enabled, pp.enabled));
            Assert.Equal((v + "", v, v == 0 ? "1" : "2"), (Pref("shadows"), PlayerPrefs.GetInt("clouds"), Pref("pp")));
        }
        (o.audioSlider.value, o.musicSlider.value) = (1f, 0.5f);
        Assert.Equal((0f, Db(0.5f), 1f, 0.5f), (Get(master, "AudioVol"), Get(music, "MusicVol"), PlayerPrefs.GetFloat("Audio"), PlayerPrefs.GetFloat("music")));
        o.resolutionDropdwon.value = 1;
        Assert.Equal((1920, 1080, 1, 1f), (Screen.width, Screen.height, PlayerPrefs.GetInt("Res"), scalers[1].scaleFactor));
    }

    [Fact]
    public void J3_CloudsRepairResolutionFilterAndUiScaleSteps()
    {
        Play.Reset();
        PlayerPrefs.SetInt("clouds", 5);
        var kept = Screen.resolutions;
        int[] widths = { 800, 1100, 1400, 1500, 1650, 1920 };  // then too narrow, and too slow a refresh rate
        Screen.resolutions = widths.Append(640).Append(1024).Select(w => new Resolution { width = w, height = 600, refreshRate = w == 1024 ? 30 : 60 }).ToArray();
        BuildOptions();
        Screen.resolutions = kept;
        Assert.Equal(0, PlayerPrefs.GetInt("clouds"));
        Assert.Equal(widths.Select(w => w + " x 600"), o.resolutionDropdwon.options.Select(x => x.text));
        var scales = new[] { 0.45f, 0.58f, 0.65f, 0.8f, 0.9f, 1f };
        for (int i = 0; i < widths.Length; i++)
        {
            o.SetResolution(i);
            Assert.Equal((widths[i], i, scales[i], scales[i]), (Screen.width, PlayerPrefs.GetInt("Res"), scalers[0].scaleFactor, scalers[1].scaleFactor));
        }
        Screen.SetResolution(1920, 1080, true);
    }

    [Fact]
    public void J3_KeysCameraAndSceneButtons()
    {
        Play.Reset();
        buildScene = i => { if (i == 1) BuildOptions(false); else new GameObject("Menu"); };
        SceneManager.LoadScene(1);
        Play.Frames(1);
        var pause = UI<Canvas>();
        cm.OpenCanvas(pause);
        cm.OpenCanvas(canvas);  // opening one hides the one before
        Assert.False(pause.enabled);
        Play.Key(KeyCode.Escape);
        Assert.Equal((false, 0), (canvas.enabled, cm.equipedCanvass.Count));
        Play.Key(KeyCode.Escape);  // nothing open: nothing happens
        Assert.DoesNotContain(Play.Logs, x => x.StartsWith("Exception"));
        Play.Key(KeyCode.K);
        Assert.False(PlayerPrefs.HasKey("shadows"));

        o.SetCameraSpeed(2f);
        Assert.Equal((10f, 40f, "10"), (rig.inOustSpeed, rig.lateralSpeed, o.cameraSpeedText.text));
        var focal = Camera.main.focalLength;
        o.SetCameraFOV(1f);
        Assert.Equal(focal * 1.5f, Camera.main.focalLength, 3);

        var before = o;
        PlayerPrefs.SetString("Tutorial", "true");
        Time.timeScale = 0;
        o.ApplicationReload();
        Assert.Equal(("Level", 1f, "false"), (Active, Time.timeScale, Pref("Tutorial")));
        Assert.True(before == null && o != null);
        Time.timeScale = 0;
        o.ApplicationMainMenu();
        Assert.Equal(("MainMenu", 1f), (Active, Time.timeScale));
        Assert.NotNull(GameObject.Find("Menu"));
    }
}
