/*
 * A straight-flying shot: Initialize, which has to follow Instantiate, sets a constant velocity
 * and a lifetime timer, and Update ends the shot once it is range units from where it started. A
 * collision damages an EnemyController tagged Enemy and ends the shot, and OnDestroy reports to
 * the owning VirusController on every destruction path so its live-shot count drops.
 */
using UnityEngine;

public class VirusProjectile : MonoBehaviour
{
    [Header("Настройки снаряда")]
    [SerializeField] private float lifetime = 2f;
    [SerializeField] private float baseDamage = 10f;
    [SerializeField] private ParticleSystem hitParticles;
    [SerializeField] private AudioClip hitSound;
    
    /// <summary>
    /// With an UpgradeManager present, its damage value replaces baseDamage entirely.
    /// </summary>
    public float CurrentDamage 
    {
        get 
        {
            if (UpgradeManager.Instance != null)
            {
                return UpgradeManager.Instance.GetProjectileDamage();
            }
            return baseDamage;
        }
    }
    
    private Vector2 direction;
    private float speed;
    private float range;
    private VirusController owner;
    private Rigidbody2D rb;
    private Vector2 startPosition;
    private float distanceTraveled;
    
    public void Initialize(Vector2 attackDirection, float projectileSpeed, float maxRange, VirusController virusController)
    {
        direction = attackDirection.normalized;
        speed = projectileSpeed;
        range = maxRange;
        owner = virusController;
        
        // A Rigidbody2D is added if the prefab lacks one; zero gravity and drag keep the speed
        // constant.
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        rb.gravityScale = 0f;
        rb.angularDrag = 0f;
        rb.drag = 0f;
        
        // Subtracting 90 degrees points the sprite's up axis along the flight direction.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        transform.rotation = Quaternion.Euler(0, 0, angle);
        
        rb.velocity = direction * speed;
        
        startPosition = transform.position;
        // Lifetime and range both end the shot: at speed 10 a range of 10 is reached after 1 s,
        // before the 2 s timer, while below speed 5 the timer wins. Timer destruction spawns no
        // hit effects.
        Destroy(gameObject, lifetime);
    }
    
    private void Update()
    {
        // Straight-line distance from the start point, not path length.
        distanceTraveled = Vector2.Distance(startPosition, transform.position);
        
        if (distanceTraveled >= range)
        {
            DestroyProjectile();
        }
        
        UpdateVisuals();
    }
    
    private void UpdateVisuals()
    {
        // Color runs from green to red with the fraction of range covered; Color.Lerp clamps that
        // fraction at 1.
        float distanceRatio = distanceTraveled / range;
        
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color startColor = Color.green;
            Color endColor = Color.red;
            sr.color = Color.Lerp(startColor, endColor, distanceRatio);
        }
        
        if (sr != null)
        {
            // Alpha pulses between 0.4 and 1.0, replacing the alpha of the lerped color.
            float alpha = 0.7f + Mathf.Sin(Time.time * 10) * 0.3f;
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha);
        }
    }
    
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Hits on the shooter and on other projectiles are ignored; the shooter may be gone.
        if (owner != null && other.gameObject == owner.gameObject)
            return;
        
        if (other.gameObject.CompareTag("Projectile"))
            return;
        
        if (other.gameObject.CompareTag("Enemy"))
        {
            EnemyController enemy = other.gameObject.GetComponent<EnemyController>();
            if (enemy != null)
            {
                // Passes the reversed travel direction and zero as the last argument.
                enemy.TakeDamage(CurrentDamage, -direction, 0f);
            }
        }
        
        // Every other collision, enemy or not, also ends the shot.
        DestroyProjectile();
    }
    
    private void SpawnHitEffects()
    {
        if (hitParticles != null)
        {
            ParticleSystem effect = Instantiate(hitParticles, transform.position, Quaternion.identity);
            Destroy(effect.gameObject, 2f);
        }
        
        if (hitSound != null)
        {
            AudioSource.PlayClipAtPoint(hitSound, transform.position, 0.5f);
        }
    }
    
    private void DestroyProjectile()
    {
        SpawnHitEffects();
        Destroy(gameObject);
    }
    
    private void OnDestroy()
    {
        // Runs for range, lifetime and collision endings alike, so the owner's count drops once
        // per shot.
        if (owner != null)
        {
            owner.ProjectileDestroyed();
        }
    }
}
