/*
 * Builds the two scenes in code. Register gives Host each scene's name, build index and builder,
 * and the builders make objects with Make, attach components with Add and fill serialized fields
 * by name through Host.Set. BuildMainMenu makes the menu buttons and a dropdown sample. BuildGame
 * first makes the bullet, pickup, enemy and projectile objects and hands each to Host.MakePrefab,
 * then builds the camera, player, managers, UI and three spawners that reference them. Sprites are
 * blank one-pixel textures, and sounds are silent clips of a set length.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The scenes of the build, made in code the way the engine's scene files would hold them: objects,
/// components and serialized fields set as the inspector would. Art and sounds are blank
/// placeholders.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // MainMenu takes build index 0, the scene Program loads first; Game takes index 1.
        Host.RegisterScene("MainMenu", 0, BuildMainMenu);
        Host.RegisterScene("Game", 1, BuildGame);
    }

    private static void BuildMainMenu()
    {
        // Canvas is a plain root object; UI objects belong to it only through their transform
        // parent.
        Transform canvas = Make("Canvas").transform;
        // Menu sits on its own object, and its Play and Quit methods are wired straight into the
        // button listeners at build time.
        Menu menu = Add<Menu>(Make("Menu"));
        Add<HoverScaleEffect>(MakeButton("Play", canvas, menu.Play).gameObject);
        Add<HoverScaleEffect>(MakeButton("Quit", canvas, menu.Quit).gameObject);

        // MenuVirus sits at (0, 1) in world space, outside the canvas.
        GameObject menuVirus = Make("MenuVirus", null, 0f, 1f);
        Add<SpriteRenderer>(menuVirus, "sprite", Blank("MenuVirus"));
        menuVirus.AddComponent<VirusSpriteBob>();

        // Only the placeholder dropdown has its value set, to -1, through Host.Set like any other
        // field; the other dropdown's value is left as created.
        DropdownSample sample = Add<DropdownSample>(Make("DropdownSample", canvas),
            "text", Text("SelectionText", canvas),
            "dropdownWithoutPlaceholder", Add<TMP_Dropdown>(Make("DropdownWithoutPlaceholder", canvas)),
            "dropdownWithPlaceholder", Add<TMP_Dropdown>(Make("DropdownWithPlaceholder", canvas), "value", -1));
        // The ShowSelection button calls OnButtonClick on this same sample instance.
        MakeButton("ShowSelection", canvas, sample.OnButtonClick);
    }

    private static void BuildGame()
    {
        // The prefabs come first because later components take them as field values:
        // EnemyController needs the bullet and the pickup, VirusController the projectile, and
        // every spawner wave the enemy.
        GameObject bullet = Make("EnemyBullet");
        bullet.AddComponent<Rigidbody2D>();
        // The bullet and pickup colliders are triggers; the enemy, player and projectile colliders
        // are not.
        Add<CircleCollider2D>(bullet, "radius", 0.15f, "isTrigger", true);
        Add<SpriteRenderer>(bullet, "sprite", Blank("EnemyBullet"));
        bullet.AddComponent<EnemyBullet>();
        // Host.MakePrefab receives the finished object, and later Add calls pass this same
        // GameObject as the prefab field.
        Host.MakePrefab(bullet);

        GameObject pickup = Make("DNAPickup");
        Add<CircleCollider2D>(pickup, "radius", 0.4f, "isTrigger", true);
        Add<DNAPickupAnimated>(pickup, "spriteRenderer", Add<SpriteRenderer>(pickup, "sprite", Blank("DNA")),
            "collectSound", Silence("Collect", 0.5f));
        Host.MakePrefab(pickup);

        GameObject enemy = Make("Enemy");
        // The tags set here are Enemy, Projectile, MainCamera and Player; the stub's Camera.main
        // finds the camera by the MainCamera tag.
        enemy.tag = "Enemy";
        Add<CircleCollider2D>(enemy, "radius", 0.5f);
        Add<SpriteRenderer>(enemy, "sprite", Blank("Enemy"), "color", Color.red);
        // The enemy's health bar is a child 0.8 units above it; HealthBar gets the slider and the
        // slider's own object as its container.
        GameObject enemyBar = Make("HealthBar", enemy.transform, 0f, 0.8f);
        Slider enemySlider = MakeSlider("Bar", enemyBar.transform);
        Add<EnemyController>(enemy, "bulletPrefab", bullet, "dnaPickupPrefab", pickup,
            "healthBar", Add<HealthBar>(enemyBar, "healthSlider", enemySlider, "healthBarContainer", enemySlider.gameObject));
        Host.MakePrefab(enemy);

        GameObject projectile = Make("VirusProjectile");
        projectile.tag = "Projectile";
        projectile.AddComponent<Rigidbody2D>();
        Add<CircleCollider2D>(projectile, "radius", 0.2f);
        Add<SpriteRenderer>(projectile, "sprite", Blank("Projectile"));
        projectile.AddComponent<VirusProjectile>();
        Host.MakePrefab(projectile);

        GameObject cameraObject = Make("MainCamera");
        cameraObject.tag = "MainCamera";
        // z = -10 puts the camera behind the z = 0 plane where Make places root objects.
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CameraFollow>();

        GameObject player = Make("Player");
        player.tag = "Player";
        Add<CircleCollider2D>(player, "radius", 0.5f);
        // The player's sprite is on a child named Sprite, and that child's transform is what
        // VirusController receives as virusSprite.
        SpriteRenderer playerSprite = Add<SpriteRenderer>(Make("Sprite", player.transform), "sprite", Blank("Virus"));
        GameObject aim = Make("AimIndicator", player.transform);
        Add<SpriteRenderer>(aim, "sprite", Blank("Aim"));
        // AttackPoint is a child 0.5 units above the player root, and the player starts with
        // currentHealth 200.
        VirusController virus = Add<VirusController>(player, "virusSprite", playerSprite.transform,
            "aimIndicator", aim.transform, "attackPoint", Make("AttackPoint", player.transform, 0f, 0.5f).transform,
            "attackProjectile", projectile, "currentHealth", 200f, "hurtSound", Silence("Hurt", 0.3f));

        AudioController audio = Add<AudioController>(Make("AudioController"));
        GameObject backgroundObject = Make("BackgroundController");
        // C# evaluates every argument before the call, so here, as in every Add call, each
        // referenced object and component exists before the component holding it is added; the
        // SpriteRenderer therefore lands on this object first.
        BackgroundController background = Add<BackgroundController>(backgroundObject,
            "backgroundSpriteRenderer", backgroundObject.AddComponent<SpriteRenderer>());

        // One VolumeProfile with a DepthOfField override drives GlobalVolume, which both
        // UpgradeManager and PauseManager receive.
        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<DepthOfField>();
        Volume volume = Add<Volume>(Make("GlobalVolume"), "profile", profile);

        Transform canvas = Make("Canvas").transform;
        Slider dnaSlider = MakeSlider("DNASlider", canvas);
        Slider healthSlider = MakeSlider("HealthSlider", canvas);
        Image phaseIcon = Add<Image>(Make("PhaseIcon", canvas));
        TMP_Text phaseName = Text("PhaseName", canvas);
        GameObject transitionPanel = Make("PhaseTransitionPanel", canvas);
        GameObject deathPanel = Make("DeathPanel", canvas);

        GameObject upgradePanel = Make("UpgradePanel", canvas);
        // Add<Image>(upgradePanel) puts the Image on the panel itself, so upgrades is the panel's
        // own transform and the buy buttons and texts are its children; OpenUpgrades stays on the
        // canvas, outside the panel.
        Transform upgrades = Add<Image>(upgradePanel).transform;
        // MakeButton is called without an action here, so these buttons get no listeners in this
        // method.
        Add<UpgradeManager>(Make("UpgradeManager"), "upgradePanel", upgradePanel, "postProcessVolume", volume,
            "openUpgradePanelButton", MakeButton("OpenUpgrades", canvas),
            "closeUpgradePanelButton", MakeButton("CloseUpgrades", upgrades),
            "damageUpgradeButton", MakeButton("BuyDamage", upgrades), "damagePriceText", Text("DamagePrice", upgrades),
            "damageStatsText", Text("DamageStats", upgrades),
            "speedUpgradeButton", MakeButton("BuySpeed", upgrades), "speedPriceText", Text("SpeedPrice", upgrades),
            "speedStatsText", Text("SpeedStats", upgrades),
            "cooldownUpgradeButton", MakeButton("BuyCooldown", upgrades),
            "cooldownPriceText", Text("CooldownPrice", upgrades), "cooldownStatsText", Text("CooldownStats", upgrades),
            "currentDNAText", Text("UpgradeDNA", upgrades));

        GameObject pausePanel = Make("PausePanel", canvas);
        Transform pauseContainer = Add<Image>(Make("PauseContainer", pausePanel.transform)).transform;
        // The pause panel gets its own CanvasGroup, and its PauseContainer child (with an Image)
        // holds the title and the four buttons.
        Add<PauseManager>(Make("PauseManager"), "globalVolume", volume, "pausePanel", pausePanel,
            "pauseCanvasGroup", pausePanel.AddComponent<CanvasGroup>(), "pauseContainer", pauseContainer,
            "pauseTitleText", Text("PauseTitle", pauseContainer, "ПАУЗА"),
            "resumeButton", MakeButton("Resume", pauseContainer), "mainMenuButton", MakeButton("MainMenu", pauseContainer),
            "settingsButton", MakeButton("Settings", pauseContainer), "quitButton", MakeButton("QuitGame", pauseContainer),
            "pauseOpenSound", Silence("PauseOpen", 0.3f), "pauseCloseSound", Silence("PauseClose", 0.3f),
            "buttonHoverSound", Silence("Hover", 0.1f), "buttonClickSound", Silence("Click", 0.1f));

        GameObject indicator = Make("EnemyIndicator");
        GameObject arrow = Make("Arrow", indicator.transform);
        Add<SpriteRenderer>(arrow, "sprite", Blank("Arrow"), "color", Color.red);
        // distanceText is a TextMeshPro text in the world, unlike the TextMeshProUGUI texts on the
        // canvas.
        EnemyIndicator enemyIndicator = Add<EnemyIndicator>(indicator, "indicatorObject", arrow,
            "distanceText", Add<TextMeshPro>(Make("DistanceText", indicator.transform)));

        GameObject[] spawners = new GameObject[3];
        for (int i = 0; i < spawners.Length; i++)
        {
            // The spawners stand at x = 7 and y = 4, 0 and -4. Each has one wave of the enemy
            // prefab with 2 + i enemies (2, 3 and 4), spawned 1.5 s apart.
            spawners[i] = Make($"Phase{i + 1}Spawner", null, 7f, 4f - 4f * i);
            EnemySpawner.SpawnWave wave = new EnemySpawner.SpawnWave
            {
                enemyPrefabs = new[] { enemy }, waveName = $"Волна {i + 1}", enemyCount = 2 + i,
                spawnInterval = 1.5f, waveDelay = 2f, dnaReward = 10
            };
            // startDelay 3 and maxEnemies 6 are the same for all three spawners.
            Add<EnemySpawner>(spawners[i], "waves", new[] { wave }, "startDelay", 3f, "maxEnemies", 6);
        }

        // The phases step the DNA target through 50, 100 and 150, the size through 1, 1.3 and 1.6,
        // the speed through 1, 1.2 and 1.4 and the camera size through 5, 6 and 7; only the first
        // lacks the double attack.
        PhaseData[] phases =
        {
            Phase(0, "Клеточная фаза", 50, 1f, 1f, 5f, false, Color.green),
            Phase(1, "Бактериальная фаза", 100, 1.3f, 1.2f, 6f, true, Color.cyan),
            Phase(2, "Вирусная пандемия", 150, 1.6f, 1.4f, 7f, true, Color.magenta)
        };
        // hpSliderFill is the Image that MakeSlider put on the health slider's fill object.
        Add<GameManager>(Make("GameManager"), "phases", new List<PhaseData>(phases), "player", player,
            "playerSpriteRenderer", playerSprite, "virusController", virus, "audioController", audio,
            "backgroundController", background, "mainCamera", camera, "enemyIndicator", enemyIndicator,
            "dnaProgressSlider", dnaSlider, "healthSlider", healthSlider,
            "hpSliderFill", healthSlider.fillRect.GetComponent<Image>(), "phaseNameText", phaseName,
            "dnaCounterText", Text("DNACounter", canvas), "dnaRequiredText", Text("DNARequired", canvas),
            "healthText", Text("HealthText", canvas), "phaseIconImage", phaseIcon,
            "phaseTransitionPanel", transitionPanel, "phaseTransitionCanvasGroup", transitionPanel.AddComponent<CanvasGroup>(),
            "phaseTransitionText", Text("PhaseTransitionText", transitionPanel.transform),
            "phaseTransitionIcon", Add<Image>(Make("PhaseTransitionIcon", transitionPanel.transform)),
            "deathPanel", deathPanel, "deathText", Text("DeathText", deathPanel.transform),
            "phase1Spawner", spawners[0], "phase2Spawner", spawners[1], "phase3Spawner", spawners[2]);
        // Both panels are switched off after GameManager has taken them as fields, so the scene
        // starts with them hidden.
        transitionPanel.SetActive(false);
        deathPanel.SetActive(false);

        Make("EnemyIndicatorSetup").AddComponent<EnemyIndicatorSetup>();
        // HealthSystemTester stands at (-3, -2) in world space.
        Make("HealthSystemTester", null, -3f, -2f).AddComponent<HealthSystemTester>();
        GameObject phaseTester = Make("PhaseTester", canvas);
        // PhaseTester's debugText is a TextMeshProUGUI on the PhaseTester object itself.
        Add<PhaseTester>(phaseTester, "debugText", phaseTester.AddComponent<TextMeshProUGUI>());
        Add<PhaseTestHelper>(Make("PhaseTestHelper", canvas), "autoAddDNA", false,
            "nextPhaseButton", MakeButton("NextPhase", canvas), "killAllEnemiesButton", MakeButton("KillAllEnemies", canvas),
            "phaseInfoText", Text("PhaseInfo", canvas));
        // phaseGlowColors lists the same colors as the phases, in phase order.
        Add<PhaseUIUpdater>(Make("PhaseUIUpdater"), "dnaProgressFill", dnaSlider.fillRect.GetComponent<Image>(),
            "phaseNameText", phaseName, "phaseIndicator", phaseIcon.transform,
            "phaseGlowColors", new[] { Color.green, Color.cyan, Color.magenta });

        GameObject hint = Make("IntroHint", canvas);
        Add<IntroHint>(hint, "canvasGroup", hint.AddComponent<CanvasGroup>(),
            "hintText", Text("HintText", hint.transform, "WASD — плыть, ЛКМ или пробел — стрелять, собирай ДНК"));
    }

    /// <summary>
    /// Builds one PhaseData asset; the speed argument feeds both the move and the attack
    /// multiplier.
    /// </summary>
    private static PhaseData Phase(int id, string name, int dnaForNextPhase, float size, float speed, float cameraSize,
        bool doubleAttack, Color color)
    {
        PhaseData phase = ScriptableObject.CreateInstance<PhaseData>();
        phase.phaseID = id;
        phase.phaseName = name;
        phase.dnaForNextPhase = dnaForNextPhase;
        phase.sizeMultiplier = size;
        phase.moveSpeedMultiplier = speed;
        phase.attackSpeedMultiplier = speed;
        phase.cameraSize = cameraSize;
        phase.unlockDoubleAttack = doubleAttack;
        // One color serves as the character, phase and accent color.
        phase.characterColor = phase.phaseColor = phase.accentColor = color;
        // The dark colors keep 30% of the phase color: Color.green (0, 1, 0, 1) gives (0, 0.3, 0,
        // 1), and alpha stays 1 because both ends have alpha 1.
        phase.backgroundColor = phase.ambientLightColor = Color.Lerp(color, Color.black, 0.7f);
        phase.characterSprite = Blank(name);
        phase.phaseIcon = Blank(name + " (иконка)");
        phase.backgroundSprite = Blank(name + " (фон)");
        // Music clips are 90 s of silence, and the transition sound is 1 s.
        phase.backgroundMusic = Silence($"Музыка фазы {id + 1}", 90f);
        phase.transitionSound = Silence("Эволюция", 1f);
        return phase;
    }

    private static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f)
    {
        GameObject made = new GameObject(name);
        // SetParent with false keeps the local values, and the position set next is local. So x
        // and y are offsets from the parent, or world coordinates when the parent is null, and z
        // is always 0.
        made.transform.SetParent(parent, false);
        made.transform.localPosition = new Vector3(x, y, 0f);
        return made;
    }

    /// <summary>Adds a component and sets its serialized fields from name and value pairs.</summary>
    private static T Add<T>(GameObject target, params object[] fields) where T : Component
    {
        T component = target.AddComponent<T>();
        // Fields come in name and value pairs: Add<CircleCollider2D>(bullet, "radius", 0.15f,
        // "isTrigger", true) makes two Host.Set calls. An odd count ends in an
        // IndexOutOfRangeException on the missing value, and a name that is not a string fails the
        // cast.
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.Set(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// The text defaults to an empty string.
    /// </summary>
    private static TextMeshProUGUI Text(string name, Transform parent, string text = "") =>
        Add<TextMeshProUGUI>(Make(name, parent), "text", text);

    private static Button MakeButton(string name, Transform parent, UnityAction onClick = null)
    {
        GameObject made = Make(name, parent);
        // The Image is added before the Button on the same object.
        made.AddComponent<Image>();
        Button button = made.AddComponent<Button>();
        // A listener is added only when an action is given.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static Slider MakeSlider(string name, Transform parent)
    {
        Slider slider = Make(name, parent).AddComponent<Slider>();
        // The fill is a child named with the suffix Fill that carries an Image; its transform is
        // cast to RectTransform for fillRect, and GameManager and PhaseUIUpdater later reach that
        // Image through fillRect.
        slider.fillRect = (RectTransform)Add<Image>(Make(name + "Fill", slider.transform)).transform;
        return slider;
    }

    private static Sprite Blank(string name)
    {
        // A one-pixel texture, with the whole of it as the rect, the pivot at the centre and 100
        // pixels per unit; the name is set after creation.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// A mono clip at 44100 Hz whose sample count is truncated to an int; 0.5 s gives 22050 samples
    /// and, in the stub's AudioClip.Create, a length of 0.5 s.
    /// </summary>
    private static AudioClip Silence(string name, float seconds) =>
        AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
}
