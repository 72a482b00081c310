/*
 * Drives each job of the game end to end through the host. Every test calls Play.Start, which
 * loads the menu scene with a fresh preferences file and, unless game is false, clicks Play and
 * runs two frames. The test then feeds input through Host (keys, cursor, pointer events, typed
 * commands via Command) and advances time with Host.Step or Host.Run. It checks scene objects, log
 * lines and GameManager state. Engine state such as Time.timeScale and the singletons is shared,
 * so each test relies on Start resetting the host and on the assembly setting in Play.cs that
 * turns off parallel runs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Play;

/// <summary>One test for each job of the game, through the example's scenes.</summary>
public class JobTests
{
    [Fact]
    public void MainMenuPlayLoadsTheGameAndQuitEnds()
    {
        // game: false stops Start right after scene 0 loads, so the menu is still the active scene
        // here.
        Start(game: false);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Click("Play");
        // A single frame is all the test allows for the load that Play requests to become the
        // active scene.
        Host.Step();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Virus);

        // A second Start resets the host, so Quit is clicked on a clean menu rather than on top of
        // the running game.
        Start(game: false);
        Click("Quit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void VirusSwimsWithCappedSpeedTurnsToTheCursorAndShowsTheAim()
    {
        Start();
        // The cursor is placed to the right of the virus, so a sprite turned toward it ends near
        // 270 degrees (that is, -90).
        Host.SetMouse(1280f, 360f);
        Host.KeyDown(KeyCode.RightArrow);
        Host.Run(2f);
        Rigidbody2D body = Virus.GetComponent<Rigidbody2D>();
        Assert.True(Virus.transform.position.x > 2f);
        // The upper bound adds 0.01 so that a speed sitting exactly at the cap still passes
        // despite float rounding.
        Assert.InRange(body.velocity.magnitude, 2.5f, Virus.CurrentMaxSpeed + 0.01f);
        Assert.InRange(Host.Find("Sprite").transform.eulerAngles.z, 265f, 275f);
        // Moving alone must not show the aim; it appears only after Mouse0 has been held for one
        // frame.
        Assert.Null(Host.Find("AimIndicator"));

        Host.KeyUp(KeyCode.RightArrow);
        Host.KeyDown(KeyCode.Mouse0);
        Host.Step();
        Assert.NotNull(Host.Find("AimIndicator"));
    }

    [Fact]
    public void ShootingFiresTowardTheCursorAtTheCooldownWithRecoil()
    {
        Start();
        Host.SetMouse(1280f, 360f);
        Host.KeyDown(KeyCode.Space);
        // A set is used because each projectile stays alive over many frames, so collecting every
        // frame counts each one once. Reading FindObjectsOfType only at the end would miss
        // projectiles that were already destroyed.
        System.Collections.Generic.HashSet<VirusProjectile> fired = new System.Collections.Generic.HashSet<VirusProjectile>();
        for (int i = 0; i < 140; i++)
        {
            Host.Step();
            fired.UnionWith(Object.FindObjectsOfType<VirusProjectile>());
        }
        Assert.Equal(4, fired.Count);
        Assert.True(Object.FindObjectsOfType<VirusProjectile>().All(p => p.transform.position.x > Virus.transform.position.x));
        // Recoil pushes the virus opposite to the shots, so it ends left of its start while the
        // shots fly right.
        Assert.True(Virus.transform.position.x < 0f);

        Host.KeyUp(KeyCode.Space);
        // With fire released, 2.5 s is long enough that no projectile is left in the scene.
        Host.Run(2.5f);
        Assert.Empty(Object.FindObjectsOfType<VirusProjectile>());

        // The replacement prefab has a Rigidbody2D but no VirusProjectile, which drives the branch
        // that fires a bare body.
        GameObject plain = new GameObject("PlainProjectile");
        plain.AddComponent<Rigidbody2D>();
        Host.MakePrefab(plain);
        Host.Set(Virus, "attackProjectile", plain);
        Host.KeyDown(KeyCode.Space);
        System.Collections.Generic.HashSet<Rigidbody2D> plainFired = new System.Collections.Generic.HashSet<Rigidbody2D>();
        for (int i = 0; i < 180; i++)
        {
            Host.Step();
            // Instantiate names copies with a "(Clone)" suffix, so this filter counts the fired
            // copies and never the prefab itself.
            plainFired.UnionWith(Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.name == "PlainProjectile(Clone)"));
        }
        Assert.Equal(6, plainFired.Count);
    }

    [Fact]
    public void OnlyThePhaseSpawnerRunsAndAClearedWavePaysItsReward()
    {
        Start();
        // Only the first phase's spawner is active; Host.Find without its second argument does not
        // return the inactive ones.
        Assert.NotNull(Host.Find("Phase1Spawner"));
        Assert.Null(Host.Find("Phase2Spawner"));
        Assert.Null(Host.Find("Phase3Spawner"));

        Kill(WaitForEnemy());
        Kill(WaitForEnemy());
        // Clearing the wave pays nothing at once; the 10 DNA arrives only after the 1.6 s that
        // follows.
        Assert.Equal(0, Game.CurrentDNA);
        Host.Run(1.6f);
        Assert.Equal(10, Game.CurrentDNA);

        // Invulnerability keeps the virus from dying during the long runs below, because a death
        // restarts the phase and clears enemies.
        Host.Set(Virus, "isInvulnerable", true);
        Host.Find("Phase1Spawner").SetActive(false);
        // Passing true lets Host.Find reach the inactive phase-2 spawner, which is then switched
        // on by hand.
        EnemySpawner manual = Host.Find("Phase2Spawner", true).GetComponent<EnemySpawner>();
        // With autoStart off, waves start only through StartNextWave, so two calls followed by 7 s
        // must leave exactly 3 enemies alive.
        Host.Set(manual, "autoStart", false);
        manual.gameObject.SetActive(true);
        manual.StartNextWave();
        manual.StartNextWave();
        Host.Run(7f);
        Assert.Equal(3, Alive.Length);
        Click("KillAllEnemies");
        // The 2.1 s wait lets the cleared enemies be removed before the third wave is asked for;
        // that wave is expected to add none.
        Host.Run(2.1f);
        manual.StartNextWave();
        Host.Run(7f);
        Assert.Empty(Object.FindObjectsOfType<EnemyController>());
    }

    [Fact]
    public void EnemiesSwimTowardThePlayerAndTheirBulletsHurtIt()
    {
        Start();
        EnemyController enemy = WaitForEnemy();
        float distance = Vector2.Distance(enemy.transform.position, Virus.transform.position);
        Host.Run(4f);
        // In 4 s the enemy must close more than 3 units of its starting distance to the virus.
        Assert.True(Vector2.Distance(enemy.transform.position, Virus.transform.position) < distance - 3f);
        Assert.True(Logged("Попадание в игрока! Урон: 10"));
        Assert.True(Virus.CurrentHealth < Virus.MaxHealth);
    }

    [Fact]
    public void AProjectileHitLowersTheEnemyHealthBarAndKillsItWithADrop()
    {
        Start();
        EnemyController enemy = WaitForEnemy();
        Host.SetMouse(1280f, 360f);
        Host.KeyDown(KeyCode.Space);
        Slider bar = null;
        // The loop stops when the enemy dies or after 300 frames. The enemy is put 1.5 units right
        // of the virus every frame, so shots aimed at the cursor on the right keep hitting it.
        for (int i = 0; i < 300 && enemy.IsAlive; i++)
        {
            enemy.transform.position = Virus.transform.position + new Vector3(1.5f, 0f, 0f);
            Host.Step();
            // The ?? keeps the first Slider found, so the bar is still held after the loop ends.
            bar = bar ?? enemy.GetComponentInChildren<Slider>();
        }
        Assert.False(enemy.IsAlive);
        // The enemy has 30 health, so three hits of 10 kill it. The first hit logs 20/30, and the
        // bar reads 0 at death.
        Assert.Equal(3, LogCount("Враг получил урон: 10."));
        Assert.True(Logged("Здоровье: 20/30"));
        Assert.Equal(0f, bar.value);
        Assert.NotNull(Find<DNAPickupAnimated>());
    }

    [Fact]
    public void ADnaPickupNearThePlayerIsPulledInAndCollected()
    {
        Start();
        // Taking 10 damage first brings health to 190, so the pickup's heal shows up as 191.
        Virus.TakeDamage(10f);
        EnemyController enemy = WaitForEnemy();
        // The enemy dies 2.5 units from the virus, close enough for its drop to be pulled in
        // within 1.5 s.
        enemy.transform.position = Virus.transform.position + new Vector3(2.5f, 0f, 0f);
        Kill(enemy);
        Host.Run(1.5f);
        Assert.Equal(5, Game.CurrentDNA);
        Assert.Equal(191f, Virus.CurrentHealth);
        Assert.Equal("+5 ДНК", Object.FindObjectsOfType<TextMeshPro>().Single(t => t.name == "DNA_Gain_Text").text);
        Assert.Null(Find<DNAPickupAnimated>());
    }

    [Fact]
    public void EnoughDnaEvolvesToTheNextPhaseAndTheLastShowsMaximum()
    {
        Start();
        WaitForEnemy();
        // 50 DNA is exactly the amount the first phase requires, so the transition starts and
        // clears the living enemies.
        Game.AddDNA(50);
        Host.Run(0.6f);
        Assert.StartsWith("ЭВОЛЮЦИЯ!", Text("PhaseTransitionText"));
        Assert.Empty(Alive);

        // After 4 more seconds the transition has ended, and every phase-dependent setting is
        // checked against phase index 1.
        Host.Run(4f);
        Assert.Equal(1, Game.CurrentPhaseIndex);
        Assert.Null(Host.Find("PhaseTransitionPanel"));
        Assert.Equal(Vector3.one * 1.3f, Virus.transform.localScale);
        Assert.Equal(Game.CurrentPhase.characterSprite, Host.Find("Sprite").GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(6f, Camera.main.orthographicSize);
        Assert.Equal(Game.CurrentPhase.ambientLightColor, RenderSettings.ambientLight);
        Assert.Equal(Game.CurrentPhase.backgroundSprite, BackgroundController.Instance.GetCurrentBackgroundSprite);
        Assert.Equal("Музыка фазы 2", AudioController.Instance.GetCurrentMusic.name);
        Assert.NotNull(Host.Find("Phase2Spawner"));
        Assert.Null(Host.Find("Phase1Spawner"));
        Assert.Equal("БАКТЕРИАЛЬНАЯ ФАЗА", Text("PhaseName"));

        // In the second phase, 100 DNA is enough to reach the final phase, whose requirement text
        // reads as a maximum rather than a number.
        Game.AddDNA(100);
        Host.Run(5f);
        Assert.True(Game.IsInFinalPhase);
        Assert.Equal("МАКСИМАЛЬНАЯ ЭВОЛЮЦИЯ", Text("DNARequired"));
    }

    [Fact]
    public void HudShowsDnaPhaseAndHealthWithBandColours()
    {
        Start();
        Game.AddDNA(10);
        Host.Step();
        // The slider shows 10 of the 50 required DNA, which is 0.2, checked to 3 decimal places.
        Assert.Equal(0.2f, Host.Find("DNASlider").GetComponent<Slider>().value, 3);
        Assert.Equal("ДНК: 10", Text("DNACounter"));
        Assert.Equal("Требуется: 50 ДНК", Text("DNARequired"));
        Assert.Equal(Game.CurrentPhase.phaseIcon, Host.Find("PhaseIcon").GetComponent<Image>().sprite);
        Image fill = Host.Find("HealthSliderFill").GetComponent<Image>();
        Color accent = Game.CurrentPhase.accentColor;
        Assert.Equal(accent, fill.color);

        Virus.TakeDamage(90f);
        // The 1.5 s wait is longer than the roughly 1 s of invulnerability, so the next hit
        // counts. After it, 200 − 90 = 110 health gives a slider value of 110 / 200 = 0.55.
        Host.Run(1.5f);
        Assert.Equal("110", Text("HealthText"));
        Assert.Equal(0.55f, Host.Find("HealthSlider").GetComponent<Slider>().value, 2);
        Assert.Equal(Color.Lerp(accent, Color.yellow, 0.5f), fill.color);

        Virus.TakeDamage(50f);
        // Health is now 60, which is 0.3 of the maximum. The colour is checked without running a
        // frame, so the fill colour must change within the TakeDamage call.
        Assert.Equal(Color.Lerp(accent, Color.red, 0.7f), fill.color);
    }

    [Fact]
    public void AHitHurtsBlinksAndDeathRespawnsThePhaseThreeSecondsLater()
    {
        Start();
        // DNA is added so that the check after respawn can show the death reset it to 0.
        Game.AddDNA(20);
        WaitForEnemy();
        SpriteRenderer sprite = Host.Find("Sprite").GetComponent<SpriteRenderer>();
        Virus.TakeDamage(10f);
        Assert.Equal(190f, Virus.CurrentHealth);
        Assert.True(Virus.IsInvulnerable);
        Assert.Equal(Color.red.r, sprite.color.r);
        // 1.1 s is just past the invulnerability window, so the blink is over and alpha is back to
        // 1.
        Host.Run(1.1f);
        Assert.False(Virus.IsInvulnerable);
        Assert.Equal(1f, sprite.color.a);

        // Moving away from the origin lets the respawn be seen as a return to near (0, 0).
        Virus.transform.position = new Vector3(4f, 4f, 0f);
        Virus.TakeDamage(500f);
        Assert.StartsWith("Вы умерли!", Text("DeathText"));
        // The virus is still dead at 2.9 s and respawned by 3.1 s, which brackets a three-second
        // delay.
        Host.Run(2.9f);
        Assert.True(Virus.IsDead);
        Host.Run(0.2f);
        Assert.Null(Host.Find("DeathPanel"));
        Assert.Equal(200f, Virus.CurrentHealth);
        Assert.True(Virus.transform.position.magnitude < 0.1f);
        Assert.Equal(0, Game.CurrentDNA);
        Assert.Empty(Alive);
    }

    [Fact]
    public void UpgradesSlowTimeBlurSpendDnaAndAreSavedForTheNextStart()
    {
        // Both Starts share one unique preferences file, so the second start reads what
        // SaveUpgrades wrote.
        string prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".prefs");
        Start(prefsFile: prefs);
        // With 45 DNA, the speed upgrade is affordable but the damage upgrade is not, which is why
        // BuyDamage is disabled.
        Game.AddDNA(45);
        Click("OpenUpgrades");
        Host.Run(3f);
        Assert.NotNull(Host.Find("UpgradePanel"));
        Assert.Equal(0.5f, Time.timeScale, 1);
        Assert.Equal(100f, Find<UnityEngine.Rendering.Volume>().profile.components.OfType<DepthOfField>().Single().focalLength.value);
        Assert.False(Host.Find("BuyDamage").GetComponent<Button>().interactable);

        float speed = Virus.CurrentMaxSpeed;
        Click("BuySpeed");
        Assert.Equal(1, UpgradeManager.Instance.SpeedLevel);
        // Buying speed costs 40 (45 − 40 = 5), raises the next price to 60, and multiplies the
        // maximum speed by 1.1.
        Assert.Equal(5, Game.CurrentDNA);
        Assert.Equal("60 ДНК", Text("SpeedPrice"));
        Assert.Equal(speed * 1.1f, Virus.CurrentMaxSpeed, 3);

        Click("CloseUpgrades");
        Host.Run(3f);
        Assert.Null(Host.Find("UpgradePanel"));
        Assert.Equal(1f, Time.timeScale);

        UpgradeManager.Instance.SaveUpgrades();
        Start(prefsFile: prefs);
        Assert.Equal(1, UpgradeManager.Instance.SpeedLevel);
        Assert.Equal(5.5f, UpgradeManager.Instance.CurrentSpeed);
        Assert.Equal(speed * 1.1f, Virus.CurrentMaxSpeed, 3);
        // Resetting returns both the level and the virus speed to their values before the
        // purchase.
        UpgradeManager.Instance.ResetUpgrades();
        Assert.Equal(0, UpgradeManager.Instance.SpeedLevel);
        Assert.Equal(speed, Virus.CurrentMaxSpeed, 3);
    }

    [Fact]
    public void EscapePausesWithBlurAndResumes()
    {
        Start();
        Host.Press(KeyCode.Escape);
        Host.Run(0.6f);
        Assert.True(PauseManager.Instance.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, Host.Find("PausePanel").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.5f, Host.Find("DarkOverlay").GetComponent<Image>().color.a);
        // While paused, the depth-of-field focal length is raised to 300.
        Assert.Equal(300f, PauseManager.Instance.GetCurrentDOFValues().focalLength);

        Host.Pointer("Resume", "enter");
        Host.Run(0.2f);
        // Hovering over Resume grows it to 1.1, and this is measured while time is stopped by the
        // pause.
        Assert.Equal(1.1f, Host.Find("Resume").transform.localScale.x, 3);
        Host.Press(KeyCode.Escape);
        Host.Run(0.6f);
        Assert.False(PauseManager.Instance.IsPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Host.Find("PausePanel"));

        // A second PauseManager is added while paused. After one frame, timeScale stays 0 and
        // fixedDeltaTime stays 0.02, so the duplicate does not disturb the paused state.
        PauseManager.Instance.SetPauseImmediate(true);
        new GameObject("SecondPauseManager").AddComponent<PauseManager>();
        Host.Step();
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime);
        Click("Resume");
        Host.Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseMenuButtonsOpenSettingsGoToTheMainMenuAndQuit()
    {
        Start();
        Host.Press(KeyCode.Escape);
        Host.Run(0.6f);
        Click("Settings");
        // The Settings button only logs that settings are opening.
        Assert.True(Logged("Открытие настроек..."));
        Click("MainMenu");
        Host.Run(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Leaving for the menu must clear the game's singletons and restore timeScale to 1.
        Assert.Null(GameManager.Instance);
        Assert.Null(UpgradeManager.Instance);
        Assert.Null(AudioController.Instance);
        Assert.Equal(1f, Time.timeScale);

        Click("Play");
        Host.Step();
        Host.Press(KeyCode.Escape);
        Host.Run(0.6f);
        Click("QuitGame");
        Host.Run(0.6f);
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void CameraFollowsWithLookAheadShakesAndStaysInBounds()
    {
        Start();
        Host.SetMouse(1280f, 360f);
        Virus.transform.position = new Vector3(3f, 0f, 0f);
        Host.Run(3f);
        Transform cameraTransform = Camera.main.transform;
        // With the virus at x = 3 and the cursor to its right, look-ahead carries the camera past
        // the virus, to between 4.5 and 5.1.
        Assert.InRange(cameraTransform.position.x, 4.5f, 5.1f);
        Assert.Equal(-10f, cameraTransform.position.z, 1);

        Vector3 still = cameraTransform.position;
        // The command goes through Program.Run exactly as typed example input would.
        Command("send MainCamera ShakeCameraWithDecay 1 10");
        Host.Run(0.1f);
        Assert.NotEqual(still, cameraTransform.position);
        Host.Run(0.55f);
        float shake = 0f;
        // After 0.65 s the shake is still running, and it also moves z. The largest distance from
        // −10 over nine frames measures what is left of it.
        for (int i = 0; i < 9; i++)
        {
            Host.Step();
            shake = Mathf.Max(shake, Mathf.Abs(cameraTransform.position.z + 10f));
        }
        Assert.True(shake > 0.15f);
        Host.Run(1f);

        Command("set MainCamera useBounds true");
        Virus.transform.position = new Vector3(30f, 0f, 0f);
        Host.Run(2f);
        // With bounds on, a virus at x = 30 leaves the camera held at x = 10.
        Assert.Equal(10f, cameraTransform.position.x, 3);
    }

    [Fact]
    public void IndicatorPointsAtAFarLoneEnemyAndSetupBuildsArrows()
    {
        Start();
        // Parking stops the enemy 8 units above the virus, beyond the indicator's minimum
        // distance.
        EnemyController enemy = Park(WaitForEnemy(), new Vector3(0f, 8f, 0f));
        Host.Run(0.5f);
        GameObject arrow = Host.Find("Arrow");
        Assert.NotNull(arrow);
        // The arrow sits 2 units from the virus in the direction of the enemy.
        Assert.True(Vector3.Distance(arrow.transform.position - Virus.transform.position, new Vector3(0f, 2f, 0f)) < 0.05f);
        Assert.Matches("^[0-9]+м$", Text("DistanceText"));

        // A minimum distance of 100 is more than the 8 units to the enemy, so the arrow is hidden.
        Game.SetEnemyIndicatorMinDistance(100f);
        Host.Run(0.3f);
        Assert.Null(Host.Find("Arrow"));

        EnemyIndicatorSetup setup = Find<EnemyIndicatorSetup>();
        setup.CreateIndicatorPrefab();
        setup.CreateTestIndicator();
        // The two setup calls bring the number of EnemyIndicator components to 3.
        Assert.Equal(3, Object.FindObjectsOfType<EnemyIndicator>().Length);
        Texture2D texture = Host.Find("Test_EnemyIndicator").GetComponentInChildren<SpriteRenderer>().sprite.texture;
        Assert.Equal(Color.white, texture.GetPixel(16, 43));
        Assert.Equal(Color.clear, texture.GetPixel(16, 0));
        Host.Run(0.5f);
        Assert.Equal(2, Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name == "Arrow"));
        // The test indicator reports the parked enemy's distance of 8.
        Assert.Equal("8м", Host.Find("Test_EnemyIndicator").GetComponentInChildren<TextMeshPro>().text);
    }

    [Fact]
    public void HealthTestKeysHealKillRestartSetSpawnAndDamage()
    {
        Start();
        Host.Press(KeyCode.D);
        Assert.Equal(190f, Virus.CurrentHealth);
        Host.Press(KeyCode.H);
        Assert.Equal(200f, Virus.CurrentHealth);
        // The 1.1 s wait lets invulnerability end, so the second D press lands before J restores
        // health.
        Host.Run(1.1f);
        Host.Press(KeyCode.D);
        Host.Press(KeyCode.J);
        Assert.Equal(200f, Virus.CurrentHealth);
        Assert.Contains("Здоровье: 200/200", Host.GuiLabels);
        Assert.Contains("Мертв: False", Host.GuiLabels);
        Assert.Contains("Текущая фаза: Клеточная фаза", Host.GuiLabels);

        Host.Press(KeyCode.T);
        Host.Press(KeyCode.K);
        Assert.True(Virus.IsDead);
        Host.Run(3.1f);
        // After T, the K death respawns at (−3, −2, 0).
        Assert.True(Vector3.Distance(new Vector3(-3f, -2f, 0f), Virus.transform.position) < 0.1f);

        Virus.transform.position = Vector3.zero;
        Host.Press(KeyCode.R);
        Host.Run(3.1f);
        // The R restart also respawns at (−3, −2, 0), so the spawn point set by T still holds.
        Assert.True(Vector3.Distance(new Vector3(-3f, -2f, 0f), Virus.transform.position) < 0.1f);
    }

    [Fact]
    public void PhaseTestToolsStepPhasesAddDnaAndShowTheState()
    {
        Start();
        PhaseTester tester = Find<PhaseTester>();
        Host.Run(1.1f);
        Assert.Contains("Текущая фаза: Клеточная фаза", Text("PhaseTester"));
        Assert.Contains("Текущая музыка: Музыка фазы 1", Text("PhaseTester"));
        tester.TestNextPhase();
        Assert.Equal(1, Game.CurrentPhaseIndex);
        tester.TestPreviousPhase();
        Assert.Equal(0, Game.CurrentPhaseIndex);
        tester.TestAddDNA(20);
        Assert.Equal(20, Game.CurrentDNA);
        tester.TestSetCustomBackground();
        Assert.Equal(Color.blue, BackgroundController.Instance.GetCurrentBackgroundColor);

        Host.Set(Find<PhaseTestHelper>(), "autoAddDNA", true);
        // Over 1.05 s, auto-add raises DNA from 20 to 30, and the flag is switched off again
        // before the text is read.
        Host.Run(1.05f);
        Assert.Equal(30, Game.CurrentDNA);
        Host.Set(Find<PhaseTestHelper>(), "autoAddDNA", false);
        Assert.Contains("Текущая ДНК: 30", Text("PhaseInfo"));

        WaitForEnemy();
        Click("KillAllEnemies");
        Assert.Empty(Alive);
        // Zeroing both durations makes the NextPhase clicks finish within the short runs that
        // follow.
        Host.Set(Game, "phaseTransitionDuration", 0f);
        Host.Set(Game, "panelFadeDuration", 0f);
        Click("NextPhase");
        Host.Run(1.1f);
        Assert.Equal(1, Game.CurrentPhaseIndex);
        Click("NextPhase");
        Host.Run(3f);
        Assert.Equal(2, Game.CurrentPhaseIndex);
        Assert.Equal(Vector3.zero, Host.Find("PhaseName").transform.localPosition);
        // The phase name has settled at its place, with scale between 1 and 1.05.
        Assert.InRange(Host.Find("PhaseName").transform.localScale.x, 1f, 1.05f);
    }

    [Fact]
    public void IntroHintFadesInHoldsFadesOutAndHides()
    {
        Start();
        CanvasGroup hint = Host.Find("IntroHint").GetComponent<CanvasGroup>();
        Host.Run(1f);
        // At 1 s the hint is partway through its fade-in; by 3 s it is fully shown.
        Assert.InRange(hint.alpha, 0.4f, 0.65f);
        Host.Run(2f);
        Assert.Equal(1f, hint.alpha);
        Host.Run(2f);
        Assert.InRange(hint.alpha, 0.35f, 0.6f);
        Host.Run(0.6f);
        // By 5.6 s the hint has faded out and is hidden, so Host.Find no longer returns it.
        Assert.Null(Host.Find("IntroHint"));

        // The hint variable still holds the component, so ShowHint's new fade-in can be read on
        // it.
        Command("send IntroHint ShowHint");
        Host.Run(1f);
        Assert.InRange(hint.alpha, 0.4f, 0.65f);
    }

    [Fact]
    public void HoverGrowsAMenuButtonAndLeavingReturnsIt()
    {
        Start(game: false);
        Host.Pointer("Play", "enter");
        Host.Run(0.3f);
        Assert.Equal(1.15f, Host.Find("Play").transform.localScale.x, 3);
        Host.Pointer("Play", "exit");
        Host.Run(0.3f);
        Assert.Equal(1f, Host.Find("Play").transform.localScale.x, 3);
    }

    [Fact]
    public void MenuVirusBobsAndWobblesAroundItsStart()
    {
        Start(game: false);
        Transform bob = Host.Find("MenuVirus").transform;
        // The start values 9 and −9 lie outside any expected position, so the first frame replaces
        // them.
        float lowest = 9f, highest = -9f, turn = 0f;
        for (int i = 0; i < 180; i++)
        {
            Host.Step();
            lowest = Mathf.Min(lowest, bob.localPosition.y);
            highest = Mathf.Max(highest, bob.localPosition.y);
            // DeltaAngle turns an euler angle such as 355 into −5, so a tilt either way counts as
            // its size.
            turn = Mathf.Max(turn, Mathf.Abs(Mathf.DeltaAngle(0f, bob.localRotation.eulerAngles.z)));
        }
        Assert.InRange(lowest, 0.89f, 0.95f);
        Assert.InRange(highest, 1.05f, 1.11f);
        Assert.InRange(turn, 4f, 5.01f);
    }

    [Fact]
    public void DropdownSampleShowsTheValuesOrAnError()
    {
        Start(game: false);
        Click("ShowSelection");
        Assert.Equal("Error: Please make a selection", Text("SelectionText"));
        Host.Set(Host.Find("DropdownWithPlaceholder").GetComponent<TMP_Dropdown>(), "value", "2");
        Click("ShowSelection");
        // The value set on the dropdown shows up in the selection text.
        Assert.Equal("Selected values:\n0 - 2", Text("SelectionText"));
    }

    [Fact]
    public void PhaseMusicFadesInToAudibleAndSoundsPlay()
    {
        Start();
        AudioSource music = AudioController.Instance.GetComponent<AudioSource>();
        Host.Run(3.5f);
        Assert.True(AudioController.Instance.IsMusicPlaying);
        Assert.Equal("Музыка фазы 1", music.clip.name);
        // By 3.5 s the phase music has faded in to full volume.
        Assert.Equal(1f, music.volume);

        // Replaying the clip that is already playing leaves the volume at 1 with no new fade.
        AudioController.Instance.PlayPhaseMusic(music.clip);
        Host.Step();
        Assert.Equal(1f, music.volume);
        AudioController.Instance.PlayPhaseMusic(AudioClip.Create("Музыка 2", 44100, 1, 44100, false));
        Host.Run(0.5f);
        AudioController.Instance.PlayPhaseMusic(music.clip);
        Host.Run(3f);
        Assert.Equal(1f, music.volume);

        // 22050 samples at 44100 Hz make a 0.5 s clip, so its temporary source is gone after the
        // 0.6 s wait.
        AudioClip clip = AudioClip.Create("Звук", 22050, 1, 44100, false);
        AudioController.Instance.PlaySFX(clip);
        AudioController.Instance.PlaySFXAtPosition(clip, new Vector3(1f, 2f, 0f));
        Host.Step();
        Assert.True(Host.Find("TempAudio").GetComponent<AudioSource>().isPlaying);
        Host.Run(0.6f);
        Assert.Null(Host.Find("TempAudio"));

        AudioController.Instance.SetMusicVolume(0.4f);
        Assert.Equal(0.4f, music.volume);
        // Stopping fades the volume to 0 within 1.6 s. Playing again returns to the 0.4 volume set
        // earlier, not to 1.
        AudioController.Instance.StopMusic();
        Host.Run(1.6f);
        Assert.False(AudioController.Instance.IsMusicPlaying);
        Assert.Equal(0f, music.volume);
        AudioController.Instance.PlayPhaseMusic(music.clip);
        Host.Run(1f);
        Assert.True(AudioController.Instance.IsMusicPlaying);
        Assert.Equal(0.4f, music.volume);
    }
}
