using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Level;

/// <summary>
/// Builds the main menu (scene "MainMenu", build index 0) in code as its scene holds it: the objects
/// the scripts find by tag, the children they index and the fields the scene sets. Art is blank.
///
/// The main canvas opens the select and options canvases through the CanvasManager, holds the Website
/// and Exit buttons and the loading screen. The select canvas holds the description panel, the equip
/// button and the remove button that Equip copies, the soldiers and upgrades tabs (a header, then the
/// choices inside), the ten loadout slots and the start button, which saves the loadout and loads the
/// battle. The options canvas is the one the battle holds too (Level.OptionsScreen). Build registers
/// both scenes and loads this one; the static fields below point to the objects of the last build.
/// </summary>
public static class Menu
{
    public const string SceneName = "MainMenu";
    /// <summary>The game's page that the Website button opens; the scene holds it, the scripts do not.</summary>
    public const string WebsiteUrl = "https://example.org/tower-defence";

    public static MainMenuManager Manager;
    public static ChoicesController Choices;
    public static CanvasManager CanvasManager;
    public static Options Options;
    public static Canvas SelectCanvas, OptionsCanvas;
    public static Button PlayButton, OptionsButton, EquipButton, StartButton;
    public static Button[] TabButtons;
    public static Transform Description;
    /// <summary>Soldiers in Level.Units order, so a choice's index points into allUnits.</summary>
    public static ChoicesHover[] Soldiers;
    /// <summary>Upgrades in tier order; a choice's index is its tier digit then its index digit.</summary>
    public static ChoicesHover[] Upgrades;

    /// <summary>What each soldier does, in Level.UnitNames order.</summary>
    static readonly string[] SoldierTexts =
    {
        "Eight rounds a clip; throws grenades with the grenade upgrade.",
        "A rocket that hurts every enemy around the hit.",
        "Long range and heavy damage; aims at armour first.",
        "A thirty-round belt whose bullets slow the enemy.",
        "Stands on the bicycle path, rides at an enemy and blows up.",
        "Sends a medic out to heal wounded defenders in range.",
        "Heavy armour and a fast gun.",
    };

    public static void Build()
    {
        Register();
        SceneManager.LoadScene(SceneName);
    }

