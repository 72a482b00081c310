/*
 * A straight-line enemy projectile that damages the VirusController it strikes and removes itself
 * on impact or after its lifetime. The spawner must call Initialize, which sets direction, speed
 * and damage, ensures a Rigidbody2D with no gravity or drag, gives it velocity and schedules
 * destruction. Both the trigger and collision handlers skip enemies, treat anything recognized as
 * the player as a hit and treat the rest as a wall.
 */
using UnityEngine;

public class EnemyBullet : MonoBehaviour
{
    [Header("Настройки пули")]
    [SerializeField] private float lifetime = 5f;
    [SerializeField] private float damage = 10f;
    [SerializeField] private float speed = 10f;
    [SerializeField] private bool destroyOnPlayerHit = true;
    [SerializeField] private bool destroyOnWallHit = true;
    
    [Header("Визуальные эффекты")]
    [SerializeField] private ParticleSystem hitParticles;
    [SerializeField] private AudioClip hitSound;
    
    private Vector2 direction;
    /// <summary>
    /// The damage dealt on a hit, set only by Initialize; it stays 0 if Initialize is never called.
    /// </summary>
    private float currentDamage;
    private Rigidbody2D rb;
    
    public void Initialize(Vector2 dir, float bulletSpeed, float bulletDamage)
    {
        // The direction is used without normalizing, so the speed scales with its length: dir (3,
        // 4) at speed 10 gives a velocity of length 50.
        direction = dir;
        speed = bulletSpeed;
        currentDamage = bulletDamage;
        
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        rb.gravityScale = 0f;
        rb.drag = 0f;
        
        // The tag lets other bullets ignore this one in OnTriggerEnter2D.
        if (string.IsNullOrEmpty(gameObject.tag) || gameObject.tag == "Untagged")
        {
            gameObject.tag = "EnemyProjectile";
        }
        
        rb.velocity = direction * speed;
        
        // The lifetime countdown starts here, so an uninitialized bullet is never removed by it.
        Destroy(gameObject, lifetime);
    }
    
    private void Start()
    {
        // This matters only when Initialize was not called before Start; such a bullet gets a body
        // but keeps zero velocity.
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
            if (rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
                rb.drag = 0f;
            }
        }
    }
    
    /// <summary>
    /// Enemies and other projectiles are checked first, so a bullet passing through its shooter or
    /// other bullets is neither a hit nor a wall.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Игнорируем столкновения с врагами (включая босса)
        if (other.CompareTag("Enemy") || other.CompareTag("EnemyProjectile"))
        {
            return;
        }
        
        // Проверяем, игрок ли это
        if (other.CompareTag("Player") || 
            other.gameObject.name.Contains("Player") || 
            other.GetComponent<VirusController>() != null)
        {
            // The player is recognized by tag, by any object name containing "Player", or by a
            // VirusController component.
            HitPlayer(other.gameObject);
            return;
        }
        
        // Если ударились о стену
        if (destroyOnWallHit)
        {
            // With destroyOnWallHit off, every other object is passed through unchanged.
            HitWall();
        }
    }
    
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Unlike the trigger path, only the Enemy tag is skipped here and names are not checked.
        if (other.gameObject.CompareTag("Enemy"))
        {
            return;
        }
        
        if (other.gameObject.CompareTag("Player") || 
            other.gameObject.GetComponent<VirusController>() != null)
        {
            HitPlayer(other.gameObject);
            return;
        }
        
        if (destroyOnWallHit)
        {
            HitWall();
        }
    }
    
    private void HitPlayer(GameObject playerObj)
    {
        VirusController virusController = playerObj.GetComponent<VirusController>();
        
        if (virusController != null)
        {
            // Используем currentDamage, установленный при выстреле
            virusController.TakeDamage(currentDamage);
            
            // Debug для проверки
            Debug.Log($"Попадание в игрока! Урон: {currentDamage}");
        }
        
        SpawnHitEffects();
        
        // With destroyOnPlayerHit off the bullet keeps flying and can damage again on a later
        // contact.
        if (destroyOnPlayerHit)
        {
            Destroy(gameObject);
        }
    }
    
    private void HitWall()
    {
        SpawnHitEffects();
        Destroy(gameObject);
    }
    
    private void SpawnHitEffects()
    {
        if (hitParticles != null)
        {
            // The particle copy is placed at the impact point and removed after 2 s, apart from
            // the bullet.
            ParticleSystem particles = Instantiate(hitParticles, transform.position, Quaternion.identity);
            Destroy(particles.gameObject, 2f);
        }
        
        if (hitSound != null)
        {
            AudioSource.PlayClipAtPoint(hitSound, transform.position, 0.5f);
        }
    }
    
    private void OnDestroy()
    {
    }
}
