using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class PhaseUIUpdater : MonoBehaviour
{
    [Header("UI элементы")]
    [SerializeField] private Image dnaProgressFill;
    [SerializeField] private TMP_Text phaseNameText;
    [SerializeField] private RectTransform phaseIndicator;
    [SerializeField] private Color[] phaseGlowColors;

    [Header("Настройки анимаций")]
    [SerializeField] private float pulseSpeed = 2f;
    [SerializeField] private float pulseAmount = 0.05f;
    [SerializeField] private float glowIntensity = 1.5f;

    [Header("Дополнительные эффекты для текста")]
    [SerializeField] private bool enableTextGlow = true;
    
    // Material for progress bar animation
    private Material dnaProgressMaterial;
    private Vector3 phaseIndicatorOriginalScale;
    private Vector3 phaseNameTextOriginalPosition;
    private bool isTransitioning = false;
    private Coroutine phaseNameCoroutine;
    
    void Start()
    {
        // Clone material for animation
        if (dnaProgressFill != null)
        {
            // A copy is made so that changing glow values does not alter the shared material asset
            // or other Images that use it.
            dnaProgressMaterial = new Material(dnaProgressFill.material);
            dnaProgressFill.material = dnaProgressMaterial;
        }
        
        // Store original scale of phase indicator
        if (phaseIndicator != null)
        {
            phaseIndicatorOriginalScale = phaseIndicator.localScale;
        }
        
        // Store original position of phase name text
        if (phaseNameText != null)
        {
            phaseNameTextOriginalPosition = phaseNameText.transform.localPosition;
        }

        // Subscribe to game events
        if (GameManager.Instance != null)
        {
            // This subscribes only if the manager exists by Start; a manager created later is
            // never subscribed to.
            GameManager.Instance.OnPhaseChanged += OnPhaseChanged;
        }
    }

    void Update()
    {
        // Update UI animations
        UpdateUIAnimations();
    }
    
    void UpdateUIAnimations()
    {
        // Animate DNA progress bar glow
        if (dnaProgressMaterial != null)
        {
            // Maps the sine from -1..1 to 0..1, so the glow swings between 0 and glowIntensity,
            // e.g. 0..1.5 at the default.
            float glowValue = Mathf.Sin(Time.time * pulseSpeed) * 0.5f + 0.5f;
            dnaProgressMaterial.SetFloat("_GlowIntensity", glowValue * glowIntensity);
            
            // Change color based on DNA collection progress
            if (GameManager.Instance != null)
            {
                float dnaProgress = GameManager.Instance.GetProgressPercentage();
                Color progressColor = Color.Lerp(Color.red, Color.green, dnaProgress);
                dnaProgressMaterial.SetColor("_GlowColor", progressColor);
            }
        }
        
        // Enhanced phase name animation - pulsing effect
        if (phaseNameText != null && !isTransitioning && GameManager.Instance != null)
        {
            // Pulsing scale effect
            float pulseValue = (Mathf.Cos(Time.time * pulseSpeed * 0.7f) + 1) * 0.5f;
            float pulseScale = 1f + (pulseValue * pulseAmount);
            phaseNameText.transform.localScale = Vector3.one * pulseScale;
            
            // Color shifting between current phase color and a glow color
            if (enableTextGlow)
            {
                // Create a pulsing glow effect by changing the alpha of the text
                float alphaValue = 0.3f + pulseValue * 0.4f; // Vary between 0.3 and 0.7 alpha
                
                Color accentColor = GameManager.Instance.CurrentPhase.accentColor;
                
                // Blend between accent color and a glow color based on DNA progress
                float progress = GameManager.Instance.GetProgressPercentage();
                // Progress is squeezed into 0.25..0.75, so the hue never reaches pure cyan or pure
                // magenta, e.g. 50% progress gives 0.5, an even mix.
                Color targetGlowColor = Color.Lerp(Color.cyan, Color.magenta, progress * 0.5f + 0.25f); // Progress-based glow color
                
                // Create a blend between the accent color and the glow color
                Color blendedColor = Color.Lerp(accentColor, targetGlowColor, 0.2f + pulseValue * 0.3f);
                blendedColor.a = alphaValue; // Keep the alpha effect
                
                phaseNameText.color = blendedColor;
            }
        }
        
        // Animate phase indicator (pulse)
        if (phaseIndicator != null)
        {
            phaseIndicator.Rotate(0, 0, 30f * Time.deltaTime);
            // The scale is taken from the saved original each frame, so it does not build up; with
            // defaults it varies by ±2.5%.
            float scale = Mathf.Sin(Time.time * pulseSpeed * 1.2f) * pulseAmount * 0.5f + 1f;
            phaseIndicator.localScale = phaseIndicatorOriginalScale * scale;
        }
    }
    
    void OnPhaseChanged(PhaseData newPhase)
    {
        if (phaseNameText != null)
        {
            // Start phase name transition effect; a running one is stopped first, so that only one
            // coroutine moves the text
            if (phaseNameCoroutine != null)
            {
                StopCoroutine(phaseNameCoroutine);
            }
            phaseNameCoroutine = StartCoroutine(PhaseNameTransition(newPhase.phaseName, newPhase.accentColor));
        }
        
        if (dnaProgressMaterial != null && phaseGlowColors != null && phaseGlowColors.Length > 0)
        {
            // Change progress bar glow color based on phase
            int glowColorIndex = Mathf.Min(newPhase.phaseID, phaseGlowColors.Length - 1);
            dnaProgressMaterial.SetColor("_Color", phaseGlowColors[glowColorIndex]);
        }
    }
    
    IEnumerator PhaseNameTransition(string newPhaseName, Color accentColor)
    {
        if (phaseNameText == null)
            yield break;
            
        isTransitioning = true;
        
        // Store original values; scale and position are the resting ones, not those of a stopped
        // transition
        Vector3 originalScale = Vector3.one;
        Color originalColor = phaseNameText.color;
        Vector3 originalPosition = phaseNameTextOriginalPosition;
        
        // Phase 1: Fade out current text with glow
        float duration = 1.2f;
        float timer = 0f;
        
        while (timer < duration * 0.4f)
        {
            timer += Time.deltaTime;
            float normalizedTime = timer / (duration * 0.4f);
            
            // Pulsing scale effect with bounce
            float scaleMultiplier = Mathf.Lerp(1f, 1.3f, Mathf.Sin(normalizedTime * Mathf.PI));
            phaseNameText.transform.localScale = originalScale * scaleMultiplier;
            
            // Add vertical bounce effect
            float bounceAmount = Mathf.Sin(normalizedTime * Mathf.PI) * 20f;
            phaseNameText.transform.localPosition = originalPosition + new Vector3(0, bounceAmount, 0);
            
            // Fade out effect
            float fadeValue = Mathf.Lerp(1f, 0f, normalizedTime);
            // Add some flickering effect
            float flicker = Mathf.Abs(Mathf.Sin(normalizedTime * 20f)) * 0.3f;
            // The flicker adds up to 0.3, so alpha is clamped to 0..1; with the flicker the text
            // may not be fully gone at the end.
            phaseNameText.alpha = Mathf.Clamp01(fadeValue + flicker);
            
            yield return null;
        }
        
        // Change text content when invisible
        phaseNameText.text = newPhaseName.ToUpper();
        
        // Reset scale and position for fade-in
        phaseNameText.transform.localScale = originalScale * 0.8f;
        phaseNameText.transform.localPosition = originalPosition + new Vector3(0, -30f, 0);
        phaseNameText.alpha = 0f;
        
        // Small delay before next phase
        yield return new WaitForSeconds(0.1f);
        
        // Phase 2: Text appears with glowing effect
        timer = 0f;
        
        while (timer < duration * 0.5f)
        {
            timer += Time.deltaTime;
            float normalizedTime = timer / (duration * 0.5f);
            
            // Fade in effect
            phaseNameText.alpha = Mathf.SmoothStep(0f, 1f, normalizedTime);
            
            // Animate scale from small to big with bounce
            float scaleValue = Mathf.Lerp(0.8f, 1.1f, normalizedTime);
            scaleValue = Mathf.Lerp(scaleValue, 1f, Mathf.Sin(normalizedTime * Mathf.PI));
            phaseNameText.transform.localScale = originalScale * scaleValue;
            
            // Animate position to normal
            float posValue = Mathf.Lerp(-30f, 0f, normalizedTime);
            phaseNameText.transform.localPosition = originalPosition + new Vector3(0, posValue, 0);
            
            // Change color gradually to accent color
            phaseNameText.color = Color.Lerp(originalColor, accentColor, normalizedTime);
            
            yield return null;
        }
        
        // Phase 3: Final adjustments to ensure everything is in place
        timer = 0f;
        while (timer < duration * 0.1f)
        {
            timer += Time.deltaTime;
            float normalizedTime = timer / (duration * 0.1f);
            
            // Return to original scale smoothly
            phaseNameText.transform.localScale = Vector3.Lerp(
                phaseNameText.transform.localScale, 
                originalScale, 
                normalizedTime);
                
            // Return to original position smoothly
            phaseNameText.transform.localPosition = Vector3.Lerp(
                phaseNameText.transform.localPosition,
                originalPosition,
                normalizedTime);
                
            yield return null;
        }
        
        // Ensure everything is in final state
        phaseNameText.transform.localScale = originalScale;
        phaseNameText.transform.localPosition = originalPosition;
        phaseNameText.alpha = 1f;
        phaseNameText.color = accentColor;
        
        isTransitioning = false;
    }
    
    void OnDestroy()
    {
        // Unsubscribe from events
        if (GameManager.Instance != null)
        {
            // Skipped if the manager has already been destroyed, since there is nothing left to
            // unsubscribe from.
            GameManager.Instance.OnPhaseChanged -= OnPhaseChanged;
        }

        // The material cloned in Start belongs to this object
        if (dnaProgressMaterial != null)
        {
            Destroy(dnaProgressMaterial);
        }
    }
}
