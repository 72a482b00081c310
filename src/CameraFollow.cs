/*
 * Moves the camera each LateUpdate toward the target's position plus a fixed offset, an eased
 * look-ahead shift and an optional random shake, smoothed with SmoothDamp and optionally clamped
 * to a rectangle. Look-ahead follows the target VirusController's attack direction scaled by
 * lookAheadDistance. Shake is shared state: ShakeCamera sets a timer and magnitude that LateUpdate
 * counts down, and ShakeCameraWithDecay also starts a coroutine that lowers the magnitude while
 * that timer runs.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [Header("Основные настройки")]
    [SerializeField] private Transform target;
    [SerializeField] private float smoothSpeed = 0.125f;
    [SerializeField] private Vector3 offset = new Vector3(0, 0, -10);

    [Header("Предвосхищение движения")]
    [SerializeField] private bool useLookAhead = true;
    [SerializeField] private float lookAheadDistance = 2f;
    [SerializeField] private float lookAheadSpeed = 2f;

    [Header("Границы камеры")]
    [SerializeField] private bool useBounds = false;
    [SerializeField] private Vector2 minBounds = new Vector2(-10f, -10f);
    [SerializeField] private Vector2 maxBounds = new Vector2(10f, 10f);

    private Vector3 lookAheadPos;
    private Vector3 velocity = Vector3.zero;

    private float shakeTimer;
    private float shakeMagnitude;

    private void Start()
    {
        if (target == null)
        {
            // Without an assigned target, the first object tagged Player is used.
            target = GameObject.FindGameObjectWithTag("Player").transform;
        }
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 lookAheadTarget = Vector3.zero;

        // Предвосхищение движения
        if (useLookAhead)
        {
            // Without a VirusController the look-ahead target stays zero, so lookAheadPos eases
            // back toward the center.
            VirusController virusController = target.GetComponent<VirusController>();
            if (virusController != null)
            {
                // Получаем направление атаки игрока
                lookAheadTarget = virusController.GetAttackDirection() * lookAheadDistance;
            }

            // The blend factor is deltaTime times lookAheadSpeed: at 60 fps with speed 2, each
            // frame closes about 3.3% of the remaining gap.
            lookAheadPos = Vector3.Lerp(lookAheadPos, lookAheadTarget, Time.deltaTime * lookAheadSpeed);
        }

        // SmoothDamp below uses smoothSpeed as an approximate time in seconds to reach this point,
        // about 0.125 s by default, and keeps velocity between frames.
        Vector3 targetPosition = target.position + offset + lookAheadPos;

        // Тряска камеры
        if (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime;
            // A new random offset is drawn every frame, and insideUnitSphere also shifts z.
            Vector3 shakeOffset = Random.insideUnitSphere * shakeMagnitude;
            targetPosition += shakeOffset;
        }

        // Плавное перемещение камеры
        Vector3 smoothedPosition = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothSpeed);

        // Ограничиваем движение камеры в границах, если включено
        if (useBounds)
        {
            // Only x and y are clamped; z keeps following the offset.
            smoothedPosition.x = Mathf.Clamp(smoothedPosition.x, minBounds.x, maxBounds.x);
            smoothedPosition.y = Mathf.Clamp(smoothedPosition.y, minBounds.y, maxBounds.y);
        }

        transform.position = smoothedPosition;
    }

    /// <summary>
    /// A new call replaces any running shake, and the magnitude stays constant until the timer runs
    /// out.
    /// </summary>
    public void ShakeCamera(float duration, float magnitude)
    {
        shakeTimer = duration;
        shakeMagnitude = magnitude;
    }

    public void ShakeCameraWithDecay(float duration, float magnitude)
    {
        shakeTimer = duration;
        shakeMagnitude = magnitude;
        // A later ShakeCamera call resets the timer, but this coroutine keeps overwriting the
        // magnitude with its own decay until the timer ends.
        StartCoroutine(ShakeWithDecay(duration, magnitude));
    }

    /// <summary>
    /// Magnitude falls as (1 - progress) squared, so at half the duration it is magnitude * 0.25.
    /// LateUpdate counts shakeTimer down, once a frame.
    /// </summary>
    private System.Collections.IEnumerator ShakeWithDecay(float duration, float magnitude)
    {
        while (shakeTimer > 0)
        {
            float progress = 1f - (shakeTimer / duration);
            shakeMagnitude = magnitude * (1 - progress) * (1 - progress); // Квадратичное затухание
            
            yield return null;
        }

        // When the loop ends the shake is cleared; with a duration of zero the loop never runs and
        // only this reset happens.
        shakeTimer = 0;
        shakeMagnitude = 0;
    }
}
