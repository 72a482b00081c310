using UnityEngine;
using TMPro;
using System.Collections;

/// <summary>
/// Shows the hint once on start: wait, fade in, hold, fade out, then deactivate the object.
/// </summary>
public class IntroHint : MonoBehaviour
{
    [Header("Текст подсказки")]
    [SerializeField] private TMP_Text hintText;
    
    [Header("Настройки появления")]
    [SerializeField] private float fadeInDuration = 1f;
    [SerializeField] private float fadeOutDuration = 1f;
    
    [Header("Задержки")]
    [SerializeField] private float displayDuration = 3f;
    [SerializeField] private float startDelay = 0.5f;
    
    [Header("Canvas Group для анимации")]
    [SerializeField] private CanvasGroup canvasGroup;
    
    /// <summary>
    /// The CanvasGroup is resolved here, so ShowHint and HideHint rely on Start having run first.
    /// </summary>
    void Start()
    {
        // Если CanvasGroup не назначен, ищем компонент
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        
        // Изначально скрываем
        canvasGroup.alpha = 0;
        
        // Запускаем последовательность появления и исчезания
        StartCoroutine(PlayHintSequence());
    }
    
    /// <summary>
    /// Главная корутина, управляющая последовательностью появления и исчезания подсказки
    /// </summary>
    IEnumerator PlayHintSequence()
    {
        // Начальная задержка
        yield return new WaitForSeconds(startDelay);
        
        // Появление с анимацией
        yield return StartCoroutine(FadeIn());
        
        // Задержка на экране
        yield return new WaitForSeconds(displayDuration);
        
        // Исчезание с анимацией
        yield return StartCoroutine(FadeOut());
        
        // Скрываем объект
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Анимация появления
    /// </summary>
    IEnumerator FadeIn()
    {
        // With default values the full sequence lasts 0.5 + 1 + 3 + 1 = 5.5 seconds.
        float elapsed = 0;
        
        // A duration of zero or less skips the loop and jumps straight to full opacity, avoiding
        // division by zero.
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            // Плавное нарастание альфа-канала от 0 до 1
            canvasGroup.alpha = Mathf.Clamp01(elapsed / fadeInDuration);
            yield return null;
        }
        
        // Устанавливаем полную непрозрачность
        canvasGroup.alpha = 1f;
    }
    
    /// <summary>
    /// Анимация исчезания
    /// </summary>
    IEnumerator FadeOut()
    {
        float elapsed = 0;
        
        // FadeOut starts from the current alpha, so hiding mid fade-in fades out from there.
        float startAlpha = canvasGroup.alpha;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            // Плавное убывание альфа-канала от 1 до 0
            canvasGroup.alpha = startAlpha * (1f - Mathf.Clamp01(elapsed / fadeOutDuration));
            yield return null;
        }
        
        // Устанавливаем полную прозрачность
        canvasGroup.alpha = 0;
    }
    
    /// <summary>
    /// Публичный метод для вызова появления подсказки извне
    /// </summary>
    public void ShowHint()
    {
        // Stopping first prevents an older sequence from deactivating the object partway through
        // the new one.
        StopAllCoroutines();
        // Activation must come before StartCoroutine, because coroutines cannot start on an
        // inactive object.
        gameObject.SetActive(true);
        StartCoroutine(PlayHintSequence());
    }
    
    /// <summary>
    /// Публичный метод для принудительного скрытия подсказки
    /// </summary>
    public void HideHint()
    {
        StopAllCoroutines();
        // On an inactive object this StartCoroutine call fails, so HideHint only works while the
        // hint is shown.
        StartCoroutine(FadeOutThenDisable());
    }
    
    /// <summary>
    /// Корутина для принудительного скрытия
    /// </summary>
    IEnumerator FadeOutThenDisable()
    {
        yield return StartCoroutine(FadeOut());
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Метод для изменения текста подсказки через код
    /// </summary>
    public void SetHintText(string newText)
    {
        if (hintText != null)
        {
            hintText.text = newText;
        }
    }
}
