/*
 * Shows an arrow around the player that points at the nearest living enemy once few enemies remain
 * and that enemy is far enough away. Update rescans for the nearest enemy every updateInterval
 * seconds, but recounts living enemies and decides visibility every frame, then places, turns,
 * pulses and labels the arrow while it is active. nearestEnemy is the state shared by the scan,
 * the visibility check and the effects, and all distances are measured in the XY plane. The arrow
 * and label must be assigned before Start runs, since Start records the arrow's scale and hides
 * both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EnemyIndicator : MonoBehaviour
{
    [Header("Настройки индикатора")]
    [SerializeField] private GameObject indicatorObject;
    /// <summary>
    /// Compared with the living count using &lt;=, so with 3 the arrow can show while 3, 2 or 1
    /// enemies are alive.
    /// </summary>
    [SerializeField] private float minEnemiesThreshold = 3f;
    [SerializeField] private float updateInterval = 0.2f;
    [SerializeField] private float indicatorDistance = 2f;
    /// <summary>
    /// Nearer enemies hide the arrow; with 5, an enemy 4 units away hides it and one 7 units away
    /// shows it, if the count check also passes.
    /// </summary>
    [SerializeField] private float minDistanceToShow = 5f;

    [Header("Визуальные настройки")]
    [SerializeField] private Color activeColor = Color.red;
    [SerializeField] private Color inactiveColor = new Color(1, 1, 1, 0.3f);
    [SerializeField] private float rotationSpeed = 5f;
    [SerializeField] private bool rotateIndicator = true;
    [SerializeField] private float pulseAmount = 0.1f;
    [SerializeField] private float pulseSpeed = 2f;

    [Header("Текстовый лейбл")]
    [SerializeField] private TMP_Text distanceText;
    [SerializeField] private bool showDistanceText = true;
    [SerializeField] private float distanceTextOffset = 1.5f;

    // Кэшированные ссылки
    private Transform player;
    private EnemyController nearestEnemy;
    private float timer;
    /// <summary>
    /// Base for the pulse, read from the arrow in Start, so an arrow swapped in later through
    /// SetIndicatorParts still pulses around the old base.
    /// </summary>
    private Vector3 initialScale;

    private void Start()
    {
        // Looked up only once; if no object tagged Player exists at this point, Update returns at
        // once for the rest of this component's life.
        var playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }

        // Сохраняем начальный масштаб для анимации пульсации
        if (indicatorObject != null)
        {
            initialScale = indicatorObject.transform.localScale;
        }

        // Скрываем индикатор по умолчанию
        if (indicatorObject != null)
        {
            indicatorObject.SetActive(false);
        }

        if (distanceText != null)
        {
            distanceText.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (player == null) return;

        // Обновляем с интервалом для оптимизации
        timer += Time.deltaTime;
        // Resetting to zero rather than subtracting drops the overshoot, so scans come at least
        // updateInterval apart.
        if (timer >= updateInterval)
        {
            timer = 0f;
            UpdateNearestEnemy();
        }

        UpdateIndicatorVisibility();
        UpdateVisualEffects();
    }

    private void UpdateNearestEnemy()
    {
        var enemies = FindObjectsOfType<EnemyController>();

        if (enemies.Length == 0)
        {
            nearestEnemy = null;
            return;
        }

        // Находим ближайшего живого врага
        float minDistance = float.MaxValue;
        EnemyController closest = null;

        foreach (var enemy in enemies)
        {
            // A destroyed enemy compares equal to null through Unity's overloaded operator, and
            // dead ones still present are skipped, so nearestEnemy ends null when none is alive.
            if (enemy == null || !enemy.IsAlive) continue;

            // The conversion to Vector2 drops z, so depth differences don't change which enemy
            // counts as nearest.
            float distance = Vector2.Distance(player.position, enemy.transform.position);
            if (distance < minDistance)
            {
                minDistance = distance;
                closest = enemy;
            }
        }

        nearestEnemy = closest;
    }

    private void UpdateIndicatorVisibility()
    {
        if (indicatorObject == null) return;

        // Проверяем количество врагов
        int aliveEnemyCount = 0;
        foreach (var enemy in FindObjectsOfType<EnemyController>())
        {
            if (enemy != null && enemy.IsAlive)
                aliveEnemyCount++;
        }

        // Получаем расстояние до ближайшего врага
        float distanceToEnemy = float.MaxValue;
        // Between scans nearestEnemy may already be destroyed; it then compares equal to null, the
        // distance stays at MaxValue and shouldShow is false.
        if (nearestEnemy != null)
        {
            distanceToEnemy = Vector2.Distance(player.position, nearestEnemy.transform.position);
        }

        bool shouldShow = aliveEnemyCount <= minEnemiesThreshold &&
                         nearestEnemy != null &&
                         distanceToEnemy >= minDistanceToShow;

        // Визуальное обновление
        if (indicatorObject.activeSelf != shouldShow)
        {
            indicatorObject.SetActive(shouldShow);

            if (distanceText != null)
            {
                distanceText.gameObject.SetActive(shouldShow && showDistanceText);
            }
        }
    }

    private void UpdateVisualEffects()
    {
        if (indicatorObject == null || !indicatorObject.activeSelf || nearestEnemy == null)
            return;

        // Направление к врагу
        Vector2 direction = (nearestEnemy.transform.position - player.position).normalized;

        // Позиционируем индикатор
        Vector3 targetPosition = player.position + (Vector3)direction * indicatorDistance;
        // direction is normalized in XY; with the player at (0,0), an enemy at (10,0) and
        // indicatorDistance 2, the arrow lands at (2,0) and keeps the player's z.
        indicatorObject.transform.position = targetPosition;

        // Поворачиваем к врагу
        if (rotateIndicator)
        {
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Atan2 measures from +X while the arrow sprite points up, hence the -90; an enemy
            // straight above gives 90 and a rotation of 0.
            Quaternion targetRotation = Quaternion.Euler(0, 0, angle - 90);
            // Eases toward the target by rotationSpeed * deltaTime of the remaining turn each
            // frame, about 5 * 0.016 = 0.08 at 60 fps.
            indicatorObject.transform.rotation = Quaternion.Lerp(
                indicatorObject.transform.rotation,
                targetRotation,
                rotationSpeed * Time.deltaTime);
        }

        // Анимация пульсации
        if (pulseAmount > 0)
        {
            // With the defaults, scale swings between initialScale * 0.9 and * 1.1, one cycle
            // every 2π / pulseSpeed, about 3.1 s.
            float pulse = 1f + Mathf.Sin(Time.time * pulseSpeed) * pulseAmount;
            indicatorObject.transform.localScale = initialScale * pulse;
        }

        // Обновляем текст расстояния
        if (distanceText != null && showDistanceText)
        {
            float distance = Vector2.Distance(player.position, nearestEnemy.transform.position);
            // Rounded to whole units, so 7.6 shows as "8м".
            distanceText.text = $"{Mathf.RoundToInt(distance)}м";

            // Позиционируем текст под индикатором
            Vector3 textPosition = targetPosition + Vector3.up * distanceTextOffset;
            // Placed distanceTextOffset units along world +Y from the arrow, whatever the arrow's
            // rotation.
            distanceText.transform.position = textPosition;
        }
    }

    public EnemyController GetNearestEnemy()
    {
        return nearestEnemy;
    }

    /// <summary>
    /// Counts by the same rule as UpdateIndicatorVisibility, scanning every EnemyController on each
    /// call.
    /// </summary>
    public int GetAliveEnemyCount()
    {
        int count = 0;
        foreach (var enemy in FindObjectsOfType<EnemyController>())
        {
            if (enemy != null && enemy.IsAlive)
                count++;
        }
        return count;
    }

    public void SetMinEnemiesThreshold(int threshold)
    {
        minEnemiesThreshold = threshold;
    }

    public void SetMinDistanceToShow(float distance)
    {
        minDistanceToShow = distance;
    }

    /// <summary>
    /// Sets the arrow object and its distance label, as the inspector does for a scene indicator.
    /// </summary>
    public void SetIndicatorParts(GameObject indicator, TMP_Text text)
    {
        indicatorObject = indicator;
        distanceText = text;
    }

    /// <summary>
    /// The visibility check in Update sets the arrow back to its computed state on the next frame
    /// whenever the two differ, so this only lasts while it agrees with that check or no player was
    /// found.
    /// </summary>
    public void SetIndicatorActive(bool active)
    {
        if (indicatorObject != null)
        {
            indicatorObject.SetActive(active);
        }

        if (distanceText != null)
        {
            distanceText.gameObject.SetActive(active && showDistanceText);
        }
    }

    public void SetIndicatorColor(Color color)
    {
        // Looks only on the arrow object itself, so a SpriteRenderer on one of its children is not
        // recolored.
        var spriteRenderer = indicatorObject?.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }

        if (distanceText != null)
        {
            distanceText.color = color;
        }
    }
}
