/*
 * Drives a pause screen. Escape or the pause buttons toggle pause, and PauseTransition blends
 * Time.timeScale, the fixed physics step, the panel's alpha and scale, a dark overlay tint and a
 * URP Depth of Field override between their play and paused values over transitionDuration
 * unscaled seconds. Awake registers the single Instance and captures the fixed step and DOF values
 * that every restore path later writes back. isTransitioning lets only one blend run at a time,
 * and isPaused changes only when a blend finishes. The menu and quit buttons fade the panel, reset
 * time and then load a scene or quit; SetPauseImmediate applies the same end states without
 * animation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Менеджер паузы с эффектом Depth of Field для блюра
/// </summary>
public class PauseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake, while later copies destroy their own GameObject. It is cleared by
    /// OnDestroy and by DestroyAllSingletons.
    /// </summary>
    public static PauseManager Instance { get; private set; }

    [Header("URP Volume для блюра")]
    [SerializeField] private Volume globalVolume;

    [Header("UI Панель паузы")]
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private CanvasGroup pauseCanvasGroup;
    [SerializeField] private RectTransform pauseContainer;

    [Header("Затемнение фона")]
    [SerializeField] private Image darkOverlay;
    /// <summary>
    /// Tint the overlay fades to while paused; an alpha of 0.5 gives a half-dark backdrop, and
    /// Color.clear is used while playing.
    /// </summary>
    [SerializeField] private Color overlayColor = new Color(0, 0, 0, 0.5f);

    [Header("Кнопки")]
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button quitButton;

    [Header("Тексты")]
    [SerializeField] private TMP_Text pauseTitleText;

    [Header("Звуки")]
    [SerializeField] private AudioClip pauseOpenSound;
    [SerializeField] private AudioClip pauseCloseSound;
    [SerializeField] private AudioClip buttonHoverSound;
    [SerializeField] private AudioClip buttonClickSound;
    [SerializeField] private AudioSource audioSource;

    /// <summary>
    /// Blur targets used while paused. The normal values only serve as fallback start values when
    /// no DOF override exists; resume targets the values saved in Awake instead.
    /// </summary>
    [SerializeField] private float normalFocalLength = 1f;
    [SerializeField] private float blurredFocalLength = 300f;
    [SerializeField] private float normalAperture = 32f;
    [SerializeField] private float blurredAperture = 1f;

    // Компоненты
    private DepthOfField depthOfField;
    /// <summary>
    /// True only when the Volume profile holds a DepthOfField override; every DOF write checks it
    /// together with depthOfField.
    /// </summary>
    private bool dofAvailable = false;

    [Header("Настройки анимации")]
    [SerializeField] private float transitionDuration = 0.5f;
    /// <summary>
    /// Maps linear progress from 0 to 1 onto a blend weight; the default eases in and out, so it
    /// changes slowly near both ends and gives 0.5 at the midpoint.
    /// </summary>
    [SerializeField] private AnimationCurve easeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    // Состояние
    private bool isPaused = false;
    /// <summary>
    /// True for the whole run of PauseTransition; Escape, Pause and Resume all check it, so a
    /// second blend cannot start mid-way.
    /// </summary>
    private bool isTransitioning = false;
    /// <summary>
    /// Physics step captured in Awake. Transitions scale it by the current time scale, and every
    /// restore path writes it back.
    /// </summary>
    private float originalFixedDeltaTime;
    /// <summary>
    /// Time scale in effect when a pause began, so resume returns to a slowed or sped-up game
    /// rather than to 1. A zero scale is stored as 1, so resume never ends frozen.
    /// </summary>
    private float originalTimeScale = 1f;

    // Оригинальные настройки DOF
    private float savedFocalLength;
    private float savedAperture;
    private bool savedDofActive;

    [Header("Настройки сцен")]
    [SerializeField] private string mainMenuSceneName = "MainMenu";
    /// <summary>
    /// When true, the menu is loaded by mainMenuSceneIndex and mainMenuSceneName is ignored.
    /// </summary>
    [SerializeField] private bool useSceneIndex = false;
    [SerializeField] private int mainMenuSceneIndex = 0;

    #region Публичные свойства
    public bool IsPaused => isPaused;
    public bool IsTransitioning => isTransitioning;
    #endregion

    #region Делегаты
    public delegate void PauseStateChanged(bool isPaused);
    /// <summary>
    /// Raised with the new state only after a transition has finished or after SetPauseImmediate,
    /// never at the start of an animation.
    /// </summary>
    public event PauseStateChanged OnPauseStateChanged;
    #endregion

    #region Жизненный цикл
    /// <summary>
    /// Runs before Start, so the fixed step and DOF values are captured before Start forces the
    /// time scale to 1.
    /// </summary>
    void Awake()
    {
        // Инициализация синглтона
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // The duplicate removes its whole GameObject and returns before capturing any state.
            Destroy(gameObject);
            return;
        }

        // Сохраняем оригинальные настройки
        originalFixedDeltaTime = Time.fixedDeltaTime;
        originalTimeScale = Time.timeScale;

        // Инициализация компонентов
        InitializePauseSystem();
        InitializeDepthOfField();
    }

    /// <summary>
    /// Wires the buttons and puts the scene into the playing state: time scale 1, panel hidden,
    /// overlay clear.
    /// </summary>
    void Start()
    {
        SetupButtons();

        // Устанавливаем начальное состояние
        Time.timeScale = 1f;

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        if (darkOverlay != null)
        {
            darkOverlay.color = Color.clear;
        }

        // Создаем AudioSource если его нет
        if (audioSource == null)
        {
            // Fallback source so that PlaySound always has a source for its one-shot UI clips.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
        }
    }

    /// <summary>
    /// Update keeps running at time scale 0, so Escape also resumes. A press during a blend is
    /// dropped, not queued.
    /// </summary>
    void Update()
    {
        // Обработка ввода
        if (Input.GetKeyDown(KeyCode.Escape) && !isTransitioning)
        {
            TogglePause();
        }
    }
    #endregion

    #region Инициализация
    /// <summary>
    /// Makes sure PauseTransition has a CanvasGroup to fade, reusing one on the panel or adding
    /// one, and builds an overlay when none is assigned. Both steps require a pausePanel.
    /// </summary>
    private void InitializePauseSystem()
    {
        // Пытаемся найти компоненты если они не назначены
        if (pausePanel != null && pauseCanvasGroup == null)
        {
            pauseCanvasGroup = pausePanel.GetComponent<CanvasGroup>();
            if (pauseCanvasGroup == null)
            {
                pauseCanvasGroup = pausePanel.AddComponent<CanvasGroup>();
            }
        }

        // Создаем элементы UI если их нет
        if (darkOverlay == null && pausePanel != null)
        {
            CreateDarkOverlay();
        }
    }

    /// <summary>
    /// Falls back to a Volume found in the scene. With no Volume, or no DepthOfField override in
    /// its profile, dofAvailable stays false and every blur step is skipped.
    /// </summary>
    private void InitializeDepthOfField()
    {
        // Ищем Volume если он не назначен
        if (globalVolume == null)
        {
            globalVolume = FindObjectOfType<Volume>();
        }

        if (globalVolume == null)
        {
            Debug.LogWarning("PauseManager: Volume не найден!");
            return;
        }

        // Пытаемся получить Depth of Field
        if (globalVolume.profile.TryGet<DepthOfField>(out depthOfField))
        {
            dofAvailable = true;

            // Сохраняем оригинальные значения
            savedFocalLength = depthOfField.focalLength.value;
            savedAperture = depthOfField.aperture.value;
            savedDofActive = depthOfField.active;

            Debug.Log("PauseManager: Depth of Field готов.");
        }
        else
        {
            Debug.LogWarning("PauseManager: Depth of Field не найден в Volume Profile!");
            dofAvailable = false;
        }
    }

    /// <summary>
    /// Adds the overlay as the panel's first child, so it draws behind the rest of the pause UI;
    /// with raycastTarget off it cannot take clicks meant for the buttons.
    /// </summary>
    private void CreateDarkOverlay()
    {
        // Создаем затемнение если его нет
        GameObject overlayObj = new GameObject("DarkOverlay");
        overlayObj.transform.SetParent(pausePanel.transform, false);
        overlayObj.transform.SetAsFirstSibling();

        darkOverlay = overlayObj.AddComponent<Image>();
        darkOverlay.color = Color.clear;
        darkOverlay.raycastTarget = false;

        // Настраиваем RectTransform
        RectTransform rect = darkOverlay.GetComponent<RectTransform>();
        // Anchors from 0 to 1 with zero offsets make the rect fill its parent at any resolution.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Each onClick is cleared before its handler is added, so running this again does not register
    /// the handler twice.
    /// </summary>
    private void SetupButtons()
    {
        // Настраиваем кнопки
        if (resumeButton != null)
        {
            resumeButton.onClick.RemoveAllListeners();
            resumeButton.onClick.AddListener(Resume);
            AddButtonEffects(resumeButton);
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.RemoveAllListeners();
            mainMenuButton.onClick.AddListener(GoToMainMenu);
            AddButtonEffects(mainMenuButton);
        }

        if (settingsButton != null)
        {
            settingsButton.onClick.RemoveAllListeners();
            settingsButton.onClick.AddListener(OpenSettings);
            AddButtonEffects(settingsButton);
        }

        if (quitButton != null)
        {
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(QuitGame);
            AddButtonEffects(quitButton);
        }
    }

    /// <summary>
    /// Clears the button's trigger list before adding hover, exit and click entries, so repeated
    /// setup does not stack duplicate sounds or scale tweens.
    /// </summary>
    private void AddButtonEffects(Button button)
    {
        // Добавляем эффекты наведения на кнопки
        EventTrigger trigger = button.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = button.gameObject.AddComponent<EventTrigger>();
        }

        // Очищаем существующие триггеры
        trigger.triggers.Clear();

        // Эффект наведения
        EventTrigger.Entry pointerEnter = new EventTrigger.Entry();
        pointerEnter.eventID = EventTriggerType.PointerEnter;
        pointerEnter.callback.AddListener((data) => {
            // Plays at half volume and grows the button to 1.1 over 0.1 unscaled seconds, so the
            // effect also works while the game is paused.
            PlaySound(buttonHoverSound, 0.5f);
            // Анимация масштаба
            StartCoroutine(ScaleButton(button.transform, 1.1f, 0.1f));
        });
        trigger.triggers.Add(pointerEnter);

        // Эффект ухода
        EventTrigger.Entry pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        pointerExit.callback.AddListener((data) => {
            // Возвращаем масштаб
            StartCoroutine(ScaleButton(button.transform, 1f, 0.1f));
        });
        trigger.triggers.Add(pointerExit);

        // Эффект клика
        EventTrigger.Entry pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback.AddListener((data) => {
            // Runs alongside the button's onClick handler and plays at 0.7 volume.
            PlaySound(buttonClickSound, 0.7f);
        });
        trigger.triggers.Add(pointerClick);
    }

    /// <summary>
    /// Lerps from the current scale rather than from 1, so an interrupted tween continues from
    /// wherever it stopped; unscaled delta keeps it moving at time scale 0. Example: a button at
    /// 1.0 hovered for 0.05 of 0.1 seconds reaches 1.05.
    /// </summary>
    private IEnumerator ScaleButton(Transform buttonTransform, float targetScale, float duration)
    {
        Vector3 startScale = buttonTransform.localScale;
        Vector3 endScale = Vector3.one * targetScale;
        float timer = 0;

        while (timer < duration)
        {
            timer += Time.unscaledDeltaTime;
            buttonTransform.localScale = Vector3.Lerp(startScale, endScale, timer / duration);
            yield return null;
        }

        // The last frame can push the ratio past 1, which Lerp clamps; this assignment still lands
        // exactly on the target.
        buttonTransform.localScale = endScale;
    }
    #endregion

    #region Основные методы управления паузой
    /// <summary>
    /// Mid-transition this does nothing, because Pause and Resume both check isTransitioning.
    /// </summary>
    public void TogglePause()
    {
        if (isPaused)
        {
            Resume();
        }
        else
        {
            Pause();
        }
    }

    public void Pause()
    {
        // Ignored when already paused or while a blend is running; isPaused itself changes only at
        // the end of PauseTransition.
        if (isPaused || isTransitioning)
            return;

        StartCoroutine(PauseTransition(true));
    }

    public void Resume()
    {
        if (!isPaused || isTransitioning)
            return;

        StartCoroutine(PauseTransition(false));
    }
    #endregion

    #region Корутина перехода
    /// <summary>
    /// Runs one pause or resume blend over transitionDuration unscaled seconds, then snaps every
    /// value to its target, updates isPaused and raises the event. Start values are read from the
    /// live state, so a resume blends from whatever the pause left behind.
    /// </summary>
    private IEnumerator PauseTransition(bool pause)
    {
        isTransitioning = true;

        // 1. Подготовка

        float startTimeScale;
        float targetTimeScale;

        if (pause)
        {
            // При ПАУЗЕ ТОЛЬКО: сохраняем временной масштаб
            originalTimeScale = Time.timeScale > 0 ? Time.timeScale : 1f;

            startTimeScale = originalTimeScale;
            targetTimeScale = 0f;

            // Подготовка UI перед анимацией
            if (pausePanel != null)
            {
                // InitializePauseSystem guarantees a CanvasGroup whenever a panel exists. The
                // panel must be active before it can fade in, and input stays off until the blend
                // ends, so half-faded buttons cannot be clicked.
                pausePanel.SetActive(true);
                pauseCanvasGroup.alpha = 0;
                pauseCanvasGroup.interactable = false;
                pauseCanvasGroup.blocksRaycasts = false;
            }

            // Звук открытия паузы
            PlaySound(pauseOpenSound, 1f);

            // Устанавливаем начальное состояние для анимации scale
            if (pauseContainer != null)
            {
                // The container starts at 0.8 and grows to 1 during the blend.
                pauseContainer.localScale = Vector3.one * 0.8f;
            }

            // Включаем DOF если есть
            if (dofAvailable && depthOfField != null)
            {
                // The override is switched on before blending, so the focus changes show from the
                // first frame.
                depthOfField.active = true;
            }

            // Активируем затемнение
            if (darkOverlay != null)
            {
                darkOverlay.gameObject.SetActive(true);
            }
        }
        else
        {
            // При ВОЗОБНОВЛЕНИИ не сохраняем - используем оригинальный
            startTimeScale = 0f;
            targetTimeScale = originalTimeScale;

            // Звук закрытия паузы
            PlaySound(pauseCloseSound, 1f);
        }

        // Анимация
        float timer = 0;

        // Сохраняем начальные значения
        float startAlpha = pauseCanvasGroup != null ? pauseCanvasGroup.alpha : (pause ? 0 : 1);
        float targetAlpha = pause ? 1 : 0;

        float startFocalLength = dofAvailable && depthOfField != null ?
            depthOfField.focalLength.value : normalFocalLength;
        // Pause heads for the configurable blur values, while resume heads back to the profile
        // values saved in Awake, not to normalFocalLength or normalAperture.
        float targetFocalLength = pause ? blurredFocalLength : savedFocalLength;

        float startAperture = dofAvailable && depthOfField != null ?
            depthOfField.aperture.value : normalAperture;
        float targetAperture = pause ? blurredAperture : savedAperture;

        Vector3 startScale = pauseContainer != null ?
            pauseContainer.localScale : Vector3.one;
        Vector3 targetScale = pause ? Vector3.one : Vector3.one * 0.8f;

        Color startOverlayColor = darkOverlay != null ? darkOverlay.color : Color.clear;
        Color targetOverlayColor = pause ? overlayColor : Color.clear;

        // Each frame recomputes every value from its start and target pair, so a long frame simply
        // jumps ahead on the curve, and a transitionDuration of 0 skips the loop entirely.
        // Example: with a duration of 0.5 and 0.25 seconds elapsed, progress is 0.5 and the
        // default curve gives 0.5, so pausing from scale 1 sets the time scale to 0.5.
        while (timer < transitionDuration)
        {
            timer += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(timer / transitionDuration);
            float easedProgress = easeCurve.Evaluate(progress);

            // Плавно меняем время игры
            float currentTimeScale = Mathf.Lerp(startTimeScale, targetTimeScale, easedProgress);
            Time.timeScale = currentTimeScale;

            // Обновляем Fixed Delta Time для физики
            if (currentTimeScale > 0.001f)
            {
                Time.fixedDeltaTime = originalFixedDeltaTime * currentTimeScale;
            }

            // Анимируем прозрачность UI
            if (pauseCanvasGroup != null)
            {
                pauseCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, easedProgress);
            }

            // Анимируем DOF
            if (dofAvailable && depthOfField != null)
            {
                depthOfField.focalLength.value = Mathf.Lerp(startFocalLength, targetFocalLength, easedProgress);
                depthOfField.aperture.value = Mathf.Lerp(startAperture, targetAperture, easedProgress);
            }

            // Анимируем затемнение
            if (darkOverlay != null)
            {
                darkOverlay.color = Color.Lerp(startOverlayColor, targetOverlayColor, easedProgress);
            }

            // Анимируем масштаб контейнера
            if (pauseContainer != null)
            {
                pauseContainer.localScale = Vector3.Lerp(startScale, targetScale, easedProgress);
            }

            yield return null;
        }

        // 2. Финальное состояние

        // Финальное время игры
        Time.timeScale = targetTimeScale;

        // Устанавливаем Fixed Delta Time для физики
        if (targetTimeScale > 0.001f)
        {
            Time.fixedDeltaTime = originalFixedDeltaTime * targetTimeScale;
        }
        else
        {
            // For a pause target of 0, the step returns to the Awake value instead of keeping the
            // last scaled one.
            Time.fixedDeltaTime = originalFixedDeltaTime;
        }

        // Финальные значения UI
        if (pauseCanvasGroup != null)
        {
            pauseCanvasGroup.alpha = targetAlpha;
            // Buttons accept input only once a pause has finished; after a resume, the hidden
            // group blocks no raycasts.
            pauseCanvasGroup.interactable = pause;
            pauseCanvasGroup.blocksRaycasts = pause;
        }

        // Финальные значения DOF
        if (dofAvailable && depthOfField != null)
        {
            depthOfField.focalLength.value = targetFocalLength;
            depthOfField.aperture.value = targetAperture;

            if (!pause)
            {
                // При возобновлении восстанавливаем исходное состояние DOF
                depthOfField.active = savedDofActive;
            }
        }

        // Финальные значения затемнения
        if (darkOverlay != null)
        {
            darkOverlay.color = targetOverlayColor;
            darkOverlay.gameObject.SetActive(pause);
        }

        if (pauseContainer != null)
        {
            pauseContainer.localScale = targetScale;
        }

        // Скрываем панель при возобновлении
        if (!pause && pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        // 3. Сбрасываем состояния
        isPaused = pause;
        isTransitioning = false;

        // Вызываем событие
        OnPauseStateChanged?.Invoke(isPaused);

        Debug.Log($"Пауза: {isPaused}, TimeScale: {Time.timeScale}");
    }
    #endregion

    #region УДАЛЕНИЕ ВСЕХ СИНГЛТОНОВ
    /// <summary>
    /// Переход в главное меню с ПОЛНЫМ удалением всех синглтонов
    /// </summary>
    public void GoToMainMenu()
    {
        // The fade starts at alpha 1 whatever the current alpha is, and isTransitioning is not
        // checked.
        StartCoroutine(TransitionToMainMenu());
    }

    /// <summary>
    /// Time and DOF are restored before the scene change, so the menu scene does not start frozen
    /// or blurred. The fade uses unscaled time because the game may be at scale 0.
    /// </summary>
    private IEnumerator TransitionToMainMenu()
    {
        // Анимация закрытия (быстрая)
        if (pauseCanvasGroup != null)
        {
            float timer = 0;
            float animationDuration = 0.3f;
            while (timer < animationDuration)
            {
                timer += Time.unscaledDeltaTime;
                pauseCanvasGroup.alpha = Mathf.Lerp(1, 0, timer / animationDuration);
                yield return null;
            }
        }

        // Возобновляем игру перед переходом
        Time.timeScale = 1f;
        Time.fixedDeltaTime = originalFixedDeltaTime;

        // Восстанавливаем DOF
        RestoreDepthOfField();

        // УДАЛЯЕМ ВСЕ СИНГЛТОНЫ
        DestroyAllSingletons();

        // Ждем один кадр для завершения удаления
        yield return null;

        // Загружаем главное меню
        if (useSceneIndex)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(mainMenuSceneIndex);
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(mainMenuSceneName);
        }
    }

    /// <summary>
    /// Полное удаление всех синглтонов и менеджеров
    /// </summary>
    public static void DestroyAllSingletons()
    {
        Debug.Log("Уничтожение всех синглтонов...");

        // 1. GameManager
        if (GameManager.Instance != null)
        {
            Destroy(GameManager.Instance.gameObject);
            Debug.Log("GameManager уничтожен");
        }

        // 2. UpgradeManager
        if (UpgradeManager.Instance != null)
        {
            Destroy(UpgradeManager.Instance.gameObject);
            Debug.Log("UpgradeManager уничтожен");
        }

        // 3. AudioController
        AudioController audioController = FindObjectOfType<AudioController>();
        if (audioController != null)
        {
            Destroy(audioController.gameObject);
            Debug.Log("AudioController уничтожен");
        }

        // 4. PauseManager (текущий)
        if (PauseManager.Instance != null)
        {
            // Clearing the reference lets the next scene's PauseManager register itself in Awake,
            // and it makes this object's OnDestroy still restore time and DOF.
            PauseManager.Instance = null; // Сбрасываем синглтон
            // Не уничтожаем себя, так как корутина еще работает
        }

        // 5. Удаляем все объекты в сцене "DontDestroyOnLoad"
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        foreach (var obj in allObjects)
        {
            // Objects kept across scene loads report this scene name, which separates them from
            // the current scene's own objects.
            if (obj.scene.name == "DontDestroyOnLoad")
            {
                Debug.Log($"Уничтожение DontDestroyOnLoad объекта: {obj.name}");
                Destroy(obj);
            }
        }

        Debug.Log("Все синглтоны уничтожены");
    }
    #endregion

    #region Методы кнопок
    public void OpenSettings()
    {
        Debug.Log("Открытие настроек...");
    }

    public void QuitGame()
    {
        StartCoroutine(QuitGameSequence());
    }

    /// <summary>
    /// Fades over 0.5 unscaled seconds so the fade runs even at time scale 0, then restores time
    /// scale 1. In the Editor, Application.Quit has no effect, so only the log appears.
    /// </summary>
    private IEnumerator QuitGameSequence()
    {
        // Анимация закрытия
        if (pauseCanvasGroup != null)
        {
            float timer = 0;
            float duration = 0.5f;
            while (timer < duration)
            {
                timer += Time.unscaledDeltaTime;
                pauseCanvasGroup.alpha = Mathf.Lerp(1, 0, timer / duration);
                yield return null;
            }
        }

        // Возвращаем время
        Time.timeScale = 1f;

        Debug.Log("Выход из игры...");
        Application.Quit();
    }
    #endregion

    #region Вспомогательные методы
    /// <summary>
    /// Writes back the values captured in Awake; does nothing when no DOF override was found.
    /// </summary>
    private void RestoreDepthOfField()
    {
        if (dofAvailable && depthOfField != null)
        {
            depthOfField.focalLength.value = savedFocalLength;
            depthOfField.aperture.value = savedAperture;
            depthOfField.active = savedDofActive;
        }
    }

    /// <summary>
    /// Установка параметров блюра паузы
    /// </summary>
    public void SetBlurParameters(float focalLength, float aperture)
    {
        blurredFocalLength = focalLength;
        blurredAperture = aperture;
    }

    /// <summary>
    /// Получение текущих значений DOF
    /// </summary>
    public (float focalLength, float aperture) GetCurrentDOFValues()
    {
        if (dofAvailable && depthOfField != null)
        {
            return (depthOfField.focalLength.value, depthOfField.aperture.value);
        }
        return (0, 0);
    }

    /// <summary>
    /// Does nothing when the clip or the source is missing; PlayOneShot lets overlapping sounds
    /// play together.
    /// </summary>
    private void PlaySound(AudioClip clip, float volume = 1f)
    {
        if (clip != null && audioSource != null)
        {
            audioSource.PlayOneShot(clip, volume);
        }
    }
    #endregion

    #region Методы для внешнего использования
    /// <summary>
    /// Прямое управление паузой без анимации
    /// </summary>
    public void SetPauseImmediate(bool pause)
    {
        // Skips all animation and the isTransitioning check. Calling it with true while already
        // paused sees time scale 0 and so saves 1 as the resume value.
        isPaused = pause;

        if (pause)
        {
            // Сохраняем текущий timeScale перед установкой паузы
            originalTimeScale = Time.timeScale > 0 ? Time.timeScale : 1f;
            Time.timeScale = 0f;
        }
        else
        {
            // При возобновлении возвращаем сохраненное значение
            Time.timeScale = originalTimeScale;
        }

        // Unlike the animated path, this always resets the fixed step to the Awake value, even
        // when resuming to a scale other than 1.
        Time.fixedDeltaTime = originalFixedDeltaTime;

        if (pausePanel != null)
            pausePanel.SetActive(pause);

        if (pauseCanvasGroup != null)
        {
            pauseCanvasGroup.alpha = pause ? 1 : 0;
            pauseCanvasGroup.interactable = pause;
            pauseCanvasGroup.blocksRaycasts = pause;
        }

        // DOF
        if (dofAvailable && depthOfField != null)
        {
            if (pause)
            {
                depthOfField.active = true;
                depthOfField.focalLength.value = blurredFocalLength;
                depthOfField.aperture.value = blurredAperture;
            }
            else
            {
                RestoreDepthOfField();
            }
        }

        if (darkOverlay != null)
        {
            darkOverlay.color = pause ? overlayColor : Color.clear;
            darkOverlay.gameObject.SetActive(pause);
        }

        OnPauseStateChanged?.Invoke(isPaused);
    }

    /// <summary>
    /// Проверка, можно ли поставить на паузу
    /// </summary>
    public bool CanPause()
    {
        // Only the transition flag matters here; a manager that is already paused still returns
        // true.
        return !isTransitioning;
    }
    #endregion

    #region Очистка
    /// <summary>
    /// Unfreezes time and resets the fixed step and DOF so a destroyed manager never leaves the
    /// game paused or the profile blurred. A duplicate destroyed in Awake saved nothing and leaves
    /// them alone.
    /// </summary>
    void OnDestroy()
    {
        // The restore runs when this is the registered instance, and also when Instance has been
        // cleared, as DestroyAllSingletons does.
        if (Instance != this && Instance != null)
            return;

        // Восстанавливаем состояние при уничтожении
        Time.timeScale = 1f;
        Time.fixedDeltaTime = originalFixedDeltaTime;
        RestoreDepthOfField();

        if (Instance == this)
        {
            Instance = null;
        }
    }
    #endregion
}
