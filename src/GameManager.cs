/*
 * Runs phase-based progression for one player character. DNA from AddDNA builds up until the
 * current phase's threshold is reached. That starts a coroutine which fades in a panel, tweens the
 * player's scale and color, moves the phase index forward, and then applies the new phase's
 * sprite, stats, camera size, lighting, background, music and enemy spawner. One static instance
 * survives scene loads, and OnPlayerHealthChanged and OnPlayerDied are its entry points for health
 * updates and death. Death shows a panel, and three seconds later a restart coroutine clears
 * enemies, teleports and fully heals the player, and reapplies the current phase.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance only. Later copies destroy themselves, and OnDestroy
    /// clears the reference only when the registered instance goes away.
    /// </summary>
    public static GameManager Instance { get; private set; }

    [Header("Настройки игры")]
    [SerializeField] private List<PhaseData> phases = new List<PhaseData>();
    /// <summary>
    /// Clamped into the list's range in InitializeGame, so an out-of-range value starts at the
    /// first or last phase.
    /// </summary>
    [SerializeField] private int startPhaseIndex = 0;
    
    [Header("Ссылки на персонажа")]
    [SerializeField] private GameObject player;
    [SerializeField] private SpriteRenderer playerSpriteRenderer;
    [SerializeField] private VirusController virusController;
    
    [Header("Системы управления")]
    [SerializeField] private AudioController audioController;
    [SerializeField] private BackgroundController backgroundController;
    
    [Header("UI элементы")]
    [SerializeField] private Slider dnaProgressSlider;
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Image hpSliderFill;
    [SerializeField] private TMP_Text phaseNameText;
    [SerializeField] private TMP_Text dnaCounterText;
    [SerializeField] private TMP_Text dnaRequiredText;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private Image phaseIconImage;
    [SerializeField] private GameObject phaseTransitionPanel;
    [SerializeField] private CanvasGroup phaseTransitionCanvasGroup;
    [SerializeField] private TMP_Text phaseTransitionText;
    [SerializeField] private Image phaseTransitionIcon;
    [SerializeField] private GameObject deathPanel;
    [SerializeField] private TMP_Text deathText;
    
    [Header("Настройки UI")]
    [SerializeField] private float phaseTransitionDuration = 2f;
    [SerializeField] private float panelFadeDuration = 0.5f;
    [SerializeField] private Color[] phaseColors = new Color[] { Color.green, Color.blue, Color.red };
    
    [Header("Настройки камеры")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private float cameraTransitionSpeed = 2f;
    
    [Header("Настройки респавна")]
    [SerializeField] private Transform playerSpawnPoint;
    /// <summary>
    /// Used only when playerSpawnPoint is null. At startup it is overwritten with the player's
    /// position if no spawn point is assigned.
    /// </summary>
    [SerializeField] private Vector3 defaultSpawnPosition = Vector3.zero;
    
    [Header("Спавнеры врагов по фазам")]
    [SerializeField] private GameObject phase1Spawner;
    [SerializeField] private GameObject phase2Spawner;
    [SerializeField] private GameObject phase3Spawner;

    [Header("Индикатор врага")]
    [SerializeField] private EnemyIndicator enemyIndicator;
    [SerializeField] private int enemyIndicatorThreshold = 3;
    [SerializeField] private float enemyIndicatorMinDistance = 5f;

    private int currentPhaseIndex;
    private int currentDNA;
    /// <summary>
    /// Normalized 0..1 health that healthSlider eases toward each frame in Update.
    /// OnPlayerHealthChanged writes it.
    /// </summary>
    private float targetHealthValue = 1f;
    /// <summary>
    /// These three flags gate AddDNA and SetPhase, and together they make up IsControlsBlocked.
    /// </summary>
    private bool isTransitioning = false;
    private bool isControlsBlocked = false;
    private bool isDead = false;
    private float originalCameraSize;
    
    /// <summary>
    /// Indexes the list directly, so with an empty phases list every member that reads CurrentPhase
    /// throws.
    /// </summary>
    public PhaseData CurrentPhase => phases[currentPhaseIndex];
    public int CurrentDNA => currentDNA;
    public int TotalDNARequired => CurrentPhase.dnaForNextPhase;
    /// <summary>
    /// With a single phase this is always true, so no transition can ever start.
    /// </summary>
    public bool IsInFinalPhase => currentPhaseIndex >= phases.Count - 1;
    public bool IsControlsBlocked => isControlsBlocked || isTransitioning || isDead;
    
    public int CurrentPhaseIndex => currentPhaseIndex;
    public List<PhaseData> AllPhases => phases;

    public delegate void PhaseChangedDelegate(PhaseData newPhase);
    /// <summary>
    /// Raised only at the very end of TransitionToNextPhase, after the panel has faded out.
    /// SetPhase and phase restarts do not raise it.
    /// </summary>
    public event PhaseChangedDelegate OnPhaseChanged;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Only the surviving instance reaches this point, so the scene is initialized once.
        InitializeGame();
    }

    private void InitializeGame()
    {
        // The early return skips all setup. Later reads of CurrentPhase would then throw.
        if (phases.Count == 0)
        {
            Debug.LogError("Нет заданных фаз! Добавьте PhaseData в GameManager.");
            return;
        }

        currentPhaseIndex = Mathf.Clamp(startPhaseIndex, 0, phases.Count - 1);
        currentDNA = 0;

        if (mainCamera != null)
        {
            originalCameraSize = mainCamera.orthographicSize;
        }

        if (player != null && playerSpawnPoint == null)
        {
            defaultSpawnPosition = player.transform.position;
        }

        // The controllers are resolved first because ApplyPhaseChanges uses them for music and
        // background. UpdateUI and UpdateActiveSpawner are also called directly here because
        // ApplyPhaseChanges returns before either of them when player is null.
        InitializeAudioAndBackground();
        UpdateUI();
        ApplyPhaseChanges();
        UpdateActiveSpawner();
        InitializeEnemyIndicator();
        
        Debug.Log("Игра инициализирована. Текущая фаза: " + CurrentPhase.phaseName);
    }

    private void Update()
    {
        if (!isTransitioning)
        {
            // The slider is not refreshed while a transition runs, so it keeps the value UpdateUI
            // last gave it.
            UpdateDNAProgress();
        }

        if (healthSlider != null && !isDead)
        {
            // Exponential easing: each frame closes deltaTime*5 of the remaining gap. At 60 fps
            // that is about 8%, so most of the change shows within half a second.
            healthSlider.value = Mathf.Lerp(healthSlider.value, targetHealthValue, Time.deltaTime * 5f);
        }
    }

    public void AddDNA(int amount)
    {
        // DNA gained during a transition or while controls are blocked is dropped, not queued.
        if (isTransitioning || isControlsBlocked) return;

        currentDNA += amount;
        // StartCoroutine runs the transition up to its first yield at once. By the time UpdateUI
        // runs, isTransitioning is already set and the name pulse is skipped.
        CheckForPhaseTransition();
        UpdateUI();
        
        if (UpgradeManager.Instance != null)
        {
            UpgradeManager.Instance.UpdateUI();
        }

        ShowDNAGainEffect(amount);
    }

    private void CheckForPhaseTransition()
    {
        // Surplus DNA does not carry over. With a threshold of 100, having 95 and gaining 20 gives
        // 115, which starts the transition, and ApplyPhaseChanges then resets the count to 0.
        if (currentDNA >= CurrentPhase.dnaForNextPhase && !IsInFinalPhase)
        {
            StartCoroutine(TransitionToNextPhase());
        }
    }

    private IEnumerator TransitionToNextPhase()
    {
        // A second start while one is running exits here, so two transitions can never overlap.
        if (isTransitioning) yield break;
        
        isTransitioning = true;
        isControlsBlocked = true;
        
        ClearAllEnemies();
        
        if (phaseTransitionPanel != null)
        {
            phaseTransitionPanel.SetActive(true);
            
            // The CanvasGroup is looked up or added on demand so that FadePanel always has
            // something to animate.
            if (phaseTransitionCanvasGroup == null)
            {
                phaseTransitionCanvasGroup = phaseTransitionPanel.GetComponent<CanvasGroup>();
                if (phaseTransitionCanvasGroup == null)
                {
                    phaseTransitionCanvasGroup = phaseTransitionPanel.AddComponent<CanvasGroup>();
                }
            }
            
            phaseTransitionCanvasGroup.alpha = 0f;
            phaseTransitionCanvasGroup.interactable = false;
            // The panel stays non-interactive and lets clicks pass through for the whole
            // transition.
            phaseTransitionCanvasGroup.blocksRaycasts = false;
            
            // Reading index currentPhaseIndex+1 is valid because CheckForPhaseTransition only
            // starts this coroutine outside the final phase.
            phaseTransitionText.text = $"ЭВОЛЮЦИЯ!\n{CurrentPhase.phaseName} → {phases[currentPhaseIndex + 1].phaseName}";
            if (phaseTransitionIcon != null && phases[currentPhaseIndex + 1].phaseIcon != null)
            {
                phaseTransitionIcon.sprite = phases[currentPhaseIndex + 1].phaseIcon;
            }
            
            // Yielding the nested coroutine waits until the fade-in finishes before effects and
            // the tween begin.
            yield return StartCoroutine(FadePanel(true));
        }

        // The index has not moved forward yet, so the sound and particles come from the outgoing
        // phase's data.
        if (CurrentPhase.transitionSound != null)
        {
            AudioSource.PlayClipAtPoint(CurrentPhase.transitionSound, player.transform.position);
        }

        if (CurrentPhase.phaseTransitionParticles != null)
        {
            ParticleSystem particles = Instantiate(CurrentPhase.phaseTransitionParticles, 
                                             player.transform.position, 
                                             Quaternion.identity);
            Destroy(particles.gameObject, 3f);
        }

        float timer = 0f;
        Vector3 originalScale = player.transform.localScale;
        // The tween ends at the absolute scale that ApplyPhaseChanges then sets; e.g. current 1.5
        // and next multiplier 2 tweens toward 2.
        Vector3 targetScale = Vector3.one * phases[currentPhaseIndex + 1].sizeMultiplier;

        // On the last frame progress can go slightly past 1. Vector3.Lerp clamps t, so the scale
        // stops exactly at the target. With phaseTransitionDuration of 0 or less the loop is
        // skipped entirely.
        while (timer < phaseTransitionDuration)
        {
            timer += Time.deltaTime;
            float progress = timer / phaseTransitionDuration;
            
            player.transform.localScale = Vector3.Lerp(originalScale, targetScale, progress);
            
            if (playerSpriteRenderer != null)
            {
                // Sine over 4π gives two full color swings across the duration. Progress 0.125
                // shows the next color fully, 0.375 shows the old one, and progress 1 ends at a
                // 0.5 mix until ApplyPhaseChanges sets the final color.
                float colorProgress = (Mathf.Sin(progress * Mathf.PI * 4) * 0.5f + 0.5f);
                playerSpriteRenderer.color = Color.Lerp(CurrentPhase.characterColor, 
                                                      phases[currentPhaseIndex + 1].characterColor, 
                                                      colorProgress);
            }
            
            yield return null;
        }

        // Mathf.Min keeps the index inside the list even if this coroutine were ever reached in
        // the final phase.
        currentPhaseIndex = Mathf.Min(currentPhaseIndex + 1, phases.Count - 1);
        // ApplyPhaseChanges resets currentDNA to 0 and sets the scale to Vector3.one *
        // sizeMultiplier, the scale the tween ended at.
        ApplyPhaseChanges();

        // Holds the panel on screen for one second after the new phase is applied.
        yield return new WaitForSeconds(1f);

        if (phaseTransitionPanel != null)
        {
            yield return StartCoroutine(FadePanel(false));
            phaseTransitionPanel.SetActive(false);
        }

        // Controls unlock only after the fade-out. Subscribers to OnPhaseChanged therefore see a
        // finished, unblocked phase.
        isTransitioning = false;
        isControlsBlocked = false;
        OnPhaseChanged?.Invoke(CurrentPhase);
    }

    private void ApplyPhaseChanges()
    {
        // A null player or a null phase entry skips everything below, including the UI, music and
        // spawner updates.
        if (player == null || CurrentPhase == null) return;

        // Every call resets DNA, including calls from SetPhase and restarts, not only those after
        // a transition.
        currentDNA = 0;
        player.transform.localScale = Vector3.one * CurrentPhase.sizeMultiplier;

        // Color and material are applied only when the phase also supplies a sprite.
        if (playerSpriteRenderer != null && CurrentPhase.characterSprite != null)
        {
            playerSpriteRenderer.sprite = CurrentPhase.characterSprite;
            playerSpriteRenderer.color = CurrentPhase.characterColor;
            
            if (CurrentPhase.characterMaterial != null)
            {
                playerSpriteRenderer.material = CurrentPhase.characterMaterial;
            }
        }

        if (virusController != null)
        {
            // Phase multipliers go first and upgrade multipliers are layered on top, and only
            // while an UpgradeManager exists.
            virusController.ApplyPhaseMultipliers(CurrentPhase);
            
            if (UpgradeManager.Instance != null)
            {
                virusController.ApplyUpgradeMultipliers();
            }
        }

        if (mainCamera != null)
        {
            StartCoroutine(AdjustCameraSize(CurrentPhase.cameraSize));
            
            // Color.clear means no override: a phase whose ambient color is left fully zero keeps
            // the previous ambient light.
            if (CurrentPhase.ambientLightColor != Color.clear)
            {
                RenderSettings.ambientLight = CurrentPhase.ambientLightColor;
            }
        }

        UpdatePhaseBackgroundAndMusic();
        UpdateUI();
        UpdateActiveSpawner();
        
        Debug.Log($"Перешли на фазу: {CurrentPhase.phaseName}");
    }

    private IEnumerator FadePanel(bool fadeIn)
    {
        // The fade starts from the current alpha, so the fade-out picks up from wherever the
        // fade-in ended.
        if (phaseTransitionCanvasGroup == null) yield break;

        float startAlpha = phaseTransitionCanvasGroup.alpha;
        float targetAlpha = fadeIn ? 1f : 0f;
        
        float timer = 0f;
        // With panelFadeDuration of 0 or less the loop is skipped and the alpha snaps straight to
        // the target.
        while (timer < panelFadeDuration)
        {
            timer += Time.deltaTime;
            float progress = timer / panelFadeDuration;
            
            phaseTransitionCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
            yield return null;
        }
        
        phaseTransitionCanvasGroup.alpha = targetAlpha;
    }

    private void InitializeAudioAndBackground()
    {
        // Each controller comes from the inspector, then from a scene search, and is created as a
        // new object as a last resort. Both are non-null after this.
        if (audioController == null)
        {
            audioController = FindObjectOfType<AudioController>();
            if (audioController == null)
            {
                Debug.LogWarning("AudioController не найден на сцене. Создаем новый.");
                GameObject audioObj = new GameObject("AudioController");
                audioController = audioObj.AddComponent<AudioController>();
            }
        }

        if (backgroundController == null)
        {
            backgroundController = FindObjectOfType<BackgroundController>();
            if (backgroundController == null)
            {
                Debug.LogWarning("BackgroundController не найден на сцене. Создаем новый.");
                GameObject bgObj = new GameObject("BackgroundController");
                backgroundController = bgObj.AddComponent<BackgroundController>();
            }
        }
    }

    private void UpdatePhaseBackgroundAndMusic()
    {
        // PlayPhaseMusic is called only when the phase has a clip of its own.
        if (audioController != null && CurrentPhase.backgroundMusic != null)
        {
            audioController.PlayPhaseMusic(CurrentPhase.backgroundMusic);
        }

        if (backgroundController != null)
        {
            backgroundController.SetPhaseBackground(CurrentPhase.backgroundSprite, CurrentPhase.backgroundColor);
        }
    }

    private void UpdateActiveSpawner()
    {
        // All spawners are disabled first, so switching phases never leaves two of them active.
        if (phase1Spawner != null) phase1Spawner.SetActive(false);
        if (phase2Spawner != null) phase2Spawner.SetActive(false);
        if (phase3Spawner != null) phase3Spawner.SetActive(false);

        switch (currentPhaseIndex)
        {
            case 0:
                if (phase1Spawner != null) 
                {
                    phase1Spawner.SetActive(true);
                    Debug.Log("Активирован спавнер фазы 1");
                }
                break;
            case 1:
                if (phase2Spawner != null) 
                {
                    phase2Spawner.SetActive(true);
                    Debug.Log("Активирован спавнер фазы 2");
                }
                break;
            case 2:
                if (phase3Spawner != null) 
                {
                    phase3Spawner.SetActive(true);
                    Debug.Log("Активирован спавнер фазы 3");
                }
                break;
            default:
                if (phase3Spawner != null) phase3Spawner.SetActive(true);
                break;
        }
    }

    private IEnumerator AdjustCameraSize(float targetSize)
    {
        // The timer moves by deltaTime*cameraTransitionSpeed, so a speed of 2 finishes in about
        // half a second. The last assignment removes any overshoot.
        float startSize = mainCamera.orthographicSize;
        float timer = 0f;

        while (timer < 1f)
        {
            timer += Time.deltaTime * cameraTransitionSpeed;
            mainCamera.orthographicSize = Mathf.Lerp(startSize, targetSize, timer);
            yield return null;
        }

        mainCamera.orthographicSize = targetSize;
    }

    private void UpdateUI()
    {
        if (dnaProgressSlider != null)
        {
            if (IsInFinalPhase)
            {
                dnaProgressSlider.value = 1f;
            }
            else
            {
                // Fraction toward the next phase, for example 30 DNA of 120 gives 0.25. Clamp01
                // caps the display at full.
                float progress = (float)currentDNA / CurrentPhase.dnaForNextPhase;
                dnaProgressSlider.value = Mathf.Clamp01(progress);
            }
        }

        if (phaseNameText != null)
        {
            phaseNameText.text = CurrentPhase.phaseName.ToUpper();
            phaseNameText.color = CurrentPhase.accentColor;
            
            if (!isTransitioning)
            {
                // The scale changes only when UpdateUI runs, not every frame, and stays between
                // 0.9 and 1.1.
                float pulse = Mathf.Sin(Time.time * 2f) * 0.1f + 1f;
                phaseNameText.transform.localScale = Vector3.one * pulse;
            }
        }

        if (dnaCounterText != null)
        {
            dnaCounterText.text = $"ДНК: {currentDNA}";
            dnaCounterText.color = CurrentPhase.accentColor;
        }

        if (dnaRequiredText != null)
        {
            if (IsInFinalPhase)
            {
                dnaRequiredText.text = "МАКСИМАЛЬНАЯ ЭВОЛЮЦИЯ";
            }
            else
            {
                dnaRequiredText.text = $"Требуется: {CurrentPhase.dnaForNextPhase} ДНК";
            }
            dnaRequiredText.color = CurrentPhase.accentColor;
        }

        if (phaseIconImage != null && CurrentPhase.phaseIcon != null)
        {
            phaseIconImage.sprite = CurrentPhase.phaseIcon;
            phaseIconImage.color = CurrentPhase.phaseColor;
        }

        if (virusController != null)
        {
            // UpdateUI also refreshes the health display, so phase color changes reach the HP
            // fill.
            OnPlayerHealthChanged(virusController.CurrentHealth, virusController.MaxHealth);
        }
    }

    private void UpdateDNAProgress()
    {
        // In the final phase the slider is left at the 1 that UpdateUI set.
        if (dnaProgressSlider != null && !IsInFinalPhase)
        {
            float progress = (float)currentDNA / CurrentPhase.dnaForNextPhase;
            dnaProgressSlider.value = Mathf.Clamp01(progress);
        }
    }

    private void ShowDNAGainEffect(int amount)
    {
        // A world-space TextMeshPro is created 1.5 units above the player. FloatingTextAnimation
        // destroys it afterwards.
        GameObject dnaGainText = new GameObject("DNA_Gain_Text");
        dnaGainText.transform.position = player.transform.position + Vector3.up * 1.5f;
        TextMeshPro textComponent = dnaGainText.AddComponent<TextMeshPro>();
        textComponent.text = $"+{amount} ДНК";
        textComponent.fontSize = 3f;
        textComponent.color = Color.green;
        textComponent.alignment = TextAlignmentOptions.Center;

        StartCoroutine(FloatingTextAnimation(dnaGainText));
    }

    private IEnumerator FloatingTextAnimation(GameObject textObject)
    {
        // Over 1.5 seconds the text rises 2 units, fades out and swells to 1.5x at the midpoint.
        // At progress 0.5 it sits 1 unit up with alpha 0.5 and scale 1.5.
        float duration = 1.5f;
        float timer = 0f;
        Vector3 startPosition = textObject.transform.position;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            float progress = timer / duration;
            
            textObject.transform.position = startPosition + Vector3.up * progress * 2f;
            
            TextMeshPro text = textObject.GetComponent<TextMeshPro>();
            if (text != null)
            {
                Color color = text.color;
                color.a = 1f - progress;
                text.color = color;
            }
            
            float scale = 1f + Mathf.Sin(progress * Mathf.PI) * 0.5f;
            textObject.transform.localScale = Vector3.one * scale;
            
            yield return null;
        }

        Destroy(textObject);
    }

    public void SetPhase(int phaseIndex)
    {
        // Out-of-range indices and calls made during a transition are ignored. The change is
        // immediate, with no tween, panel or OnPhaseChanged event.
        if (phaseIndex >= 0 && phaseIndex < phases.Count && !isTransitioning && !isControlsBlocked)
        {
            currentPhaseIndex = phaseIndex;
            ApplyPhaseChanges();
        }
    }

    /// <summary>
    /// Not clamped: during a transition 115 DNA against a threshold of 100 returns 1.15 until
    /// ApplyPhaseChanges resets the count.
    /// </summary>
    public float GetProgressPercentage()
    {
        if (IsInFinalPhase) return 1f;
        return (float)currentDNA / CurrentPhase.dnaForNextPhase;
    }

    public void OnPlayerHealthChanged(float currentHealth, float maxHealth)
    {
        if (isDead) return;

        if (healthSlider != null)
        {
            // The slider's range is forced to 0..1 so the normalized value fits it. The actual
            // move happens gradually in Update.
            targetHealthValue = Mathf.Clamp01(currentHealth / maxHealth);
            healthSlider.maxValue = 1f;
            healthSlider.minValue = 0f;
        }

        // The HP fill color is set only when healthText is assigned, and its brightness band comes
        // from the raw health fraction.
        if (healthText != null)
        {
            healthText.text = $"{Mathf.Ceil(currentHealth)}";
            
            float healthPercent = currentHealth / maxHealth;
            Color phaseColor = CurrentPhase.accentColor;
            
            // For example, 50 of 100 HP gives a color halfway to yellow, and 20 of 100 gives a
            // color 70% of the way to red.
            if (healthPercent > 0.6f)
                hpSliderFill.color = phaseColor;
            else if (healthPercent > 0.3f)
                hpSliderFill.color = Color.Lerp(phaseColor, Color.yellow, 0.5f);
            else
                hpSliderFill.color = Color.Lerp(phaseColor, Color.red, 0.7f);
        }
    }

    public void OnPlayerDied()
    {
        // Repeated death reports during the three-second wait start no second restart.
        if (isDead) return;
        
        isDead = true;
        
        if (deathPanel != null)
        {
            deathPanel.SetActive(true);
            if (deathText != null)
            {
                deathText.text = "Вы умерли!\nФаза: " + CurrentPhase.phaseName + 
                                "\nПерезапуск через 3 секунды...";
            }
        }
        
        StartCoroutine(RestartPhase());
    }

    private IEnumerator RestartPhase()
    {
        // DNA is cleared right away, before the delay. ApplyPhaseChanges clears it again at the
        // end.
        currentDNA = 0;
        yield return new WaitForSeconds(3f);
        
        Debug.Log("Перезапуск текущей фазы...");
        
        if (deathPanel != null)
        {
            deathPanel.SetActive(false);
        }
        
        // Order matters: enemies are cleared and the player moved before the heal and the phase
        // reapply.
        ClearAllEnemies();
        TeleportPlayerToSpawn();
        
        if (virusController != null)
        {
            virusController.FullHeal();
            Instance.OnPlayerHealthChanged(virusController.CurrentHealth, virusController.MaxHealth);
        }
        
        // isDead must be cleared before UpdateUI, because UpdateUI reports health through
        // OnPlayerHealthChanged, which ignores calls while isDead is set.
        isDead = false;
        
        UpdateUI();
        // Reapplies the current phase's stats, camera, music and spawner without changing the
        // phase index.
        ApplyPhaseChanges();
        UpdateActiveSpawner();
        
        Debug.Log("Фаза перезапущена! Здоровье: " + (virusController != null ? virusController.CurrentHealth.ToString() : "N/A"));
    }

    public void ClearAllEnemies()
    {
        // Each enemy gets a DieWithoutDNA message, and DontRequireReceiver means enemies without
        // that method raise no error. Every enemy found is destroyed two seconds later regardless.
        EnemyController[] enemies = FindObjectsOfType<EnemyController>();
        foreach (var enemy in enemies)
        {
            if (enemy != null)
            {
                enemy.SendMessage("DieWithoutDNA", Vector2.up, SendMessageOptions.DontRequireReceiver);
                Destroy(enemy.gameObject, 2f);
            }
        }
        Debug.Log($"Уничтожено {enemies.Length} врагов");
    }

    private void TeleportPlayerToSpawn()
    {
        if (player == null) return;

        Vector3 spawnPosition;
        
        // A spawn Transform takes priority over the stored position.
        if (playerSpawnPoint != null)
        {
            spawnPosition = playerSpawnPoint.position;
        }
        else
        {
            spawnPosition = defaultSpawnPosition;
        }

        player.transform.position = spawnPosition;
        
        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Velocity is zeroed so the player does not keep sliding after the teleport.
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
        
        CameraFollow cameraFollow = FindObjectOfType<CameraFollow>();
        if (cameraFollow != null)
        {
            cameraFollow.ShakeCamera(0.3f, 0.2f);
        }
        
        Debug.Log($"Игрок телепортирован на позицию: {spawnPosition}");
    }

    public void HealPlayer(float amount)
    {
        if (virusController != null && !isDead)
        {
            virusController.Heal(amount);
        }
    }

    public void KillPlayer()
    {
        if (virusController != null && !isDead)
        {
            // Deals damage equal to max health, so death goes through the controller's normal
            // damage path.
            virusController.TakeDamage(virusController.MaxHealth);
        }
    }

    public void SetPlayerSpawnPoint(Transform spawnPoint)
    {
        playerSpawnPoint = spawnPoint;
        if (spawnPoint != null)
        {
            Debug.Log($"Установлен новый спавн-поинт: {spawnPoint.position}");
        }
    }

    public void SetPlayerSpawnPoint(Vector3 position)
    {
        defaultSpawnPosition = position;
        // Clearing the Transform makes the fixed position take effect at the next respawn.
        playerSpawnPoint = null;
        Debug.Log($"Установлен спавн-поинт по позиции: {position}");
    }

    /// <summary>
    /// Starts the restart without setting isDead, so the death panel stays hidden and controls stay
    /// unblocked during the three-second wait.
    /// </summary>
    public void ForceRestartPhase()
    {
        if (!isDead)
        {
            StartCoroutine(RestartPhase());
        }
    }

    /// <summary>
    /// Uses the inspector reference, or else a scene search, and pushes the stored threshold and
    /// distance to whichever indicator is found.
    /// </summary>
    private void InitializeEnemyIndicator()
    {
        if (enemyIndicator != null)
        {
            enemyIndicator.SetMinEnemiesThreshold(enemyIndicatorThreshold);
            enemyIndicator.SetMinDistanceToShow(enemyIndicatorMinDistance);
            Debug.Log("Индикатор врага инициализирован");
        }
        else
        {
            enemyIndicator = FindObjectOfType<EnemyIndicator>();
            if (enemyIndicator != null)
            {
                enemyIndicator.SetMinEnemiesThreshold(enemyIndicatorThreshold);
                enemyIndicator.SetMinDistanceToShow(enemyIndicatorMinDistance);
                Debug.Log("Индикатор врага найден на сцене");
            }
        }
    }

    /// <summary>
    /// The value is stored in the field as well, so it still exists if the indicator is set up
    /// later.
    /// </summary>
    public void SetEnemyIndicatorThreshold(int threshold)
    {
        enemyIndicatorThreshold = threshold;
        if (enemyIndicator != null)
        {
            enemyIndicator.SetMinEnemiesThreshold(threshold);
        }
    }

    public void SetEnemyIndicatorMinDistance(float distance)
    {
        enemyIndicatorMinDistance = distance;
        if (enemyIndicator != null)
        {
            enemyIndicator.SetMinDistanceToShow(distance);
        }
    }

    public EnemyIndicator GetEnemyIndicator()
    {
        return enemyIndicator;
    }

    /// <summary>
    /// Without an indicator, counts every EnemyController in the scene whose IsAlive is true.
    /// </summary>
    public int GetAliveEnemyCount()
    {
        if (enemyIndicator != null)
        {
            return enemyIndicator.GetAliveEnemyCount();
        }
        else
        {
            EnemyController[] enemies = FindObjectsOfType<EnemyController>();
            int aliveCount = 0;
            foreach (var enemy in enemies)
            {
                if (enemy != null && enemy.IsAlive)
                {
                    aliveCount++;
                }
            }
            return aliveCount;
        }
    }

    private void OnDestroy()
    {
        // A duplicate destroyed in Awake is not the registered instance, so the live reference
        // stays intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
