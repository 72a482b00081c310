/*
 * Scales a UI element up while the pointer is over it and back down when the pointer leaves,
 * animating the change over a short time. Awake stores the resting scale and the hover scale. Each
 * pointer event stops the running coroutine before it starts a new one, so at most one animation
 * drives the scale. Each animation starts from the current scale, so leaving halfway through a
 * grow shrinks back from that point without a jump.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class HoverScaleEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Настройки масштабирования")]
    [SerializeField] private float targetScale = 1.15f;
    [SerializeField] private float originalScale = 1.0f;

    [Header("Настройки анимации")]
    [SerializeField] private float animationDuration = 0.2f;
    [SerializeField] private AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    private RectTransform rectTransform;
    private Vector3 startScale;
    private Vector3 targetScaleVector;
    private Coroutine animationCoroutine;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The scale at Awake becomes the resting scale that pointer exit and reset return to.
        startScale = rectTransform.localScale;
        targetScaleVector = Vector3.one * targetScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Останавливаем любую текущую анимацию
        StopAnyAnimation();
        
        // Запускаем анимацию увеличения
        animationCoroutine = StartCoroutine(AnimateScale(targetScaleVector));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Останавливаем любую текущую анимацию
        StopAnyAnimation();
        
        // Запускаем анимацию уменьшения до исходного размера
        animationCoroutine = StartCoroutine(AnimateScale(startScale));
    }

    /// <summary>
    /// Метод для установки целевого масштаба
    /// </summary>
    /// <param name="newScale">новый целевой масштаб</param>
    public void SetTargetScale(float newScale)
    {
        targetScale = newScale;
        // A running animation keeps the target it started with, because the vector was passed by
        // value; the new scale applies from the next pointer enter.
        targetScaleVector = Vector3.one * targetScale;
    }
    
    /// <summary>
    /// Метод для мгновенного сброса масштаба на исходный размер
    /// </summary>
    public void ResetToOriginalScale()
    {
        StopAnyAnimation();
        rectTransform.localScale = startScale;
    }
    
    private void StopAnyAnimation()
    {
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
            animationCoroutine = null;
        }
    }

    private System.Collections.IEnumerator AnimateScale(Vector3 target)
    {
        Vector3 start = rectTransform.localScale;
        float elapsed = 0f;

        // With a zero or negative duration the loop is skipped and the scale snaps to the target.
        // With duration 0.2 and frames of 0.05, t runs 0.25, 0.5, 0.75, 1.0.
        while (elapsed < animationDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / animationDuration;
            
            // Применяем кривую анимации если она задана
            if (scaleCurve != null && scaleCurve.length > 0)
            {
                t = scaleCurve.Evaluate(t);
            }
            
            rectTransform.localScale = Vector3.Lerp(start, target, t);
            yield return null;
        }

        // Устанавливаем финальное значение
        rectTransform.localScale = target;
        // Clearing the handle stops StopAnyAnimation from stopping a coroutine that has already
        // finished.
        animationCoroutine = null;
    }
}