    internal static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != SceneName) return;
        Host.Load(() =>
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var rig = Go("CameraRig", null, new Vector3(0, 2, -10)).AddComponent<CameraManager>();
            var cam = Go("Main Camera", rig.transform, Vector3.zero, "MainCamera");
            var camera = cam.AddComponent<Camera>();
            cam.AddComponent<PostProcessLayer>();
            cam.AddComponent<StressReceiver>();
            CanvasManager = Go("CanvasManager", null, Vector3.zero, "CanvasManager").AddComponent<CanvasManager>();
            BuildMain();
            BuildSelect();
            Options = OptionsScreen(rig, camera, out OptionsCanvas);
            Btn(OptionsCanvas.transform, "Back", () => Manager.OptionsMenu());
            Manager.optionsMenu = OptionsCanvas;

            // Soldiers in the background, each starting its shooting clip on its own.
            for (int i = 0; i < 3; i++)
            {
                var soldier = Go("MenuSoldier" + i, null, new Vector3(-3 + 3 * i, 0, 0));
                soldier.AddComponent<Animator>();
                Go("Model", soldier.transform).AddComponent<MeshRenderer>();
                soldier.AddComponent<MenuUnit>();
            }
        });
    }

    static void BuildMain()
    {
        var main = Go("MainCanvas");
        var canvas = main.AddComponent<Canvas>();
        main.AddComponent<CanvasScaler>();
        PlayButton = Btn(main.transform, "Play", () => CanvasManager.OpenCanvas(SelectCanvas));
        OptionsButton = Btn(main.transform, "Options", () => CanvasManager.OpenCanvas(OptionsCanvas));
        Btn(main.transform, "Website", () => Manager.OpenUrl(WebsiteUrl));
        Btn(main.transform, "Exit", () => Manager.ExitApplication());

        Manager = Go("MainMenuManager").AddComponent<MainMenuManager>();
        Manager.MainMenu = canvas;
        Manager.mixer = MasterMixer;
        var loading = UI<Image>("LoadingScreen", main.transform).gameObject;
        Manager.loadingScreen = loading;
        Manager.loadingImages = Sprites(6);
        Manager.loadingImage = UI<Image>("LoadingImage", loading.transform, new Vector3(960, 100, 0));
        Manager.anyKeySprite = new Sprite { rect = new Rect(0, 0, 300, 40) };
        Manager.slider = UI<Slider>("Progress", loading.transform, new Vector3(960, 60, 0));
        Manager.progressText = UI<Text>("Percent", loading.transform, new Vector3(960, 30, 0));
        loading.SetActive(false);
    }

    static void BuildSelect()
    {
        var root = Go("SelectCanvas");
        SelectCanvas = root.AddComponent<Canvas>();
        SelectCanvas.enabled = false;
        root.AddComponent<CanvasScaler>();
        var select = root.transform;
        Manager.SelectMenu = SelectCanvas;

        // The description panel: picture (with the soldier's portrait), name, long and short texts,
        // the how-to text with its details.
        Description = UI<Image>("Description", select, new Vector3(1500, 600, 0), "ChoicesDescription").transform;
        UI<Image>("Portrait", UI<Image>("Picture", Description).transform);
        UI<Text>("Name", Description);
        UI<Text>("Long", Description);
        UI<Text>("Short", Description);
        UI<Text>("Details", UI<Text>("HowToUse", Description).transform);
        EquipButton = UIButton("EquipButton", select, "EquipButton");
        UIButton("RemoveButton", select, "RemoveButton");

        Choices = Go("ChoicesController").AddComponent<ChoicesController>();
        Choices.insides = new GameObject[2];
        TabButtons = new Button[2];
        var choiceType = typeof(ChoicesHover).GetField("choicesType", BindingFlags.NonPublic | BindingFlags.Instance);
        ChoicesHover Choice(Transform inside, int type, int index, int slot, string name, string text, string how)
        {
            var img = UI<Image>(name, inside, new Vector3(150 + 90 * (slot % 7), 800 - 120 * (slot / 7), 0));
            img.sprite = new Sprite { rect = new Rect(0, 0, 64, 80) };
            if (type == 0) UI<Image>("Portrait", img.transform);
            var ch = img.gameObject.AddComponent<ChoicesHover>();
            choiceType.SetValue(ch, Enum.ToObject(choiceType.FieldType, type));
            ch.index = index;
            ch.name = name; ch.LongDes = text; ch.shortDes = text; ch.howToUse = "How to use"; ch.howToUseDetails = how;
            return ch;
        }
        Transform Tab(int t, string title)
        {
            var tab = Go(title + "Tab", select).transform;
            UI<Text>("Title", UI<Image>("Header", tab).transform).text = title;
            int i = t;
            TabButtons[t] = Btn(select, title + "Button", () => Choices.ChangeInside(i));
            return (Choices.insides[t] = Go("Inside", tab)).transform;
        }

        var soldiers = Tab(0, "Soldiers");
        Soldiers = new ChoicesHover[UnitNames.Length];
        for (int i = 0; i < Soldiers.Length; i++)
            Soldiers[i] = Choice(soldiers, 0, i, i, UnitNames[i], SoldierTexts[i], "Pick it in battle and place it beside the road.");
        var upgrades = Tab(1, "Upgrades");
        Upgrades = new ChoicesHover[17];
        for (int tier = 0, n = 0; tier < 3; tier++)
            for (int i = 0; i < UpgradeTitles[tier].Length; i++, n++)
                Upgrades[n] = Choice(upgrades, 3, 10 * (tier + 1) + i, n, UpgradeTitles[tier][i], UpgradeTitles[tier][i],
                    "Buy it in battle; an active one is carried to a unit.");
        Choices.insides[1].SetActive(false);

        Image Slot(int i, int row) { var s = UI<Image>("Slot" + i, select, new Vector3(300 + 80 * i, 200 - 90 * row, 0)); s.color = new Color(1, 1, 1, 0); return s; }
        Choices.finalSoldiers = new Image[5];
        Choices.finalUpgrades = new Image[5];
        for (int i = 0; i < 5; i++) { Choices.finalSoldiers[i] = Slot(i, 0); Choices.finalUpgrades[i] = Slot(i, 1); }
        Choices.soldiersCheckFull = UI<Image>("SoldiersFull", select, new Vector3(720, 200, 0));
        Choices.upgradesCheckFull = UI<Image>("UpgradesFull", select, new Vector3(720, 110, 0));
        Choices.soldiersCheckFull.enabled = Choices.upgradesCheckFull.enabled = false;
        Manager.tutorialToggle = UI<Toggle>("Tutorial", select, new Vector3(1500, 150, 0));
        StartButton = Btn(select, "Start", () => { Choices.SetSelectedPref(); Manager.LoadLevel(1); });
        Choices.startBattleButton = StartButton;
        Btn(select, "Back", () => Manager.ChangeMenuCanvas());
    }

    /// <summary>A UI element: its transform is a RectTransform, placed in canvas pixels.</summary>
    static T UI<T>(string name, Transform parent, Vector3 position = default, string tag = null) where T : Component
    {
        var go = Go(name, parent, position, tag);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    /// <summary>A button off screen, where the selection screen parks it until it is shown.</summary>
    static Button UIButton(string name, Transform parent, string tag)
        => UI<Image>(name, parent, new Vector3(2000, 2000, 0), tag).gameObject.AddComponent<Button>();
}
