using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World-space bar that turns to the camera and, unless alwaysVisible, hides hideDelay seconds
/// after the last update.
/// </summary>
public class HealthBar : MonoBehaviour
{
    [SerializeField] private Slider healthSlider;
    [SerializeField] private Image fillImage;
    [SerializeField] private GameObject healthBarContainer;
    [SerializeField] private bool alwaysVisible = false;
    private float hideTimer = 0f;
    [SerializeField] private float hideDelay = 2f;

    private Camera mainCamera;

    private void Start()
    {
        mainCamera = Camera.main;

        if (healthSlider == null)
        {
            healthSlider = GetComponentInChildren<Slider>();
        }

        if (fillImage == null && healthSlider != null)
        {
            // Assumes the slider has a fillRect assigned whenever fillImage is not set.
            fillImage = healthSlider.fillRect.GetComponent<Image>();
        }

        // Скрываем полоску изначально, если не нужно показывать всегда
        if (!alwaysVisible && healthBarContainer != null)
        {
            healthBarContainer.SetActive(false);
        }
    }

    private void Update()
    {
        // Поворачиваем полоску здоровья к камере
        if (mainCamera != null)
        {
            // Copies the camera's rotation instead of aiming at the camera position, so every bar
            // stays parallel to the screen.
            transform.LookAt(transform.position + mainCamera.transform.rotation * Vector3.forward,
                          mainCamera.transform.rotation * Vector3.up);
        }

        // Скрываем полоску по истечении таймера
        if (!alwaysVisible && hideTimer > 0)
        {
            hideTimer -= Time.deltaTime;
            if (hideTimer <= 0)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Устанавливает максимальное значение здоровья
    /// </summary>
    public void SetMaxHealth(float maxHealth)
    {
        if (healthSlider != null)
        {
            healthSlider.maxValue = maxHealth;
            healthSlider.value = maxHealth;
        }
    }

    /// <summary>
    /// Устанавливает текущее значение здоровья
    /// </summary>
    public void SetHealth(float health)
    {
        if (healthSlider != null)
        {
            // Does not show the container; a hidden bar only restarts its hide countdown until
            // Show is called.
            healthSlider.value = health;
        }

        // Перезапускаем таймер скрытия
        if (!alwaysVisible)
        {
            hideTimer = hideDelay;
        }
    }

    /// <summary>
    /// Меняет цвет индикатора
    /// </summary>
    public void SetColor(Color color)
    {
        if (fillImage != null)
        {
            fillImage.color = color;
        }
    }

    /// <summary>
    /// Показывает индикатор здоровья
    /// </summary>
    public void Show()
    {
        if (healthBarContainer != null)
        {
            healthBarContainer.SetActive(true);
        }

        hideTimer = hideDelay;
    }

    /// <summary>
    /// Скрывает индикатор здоровья
    /// </summary>
    public void Hide()
    {
        if (healthBarContainer != null && !alwaysVisible)
        {
            healthBarContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Временно показывает индикатор
    /// </summary>
    public void ShowTemporary(float duration)
    {
        Show();
        // Replaces the hideDelay set by Show; a duration of zero or less leaves the bar shown
        // until the next countdown.
        hideTimer = duration;
    }

    /// <summary>
    /// Устанавливает начальное здоровье
    /// </summary>
    public void SetInitialHealth(float health)
    {
        SetMaxHealth(health);
        // SetMaxHealth already fills the bar; this call also starts the hide timer.
        SetHealth(health);
    }
}
