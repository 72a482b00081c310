/*
 * Keeps one persistent background SpriteRenderer and changes its sprite and tint, either at once
 * or over a timed transition. SetPhaseBackground records the requested sprite and color, stops any
 * running transition and starts TransitionBackground, which blends the color along transitionCurve
 * and swaps the sprite once the curve passes halfway. The same-background check and the getters
 * read the recorded values rather than the renderer, so the direct setters update both. Only the
 * first instance survives scene loads; later ones destroy themselves in Awake.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
    // Singleton
    public static BackgroundController Instance { get; private set; }

    [Header("Настройки фона")]
    [SerializeField] private SpriteRenderer backgroundSpriteRenderer;
    [SerializeField] private float transitionDuration = 1.5f;
    [SerializeField] private AnimationCurve transitionCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    private Sprite currentBackgroundSprite;
    private Color currentBackgroundColor = Color.white;
    private Coroutine currentTransitionCoroutine;

    private void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from touching the renderer while it is being
            // destroyed.
            return;
        }

        // The renderer must be assigned in the Inspector, because Awake uses it without a null
        // check; order -1000 draws it behind sprites with a higher sorting order.
        backgroundSpriteRenderer.color = Color.white;
        backgroundSpriteRenderer.sortingOrder = -1000;
    }

    /// <summary>
    /// The check compares recorded targets, so repeating a call while a transition to the same
    /// target is running returns without restarting it.
    /// </summary>
    public void SetPhaseBackground(Sprite backgroundSprite, Color backgroundColor)
    {
        // Если фон тот же самый, не меняем
        if (currentBackgroundSprite == backgroundSprite && 
            currentBackgroundColor == backgroundColor)
        {
            return;
        }

        // The target is recorded before the coroutine starts, so the getters report it at once,
        // even mid-transition.
        currentBackgroundSprite = backgroundSprite;
        currentBackgroundColor = backgroundColor;

        // Останавливаем предыдущую анимацию
        if (currentTransitionCoroutine != null)
        {
            StopCoroutine(currentTransitionCoroutine);
        }

        // Запускаем новую анимацию
        currentTransitionCoroutine = StartCoroutine(TransitionBackground(backgroundSprite, backgroundColor));
    }

    /// <summary>
    /// This sets the renderer directly but leaves any running transition going, and that transition
    /// writes the color again on its next frame.
    /// </summary>
    public void SetBackgroundColor(Color color)
    {
        currentBackgroundColor = color;
        
        backgroundSpriteRenderer.color = color;
    }

    public void SetBackgroundSprite(Sprite sprite)
    {
        currentBackgroundSprite = sprite;
        
        // Для SpriteRenderer
        backgroundSpriteRenderer.sprite = sprite;
    }

    public void ClearBackground()
    {
        currentBackgroundSprite = null;
        currentBackgroundColor = Color.white;
        
        if (currentTransitionCoroutine != null)
        {
            StopCoroutine(currentTransitionCoroutine);
        }
        
        // Очистка для SpriteRenderer
        backgroundSpriteRenderer.sprite = null;
        backgroundSpriteRenderer.color = Color.white;
    }

    public Sprite GetCurrentBackgroundSprite => currentBackgroundSprite;
    public Color GetCurrentBackgroundColor => currentBackgroundColor;

    /// <summary>
    /// Start values come from the renderer, so a transition that interrupts another starts from the
    /// blend currently on screen.
    /// </summary>
    private System.Collections.IEnumerator TransitionBackground(Sprite newSprite, Color newColor)
    {
        // Сохраняем начальные значения
        Sprite startSprite = backgroundSpriteRenderer.sprite;
        Color startColor = backgroundSpriteRenderer.color;

        // Плавное изменение в течение transitionDuration
        float timer = 0f;
        while (timer < transitionDuration)
        {
            timer += Time.deltaTime;
            // With transitionDuration 1.5 and timer 0.75, the default EaseInOut curve gives 0.5,
            // so the color is halfway and the sprite swaps on that frame.
            float progress = transitionCurve.Evaluate(timer / transitionDuration);

            // Меняем цвет
            backgroundSpriteRenderer.color = Color.Lerp(startColor, newColor, progress);

            // Для спрайтов - альфа-блендинг
            if (startSprite != newSprite)
            {
                // When the sprite changes, the lerped alpha is replaced by progress, so the image
                // fades in from transparent whatever the start and target alphas are.
                Color tempColor = backgroundSpriteRenderer.color;
                tempColor.a = Mathf.Lerp(0f, 1f, progress); // Плавное появление нового спрайта
                backgroundSpriteRenderer.color = tempColor;

                // В середине анимации меняем спрайт
                if (progress >= 0.5f && backgroundSpriteRenderer.sprite != newSprite)
                {
                    backgroundSpriteRenderer.sprite = newSprite;
                }
            }

            yield return null;
        }

        // Финальные значения
        backgroundSpriteRenderer.sprite = newSprite;
        // These final writes give exact values even if the last progress stayed below 1, and they
        // also apply the change when transitionDuration is zero or less and the loop never runs.
        backgroundSpriteRenderer.color = newColor;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the reference, so a destroyed duplicate leaves the
        // surviving one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
