using UnityEngine;

/// <summary>
/// Enemy that swims toward the player with its Rigidbody2D and fires its bullet prefab at it when in
/// range. Hits lower its health on a world health bar; at 0 it drops a DNA pickup, reports its death
/// through OnEnemyDeath and is destroyed.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class EnemyController : MonoBehaviour
{
    [Header("Здоровье")]
    [SerializeField] private float maxHealth = 30f;
    [SerializeField] private HealthBar healthBar;

    [Header("Движение")]
    [SerializeField] private float swimForce = 3f;
    [SerializeField] private float maxSpeed = 1.5f;

    [Header("Атака")]
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private float attackRange = 7f;
    [SerializeField] private float attackCooldown = 2f;
    [SerializeField] private float bulletSpeed = 6f;
    [SerializeField] private float bulletDamage = 10f;

    [Header("Награда")]
    [SerializeField] private GameObject dnaPickupPrefab;
    [SerializeField] private int dnaValue = 5;

    private Rigidbody2D rb;
    private Transform player;
    private float currentHealth;
    private float lastAttackTime;
    private bool isAlive = true;

    public bool IsAlive => isAlive;

    public delegate void EnemyDeathDelegate(EnemyController enemy);
    public event EnemyDeathDelegate OnEnemyDeath;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        currentHealth = maxHealth;
    }

    /// <summary>
    /// Called by the spawner right after the enemy is created; the player may be null, and then the
    /// enemy stays where it is and does not shoot.
    /// </summary>
    public void Initialize(Vector3 spawnPosition, Transform player)
    {
        transform.position = spawnPosition;
        this.player = player;
        currentHealth = maxHealth;
        // The first shot waits a full cooldown after the spawn.
        lastAttackTime = Time.time;

        if (healthBar != null)
        {
            healthBar.SetInitialHealth(maxHealth);
        }
    }

    private void FixedUpdate()
    {
        if (!isAlive || player == null) return;

        Vector2 direction = (player.position - transform.position).normalized;
        rb.AddForce(direction * swimForce, ForceMode2D.Force);

        if (rb.velocity.magnitude > maxSpeed)
        {
            rb.velocity = rb.velocity.normalized * maxSpeed;
        }
    }

    private void Update()
    {
        if (!isAlive || player == null || bulletPrefab == null) return;

        Vector2 toPlayer = player.position - transform.position;
        if (toPlayer.magnitude <= attackRange && Time.time - lastAttackTime >= attackCooldown)
        {
            lastAttackTime = Time.time;
            Shoot(toPlayer.normalized);
        }
    }

    private void Shoot(Vector2 direction)
    {
        GameObject bullet = Instantiate(bulletPrefab, transform.position, Quaternion.identity);
        EnemyBullet enemyBullet = bullet.GetComponent<EnemyBullet>();
        if (enemyBullet != null)
        {
            enemyBullet.Initialize(direction, bulletSpeed, bulletDamage);
        }
    }

    public void TakeDamage(float damage, Vector2 direction, float force)
    {
        // A dead enemy ignores further hits, so it never dies twice.
        if (!isAlive) return;

        currentHealth = Mathf.Max(0f, currentHealth - damage);

        if (healthBar != null)
        {
            healthBar.Show();
            healthBar.SetHealth(currentHealth);
        }

        rb.AddForce(direction * force, ForceMode2D.Impulse);
        Debug.Log($"Враг получил урон: {damage}. Здоровье: {currentHealth}/{maxHealth}");

        if (currentHealth <= 0f)
        {
            Die();
        }
    }

    private void Die()
    {
        isAlive = false;

        if (dnaPickupPrefab != null)
        {
            GameObject pickup = Instantiate(dnaPickupPrefab, transform.position, Quaternion.identity);
            DNAPickupAnimated dna = pickup.GetComponent<DNAPickupAnimated>();
            if (dna != null)
            {
                dna.SetDNAValue(dnaValue);
            }
        }

        Debug.Log("Враг уничтожен");
        OnEnemyDeath?.Invoke(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Sent by GameManager.ClearAllEnemies, which destroys the enemy itself: no pickup and no death
    /// report.
    /// </summary>
    private void DieWithoutDNA(Vector2 direction)
    {
        if (!isAlive) return;

        isAlive = false;
        rb.velocity = direction;

        if (healthBar != null)
        {
            healthBar.Hide();
        }
    }
}
