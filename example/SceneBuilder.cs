/*
 * Builds scene 0 in code. Root objects are created inactive, game components are added to them and
 * their serialized fields are filled, either directly or by reflection through Set. Levels, coins
 * and the record row are made as prefabs that Build never activates. The UI tree is built under
 * Canvas and wired into UiManagerNew and MultiLanguageControl. After all explicit wiring,
 * FillEmptyFields gives each remaining empty component field a placeholder child. Only then are
 * the roots activated, in creation order. The roots list is the shared state that ties Root,
 * FillEmptyFields and activation together, and Build clears it at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dreamteck.Splines;
using GameUI;
using TMPro;
using ToolScripts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene 0 as Unity's scene file would hold it, with the game's classes and blank art.
/// Every object is set up inactive and turned on at the end, so each Awake sees its fields.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// One player with id 0 plus four AI with ids 1 to 4. The same count sizes the searching slots
    /// and leaderboard rows, and the physics-simulation runner takes the next id, 5.
    /// </summary>
    public const int RunnerCount = 5;
    /// <summary>
    /// Level positions are fractions of this length: jump mark at 15, double-jump mark at 27.5,
    /// swing at 25, air boots at 40 and finish at 50.
    /// </summary>
    public const float TrackLength = 50f;

    /// <summary>
    /// Set in BuildUi before any panel is built, because every panel builder parents itself under
    /// it. Host.Show reads the visible texts from it.
    /// </summary>
    public static Transform Canvas { get; private set; }

    /// <summary>
    /// Every object made by Root, in creation order. FillEmptyFields walks them, and activation
    /// follows this order.
    /// </summary>
    private static readonly List<GameObject> roots = new List<GameObject>();

    public static void Build()
    {
        // Emptied first, so a second build does not fill or activate objects from an earlier one.
        roots.Clear();

        var gameManager = Root("GameManager").AddComponent<GameManager>();
        Root("BasicCoroutineHandler").AddComponent<BasicCoroutineHandler>();
        Root("SeasonManager").AddComponent<SeasonManager>();
        // Set before the object is activated, so its Awake sees false.
        Root("sceneReloader").AddComponent<TalbelixSceneGec>().loadOnStart = false;

        var mainCamera = Root("Main Camera");
        // The tag lets Camera.main find this camera.
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CameraFollower>();
        var light = Root("Directional Light").AddComponent<Light>();

        var runners = new List<Controller>();
        // Material i belongs to runner i, so material 0 is the player's and Skip(1) later hands
        // materials 1 to 4 to the AI skins.
        var materials = Enumerable.Range(0, RunnerCount).Select(i => new Material { name = "runnerMaterial" + i }).ToList();
        for (int i = 0; i < RunnerCount; i++)
        {
            // Authored speeds differ a little: the player is in the middle of the field.
            runners.Add(Runner(i == 0 ? "Player" : "AI" + i, i, materials[i], new[] { 10f, 9.4f, 9.7f, 10.3f, 10.6f }[i]));
        }

        var simulation = Root("PhysicsSimulation").AddComponent<PhysicsSimulation>();
        // The simulation runner is a root too, so it is filled and activated like the others. Its
        // id equals RunnerCount, so it gets no AI component.
        Set(simulation, "simulationPlayer", Runner("simulationRunner", RunnerCount, new Material(), 10f));

        var skins = Textures("skin", 6);
        var colors = Textures("color", 6);
        // The store's t-shirts are some of the AI colour textures, which AI runners never draw while worn.
        var tshirts = colors.Take(3).ToList();
        var colorPairs = ScriptableObject.CreateInstance<MaterialColorPair>();
        // Twelve pairs: i runs from 0 to 5 over the skins, then 6 to 11 over the colours. The
        // colour is (i/12, 1 - i/12, 0.5), so color2 at i = 8 gets (0.67, 0.33, 0.5) and every
        // texture has its own colour.
        colorPairs.colors = skins.Concat(colors).Select((texture, i) =>
            new MatColorPair { texture = texture, color = new Color(i / 12f, 1 - i / 12f, 0.5f) }).ToList();
        var skinManager = Root("AiSkinManager").AddComponent<AiSkinManager>();
        Set(skinManager, "aiMaterials", materials.Skip(1).ToList());
        Set(skinManager, "skins", skins);
        Set(skinManager, "colors", colors);
        skinManager.materialColorPair = colorPairs;

        var storeModel = Root("storeModel").AddComponent<StoreModelScript>();
        storeModel.material = new Material { name = "storeMaterial" };
        // The store model gets its own four characters, all sharing storeMaterial.
        storeModel.characters = Characters(storeModel.transform, storeModel.material);
        var storeManager = Root("storeManager").AddComponent<StoreManager>();
        storeManager.tshirts = tshirts;
        storeManager.storeModel = storeModel;

        var coinManager = Root("CoinManager").AddComponent<CoinManager>();
        // The list order is Normal, then Bonus.
        Set(coinManager, "coinPrefabs", new List<Coin> { CoinPrefab(CoinType.Normal), CoinPrefab(CoinType.Bonus) });
        Set(coinManager, "coinCollectedParticles", Enumerable.Range(0, 3)
            .Select(i => Child<ParticleSystem>("coinParticle" + i, coinManager.transform)).ToList());

        BuildThemes(Root("ThemeManager").AddComponent<ThemeManager>());

        var worldRecord = ScriptableObject.CreateInstance<WorldRecordData>();
        // Map ids 1 to 4 get records of 14 + id * 0.5, so map 1 has 14.5 and map 4 has 16.
        worldRecord.worldRecordData = Enumerable.Range(1, 4)
            .Select(id => new MapWorldRecordData { mapID = id, worldRecord = 14f + id * 0.5f }).ToList();

        // Levels are prefabs, so nothing in them wakes until the game instantiates one.
        gameManager.levels = Enumerable.Range(1, 3).Select(i => LevelPrefab("Map" + i)).ToList();
        gameManager.marketingLevels = new List<Level> { LevelPrefab("MarketingMap1"), LevelPrefab("MarketingMap2") };
        gameManager.mapList = new List<int> { 1, 2, 3 };
        gameManager.players = runners;
        gameManager.aiNames = new List<string> { "Bolt", "Dash", "Zip", "Rocket", "Comet", "Blaze", "Flash", "Nova" };
        gameManager.worldRecord = worldRecord;
        gameManager.lightSource = light;

        // Needs the runners and their materials for the searching slots, so it runs after both
        // lists exist.
        BuildUi(runners, materials);

        foreach (var root in roots)
        {
            // Runs after all explicit assignments and before activation. Only fields still empty
            // get placeholders, and each Awake then sees a filled field. Prefabs are not roots, so
            // they are never filled.
            FillEmptyFields(root);
        }

        // The settings panel stays off until it is opened.
        foreach (var root in roots.Where(r => r.name != "settingsPanel"))
        {
            root.SetActive(true);
        }
    }

    #region Objects

    /// <summary>
    /// Starting inactive keeps Awake from running on half-built objects until Build activates them.
    /// </summary>
    private static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child keeps its local values, so a new child sits at
        // its parent's origin. Children are active themselves but stay inactive until their root
        // is activated.
        go.transform.SetParent(parent, false);
        return go;
    }

    private static T Child<T>(string name, Transform parent) where T : Component
    {
        return Child(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Not added to roots, so Build neither fills nor activates a prefab.
    /// </summary>
    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        Engine.MakePrefab(go);
        return go;
    }

    /// <summary>
    /// Sets a serialized private field, as the inspector would.
    /// </summary>
    private static void Set(object target, string field, object value)
    {
        // With DeclaredOnly absent but no FlattenHierarchy, private fields declared on base
        // classes are not found. The field must belong to the runtime type, or GetField returns
        // null and SetValue throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .SetValue(target, value);
    }

    private static BoxCollider Trigger(GameObject go, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return box;
    }

    private static List<Texture> Textures(string name, int count)
    {
        // Each texture is 1x1 and named with its index, such as "skin0" to "skin5".
        return Enumerable.Range(0, count).Select(i => (Texture)new Texture2D(1, 1) { name = name + i }).ToList();
    }

    private static AnimationCurve Linear()
    {
        // Maps 0 to 0 and 1 to 1, so an animation driven by it moves at a steady rate.
        return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    }

    /// <summary>
    /// A child object of the field's type, named after the field, for each component or object
    /// field that the scene leaves empty.
    /// </summary>
    private static void FillEmptyFields(GameObject root)
    {
        // The component list is taken before any placeholder is added, so placeholders created
        // here are not scanned themselves.
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Walks from the concrete type up toward MonoBehaviour, so inherited serialized fields
            // are covered as well. It stops at the first type outside the game's assembly, which
            // leaves Unity's own UI components untouched.
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.Assembly != typeof(GameManager).Assembly)
                    break;

                // DeclaredOnly lists each field once, at the level that declares it.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize are filled: public ones or those marked
                    // SerializeField.
                    bool serialized = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
                    // Filled fields are kept, and abstract field types are skipped because
                    // AddComponent cannot create them.
                    if (!serialized || field.GetValue(component) != null || field.FieldType.IsAbstract)
                        continue;

                    // For example, an empty public Image field named icon becomes a child "icon"
                    // carrying an Image. Lists, materials and other non-component types stay null.
                    if (field.FieldType == typeof(GameObject))
                        field.SetValue(component, Child(field.Name, component.transform));
                    else if (field.FieldType == typeof(Transform) || field.FieldType == typeof(RectTransform))
                        field.SetValue(component, Child(field.Name, component.transform).transform);
                    else if (typeof(Component).IsAssignableFrom(field.FieldType))
                        field.SetValue(component, Child(field.Name, component.transform).AddComponent(field.FieldType));
                }
            }
        }
    }

    #endregion

    #region Runners

    private static Controller Runner(string name, int id, Material material, float speed)
    {
        var go = Root(name);
        var body = go.AddComponent<Rigidbody>();
        // Gravity is off on the body; the controller is given its own gravity and climbGravity
        // values below.
        body.useGravity = false;
        var capsule = go.AddComponent<CapsuleCollider>();
        capsule.height = 2;
        var controller = go.AddComponent<Controller>();
        Set(controller, "rigid", body);
        Set(controller, "coll", capsule);
        go.AddComponent<StateManager>();
        go.AddComponent<JumpManager>();
        go.AddComponent<PlatformEffectorManager.AirBootsEffector>();
        // Only ids 1 to 4 get AI, so the player (0) and the simulation runner (RunnerCount) are
        // left uncontrolled by it.
        if (id > 0 && id < RunnerCount)
            go.AddComponent<AIPlayerNew>();

        Set(controller, "characters", Characters(go.transform, material));
        Set(controller, "gravity", 30f);
        Set(controller, "climbGravity", 10f);
        Set(controller, "moveSpeed", speed);
        Set(controller, "jumpPower", 12f);
        Set(controller, "fallmultiplier", 1f);
        Set(controller, "doubleJumpPower", 0.8f);
        // Spreads runners sideways: 0 for the player, 2.0 for AI4 and 2.5 for the simulation
        // runner.
        Set(controller, "zOffset", id * 0.5f);
        Set(controller, "playerMaterial", material);
        // Mask value 1 is bit 0 only, so ground checks hit layer 0.
        controller.groundLayerMask = 1;
        controller.playerID = id;
        return controller;
    }

    /// <summary>
    /// The four character models a runner or a store model can wear, ids 0 to 3.
    /// </summary>
    private static List<CharacterBase> Characters(Transform parent, Material material)
    {
        var characters = new List<CharacterBase>();
        // Ids 0 to 3 match the list index. Each model has an Animator and a "mesh" renderer, and
        // all four get the one material passed in.
        for (int id = 0; id < 4; id++)
        {
            var character = Child<CharacterBase>("character" + id, parent);
            character.id = id;
            character.gameObject.AddComponent<Animator>();
            Child<SkinnedMeshRenderer>("mesh", character.transform).material = material;
            characters.Add(character);
        }

        return characters;
    }

    #endregion

    #region Level

    private static Coin CoinPrefab(CoinType type)
    {
        // Named from the enum value, giving "NormalCoin" and "BonusCoin".
        var coin = Prefab(type + "Coin").AddComponent<Coin>();
        coin.type = type;
        coin.goldTransform = Child("gold", coin.transform).transform;
        // A 1x2x2 trigger, so runners pick the coin up by overlap rather than by collision.
        Trigger(coin.gameObject, new Vector3(1, 2, 2));
        return coin;
    }

    /// <summary>
    /// One straight lap along x: start, a plain and a double-jump AI mark, air boots, coins, a
    /// swing beside the track and a teleport finish back to the start.
    /// </summary>
    private static Level LevelPrefab(string name)
    {
        // The prefab root sits at the origin, so the world positions set below are also offsets
        // within the level.
        var level = Prefab(name).AddComponent<Level>();
        level.startDirection = Vector3.right;
        // The start is a child at local zero, so runners start at x = 0.
        level.startPosition = Child("start", level.transform);
        level.navMesh = level.gameObject.AddComponent<NavMeshManager>();
        level.props = Child("props", level.transform);

        var finish = Child<LevelFinish>("finish", level.transform);
        finish.transform.position = new Vector3(TrackLength, 0, 0);
        Trigger(finish.gameObject, new Vector3(1, 10, 10));
        // With teleportFinish on and the start as the target, reaching x = 50 sends a runner back
        // to x = 0 for the next lap.
        Set(finish, "teleportFinish", true);
        Set(finish, "teleportPosition", level.startPosition.transform);
        level.finishPosition = finish.transform;

        var mark = Child<TriggerInfo>("jumpMark", level.transform);
        mark.gameObject.layer = 11;
        // Placed at 0.3 of the track, x = 15, with a trigger 10 deep so it spans every runner's
        // zOffset lane.
        mark.transform.position = new Vector3(TrackLength * 0.3f, 0, 0);
        Trigger(mark.gameObject, new Vector3(1, 4, 10));

        var doubleMark = Child<TriggerInfo>("doubleJumpMark", level.transform);
        doubleMark.gameObject.layer = 11;
        doubleMark.isDoubleJump = true;
        // At 0.55 of the track, x = 27.5.
        doubleMark.transform.position = new Vector3(TrackLength * 0.55f, 0, 0);
        Trigger(doubleMark.gameObject, new Vector3(1, 4, 10));

        var airBoots = Child<AirBootsPlatform>("airBoots", level.transform);
        // At 0.8 of the track, x = 40, with a 4-wide trigger.
        airBoots.transform.position = new Vector3(TrackLength * 0.8f, 0, 0);
        Trigger(airBoots.gameObject, new Vector3(4, 3, 10));
        Set(airBoots, "airForce", 40f);
        Set(airBoots, "forceAcceleration", 40f);
        Set(airBoots, "maxAirForce", 60f);

        // Normal coins run from x = 5 to 12.5, and bonus coins from 5 to 45.
        level.normalGoldPath = CoinPathObject("normalGoldPath", level.transform, CoinType.Normal, 5, TrackLength * 0.25f);
        level.bonusGoldPath = CoinPathObject("bonusGoldPath", level.transform, CoinType.Bonus, 5, TrackLength - 5);

        var swing = Child<SwingRotate>("swing", level.transform);
        // At x = 25 and 8 up, with z = 5 placing it beside the lanes, whose offsets run 0 to 2.5.
        swing.transform.position = new Vector3(TrackLength * 0.5f, 8, 5);
        swing.startEular = new Vector3(0, 0, 60);
        swing.finishEular = new Vector3(0, 0, -60);
        swing.speed = 90;
        // Both keys have value 1, so the speed factor is flat across the swing.
        swing.speedCurve = new AnimationCurve(new Keyframe(-1, 1), new Keyframe(1, 1));
        swing.startDirection = 1;
        // The seat hangs 4 below the pivot, so it traces an arc as the swing rotates.
        Child<Swing>("swingSeat", swing.transform).transform.localPosition = new Vector3(0, -4, 0);

        return level;
    }

    private static GameObject CoinPathObject(string name, Transform level, CoinType type, float from, float to)
    {
        var holder = Child(name, level);
        // The holder stays inactive until something turns it on.
        holder.SetActive(false);
        var path = Child<CoinPath>("coinPath", holder.transform);
        // Two spline points at height 0.5 make a straight coin line along x between the two
        // distances.
        path.gameObject.AddComponent<SplineComputer>().points = new[] { new Vector3(from, 0.5f, 0), new Vector3(to, 0.5f, 0) };
        Set(path, "coinType", type);
        return holder;
    }

    private static void BuildThemes(ThemeManager themes)
    {
        // Three themes, with the red channel set to i/3, giving 0, 0.33 and 0.67 so each theme's
        // colours differ.
        themes.themes = Enumerable.Range(0, 3).Select(i => new LevelTheme
        {
            sideTexture = new Texture2D(1, 1) { name = "side" + i },
            groundTexture = new Texture2D(1, 1) { name = "ground" + i },
            bgTexture = new Texture2D(1, 1) { name = "bg" + i },
            onlyOneColor = new Color(i / 3f, 0.5f, 1f),
            gradientTopColor = new Color(i / 3f, 0.3f, 1f),
            gradientBottomColor = new Color(i / 3f, 0.8f, 1f)
        }).ToList();
        themes.newThemes = Enumerable.Range(0, 3).Select(i => new LevelNewTheme
        {
            groundColor = new Color(i / 3f, 0.6f, 0.9f),
            sideLineColor = new Color(i / 3f, 0.9f, 0.9f),
            capsuleColor = new Color(i / 3f, 0.4f, 0.9f),
            bgTexture = new Texture2D(1, 1) { name = "newBg" + i },
            onlyOneColor = new Color(i / 3f, 0.5f, 1f),
            gradientTopColor = new Color(i / 3f, 0.3f, 1f),
            gradientBottomColor = new Color(i / 3f, 0.8f, 1f)
        }).ToList();

        // Every public Material field on ThemeManager gets a fresh material named after the field,
        // including the ground materials that Host.Show reads.
        foreach (var field in typeof(ThemeManager).GetFields().Where(f => f.FieldType == typeof(Material)))
        {
            field.SetValue(themes, new Material { name = field.Name });
        }
    }

    #endregion

    #region UI

    private static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Child<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>
    /// The Image gives the button a graphic. The optional action is wrapped as a listener, so
    /// "click" in Host triggers it.
    /// </summary>
    private static Button Button(string name, Transform parent, Action onClick = null)
    {
        var button = Child<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        if (onClick != null)
            button.onClick.AddListener(() => onClick());
        return button;
    }

    private static Image Image(string name, Transform parent)
    {
        return Child<Image>(name, parent);
    }

    private static void BuildUi(List<Controller> runners, List<Material> materials)
    {
        // Turned on before the canvas, so the language is picked before any panel asks for a text.
        var language = Root("MultiLanguageControl").AddComponent<MultiLanguageControl>();
        // One font per language, five in all.
        language.allFonts = new[] { Languages.EN, Languages.RU, Languages.ZH, Languages.JA, Languages.KO }
            .Select(Font).ToList();

        var canvas = Root("Canvas");
        Canvas = canvas.transform;
        var uiCamera = Child<Camera>("UI Camera", Canvas);
        // Orthographic size 5 shows 10 world units vertically.
        uiCamera.orthographicSize = 5;

        var ui = Root("UiManager").AddComponent<UiManagerNew>();
        ui.uiCamera = uiCamera;

        var loading = Child<LoadingPanel>("loadingPanel", Canvas);
        loading.bgColor = loading.gameObject.AddComponent<Image>();
        loading.loadingText = Text("loadingText", loading.transform);

        // The panel builders all parent under Canvas, which was assigned just above.
        ui.mainMenuUi = MainMenu(ui, language);
        ui.searchingPanel = Searching(ui, runners, materials);
        ui.gamePlayUi = GamePlay(ui, language);
        ui.finishUi = Finish(language);
        ui.worldRecordUi = WorldRecord(language);
        ui.bonusLoadingUi = BonusLoading(language);
        ui.bonusFinishUi = BonusFinish(language);

        ui.noAdsPopup = Child("noAdsPopup", Canvas);
        // The close button hides the popup, which itself starts hidden.
        Button("noAdsCloseButton", ui.noAdsPopup.transform, () => ui.noAdsPopup.SetActive(false));
        ui.noAdsPopup.SetActive(false);

        var rateUs = Child("rateUsPopup", Canvas);
        language.rateUsTitle = Text("rateUsTitle", rateUs.transform);
        language.dontRateButtonText = Text("dontRateButtonText", rateUs.transform);
        language.rateButtonText = Text("rateButtonText", rateUs.transform);
        // Only its texts are handed to the language control; the popup starts hidden.
        rateUs.SetActive(false);

        // Made as a root so FillEmptyFields reaches it, then moved under the canvas. Build's
        // activation filter keeps it off.
        var settingsPanel = Root("settingsPanel");
        settingsPanel.transform.SetParent(Canvas, false);
        var settings = settingsPanel.AddComponent<SettingsManager>();
        settings.distanceText = Text("distanceText", settingsPanel.transform);
        settings.aiLevelText = Text("aiLevelText", settingsPanel.transform);
        settings.marketingMapText = Text("marketingMapText", settingsPanel.transform);
    }

    private static TextMeshProFont Font(Languages language)
    {
        // The font asset is named after the language, such as "EN font".
        var font = new TextMeshProFont { languageType = language, fontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>() };
        font.fontAsset.name = language + " font";
        // Each public Material field gets a material named after the language and the field.
        foreach (var field in typeof(TextMeshProFont).GetFields().Where(f => f.FieldType == typeof(Material)))
        {
            field.SetValue(font, new Material { name = language + " " + field.Name });
        }

        return font;
    }

    private static ProgressBarScript SeasonBar(string name, Transform parent)
    {
        var bar = Child<ProgressBarScript>(name, parent);
        bar.progressBarBg = Image("progressBarBg", bar.transform);
        // The background is 400x40. The empty and filled bar parents are layout groups, so their
        // parts line up side by side.
        bar.progressBarBg.rectTransform.sizeDelta = new Vector2(400, 40);
        bar.emptyBarParent = Child<HorizontalLayoutGroup>("emptyBars", bar.transform).GetComponent<RectTransform>();
        bar.filledBarParent = Child<HorizontalLayoutGroup>("filledBars", bar.transform).GetComponent<RectTransform>();
        bar.progressBarPartSprite = new Sprite();
        bar.currentLevelText = Text("currentSeasonText", bar.transform);
        bar.nextLevelText = Text("nextSeasonText", bar.transform);
        bar.fillBarAnimationCurve = Linear();
        return bar;
    }

    private static MainMenuUi MainMenu(UiManagerNew ui, MultiLanguageControl language)
    {
        var menu = Child<MainMenuUi>("mainMenu", Canvas);
        menu.mainPanel = Child("mainPanel", menu.transform);
        var main = menu.mainPanel.transform;
        menu.progressBarScript = SeasonBar("seasonBar", main);
        menu.nicknameInputField = Child<TMP_InputField>("nicknameInputField", main);
        menu.playButton = Button("playButton", main);
        menu.openStoreButton = Button("openStoreButton", main);
        menu.recordButton = Button("recordButton", main);
        menu.noAdsButton = Button("noAdsButton", main);
        menu.goldText = Text("goldText", main);

        menu.bonusLevelTitle = Child("bonusLevelTitle", main);
        // Both title groups hold children named "bonusTitle" and "bonusLevelTitle", so Host.Find
        // by name reaches only one of each pair.
        language.mainMenuBonusTextUnderlay = Text("bonusTitle", menu.bonusLevelTitle.transform);
        language.mainMenuBonusLevelTextUnderlay = Text("bonusLevelTitle", menu.bonusLevelTitle.transform);
        menu.bonusLevelTitleForeign = Child("bonusLevelTitleForeign", main);
        language.mainMenuBonusText = Text("bonusTitle", menu.bonusLevelTitleForeign.transform);
        language.mainMenuBonusLevelText = Text("bonusLevelTitle", menu.bonusLevelTitleForeign.transform);

        menu.storePanel = Child("storePanel", menu.transform);
        menu.closeStoreButton = Button("closeStoreButton", menu.storePanel.transform);

        menu.popupPanel = Child("newMapPopup", menu.transform);
        menu.newMapPopupImage = Image("newMapImage", menu.popupPanel.transform);
        language.newMapUnlockedText = Text("newMapUnlockedText", menu.popupPanel.transform);
        // The popup is captured in a local, so the OK button's listener hides this popup.
        var popup = menu.popupPanel;
        language.newMapOkText = Text("newMapOkText", Button("newMapOkButton", popup.transform, () => popup.SetActive(false)).transform);
        popup.SetActive(false);
        return menu;
    }

    private static GameObject Searching(UiManagerNew ui, List<Controller> runners, List<Material> materials)
    {
        var panel = Child("searchingPanel", Canvas);
        for (int i = 0; i < runners.Count; i++)
        {
            // One slot per runner, showing its own four characters in that runner's material and
            // linked to that runner through playerMotor.
            var slot = Child<SearchingPlayer>("searchSlot" + i, panel.transform);
            slot.characters = Characters(slot.transform, materials[i]);
            slot.playerName = Child<TextMeshPro>("searchSlotName" + i, slot.transform);
            slot.playerMotor = runners[i];
            slot.playerNameColor = Color.green;
            slot.opponentNameColor = Color.white;
            // Adds to a list that UiManagerNew must already hold.
            ui.searchingPlayers.Add(slot);
        }

        return panel;
    }

    private static GamePlayUi GamePlay(UiManagerNew ui, MultiLanguageControl language)
    {
        var panel = Child<GamePlayUi>("gamePlay", Canvas);
        panel.lapGo = Child("lapGo", panel.transform);
        language.gamePlayLapText = Text("lapLabel", panel.lapGo.transform);
        panel.lapText = Text("lapText", panel.lapGo.transform);
        panel.eliminateGo = Child("eliminateGo", panel.transform);
        panel.eliminateText = Text("eliminateText", panel.eliminateGo.transform);
        panel.goldPanel = Child("goldPanel", panel.transform);
        panel.goldText = Text("raceGoldText", panel.goldPanel.transform);
        panel.timePanel = Child("timePanel", panel.transform);
        panel.timeText = Text("timeText", panel.timePanel.transform);

        var finalLap = Child<FinalLapTextAnim>("finalLap", panel.transform);
        // One image per letter of "FINALLAP", eight in all.
        finalLap.letters = "FINALLAP".Select((c, i) => Image("finalLapLetter" + i, finalLap.transform).transform).ToList();
        language.finalLapText = Text("finalLapText", finalLap.transform);
        // The underlay is a child of the final-lap text, so it scales together with it.
        language.finalLapTextUnderlay = Text("finalLapTextUnderlay", language.finalLapText.transform);
        finalLap.finalLapTextForeign = language.finalLapText.transform;
        // The final-lap text is authored popped down; its animation scales it up.
        foreach (var part in finalLap.letters.Append(finalLap.finalLapTextForeign))
        {
            // Zero scale makes Host.Show treat these parts as hidden until the animation grows
            // them.
            part.localScale = Vector3.zero;
        }
        finalLap.animationCurve = Linear();
        panel.finalLapTextAnim = finalLap;

        // Kept on UiManagerNew but placed under the gameplay panel, so it shows only while that
        // panel is active.
        ui.tapToStart = Child("tapToStart", panel.transform);
        language.tapToStartText = Text("tapToStartText", ui.tapToStart.transform);
        return panel;
    }

    private static FinishUi Finish(MultiLanguageControl language)
    {
        var panel = Child<FinishUi>("finishPanel", Canvas);
        panel.progressBarScript = SeasonBar("finishSeasonBar", panel.transform);
        language.leaderboardText = Text("leaderboardTitle", panel.transform);

        var board = Child<VerticalLayoutGroup>("leaderboard", panel.transform);
        // Rows are stacked 10 apart below a top padding of 5.
        board.padding = new RectOffset(0, 0, 5, 0);
        board.spacing = 10;
        panel.leaderBoardPanel = new LeaderboardPanel
        {
            leaderBoard = board.GetComponent<RectTransform>(),
            leaderBoardLayout = board,
            leaderBoardItems = Enumerable.Range(0, RunnerCount).Select(i =>
            {
                var item = Child<LeaderboardItem>("leaderboardRow" + i, board.transform);
                item.gameObject.AddComponent<Image>();
                item.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 60);
                item.rankText = Text("rankText" + i, item.transform);
                item.playerNameText = Text("rowName" + i, item.transform);
                item.crownImage = Image("crown", item.transform);
                item.firstPlayerBgColor = Color.yellow;
                item.defaultBgColor = Color.white;
                item.firstPlayerNameColor = Color.red;
                item.defaultNameColor = Color.black;
                return item;
            }).ToList()
        };

        panel.returnToMainMenuButton = Button("returnToMainMenuButton", panel.transform);
        language.returnToMainMenuText = Text("returnToMainMenuText", panel.returnToMainMenuButton.transform);
        panel.tryAgainWithoutVideoButton = Button("tryAgainButton", panel.transform);
        language.tryAgainText = Text("tryAgainText", panel.tryAgainWithoutVideoButton.transform);
        panel.tryAgainVideoButton = Button("tryAgainVideoButton", panel.transform);
        language.tryAgainWithVideoText = Text("tryAgainWithVideoText", panel.tryAgainVideoButton.transform);
        panel.seasonCompletedButton = Button("seasonCompletedButton", panel.transform);
        language.seasonCompletedText = Text("seasonCompletedText", panel.seasonCompletedButton.transform);
        panel.nextMatchButton = Button("nextMatchButton", panel.transform);
        language.nextRaceText = Text("nextMatchText", panel.nextMatchButton.transform);
        language.waitingForOthersText = Text("waitingForOthersText", Child("waitingForOthers", panel.transform).transform);
        // The text's parent is the "waitingForOthers" container, so the whole group starts hidden.
        language.waitingForOthersText.transform.parent.gameObject.SetActive(false);

        panel.recordPanel = Child("recordPanel", panel.transform);
        var record = panel.recordPanel.transform;
        language.finishUiWorldRecordText = Text("worldRecordTitle", record);
        panel.worldRecordSec = Text("worldRecordSec", record);
        language.finishUiPersonalRecordText = Text("personalRecordTitle", record);
        panel.personalRecordSec = Text("personalRecordSec", record);
        panel.percentageText = Text("percentageText", record);
        return panel;
    }

    private static WorldRecordUi WorldRecord(MultiLanguageControl language)
    {
        var panel = Child<WorldRecordUi>("worldRecordPanel", Canvas);
        panel.recordItemPrefab = RecordRowPrefab();
        // Four map sprites, named "map0" to "map3".
        panel.mapSprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "map" + i }).ToList();
        panel.activeMapSprite = new Sprite { name = "activeMap" };
        panel.deactiveMapSprite = new Sprite { name = "lockedMap" };
        panel.backButton = Button("recordBackButton", panel.transform);

        panel.scrollPanel = Child("scrollPanel", panel.transform);
        panel.gridParent = Child<VerticalLayoutGroup>("recordGrid", panel.scrollPanel.transform).transform;
        // The pass-season item sits inside the grid, so it is laid out among the record rows.
        panel.passSeasonItem = Child("passSeasonItem", panel.gridParent).transform;
        language.passSeasonText = Text("passSeasonText", panel.passSeasonItem);

        panel.searchPanel = Child("mapDetails", panel.transform);
        var search = panel.searchPanel.transform;
        panel.searchMapImage = Image("searchMapImage", search);
        language.selectedMapWorldRecordText = Text("selectedMapWorldRecordTitle", search);
        panel.searchWorldRecord = Text("searchWorldRecord", search);
        language.selectedMapPersonalRecordText = Text("selectedMapPersonalRecordTitle", search);
        panel.searchPersonalRecord = Text("searchPersonalRecord", search);
        language.selectedMapPercentileText = Text("selectedMapPercentileTitle", search);
        panel.searchPercentile = Text("searchPercentile", search);
        panel.breakRecordButton = Button("breakRecordButton", search);
        language.selectedMapBreakRecordText = Text("breakRecordText", panel.breakRecordButton.transform);
        panel.searchBackButton = Button("searchBackButton", search);
        // The map details and end panels start hidden, leaving the scroll list shown first.
        panel.searchPanel.SetActive(false);

        panel.endPanel = Child("recordEnd", panel.transform);
        var end = panel.endPanel.transform;
        panel.newBestGameobject = Child("newBest", end);
        panel.newBestText = Text("newBestText", panel.newBestGameobject.transform);
        language.recordFinishRaceTimeText = Text("finishTimeTitle", end);
        panel.finishTime = Text("finishTime", end);
        language.recordFinishWorldRecordText = Text("endWorldRecordTitle", end);
        panel.endWorldRecord = Text("endWorldRecord", end);
        language.recordFinishPersonalRecordText = Text("endPersonalRecordTitle", end);
        panel.endPersonalRecord = Text("endPersonalRecord", end);
        language.recordFinishPercentileText = Text("endPercentileTitle", end);
        panel.endPercentile = Text("endPercentile", end);
        panel.playAgainButton = Button("playAgainButton", end);
        language.recordFinishPlayAgainText = Text("playAgainText", panel.playAgainButton.transform);
        panel.endBackButton = Button("endBackButton", end);
        panel.endPanel.SetActive(false);
        return panel;
    }

    private static GameObject RecordRowPrefab()
    {
        // A prefab and not a root, so its fields are wired here by hand and it stays inactive.
        var row = Prefab("recordRow").AddComponent<RecordMapItem>();
        row.gameObject.AddComponent<Image>();
        row.mapTitle = Text("mapTitle", row.transform);
        row.worldRecordTitle = Text("worldRecordTitle", row.transform);
        row.worldRecordSecond = Text("worldRecordSecond", row.transform);
        row.personalRecordTitle = Text("personalRecordTitle", row.transform);
        row.personalRecordSecond = Text("personalRecordSecond", row.transform);
        row.percentileTitle = Text("percentileTitle", row.transform);
        row.percentage = Text("percentage", row.transform);
        row.mapImage = Image("mapImage", row.transform);
        row.breakButton = Button("breakButton", row.transform);
        row.lockImage = Child("lockImage", row.transform);
        return row.gameObject;
    }

    private static BonusLoadingUi BonusLoading(MultiLanguageControl language)
    {
        var panel = Child<BonusLoadingUi>("bonusLoading", Canvas);
        // The bar is 400x40, and it is kept as a RectTransform so its size can be changed.
        panel.loadingBar = Image("bonusLoadingBar", panel.transform).rectTransform;
        panel.loadingBar.sizeDelta = new Vector2(400, 40);
        language.loadingBonusText = Text("bonusLoadingText", panel.transform);
        language.bonusTipText = Text("bonusTipText", panel.transform);
        // One image per letter of "BONUS", five in all.
        panel.bonusLetters = "BONUS".Select((c, i) => Image("bonusLetter" + i, panel.transform).transform).ToList();
        panel.bonusAnimCurve = Linear();
        panel.levelText = Image("levelText", panel.transform).rectTransform;
        panel.bonusTextForeign = Text("bonusTextForeign", panel.transform).rectTransform;
        // The language control and the panel share the same text component, reached through
        // GetComponent on the rect.
        language.loadingBonusTitle = panel.bonusTextForeign.GetComponent<TextMeshProUGUI>();
        language.loadingBonusTitleUnderlay = Text("bonusTitleUnderlay", panel.bonusTextForeign);
        panel.levelTextForeign = Text("levelTextForeign", panel.transform).rectTransform;
        language.loadingBonusLevelText = panel.levelTextForeign.GetComponent<TextMeshProUGUI>();
        language.loadingBonusLevelTextUnderlay = Text("levelTextUnderlay", panel.levelTextForeign);
        return panel;
    }

    private static BonusFinishUi BonusFinish(MultiLanguageControl language)
    {
        var panel = Child<BonusFinishUi>("bonusFinish", Canvas);
        language.earnedBonusTitle = Text("earnedTitle", panel.transform);
        panel.goldCount = Text("bonusGoldCount", panel.transform);
        panel.bonusLetters = "BONUS".Select((c, i) => Image("bonusFinishLetter" + i, panel.transform)).ToList();
        panel.levelImage = Image("levelImage", panel.transform);
        // Chained assignment gives the panel and the language control the same text object.
        panel.bonusTextForeign = language.bonusFinishTitle = Text("bonusFinishTitle", panel.transform);
        language.bonusFinishTitleUnderlay = Text("bonusFinishTitleUnderlay", panel.bonusTextForeign.transform);
        panel.levelTextForeign = language.bonusFinishLevelText = Text("bonusFinishLevelText", panel.transform);
        language.bonusFinishLevelTextUnderlay = Text("bonusFinishLevelTextUnderlay", panel.levelTextForeign.transform);

        // Wired to the panel's own handler, so "click raceAgainButton" in Host runs it. The panel
        // stores the button's GameObject, not the Button.
        var raceAgain = Button("raceAgainButton", panel.transform, panel.RaceAgainButtonClicked);
        panel.raceAgainButton = raceAgain.gameObject;
        language.bonusRaceAgainText = Text("raceAgainText", raceAgain.transform);
        var exit = Button("bonusExitButton", panel.transform, panel.ExitButtonClicked);
        language.bonusNextRaceText = Text("bonusExitText", exit.transform);
        return panel;
    }

    #endregion
}
