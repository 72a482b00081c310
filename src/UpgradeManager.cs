/*
 * Runs an in-game upgrade shop that spends DNA from GameManager on three levelled stats (damage,
 * speed and cooldown), saves the levels to PlayerPrefs and shows prices and stat previews in
 * TextMeshPro labels. Awake registers a single static Instance and loads the levels, and Start
 * derives the current stats from them, captures the panel's resting position, wires the buttons
 * and finds a Depth of Field override. Opening and closing the panel run coroutines that slide and
 * fade it in real time while blurring the scene. They also set the isTimeScaled flag, which Update
 * reads to ease Time.timeScale toward a slow-motion value and back. Speed and cooldown purchases
 * push multipliers to the scene's VirusController, and time easing and panel opening are held off
 * while PauseManager reports a pause.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own GameObject in Awake,
    /// and OnDestroy clears this only when the destroyed object is the registered one.
    /// </summary>
    public static UpgradeManager Instance { get; private set; }

    [Header("Панель улучшений")]
    [SerializeField] private GameObject upgradePanel;
    [SerializeField] private Button openUpgradePanelButton;
    [SerializeField] private Button closeUpgradePanelButton;

    [Header("Настройки анимации")]
    [SerializeField] private float panelAnimationDuration = 0.3f;
    /// <summary>
    /// Added to the panel's authored anchored position to get the open position; with the default
    /// (0, 100, 0) the panel rises 100 units while opening and drops back while closing.
    /// </summary>
    [SerializeField] private Vector3 panelOpenOffset = new Vector3(0f, 100f, 0f);

    [Header("Настройки времени")]
    [SerializeField] private float targetTimeScale = 0.5f;
    [SerializeField] private float timeSmoothSpeed = 2f;

    [Header("Настройки Depth of Field")]
    [SerializeField] private Volume postProcessVolume;
    /// <summary>
    /// The open and close animations interpolate between these two focal lengths;
    /// blurredFocalLength is reached when the panel is fully open.
    /// </summary>
    [SerializeField] private float normalFocalLength = 1f;
    [SerializeField] private float blurredFocalLength = 100f;
    /// <summary>
    /// Checked only in SetFocalLength, so the initial override in SetupDepthOfField is applied even
    /// when this is off.
    /// </summary>
    [SerializeField] private bool enableDoFEffect = true;

    [Header("Улучшение урона")]
    [SerializeField] private Button damageUpgradeButton;
    [SerializeField] private TMP_Text damagePriceText;
    [SerializeField] private TMP_Text damageStatsText;
    /// <summary>
    /// Price at level n is base + n × increment; with these defaults the first damage upgrade costs
    /// 50 and the one bought at level 3 costs 125.
    /// </summary>
    [SerializeField] private int damageBasePrice = 50;
    [SerializeField] private int damagePriceIncrement = 25;
    [SerializeField] private float damageIncreaseAmount = 2f;

    [Header("Улучшение скорости")]
    [SerializeField] private Button speedUpgradeButton;
    [SerializeField] private TMP_Text speedPriceText;
    [SerializeField] private TMP_Text speedStatsText;
    [SerializeField] private int speedBasePrice = 40;
    [SerializeField] private int speedPriceIncrement = 20;
    [SerializeField] private float speedIncreaseAmount = 0.5f;

    [Header("Улучшение CD перезарядки")]
    [SerializeField] private Button cooldownUpgradeButton;
    [SerializeField] private TMP_Text cooldownPriceText;
    [SerializeField] private TMP_Text cooldownStatsText;
    [SerializeField] private int cooldownBasePrice = 60;
    [SerializeField] private int cooldownPriceIncrement = 30;
    /// <summary>
    /// Subtracted from the 0.5 s base per level, with a 0.1 s floor; with this default the floor is
    /// reached at level 8, so levels 9 and 10 still cost DNA but no longer lower CurrentCooldown.
    /// </summary>
    [SerializeField] private float cooldownDecreaseAmount = 0.05f;

    /// <summary>
    /// Level-0 stats; they are not serialized, so the inspector cannot change them.
    /// </summary>
    private float baseDamage = 10f;
    private float baseSpeed = 5f;
    private float baseCooldown = 0.5f;

    [Header("Отображение ДНК")]
    [SerializeField] private TMP_Text currentDNAText;

    /// <summary>
    /// Zero until Start calls RecalculateAllStats, so code reading these before this object's Start
    /// sees 0.
    /// </summary>
    public float CurrentDamage { get; private set; }
    public float CurrentSpeed { get; private set; }
    public float CurrentCooldown { get; private set; }

    /// <summary>
    /// Filled from PlayerPrefs in Awake; they are the only persisted upgrade state, and every
    /// current stat is derived from them.
    /// </summary>
    private int damageLevel = 0;
    private int speedLevel = 0;
    private int cooldownLevel = 0;

    /// <summary>
    /// Purchase caps; each Buy method refuses at or above its cap, and the UI shows MAX there.
    /// </summary>
    private int maxDamageLevel = 20;
    private int maxSpeedLevel = 15;
    private int maxCooldownLevel = 10;

    private CanvasGroup panelCanvasGroup;
    private RectTransform panelRectTransform;
    /// <summary>
    /// Captured once in SetupPanelAnimation from the panel's authored position; both animations and
    /// ForceClosePanel move between these two points.
    /// </summary>
    private Vector3 panelClosedPosition;
    private Vector3 panelOpenPosition;
    /// <summary>
    /// Blocks new open or close requests while a panel coroutine runs, so clicks during an
    /// animation are dropped rather than queued.
    /// </summary>
    private bool isPanelAnimating = false;
    /// <summary>
    /// True from the start of the open animation until the close animation finishes; Update slows
    /// time while it is set and eases it back once it is cleared.
    /// </summary>
    private bool isTimeScaled = false;
    private float defaultTimeScale = 1f;

    private DepthOfField depthOfField;
    private bool hasDepthOfField = false;

    // Публичные свойства для проверки уровней
    public int DamageLevel => damageLevel;
    public int SpeedLevel => speedLevel;
    public int CooldownLevel => cooldownLevel;
    /// <summary>
    /// Stays true for the whole close animation, because the panel is deactivated only after the
    /// fade ends.
    /// </summary>
    public bool IsPanelOpen => upgradePanel != null && upgradePanel.activeSelf;

    private void Awake()
    {
        // LoadUpgrades must run here, before Start's RecalculateAllStats, since the stats are
        // computed from the loaded levels.
        if (Instance == null)
        {
            Instance = this;
            LoadUpgrades();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Stats come first, then panel setup captures the closed position and hides the panel,
        // then buttons and blur, and finally UpdateUI, which needs the stats to fill the labels.
        InitializeUpgrades();
        SetupPanelAnimation();
        SetupButtonListeners();
        SetupDepthOfField();
        UpdateUI();
    }

    private void SetupDepthOfField()
    {
        // Найти Post Process Volume если не назначен
        if (postProcessVolume == null)
        {
            // FindObjectOfType returns one active Volume in the scene, so with several volumes the
            // one chosen is not controlled here.
            postProcessVolume = FindObjectOfType<Volume>();
        }

        if (postProcessVolume != null && postProcessVolume.profile != null)
        {
            // Получить DoF из профиля
            if (postProcessVolume.profile.TryGet(out depthOfField))
            {
                // Reached only if the profile already contains a Depth of Field override, since
                // nothing here adds one; otherwise hasDepthOfField stays false and every later
                // blur call does nothing. Override sets the value and turns on its override state.
                hasDepthOfField = true;
                // Установить начальное значение
                depthOfField.focalLength.Override(normalFocalLength);
                Debug.Log("Depth of Field успешно настроен!");
            }
            else
            {
                Debug.LogWarning("Depth of Field не найден в Volume Profile!");
            }
        }
        else
        {
            Debug.LogWarning("Post Process Volume не назначен!");
        }
    }

    /// <summary>
    /// Central gate for every focal length change: it does nothing when no Depth of Field was found
    /// or the effect is disabled.
    /// </summary>
    private void SetFocalLength(float value)
    {
        if (hasDepthOfField && depthOfField != null && enableDoFEffect)
        {
            depthOfField.focalLength.Override(value);
        }
    }

    private void SetupPanelAnimation()
    {
        if (upgradePanel != null)
        {
            // Получить или добавить CanvasGroup
            panelCanvasGroup = upgradePanel.GetComponent<CanvasGroup>();
            // Fading works through CanvasGroup.alpha, so one is added when the panel lacks it.
            if (panelCanvasGroup == null)
            {
                panelCanvasGroup = upgradePanel.AddComponent<CanvasGroup>();
            }

            // Получить RectTransform панели
            panelRectTransform = upgradePanel.GetComponent<RectTransform>();
            // Without a RectTransform both positions stay at zero and the animations only fade and
            // blur, skipping movement.
            if (panelRectTransform != null)
            {
                // Сохраняем текущую позицию как закрытую
                panelClosedPosition = panelRectTransform.anchoredPosition3D;
                // Открытая позиция относительно закрытой
                panelOpenPosition = panelClosedPosition + panelOpenOffset;
            }

            // Начальное состояние - закрыта и невидима
            upgradePanel.SetActive(false);
            // Together with SetActive(false), alpha 0 starts the panel hidden, so IsPanelOpen is
            // false and Update's early return applies until the first opening.
            if (panelCanvasGroup != null)
            {
                panelCanvasGroup.alpha = 0f;
            }
        }
    }

    /// <summary>
    /// While paused, time scale is left entirely to the pause owner, so no easing happens here.
    /// </summary>
    private void Update()
    {
        // Проверка глобальной паузы
        if (IsGamePaused()) return;

        // Оптимизация: проверяем только когда panel открыт или время изменяется
        if (!isTimeScaled && !IsPanelOpen)
        {
            // Nothing to do when the panel is closed, no slowdown is requested and time already
            // runs at normal speed.
            if (Mathf.Approximately(Time.timeScale, defaultTimeScale))
            {
                return;
            }
        }

        // Плавно интерполируем Time.timeScale только при необходимости
        if (isTimeScaled)
        {
            // Lerps by a fraction of unscaledDeltaTime × timeSmoothSpeed, so easing does not slow
            // down as time slows; from 1.0 toward 0.5 with a 0.016 s frame and speed 2 the
            // fraction is 0.032 and the new scale is 0.984. fixedDeltaTime follows the scale so
            // physics keeps 50 steps per real second: 0.02 × 0.984 = 0.01968.
            Time.timeScale = Mathf.Lerp(Time.timeScale, targetTimeScale, Time.unscaledDeltaTime * timeSmoothSpeed);
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }
        else
        {
            float currentScale = Time.timeScale;
            // Below 0.99 the scale eases back up; within that margin, or above normal speed, the
            // else branch snaps to exactly 1 and resets fixedDeltaTime to 0.02, a value the lerp
            // alone would only approach.
            if (currentScale < defaultTimeScale - 0.01f)
            {
                Time.timeScale = Mathf.Lerp(currentScale, defaultTimeScale, Time.unscaledDeltaTime * timeSmoothSpeed);
                Time.fixedDeltaTime = 0.02f * Time.timeScale;
            }
            else if (!Mathf.Approximately(Time.timeScale, defaultTimeScale))
            {
                Time.timeScale = defaultTimeScale;
                Time.fixedDeltaTime = 0.02f;
            }
        }
    }

    private bool IsGamePaused()
    {
        // When a PauseManager exists its answer is final and the timeScale check below is never
        // reached.
        if (PauseManager.Instance != null)
        {
            return PauseManager.Instance.IsPaused || PauseManager.Instance.IsTransitioning;
        }
        
        // Также проверяем Time.timeScale (кроме случаев когда panel открыт)
        if (!isTimeScaled && Time.timeScale < 0.01f)
        {
            // Without PauseManager a near-zero scale counts as a pause, except while isTimeScaled
            // is set, so a low targetTimeScale does not read as one.
            return true;
        }
        
        return false;
    }

    private void InitializeUpgrades()
    {
        // Пересчитываем текущие значения на основе уровней
        RecalculateAllStats();
    }

    private void SetupButtonListeners()
    {
        if (openUpgradePanelButton != null)
        {
            openUpgradePanelButton.onClick.AddListener(OpenUpgradePanel);
        }

        if (closeUpgradePanelButton != null)
        {
            closeUpgradePanelButton.onClick.AddListener(CloseUpgradePanel);
        }

        if (damageUpgradeButton != null)
        {
            damageUpgradeButton.onClick.AddListener(BuyDamageUpgrade);
        }

        if (speedUpgradeButton != null)
        {
            speedUpgradeButton.onClick.AddListener(BuySpeedUpgrade);
        }

        if (cooldownUpgradeButton != null)
        {
            cooldownUpgradeButton.onClick.AddListener(BuyCooldownUpgrade);
        }
    }

    public void OpenUpgradePanel()
    {
        // Opening is refused during a pause, so the slowdown and blur never start while paused.
        if (IsGamePaused())
        {
            Debug.Log("Нельзя открыть панель улучшений во время паузы");
            return;
        }

        // Requests during a running animation are ignored; reopening an already open panel replays
        // the fade from alpha 0 at the current position.
        if (upgradePanel != null && !isPanelAnimating)
        {
            StartCoroutine(AnimatePanelOpen());
        }
    }

    private System.Collections.IEnumerator AnimatePanelOpen()
    {
        isPanelAnimating = true;
        // Set before the first frame so Update starts slowing time together with the fade-in.
        isTimeScaled = true;
        
        // Активируем панель перед анимацией
        upgradePanel.SetActive(true);
        
        float elapsed = 0f;
        float duration = panelAnimationDuration;
        
        Vector3 startPos = panelClosedPosition;
        Vector3 endPos = panelOpenPosition;
        
        if (panelRectTransform != null)
        {
            // Starting from the current position keeps the motion continuous when the panel is not
            // at its closed point.
            startPos = panelRectTransform.anchoredPosition3D;
        }
        
        // Unlike the position, the blur always starts from normalFocalLength, whatever its current
        // value.
        float startFocalLength = normalFocalLength;
        float endFocalLength = blurredFocalLength;
        
        while (elapsed < duration)
        {
            // Проверка паузы во время анимации
            if (IsGamePaused())
            {
                yield break;
            }
            
            // Real time is used so the animation lasts panelAnimationDuration seconds even as the
            // slowdown it triggers takes effect.
            elapsed += Time.unscaledDeltaTime;
            // t can pass 1 on the last frame; elapsed 0.31 of 0.3 gives t ≈ 1.033 and SmoothStep ≈
            // 0.997, so the exact end values are written after the loop. With a duration of 0 the
            // loop is skipped and only that final state applies.
            float t = elapsed / duration;
            
            // Плавное движение
            float smoothT = SmoothStep(t);
            
            // Движение панели
            if (panelRectTransform != null)
            {
                panelRectTransform.anchoredPosition3D = Vector3.Lerp(startPos, endPos, smoothT);
            }
            
            // Fade in
            if (panelCanvasGroup != null)
            {
                panelCanvasGroup.alpha = smoothT;
            }
            
            // Animate Depth of Field
            float currentFocalLength = Mathf.Lerp(startFocalLength, endFocalLength, smoothT);
            SetFocalLength(currentFocalLength);
            
            yield return null;
        }
        
        // Финальное состояние
        if (panelRectTransform != null)
        {
            panelRectTransform.anchoredPosition3D = endPos;
        }
        if (panelCanvasGroup != null)
        {
            panelCanvasGroup.alpha = 1f;
        }
        SetFocalLength(endFocalLength);
        
        isPanelAnimating = false;
        // Refreshes prices and affordability once the panel is fully shown, picking up DNA gained
        // while it was closed.
        UpdateUI();
    }

    public void CloseUpgradePanel()
    {
        if (upgradePanel != null && !isPanelAnimating)
        {
            StartCoroutine(AnimatePanelClose());
        }
    }

    /// <summary>
    /// Unlike opening, this has no pause check, so it always runs to completion.
    /// </summary>
    private System.Collections.IEnumerator AnimatePanelClose()
    {
        isPanelAnimating = true;
        
        // Не деактивируем панель сразу, чтобы анимация была видна
        float elapsed = 0f;
        float duration = panelAnimationDuration;
        
        Vector3 startPos = panelOpenPosition;
        Vector3 endPos = panelClosedPosition;
        
        if (panelRectTransform != null)
        {
            startPos = panelRectTransform.anchoredPosition3D;
        }
        
        // The blur always begins at blurredFocalLength, even when the panel was only partly open.
        float startFocalLength = blurredFocalLength;
        float endFocalLength = normalFocalLength;
        
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;
            
            // Плавное движение
            float smoothT = SmoothStep(t);
            
            // Движение панели
            if (panelRectTransform != null)
            {
                panelRectTransform.anchoredPosition3D = Vector3.Lerp(startPos, endPos, smoothT);
            }
            
            // Fade out
            if (panelCanvasGroup != null)
            {
                panelCanvasGroup.alpha = 1f - smoothT;
            }
            
            // Animate Depth of Field
            float currentFocalLength = Mathf.Lerp(startFocalLength, endFocalLength, smoothT);
            SetFocalLength(currentFocalLength);
            
            yield return null;
        }
        
        // Финальное состояние
        if (panelRectTransform != null)
        {
            panelRectTransform.anchoredPosition3D = endPos;
        }
        if (panelCanvasGroup != null)
        {
            panelCanvasGroup.alpha = 0f;
        }
        SetFocalLength(endFocalLength);
        
        // Деактивируем панель после анимации
        upgradePanel.SetActive(false);
        
        // Cleared only after the panel is hidden, so time stays slowed during the whole close;
        // Update then eases it back to normal.
        isTimeScaled = false;
        isPanelAnimating = false;
    }
    
    /// <summary>
    /// Not clamped: for t from 0 to 1 it rises from 0 to 1 with flat ends, so t = 0.25 gives 0.156
    /// and t = 0.5 gives 0.5; callers write exact end values after their loops.
    /// </summary>
    private float SmoothStep(float t)
    {
        // Кривая smoothstep для плавной анимации
        return t * t * (3f - 2f * t);
    }

    public void BuyDamageUpgrade()
    {
        // The cap is checked before the price, so a maxed stat logs the max message even when DNA
        // would suffice.
        if (damageLevel >= maxDamageLevel)
        {
            Debug.Log("Достигнут максимальный уровень урона!");
            return;
        }

        // The price is taken at the current level before the increment; at level 2 it costs 50 + 2
        // × 25 = 100 and damage becomes 10 + 3 × 2 = 16.
        int price = GetDamagePrice();
        
        // A missing GameManager refuses the purchase the same way as too little DNA.
        if (GameManager.Instance == null || GameManager.Instance.CurrentDNA < price)
        {
            Debug.Log($"Недостаточно ДНК! Нужно {price}");
            return;
        }

        // Списываем ДНК
        GameManager.Instance.AddDNA(-price);
        
        // Увеличиваем уровень
        damageLevel++;
        // Same formula as RecalculateAllStats; both must change together or loaded levels would
        // yield different stats than bought ones.
        CurrentDamage = baseDamage + damageLevel * damageIncreaseAmount;

        // Применяем улучшение
        ApplyDamageUpgrade();

        UpdateUI();
        Debug.Log($"Куплено улучшение урона! Уровень: {damageLevel}, Урон: {CurrentDamage}");
    }

    public void BuySpeedUpgrade()
    {
        if (speedLevel >= maxSpeedLevel)
        {
            Debug.Log("Достигнут максимальный уровень скорости!");
            return;
        }

        int price = GetSpeedPrice();
        
        if (GameManager.Instance == null || GameManager.Instance.CurrentDNA < price)
        {
            Debug.Log($"Недостаточно ДНК! Нужно {price}");
            return;
        }

        // Списываем ДНК
        GameManager.Instance.AddDNA(-price);
        
        // Увеличиваем уровень
        speedLevel++;
        // CurrentSpeed grows by speedIncreaseAmount per level, while ApplySpeedUpgrade sends a
        // separate per-level multiplier.
        CurrentSpeed = baseSpeed + speedLevel * speedIncreaseAmount;

        // Применяем улучшение
        ApplySpeedUpgrade();

        UpdateUI();
        Debug.Log($"Куплено улучшение скорости! Уровень: {speedLevel}, Скорость: {CurrentSpeed}");
    }

    public void BuyCooldownUpgrade()
    {
        if (cooldownLevel >= maxCooldownLevel)
        {
            Debug.Log("Достигнут максимальный уровень CD!");
            return;
        }

        int price = GetCooldownPrice();
        
        if (GameManager.Instance == null || GameManager.Instance.CurrentDNA < price)
        {
            Debug.Log($"Недостаточно ДНК! Нужно {price}");
            return;
        }

        // Списываем ДНК
        GameManager.Instance.AddDNA(-price);
        
        // Увеличиваем уровень
        cooldownLevel++;
        // At level 3: max(0.1, 0.5 − 3 × 0.05) = 0.35.
        CurrentCooldown = Mathf.Max(0.1f, baseCooldown - cooldownLevel * cooldownDecreaseAmount);

        // Применяем улучшение
        ApplyCooldownUpgrade();

        UpdateUI();
        Debug.Log($"Куплено улучшение CD! Уровень: {cooldownLevel}, CD: {CurrentCooldown}");
    }

    private void ApplyDamageUpgrade()
    {
        VirusController virusController = FindObjectOfType<VirusController>();
        if (virusController != null)
        {
        }
    }

    private void ApplySpeedUpgrade()
    {
        // The VirusController is looked up on every call; with none in the scene the multiplier is
        // simply not sent.
        VirusController virusController = FindObjectOfType<VirusController>();
        if (virusController != null)
        {
            // Uses a fixed 10% step independent of speedIncreaseAmount; at the level-15 cap it is
            // 1 + 1.5 = 2.5.
            float speedMultiplier = 1f + speedLevel * 0.1f; // 10% за уровень
            virusController.SetSpeedMultiplier(speedMultiplier);
        }
    }

    private void ApplyCooldownUpgrade()
    {
        VirusController virusController = FindObjectOfType<VirusController>();
        if (virusController != null)
        {
            // Uses a fixed 5% step independent of cooldownDecreaseAmount and without the 0.1 s
            // floor; at the level-10 cap it is 0.5.
            float cooldownMultiplier = 1f - (cooldownLevel * 0.05f); // 5% за уровень
            virusController.SetCooldownMultiplier(cooldownMultiplier);
        }
    }

    /// <summary>
    /// Linear in the current level, so callers must read it before incrementing that level.
    /// </summary>
    public int GetDamagePrice()
    {
        return damageBasePrice + (damageLevel * damagePriceIncrement);
    }

    public int GetSpeedPrice()
    {
        return speedBasePrice + (speedLevel * speedPriceIncrement);
    }

    public int GetCooldownPrice()
    {
        return cooldownBasePrice + (cooldownLevel * cooldownPriceIncrement);
    }

    public float GetNextDamage()
    {
        // At the cap the preview shows no change.
        if (damageLevel >= maxDamageLevel) return CurrentDamage;
        return CurrentDamage + damageIncreaseAmount;
    }

    public float GetNextSpeed()
    {
        if (speedLevel >= maxSpeedLevel) return CurrentSpeed;
        return CurrentSpeed + speedIncreaseAmount;
    }

    public float GetNextCooldown()
    {
        if (cooldownLevel >= maxCooldownLevel) return CurrentCooldown;
        // Steps from CurrentCooldown rather than recomputing from the level; with the same floor
        // both give the same value.
        return Mathf.Max(0.1f, CurrentCooldown - cooldownDecreaseAmount);
    }

    /// <summary>
    /// Labels and button states change only when this runs; in this class that is Start, the end of
    /// the open animation, each purchase and ResetUpgrades.
    /// </summary>
    public void UpdateUI()
    {
        // Отображение ДНК
        if (currentDNAText != null && GameManager.Instance != null)
        {
            currentDNAText.text = $"ДНК: {GameManager.Instance.CurrentDNA}";
        }

        // Улучшение урона
        UpdateDamageButton();
        
        // Улучшение скорости
        UpdateSpeedButton();
        
        // Улучшение CD
        UpdateCooldownButton();
    }

    private void UpdateDamageButton()
    {
        if (damagePriceText != null)
        {
            if (damageLevel >= maxDamageLevel)
            {
                damagePriceText.text = "MAX";
            }
            else
            {
                damagePriceText.text = $"{GetDamagePrice()} ДНК";
            }
        }

        if (damageStatsText != null)
        {
            if (damageLevel >= maxDamageLevel)
            {
                // One decimal is shown, so damage level 0 reads "10.0 -> 12.0".
                damageStatsText.text = $"{CurrentDamage:F1} (MAX)";
            }
            else
            {
                damageStatsText.text = $"{CurrentDamage:F1} -> {GetNextDamage():F1}";
            }
        }

        if (damageUpgradeButton != null && GameManager.Instance != null)
        {
            // With no GameManager the button keeps its previous interactable state.
            bool canAfford = GameManager.Instance.CurrentDNA >= GetDamagePrice();
            bool notMax = damageLevel < maxDamageLevel;
            damageUpgradeButton.interactable = canAfford && notMax;
        }
    }

    private void UpdateSpeedButton()
    {
        if (speedPriceText != null)
        {
            if (speedLevel >= maxSpeedLevel)
            {
                speedPriceText.text = "MAX";
            }
            else
            {
                speedPriceText.text = $"{GetSpeedPrice()} ДНК";
            }
        }

        if (speedStatsText != null)
        {
            if (speedLevel >= maxSpeedLevel)
            {
                speedStatsText.text = $"{CurrentSpeed:F1} (MAX)";
            }
            else
            {
                speedStatsText.text = $"{CurrentSpeed:F1} -> {GetNextSpeed():F1}";
            }
        }

        if (speedUpgradeButton != null && GameManager.Instance != null)
        {
            bool canAfford = GameManager.Instance.CurrentDNA >= GetSpeedPrice();
            bool notMax = speedLevel < maxSpeedLevel;
            speedUpgradeButton.interactable = canAfford && notMax;
        }
    }

    private void UpdateCooldownButton()
    {
        if (cooldownPriceText != null)
        {
            if (cooldownLevel >= maxCooldownLevel)
            {
                cooldownPriceText.text = "MAX";
            }
            else
            {
                cooldownPriceText.text = $"{GetCooldownPrice()} ДНК";
            }
        }

        if (cooldownStatsText != null)
        {
            if (cooldownLevel >= maxCooldownLevel)
            {
                // Cooldown uses two decimals and a "c" suffix, so level 0 reads "0.50c -> 0.45c".
                cooldownStatsText.text = $"{CurrentCooldown:F2}c (MAX)";
            }
            else
            {
                cooldownStatsText.text = $"{CurrentCooldown:F2}c -> {GetNextCooldown():F2}c";
            }
        }

        if (cooldownUpgradeButton != null && GameManager.Instance != null)
        {
            bool canAfford = GameManager.Instance.CurrentDNA >= GetCooldownPrice();
            bool notMax = cooldownLevel < maxCooldownLevel;
            cooldownUpgradeButton.interactable = canAfford && notMax;
        }
    }

    /// <summary>
    /// Writes the three levels under fixed keys and flushes PlayerPrefs to storage; LoadUpgrades
    /// reads the same keys.
    /// </summary>
    public void SaveUpgrades()
    {
        PlayerPrefs.SetInt("Upgrade_DamageLevel", damageLevel);
        PlayerPrefs.SetInt("Upgrade_SpeedLevel", speedLevel);
        PlayerPrefs.SetInt("Upgrade_CooldownLevel", cooldownLevel);
        PlayerPrefs.Save();
    }

    private void LoadUpgrades()
    {
        // Missing keys default to level 0.
        damageLevel = PlayerPrefs.GetInt("Upgrade_DamageLevel", 0);
        speedLevel = PlayerPrefs.GetInt("Upgrade_SpeedLevel", 0);
        cooldownLevel = PlayerPrefs.GetInt("Upgrade_CooldownLevel", 0);
    }

    /// <summary>
    /// Changes only memory; the saved levels stay as they were until SaveUpgrades runs again.
    /// </summary>
    public void ResetUpgrades()
    {
        damageLevel = 0;
        speedLevel = 0;
        cooldownLevel = 0;
        // Stats are recalculated after the levels are zeroed so the current values match level 0,
        // and the virus gets the level 0 multipliers.
        RecalculateAllStats();
        ApplySpeedUpgrade();
        ApplyCooldownUpgrade();
        UpdateUI();
    }
    
    private void RecalculateAllStats()
    {
        // Пересчитываем все значения на основе уровней
        CurrentDamage = baseDamage + damageLevel * damageIncreaseAmount;
        CurrentSpeed = baseSpeed + speedLevel * speedIncreaseAmount;
        CurrentCooldown = Mathf.Max(0.1f, baseCooldown - cooldownLevel * cooldownDecreaseAmount);
    }
    
    private void OnDestroy()
    {
        // Восстановить нормальное значение DoF
        if (hasDepthOfField && depthOfField != null)
        {
            // SetFocalLength rechecks this condition and also enableDoFEffect, so nothing is
            // written when the effect is disabled.
            SetFocalLength(normalFocalLength);
        }

        // Восстановить нормальное время при уничтожении
        if (isTimeScaled && !IsGamePaused())
        {
            // Reached only if this object slowed time and no pause is active, leaving a paused
            // scale to the pause owner.
            Time.timeScale = defaultTimeScale;
            Time.fixedDeltaTime = 0.02f;
        }

        // Очистить ссылки
        if (Instance == this)
        {
            // A duplicate destroyed in Awake must not clear the registered instance.
            Instance = null;
        }
    }

    /// <summary>
    /// Returns CurrentDamage, which is 0 before Start.
    /// </summary>
    public float GetProjectileDamage()
    {
        return CurrentDamage;
    }
    
    /// <summary>
    /// Принудительное закрытие панели улучшений
    /// </summary>
    public void ForceClosePanel()
    {
        // Acts only while the panel is active and, unlike CloseUpgradePanel, also mid-animation:
        // StopAllCoroutines ends any open or close coroutine started by this component, and the
        // closed state is applied at once.
        if (upgradePanel != null && upgradePanel.activeSelf)
        {
            // Остановить анимацию
            StopAllCoroutines();
            
            // Закрыть панель немедленно
            upgradePanel.SetActive(false);
            
            // Сбросить состояния
            isTimeScaled = false;
            // Both flags must be reset here because the stopped coroutine can no longer reset
            // them; clearing isTimeScaled lets Update ease time back to normal over the following
            // frames.
            isPanelAnimating = false;
            
            // Сбросить визуальные состояния
            if (panelCanvasGroup != null)
            {
                panelCanvasGroup.alpha = 0f;
            }
            
            if (panelRectTransform != null)
            {
                panelRectTransform.anchoredPosition3D = panelClosedPosition;
            }
            
            // Восстановить Depth of Field
            SetFocalLength(normalFocalLength);
        }
    }
}
