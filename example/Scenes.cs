// The host's part: the game's scenes (MainMenu, MainScene, EndScene) and assets, built in code as Unity
// would load them from its scene and asset files. Serialized fields are set as those files would set them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds in code the game's assets and three scenes. Register names layers 8 and 9, runs
/// MakeAssets, then registers builders for MainMenu, MainScene and EndScene in that order.
/// MakeAssets fills the static Modules and Enemies dictionaries, the sound set and the three UI
/// item prefabs, which the scene builders read later, so it must run before any scene is built.
/// Enemy looks its drops up in Modules, so the modules are made first. Private serialized fields
/// are filled through UnityPlayer.Set by field name, so those names must match the game's fields
/// exactly. BuildMainScene creates the managers, player, camera, a pickup, checkpoint, floor, wave
/// zone and UI; BuildEndScene creates a player body, the run-end menu and one child NPC per
/// species.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Used both to name the layer and to build masks: 1 &lt;&lt; 8 = 256 selects only this layer.
    /// </summary>
    public const int PlayerLayer = 8;
    /// <summary>
    /// As a mask, 1 &lt;&lt; 9 = 512; enemy prefabs are put on this layer, so the player's and
    /// feather's enemy masks hit them.
    /// </summary>
    public const int EnemyLayer = 9;

    /// <summary>
    /// Keyed by module name; filled by Module and read by Enemy, BuildBody, BuildMainScene (pickup
    /// and SaveSystem list) and indirectly by saves.
    /// </summary>
    public static readonly Dictionary<string, ModuleData> Modules = new Dictionary<string, ModuleData>();
    /// <summary>
    /// Keyed by enemy name; filled by Enemy and read by Group when the waves are described.
    /// </summary>
    public static readonly Dictionary<string, EnemyData> Enemies = new Dictionary<string, EnemyData>();
    /// <summary>
    /// Built once in MakeAssets and handed to the AudioManager each time MainScene is built.
    /// </summary>
    private static SoundsSO sounds;
    /// <summary>
    /// Asset prefabs for UI list items, set in MakeAssets: inventoryItem for the pause menu, the
    /// other two for the end-scene menu.
    /// </summary>
    private static GameObject inventoryItem, familiarityRow, moduleButton;

    /// <summary>Names the layers, makes the assets and registers the scenes in build order; the game starts in MainScene.</summary>
    public static void Register()
    {
        // Layers are named before any scene builder runs.
        UnityPlayer.NameLayer(PlayerLayer, "Player");
        UnityPlayer.NameLayer(EnemyLayer, "Enemy");
        // Assets are made here, ahead of the AddScene calls, because the builders capture the
        // static fields it fills.
        MakeAssets();
        // MainMenu holds nothing but a camera tagged MainCamera.
        UnityPlayer.AddScene("MainMenu", () => new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>());
        // The AddScene order gives the build order: MainMenu, MainScene, EndScene.
        UnityPlayer.AddScene("MainScene", BuildMainScene);
        UnityPlayer.AddScene("EndScene", BuildEndScene);
    }

    // ─── assets ───

    private static Sprite Blank(string name)
    {
        // A 1×1 texture with the pivot in the centre and 1 pixel per unit, so every sprite is one
        // unit wide and centred on its object.
        Sprite s = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1);
        s.name = name;
        return s;
    }

    private static AnimationClip Clip(string name, float length, string eventFunction = null)
    {
        // The length is set directly; with no event function the clip carries no events.
        var clip = new AnimationClip { name = name, length = length };
        // The event's time is left at its default of 0, so it fires at the start of the clip.
        if (eventFunction != null) clip.AddEvent(new AnimationEvent { functionName = eventFunction });
        return clip;
    }

    private static T Sound<T>(SoundType type) where T : StateMachineBehaviour
    {
        // StateMachineBehaviour is a ScriptableObject, so it is created through CreateInstance,
        // and its "sound" field is then written by name.
        T b = ScriptableObject.CreateInstance<T>();
        UnityPlayer.Set(b, "sound", type);
        return b;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        // worldPositionStays is false so the localPosition set next is measured from the parent.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static void MakeAssets()
    {
        // Clearing first means a second Register call rebuilds the dictionaries instead of keeping
        // entries from the first run.
        Modules.Clear();
        Enemies.Clear();

        sounds = ScriptableObject.CreateInstance<SoundsSO>();
        // Each SoundType is stored at its integer value as index, so the enum's values must fall
        // in 0–3 to fit these four slots.
        sounds.sounds = new SoundEvent[4];
        foreach (SoundType t in Enum.GetValues(typeof(SoundType)))
        {
            // MUSIC gets three clips; each other sound type gets one.
            int count = t == SoundType.MUSIC ? 3 : 1;
            var clips = new AudioClip[count];
            // 44100 samples at 44100 Hz on one channel makes every clip exactly one second long.
            for (int i = 0; i < count; i++) clips[i] = AudioClip.Create($"{t}_{i}", 44100, 1, 44100, false);
            // Pitch randomising is on for every type except MUSIC.
            sounds.sounds[(int)t] = new SoundEvent { name = t.ToString(), clips = clips, randomPitch = t != SoundType.MUSIC };
        }

        // Projectile asset: a sprite, a 0.4-unit box collider, a Rigidbody and FeatherProjectile;
        // BirdArm's attack behaviour receives it below.
        GameObject feather = UnityPlayer.CreateAsset("Feather");
        feather.AddComponent<SpriteRenderer>().sprite = Blank("feather");
        feather.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
        feather.AddComponent<Rigidbody>();
        feather.AddComponent<FeatherProjectile>();

        // Arguments in order: name, species, slot, damage, range, passive speed bonus,
        // description. Only the two leg modules made here with a bonus get one: CatTeleport 0.2
        // and DashLeg 0.1.
        Module<MannequinArmAttack>("MannequinArm", "mannequin", ModuleSlot.Arm, 10f, 1.5f, 0f, "Удар с замахом, широкий радиус");
        Module<MannequinLegAttack>("MannequinLeg", "mannequin", ModuleSlot.Leg, 8f, 1.5f, 0f, "Пинок в рывке");
        Module<OctopusArmAttack>("OctopusArm", "octopus", ModuleSlot.Arm, 12f, 1.5f, 0f, "Щупальце: долгое оглушение");
        Module<CatPawAttack>("CatPaw", "cat", ModuleSlot.Arm, 9f, 1.2f, 0f, "Три быстрых удара");
        Module<CatTeleportAttack>("CatTeleport", "cat", ModuleSlot.Leg, 0f, 1f, 0.2f, "Телепорт и скольжение");
        // Range 8 against 1.2–1.5 for the melee arms; the returned data is kept so its attack
        // prefab can be filled in.
        ModuleData bird = Module<BirdArmAttack>("BirdArm", "bird", ModuleSlot.Arm, 6f, 8f, 0f, "Перо летит вперёд");
        // Written onto the behaviour component on the attack prefab, so every copy of that prefab
        // carries the feather reference.
        UnityPlayer.Set(bird.attackBehaviourPrefab, "projectilePrefab", feather.GetComponent<FeatherProjectile>());
        // Mask 512, so the feather targets only objects on the Enemy layer.
        UnityPlayer.Set(bird.attackBehaviourPrefab, "enemyLayer", (LayerMask)(1 << EnemyLayer));
        Module<DashLegAttack>("DashLeg", "bird", ModuleSlot.Leg, 7f, 0.8f, 0.1f, "Рывок сквозь врагов");

        // Arguments: name, max health, arm drop, leg drop, and whether to add the attack
        // component. Drop names are looked up in Modules, so they must match a module name exactly
        // or the lookup throws. Brawler passes false, so it has no DefaultAttackBehaviour
        // component.
        Enemy<DefaultAttackBehaviour>("Brawler", 30f, "MannequinArm", "MannequinLeg", false);
        Enemy<CatAttackBehaviour>("Cat", 30f, "CatPaw", "CatTeleport");
        Enemy<BirdAttackBehaviour>("Bird", 24f, "BirdArm", "DashLeg");
        // Octopus drops only an arm; a null name gives a null drop field.
        Enemy<OctopusAttackBehaviour>("Octopus", 36f, "OctopusArm", null);
        // RoboDog drops nothing.
        Enemy<RoboDogAttackBehaviour>("RoboDog", 40f, null, null);

        // Pause-menu inventory entry: image and button on the root, with "ModuleIcon" and "Label"
        // children.
        inventoryItem = UnityPlayer.CreateAsset("InventoryItem");
        inventoryItem.AddComponent<Image>();
        inventoryItem.AddComponent<Button>();
        Child(inventoryItem, "ModuleIcon").AddComponent<Image>();
        Child(inventoryItem, "Label").AddComponent<Text>();

        // End-scene row: a RectTransform with a "Label" text child.
        familiarityRow = UnityPlayer.CreateAsset("FamiliarityRow");
        familiarityRow.AddComponent<RectTransform>();
        Child(familiarityRow, "Label").AddComponent<Text>();

        // End-scene choice button: image and button, with "Icon" and "Label" children.
        moduleButton = UnityPlayer.CreateAsset("ModuleButton");
        moduleButton.AddComponent<Image>();
        moduleButton.AddComponent<Button>();
        Child(moduleButton, "Icon").AddComponent<Image>();
        Child(moduleButton, "Label").AddComponent<Text>();
    }

    private static ModuleData Module<TAttack>(string name, string species, ModuleSlot slot, float damage, float range,
        float speedBonus, string description) where TAttack : PlayerAttackBehaviour
    {
        ModuleData m = ScriptableObject.CreateInstance<ModuleData>();
        // The asset name and moduleName are the same string; SaveSystem finds saved modules by
        // moduleName, so these names are what save files hold.
        m.name = m.moduleName = name;
        m.species = species;
        m.slot = slot;
        m.attackDamage = damage;
        m.attackRange = range;
        // Every module gets the same 0.4 s cooldown.
        m.attackCooldown = 0.4f;
        m.passiveSpeedBonus = speedBonus;
        m.attackDescription = description;
        m.icon = Blank(name + "_icon");

        // Each module has its own behaviour prefab, named like "CatPawAttack", holding one
        // component of the TAttack type.
        GameObject behaviour = UnityPlayer.CreateAsset(name + "Attack");
        m.attackBehaviourPrefab = behaviour.AddComponent<TAttack>();

        // Визуал: анимация атаки (руки) или скольжения (ноги) вызывает звук через animation event
        m.visualPrefab = UnityPlayer.CreateAsset(name + "Visual");
        m.visualPrefab.AddComponent<SpriteRenderer>().sprite = Blank(name + "_sprite");
        var controller = new RuntimeAnimatorController { name = name + "Controller" };
        // Arm modules get swing audio and an "Attack" state in armController. In both branches the
        // 0.3 s clip fires "PlaySound" at its start, and the controller field for the other slot
        // is left unset.
        if (slot == ModuleSlot.Arm)
        {
            m.visualPrefab.AddComponent<PlaySwingAudio>();
            UnityPlayer.AddState(controller, "Attack", Clip(name + "_attack", 0.3f, "PlaySound"));
            m.armController = controller;
        }
        else
        {
            // Leg modules get step audio and a "Slide" state, stored in legController.
            m.visualPrefab.AddComponent<PlayStepAudio>();
            UnityPlayer.AddState(controller, "Slide", Clip(name + "_slide", 0.3f, "PlaySound"));
            m.legController = controller;
        }
        // The Animator is added with no controller assigned here.
        m.visualPrefab.AddComponent<Animator>();

        // The pickup shows the module's icon sprite and points back at its ModuleData, which the
        // pickup hands on when collected.
        m.pickupPrefab = UnityPlayer.CreateAsset(name + "Pickup");
        m.pickupPrefab.AddComponent<SpriteRenderer>().sprite = m.icon;
        UnityPlayer.Set(m.pickupPrefab.AddComponent<ModulePickup>(), "moduleData", m);

        // A repeated name overwrites the earlier entry.
        Modules[name] = m;
        return m;
    }

    private static void Enemy<TAttack>(string name, float health, string armDrop, string legDrop, bool withBehaviour = true)
        where TAttack : EnemyAttackBehaviour
    {
        EnemyData data = ScriptableObject.CreateInstance<EnemyData>();
        data.name = data.enemyName = name;
        // Every enemy shares detection range 10 and idle distance 2.
        data.detectionRange = 10f;
        data.idleDistance = 2f;

        GameObject prefab = UnityPlayer.CreateAsset(name);
        // The Enemy layer puts the root where the player's and feather's enemy masks can find it.
        prefab.layer = EnemyLayer;
        prefab.AddComponent<Rigidbody>();
        // A capsule 1.6 tall with radius 0.4, centred on the root.
        var col = prefab.AddComponent<CapsuleCollider>();
        col.radius = 0.4f;
        col.height = 1.6f;
        // Max health differs by enemy: 24 for Bird up to 40 for RoboDog.
        UnityPlayer.Set(prefab.AddComponent<Health>(), "maxHealth", health);
        if (withBehaviour) prefab.AddComponent<TAttack>();
        EnemyAI ai = prefab.AddComponent<EnemyAI>();
        UnityPlayer.Set(ai, "data", data);
        // Mask 256: the AI looks for the player on layer 8 only.
        UnityPlayer.Set(ai, "playerLayer", (LayerMask)(1 << PlayerLayer));
        EnemyDrop drop = prefab.AddComponent<EnemyDrop>();
        // Drops are resolved now, so a wrong drop name fails while assets are made rather than
        // when the enemy dies.
        UnityPlayer.Set(drop, "armModule", armDrop != null ? Modules[armDrop] : null);
        UnityPlayer.Set(drop, "legModule", legDrop != null ? Modules[legDrop] : null);
        prefab.AddComponent<HitFlash>();
        // The sprite and Animator sit on a child named "Sprite", apart from the colliders and
        // scripts on the root.
        GameObject sprite = Child(prefab, "Sprite");
        sprite.AddComponent<SpriteRenderer>().sprite = Blank(name + "_sprite");
        sprite.AddComponent<Animator>();

        // The data keeps the prefab, and waves spawn enemies through this EnemyData.
        data.prefab = prefab;
        Enemies[name] = data;
    }

    // ─── MainScene ───

    private static void BuildMainScene()
    {
        // The logger is created first, with movement logging turned on.
        new GameObject("GameLogger").AddComponent<GameLogger>().logMovement = true;

        var audio = new GameObject("AudioManager");
        AudioSource music = audio.AddComponent<AudioSource>();
        AudioManager manager = audio.AddComponent<AudioManager>();
        // AudioManager receives the shared sound set and the AudioSource on its own object as the
        // music source.
        UnityPlayer.Set(manager, "SO", sounds);
        UnityPlayer.Set(manager, "musicSource", music);

        new GameObject("EnemyCoordinator").AddComponent<EnemyCoordinator>();
        // SaveSystem gets every module made in MakeAssets, in dictionary order; it resolves saved
        // module names through this list.
        UnityPlayer.Set(new GameObject("SaveSystem").AddComponent<SaveSystem>(), "allModules", new List<ModuleData>(Modules.Values));
        new GameObject("MetaProgression").AddComponent<MetaProgressionManager>();

        // The player is built before the camera and UI because both take references to it.
        GameObject player = BuildPlayer();

        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>().orthographic = true;
        UnityPlayer.Set(cam.AddComponent<SideScrollCamera>(), "target", player.transform);

        // One CatPaw pickup is placed at x = 3, in front of the checkpoint.
        Object.Instantiate(Modules["CatPaw"].pickupPrefab, new Vector3(3f, 0f, 0f), Quaternion.identity);

        // Trigger box at x = 6: 1 unit wide, 3 tall, 6 deep, so walking along the floor passes
        // through it; its id is "cp1".
        var checkpoint = new GameObject("Checkpoint");
        checkpoint.transform.position = new Vector3(6f, 0f, 0f);
        var box = checkpoint.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(1f, 3f, 6f);
        UnityPlayer.Set(checkpoint.AddComponent<Checkpoint>(), "checkpointId", "cp1");

        // The level's floor, on the Default layer: its top lies at the bodies' feet (the player's capsule reaches 1 m below its centre).
        var floor = new GameObject("Floor");
        // Centre y = -1.5 with height 1 puts the top at -1.0; it spans x from -100 to 100 and z
        // from -10 to 10.
        floor.transform.position = new Vector3(0f, -1.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 20f);

        // The wave zone is built before the UI.
        BuildWaveZone(player.transform);
        BuildMainUI(player.GetComponent<PlayerBody>());

        // The overlay's shader is found by name only; jitter starts at 0.1.
        var overlay = new GameObject("RetroOverlay").AddComponent<RetroOverlay>();
        UnityPlayer.Set(overlay, "glitchShader", new Shader { name = "UI/RetroOverlayGlitch" });
        overlay.ScanLineJitter = 0.1f;
    }

    private static GameObject BuildPlayer()
    {
        // Tag "Player" and layer 8 are set on the root, where the colliders and scripts live.
        var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        player.AddComponent<Rigidbody>();
        // The capsule keeps its default size.
        player.AddComponent<CapsuleCollider>();
        // The player starts with 100 max health.
        UnityPlayer.Set(player.AddComponent<Health>(), "maxHealth", 100f);
        player.AddComponent<PlayerController>();
        BuildBody(player);
        PlayerCombat combat = player.AddComponent<PlayerCombat>();
        // The attack point sits 1 unit along +x from the player's centre.
        UnityPlayer.Set(combat, "attackPoint", Child(player, "AttackPoint", new Vector3(1f, 0f, 0f)).transform);
        UnityPlayer.Set(combat, "enemyLayer", (LayerMask)(1 << EnemyLayer));
        player.AddComponent<ModuleRejection>();
        player.AddComponent<ModuleInventory>();
        player.AddComponent<ModuleAmputation>();
        player.AddComponent<HitFlash>();
        player.AddComponent<PlayerLives>();
        player.AddComponent<BlobShadow>();
        return player;
    }

    /// <summary>PlayerBody with the starting pools and PlayerVisual with its animator, slots and body sprite.</summary>
    private static void BuildBody(GameObject player)
    {
        PlayerBody body = player.AddComponent<PlayerBody>();
        // The pools hold all four arm modules and all three leg modules made in MakeAssets.
        UnityPlayer.Set(body, "startingArmPool", new[] { Modules["MannequinArm"], Modules["CatPaw"], Modules["BirdArm"], Modules["OctopusArm"] });
        UnityPlayer.Set(body, "startingLegPool", new[] { Modules["MannequinLeg"], Modules["CatTeleport"], Modules["DashLeg"] });

        // States: PlayerIdle (1 s), ArmAttack (0.3 s, swing sound on enter), Death (0.6 s,
        // footstep sound on exit), Pickup (0.4 s).
        var controller = new RuntimeAnimatorController { name = "PlayerBody" };
        UnityPlayer.AddState(controller, "PlayerIdle", Clip("idle", 1f));
        UnityPlayer.AddState(controller, "ArmAttack", Clip("arm_attack", 0.3f), Sound<PlaySoundEnter>(SoundType.SWING));
        UnityPlayer.AddState(controller, "Death", Clip("dead", 0.6f), Sound<PlaySoundExit>(SoundType.FOOTSTEP));
        UnityPlayer.AddState(controller, "Pickup", Clip("pickup", 0.4f));
        player.AddComponent<Animator>().runtimeAnimatorController = controller;

        // The visual's slots are child transforms: arm at (0.3, 0.2), leg at (0, -0.5).
        PlayerVisual visual = player.AddComponent<PlayerVisual>();
        UnityPlayer.Set(visual, "armSlot", Child(player, "ArmSlot", new Vector3(0.3f, 0.2f, 0f)).transform);
        UnityPlayer.Set(visual, "legSlot", Child(player, "LegSlot", new Vector3(0f, -0.5f, 0f)).transform);
        GameObject defaultArm = Child(player, "DefaultArm");
        defaultArm.AddComponent<SpriteRenderer>().sprite = Blank("default_arm");
        GameObject defaultLeg = Child(player, "DefaultLeg");
        defaultLeg.AddComponent<SpriteRenderer>().sprite = Blank("default_leg");
        UnityPlayer.Set(visual, "defaultArm", defaultArm);
        UnityPlayer.Set(visual, "defaultLeg", defaultLeg);
        // The body sprite is drawn by a "Body" child; the visual gets a mannequin and a cat body
        // sprite to choose from.
        UnityPlayer.Set(visual, "bodyRenderer", Child(player, "Body").AddComponent<SpriteRenderer>());
        UnityPlayer.Set(visual, "mannequinBodySprite", Blank("mannequin_body"));
        UnityPlayer.Set(visual, "catBodySprite", Blank("cat_body"));
    }

    private static void BuildWaveZone(Transform player)
    {
        // The zone root stays at the origin, so its children's local offsets are also world
        // positions.
        var zone = new GameObject("WaveZone1");
        EnemySpawner spawner = Child(zone, "Spawner").AddComponent<EnemySpawner>();
        EnemyWaveController waves = zone.AddComponent<EnemyWaveController>();
        // Two waves, each spawning at 1 s intervals: wave 1 one Brawler and one Cat, wave 2 one
        // Bird, one Octopus and one RoboDog.
        UnityPlayer.Set(waves, "waveConfig", new WaveConfig
        {
            waves = new[]
            {
                new Wave { waveNumber = 1, spawnInterval = 1f, enemies = new[] { Group("Brawler", 1), Group("Cat", 1) } },
                new Wave { waveNumber = 2, spawnInterval = 1f, enemies = new[] { Group("Bird", 1), Group("Octopus", 1), Group("RoboDog", 1) } },
            }
        });
        UnityPlayer.Set(waves, "spawner", spawner);
        // The trigger sits at x = 15; the borders below span x 10 to 30 and z -2 to 2.
        UnityPlayer.Set(waves, "triggerPoint", Child(zone, "Trigger", new Vector3(15f, 0f, 0f)).transform);
        UnityPlayer.Set(waves, "player", player);
        // "zone1" is the id SaveSystem records in completedWaveControllerIds and matches on load.
        UnityPlayer.Set(waves, "waveControllerId", "zone1");
        UnityPlayer.Set(waves, "leftBorderPoint", Child(zone, "LeftBorder", new Vector3(10f, 0f, -2f)).transform);
        UnityPlayer.Set(waves, "rightBorderPoint", Child(zone, "RightBorder", new Vector3(30f, 0f, 2f)).transform);
    }

    /// <summary>
    /// Throws if the name is not in Enemies, so waves must use names given to Enemy.
    /// </summary>
    private static WaveEnemy Group(string enemy, int count) => new WaveEnemy { data = Enemies[enemy], count = count };

    // ─── UI ───

    private static T Ui<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = Child(parent, name);
        RectTransform rt = go.AddComponent<RectTransform>();
        // When T is RectTransform the one just added is returned; otherwise T is added beside it.
        // Ui<Text>, for example, gives a RectTransform plus a Text.
        return rt as T ?? go.AddComponent<T>();
    }

    private static Text Label(GameObject parent, string name, string text)
    {
        Text t = Ui<Text>(parent, name);
        t.text = text;
        return t;
    }

    private static Button UiButton(GameObject parent, string name, string text, UnityEngine.Events.UnityAction onClick)
    {
        // The button's caption is a child named "Label".
        Button b = Ui<Button>(parent, name);
        Label(b.gameObject, "Label", text);
        // A null handler leaves the button with no listener; the end scene's confirm button is
        // made this way.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    private static RectTransform Grid(GameObject parent, string name, out InventoryGridResizer resizer)
    {
        RectTransform rt = Ui<RectTransform>(parent, name);
        // Each inventory grid starts at 400 × 200 and gets its own resizer, returned through the
        // out parameter.
        rt.sizeDelta = new Vector2(400f, 200f);
        resizer = rt.gameObject.AddComponent<InventoryGridResizer>();
        return rt;
    }

    private static void BuildMainUI(PlayerBody body)
    {
        var canvas = new GameObject("UI");
        canvas.AddComponent<Canvas>();

        // PauseMenu sits on its own object under the canvas, and its panel is a child of that
        // object.
        PauseMenu pause = Ui<PauseMenu>(canvas, "PauseMenu");
        GameObject panel = Child(pause.gameObject, "PausePanel");
        UnityPlayer.Set(pause, "panel", panel);
        UnityPlayer.Set(pause, "equippedArmText", Label(panel, "EquippedArm", ""));
        UnityPlayer.Set(pause, "equippedLegText", Label(panel, "EquippedLeg", ""));
        UnityPlayer.Set(pause, "armModuleIcon", Ui<Image>(panel, "ArmModule_Icon"));
        UnityPlayer.Set(pause, "armModuleLabel", Label(panel, "ArmModule_Label", ""));
        UnityPlayer.Set(pause, "legModuleIcon", Ui<Image>(panel, "LegModule_Icon"));
        UnityPlayer.Set(pause, "legModuleLabel", Label(panel, "LegModule_Label", ""));
        UnityPlayer.Set(pause, "playerArmSlot", Ui<Image>(panel, "PlayerArmSlot").transform);
        UnityPlayer.Set(pause, "playerLegSlot", Ui<Image>(panel, "PlayerLegSlot").transform);
        UnityPlayer.Set(pause, "playerBodyDirect", body);
        UnityPlayer.Set(pause, "inventoryArmContainer", Grid(panel, "InventoryArm", out InventoryGridResizer armResizer));
        UnityPlayer.Set(pause, "inventoryLegContainer", Grid(panel, "InventoryLeg", out InventoryGridResizer legResizer));
        UnityPlayer.Set(pause, "gridResizerArm", armResizer);
        UnityPlayer.Set(pause, "gridResizerLeg", legResizer);
        UnityPlayer.Set(pause, "inventoryItemPrefab", inventoryItem);
        // Each button calls the matching PauseMenu method when clicked.
        UiButton(panel, "ResumeButton", "Продолжить", pause.OnResume);
        UiButton(panel, "SettingsButton", "Настройки", pause.OnOpenSettings);
        UiButton(panel, "AmputateArmButton", "Отрезать руку", pause.OnAmputateArm);
        UiButton(panel, "AmputateLegButton", "Отрезать ногу", pause.OnAmputateLeg);
        UiButton(panel, "ExitButton", "Выйти в меню", pause.OnExitToMainMenu);

        GameObject settings = Child(panel, "SettingsPanel");
        UnityPlayer.Set(pause, "settingsPanel", settings);
        // The slider names are what the console "slider" command searches for, for example "slider
        // MasterVolume 0.5".
        Slider master = Ui<Slider>(settings, "MasterVolume");
        master.onValueChanged.AddListener(pause.OnMasterVolumeChanged);
        Slider musicSlider = Ui<Slider>(settings, "MusicVolume");
        musicSlider.onValueChanged.AddListener(pause.OnMusicVolumeChanged);
        Slider sfx = Ui<Slider>(settings, "SFXVolume");
        sfx.onValueChanged.AddListener(pause.OnSFXVolumeChanged);
        UnityPlayer.Set(pause, "masterVolumeSlider", master);
        UnityPlayer.Set(pause, "musicVolumeSlider", musicSlider);
        UnityPlayer.Set(pause, "sfxVolumeSlider", sfx);
        UiButton(settings, "CloseSettingsButton", "Закрыть", pause.OnCloseSettings);
        // Index 0 is MainMenu, the first scene registered.
        UnityPlayer.Set(pause, "mainMenuSceneBuildIndex", 0);

        // The game-over panel holds a fixed message and one button wired to OnContinuePressed.
        GameOverMenu gameOver = Ui<GameOverMenu>(canvas, "GameOverMenu");
        GameObject gameOverPanel = Child(gameOver.gameObject, "GameOverPanel");
        Label(gameOverPanel, "GameOverText", "ИГРА ОКОНЧЕНА");
        UiButton(gameOverPanel, "GameOverButton", "Дальше", gameOver.OnContinuePressed);
        UnityPlayer.Set(gameOver, "panel", gameOverPanel);
    }

    // ─── EndScene ───

    private static void BuildEndScene()
    {
        // The end-scene player has only the body and its visual: no Rigidbody, collider, Health or
        // controller.
        var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        BuildBody(player);

        var canvasGo = new GameObject("Canvas");
        canvasGo.AddComponent<Canvas>();
        RunEndMenu menu = Ui<RunEndMenu>(canvasGo, "RunEndMenu");
        UnityPlayer.Set(menu, "familiarityContainer", Ui<RectTransform>(menu.gameObject, "Familiarity"));
        UnityPlayer.Set(menu, "familiarityRowPrefab", familiarityRow);
        UnityPlayer.Set(menu, "armContainer", Ui<RectTransform>(menu.gameObject, "ArmChoices"));
        UnityPlayer.Set(menu, "legContainer", Ui<RectTransform>(menu.gameObject, "LegChoices"));
        UnityPlayer.Set(menu, "moduleButtonPrefab", moduleButton);
        UnityPlayer.Set(menu, "confirmButton", UiButton(menu.gameObject, "ConfirmButton", "Подтвердить", null));
        UnityPlayer.Set(menu, "statusText", Label(menu.gameObject, "StatusText", ""));
        // The fade image gets no references from this builder.
        Ui<Image>(canvasGo, "FadeImage");

        // x is raised by 1.5 before each use, so the children stand at -1.5, 0, 1.5 and onward,
        // one per species.
        float x = -3f;
        foreach (string species in FamiliarityData.AllSpecies)
        {
            var child = new GameObject("Child_" + species);
            child.transform.position = new Vector3(x += 1.5f, 0f, 0f);
            child.AddComponent<BoxCollider>();
            child.AddComponent<Animator>();
            ChildNPC npc = child.AddComponent<ChildNPC>();
            // Each NPC gets its species and the shared run-end menu.
            UnityPlayer.Set(npc, "species", species);
            UnityPlayer.Set(npc, "runEndMenu", menu);
            UnityPlayer.Set(npc, "armSlot", Child(child, "ArmSlot").transform);
            UnityPlayer.Set(npc, "legSlot", Child(child, "LegSlot").transform);
        }
    }
}
