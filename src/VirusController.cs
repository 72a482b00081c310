/*
 * Drives a player-steered swimmer on a gravity-free Rigidbody2D: Update reads axis input, aims and
 * fires at the mouse and animates the sprite, while FixedUpdate turns the stored input into
 * forces. Firing spawns projectiles from attackPoint along attackDirection; each VirusProjectile
 * raises currentProjectiles and lowers it again through ProjectileDestroyed, which caps how many
 * are alive at once. Damage runs through TakeDamage, a timed invulnerability coroutine and, at
 * zero health, Die, with health changes reported to GameManager. Phase data and upgrade levels
 * scale speed and cooldown through the serialized base values and two multipliers.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class VirusController : MonoBehaviour
{
    [Header("Движение")]
    [SerializeField] private float swimForce = 5f;
    [SerializeField] private float maxSpeed = 3f;
    [SerializeField] private float rotationLerpSpeed = 10f;
    
    [Header("Физика плавания")]
    [SerializeField] private float waterDrag = 1.5f;
    [SerializeField] private float angularDrag = 2f;
    [SerializeField] private float buoyancyForce = 0.5f;
    [SerializeField] private float minParticleSpeed = 0.5f;
    
    [Header("Атака")]
    [SerializeField] private float attackCooldown = 0.5f;
    [SerializeField] private float projectileSpeed = 10f;
    [SerializeField] private int maxProjectiles = 3;
    [SerializeField] private float attackRange = 10f;
    
    [Header("Здоровье")]
    [SerializeField] private float maxHealth = 200f;
    [SerializeField] private float invulnerabilityDuration = 1f;
    [SerializeField] private float hurtSoundVolume = 1f;
    
    [Header("Визуальные эффекты")]
    [SerializeField] private ParticleSystem swimParticles;
    [SerializeField] private Animator virusAnimator;
    [SerializeField] private Transform virusSprite;
    [SerializeField] private Transform aimIndicator;
    [SerializeField] private GameObject attackProjectile;
    [SerializeField] private Transform attackPoint;
    /// <summary>
    /// Set to maxHealth in Start, so a value entered in the Inspector does not carry into play.
    /// </summary>
    [SerializeField] private float currentHealth;
    /// <summary>
    /// Set and cleared by InvulnerabilityFrames and cleared by FullHeal; while true, TakeDamage
    /// returns at once.
    /// </summary>
    [SerializeField] private bool isInvulnerable = false;
    
    [Header("Звуковые эффекты")]
    [SerializeField] private AudioClip hurtSound;
    
    private Rigidbody2D rb;
    private Camera mainCamera;
    private Vector2 movementInput;
    private float lastAttackTime;
    private bool isSwimming;
    private float currentRotationVelocity;
    private float targetRotationAngle;
    /// <summary>
    /// Unit vector from the body toward the cursor in world space; it starts as zero and keeps its
    /// last value while the cursor is off screen.
    /// </summary>
    private Vector2 attackDirection;
    /// <summary>
    /// Number of projectiles currently alive. It goes up on each VirusProjectile spawned and back
    /// down through ProjectileDestroyed when it is destroyed.
    /// </summary>
    private int currentProjectiles = 0;
    private Color phaseColor;
    
    // Множители
    private float speedMultiplier = 1f;
    /// <summary>
    /// Both multipliers default to 1 and are set by ApplyUpgradeMultipliers or the setters; the
    /// cooldown one never drops below 0.2 through either path.
    /// </summary>
    private float cooldownMultiplier = 1f;
    
    // Properties
    public float CurrentSpeed => rb.velocity.magnitude;
    public bool IsAttacking { get; private set; }
    public Vector2 CurrentAttackDirection => attackDirection;
    public float CurrentHealth => currentHealth;
    public float MaxHealth => maxHealth;
    public bool IsDead => currentHealth <= 0;
    public bool IsInvulnerable => isInvulnerable;
    /// <summary>
    /// Effective values are base field times multiplier, e.g. cooldown 0.5 with multiplier 0.8
    /// gives 0.4 s between shots.
    /// </summary>
    public float CurrentAttackCooldown => attackCooldown * cooldownMultiplier;
    public float CurrentSwimForce => swimForce * speedMultiplier;
    public float CurrentMaxSpeed => maxSpeed * speedMultiplier;
    
    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // Cached once; UpdateAttackDirection uses it for every screen-to-world conversion.
        mainCamera = Camera.main;
        
        // The water feel comes from linear drag; zero gravity and frozen rotation leave all
        // turning to RotateTowardsCursor.
        rb.drag = waterDrag;
        rb.angularDrag = angularDrag;
        rb.gravityScale = 0f;
        rb.freezeRotation = true;
        
        currentHealth = maxHealth;
        
        // Автоматическое назначение компонентов
        if (virusAnimator == null)
        {
            virusAnimator = GetComponentInChildren<Animator>();
        }
        
        // Автоматическое назначение virusSprite
        if (virusSprite == null)
        {
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
            if (sr != null)
            {
                virusSprite = sr.transform;
            }
        }
        
        // Скрываем визуал прицела по умолчанию
        if (aimIndicator != null)
        {
            aimIndicator.gameObject.SetActive(false);
        }
    }
    
    private void Update()
    {
        // Input is read first so the attack and aim steps of the same frame see fresh values, and
        // rotation runs after attackDirection is updated.
        GetInput();
        HandleAttackInput();
        UpdateAttackDirection();
        UpdateVisuals();
        RotateTowardsCursor();
    }
    
    private void FixedUpdate()
    {
        // Forces are applied at the physics rate from whatever movementInput the latest Update
        // stored.
        HandleMovement();
        ApplyBuoyancy();
    }
    
    private void GetInput()
    {
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");
        
        movementInput = new Vector2(horizontal, vertical);
        
        // Caps diagonal input: (1, 1) has magnitude 1.414 and becomes (0.707, 0.707), so diagonal
        // swimming is no faster than straight.
        if (movementInput.magnitude > 1f)
        {
            movementInput.Normalize();
        }
        
        // The 0.1 dead zone is the same threshold HandleMovement and ApplyBuoyancy use.
        isSwimming = movementInput.magnitude > 0.1f;
    }
    
    private void UpdateAttackDirection()
    {
        Vector3 mousePosition = Input.mousePosition;
        // A cursor outside the window keeps the previous attackDirection instead of aiming at an
        // off-screen point.
        if (mousePosition.x < 0 || mousePosition.x > Screen.width || 
            mousePosition.y < 0 || mousePosition.y > Screen.height)
        {
            return;
        }
        
        Vector3 targetPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        // Flattened onto the 2D plane so the direction below has no depth component.
        targetPos.z = 0f;
        
        // Non-finite results are dropped so attackDirection keeps its last finite value.
        if (float.IsInfinity(targetPos.x) || float.IsInfinity(targetPos.y) || 
            float.IsNaN(targetPos.x) || float.IsNaN(targetPos.y))
        {
            return;
        }
        
        attackDirection = (targetPos - transform.position).normalized;
        
        if (attackPoint != null)
        {
            // The muzzle sits half a unit out along the aim, with its up axis pointing at the
            // cursor.
            attackPoint.position = (Vector2)transform.position + attackDirection * 0.5f;
            attackPoint.up = attackDirection;
        }
        
        UpdateAimIndicator(targetPos);
    }
    
    private void UpdateAimIndicator(Vector3 targetPos)
    {
        if (aimIndicator == null) return;
        
        // The indicator shows only while Fire1 or Space is held, the same inputs that fire.
        bool isAiming = Input.GetButton("Fire1") || Input.GetKey(KeyCode.Space);
        aimIndicator.gameObject.SetActive(isAiming);
        
        if (isAiming)
        {
            // Placed 30% of the way to the cursor: with the cursor 10 units away it sits 3 units
            // out.
            Vector3 indicatorWorldPos = transform.position + (targetPos - transform.position) * 0.3f;
            aimIndicator.position = indicatorWorldPos;
            
            // Subtracting 90 degrees makes the sprite's up axis, not its right axis, face the aim.
            float angle = Mathf.Atan2(attackDirection.y, attackDirection.x) * Mathf.Rad2Deg - 90f;
            aimIndicator.rotation = Quaternion.Euler(0, 0, angle);
            
            float distance = Vector2.Distance(transform.position, targetPos);
            // Scale follows cursor distance over attackRange: 5 units with range 10 gives 0.5,
            // anything past 10 stays 1 and anything under 1 stays 0.1.
            float scaleFactor = Mathf.Clamp(distance / attackRange, 0.1f, 1f);
            aimIndicator.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
        }
    }
    
    private void RotateTowardsCursor()
    {
        // Same up-axis convention as the aim indicator; with a zero attackDirection Atan2 returns
        // 0, so the target is -90 degrees.
        targetRotationAngle = Mathf.Atan2(attackDirection.y, attackDirection.x) * Mathf.Rad2Deg - 90f;
        
        // When a sprite child exists only it turns, leaving the physics body's transform
        // unrotated.
        float currentAngle = virusSprite != null ? 
            virusSprite.eulerAngles.z : transform.eulerAngles.z;
        
        // SmoothDampAngle handles wrap-around at 360 degrees. Its smooth time is
        // 1 / rotationLerpSpeed, 0.1 s with the default, and its speed is not capped.
        float newAngle = Mathf.SmoothDampAngle(
            currentAngle, 
            targetRotationAngle, 
            ref currentRotationVelocity, 
            1f / rotationLerpSpeed, 
            Mathf.Infinity);
        
        if (virusSprite != null)
        {
            virusSprite.rotation = Quaternion.Euler(0, 0, newAngle);
        }
        else
        {
            transform.rotation = Quaternion.Euler(0, 0, newAngle);
        }
    }
    
    private void HandleMovement()
    {
        // Below the dead zone no force is added and waterDrag alone slows the body.
        if (movementInput.magnitude > 0.1f)
        {
            Vector2 force = movementInput * CurrentSwimForce;
            rb.AddForce(force, ForceMode2D.Force);
            
            // The cap only applies while input is held, so an impulse such as knockback can carry
            // an idle body above CurrentMaxSpeed; with defaults the cap is 3, and speedMultiplier
            // 1.2 lifts it to 3.6.
            if (rb.velocity.magnitude > CurrentMaxSpeed)
            {
                rb.velocity = rb.velocity.normalized * CurrentMaxSpeed;
            }
        }
    }
    
    private void ApplyBuoyancy()
    {
        // Only when idle and nearly still: a random push of at most buoyancyForce times 0.1, 0.05
        // with defaults, keeps the body drifting.
        if (movementInput.magnitude < 0.1f && rb.velocity.magnitude < 0.3f)
        {
            Vector2 wiggle = Random.insideUnitCircle * buoyancyForce * 0.1f;
            rb.AddForce(wiggle, ForceMode2D.Force);
        }
    }
    
    private void HandleAttackInput()
    {
        // lastAttackTime starts at 0, so with the default 0.5 s cooldown nothing fires during the
        // first half second of game time.
        bool canAttack = Time.time - lastAttackTime >= CurrentAttackCooldown;
        bool hasProjectilesLeft = currentProjectiles < maxProjectiles;
        
        // A fresh press and a held button take the same path, so holding fires once per cooldown
        // while fewer than maxProjectiles counted shots are alive.
        if ((Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.Space)) && 
            canAttack && hasProjectilesLeft)
        {
            PerformAttack();
            lastAttackTime = Time.time;
        }
        else if ((Input.GetButton("Fire1") || Input.GetKey(KeyCode.Space)) && 
            canAttack && hasProjectilesLeft)
        {
            PerformAttack();
            lastAttackTime = Time.time;
        }
    }
    
    private void PerformAttack()
    {
        IsAttacking = true;
        
        if (virusAnimator != null)
        {
            virusAnimator.SetTrigger("Attack");
        }
        
        if (attackProjectile != null && attackPoint != null)
        {
            // Spawned unrotated; VirusProjectile sets its own rotation from the direction it is
            // given.
            GameObject projectile = Instantiate(
                attackProjectile, 
                attackPoint.position, 
                Quaternion.identity);
            
            VirusProjectile projectileScript = projectile.GetComponent<VirusProjectile>();
            if (projectileScript != null)
            {
                // Counted only for a VirusProjectile, the one that reports its end through
                // ProjectileDestroyed.
                currentProjectiles++;
                projectileScript.Initialize(attackDirection, projectileSpeed, attackRange, this);
            }
            else
            {
                // Other prefabs get a one-off impulse, a fixed 3 s lifetime and no entry in
                // currentProjectiles, so they never count against maxProjectiles.
                Rigidbody2D projectileRb = projectile.GetComponent<Rigidbody2D>();
                if (projectileRb != null)
                {
                    projectileRb.AddForce(attackDirection * projectileSpeed, ForceMode2D.Impulse);
                }
                
                Destroy(projectile, 3f);
            }
        }
        
        // Recoil uses the base swimForce without speedMultiplier: 5 times 0.3 gives an impulse of
        // 1.5 opposite the aim.
        Vector2 knockback = -attackDirection * swimForce * 0.3f;
        rb.AddForce(knockback, ForceMode2D.Impulse);
        
        // The scene is searched for CameraFollow on every shot; when none is found the shake is
        // skipped.
        CameraFollow cameraFollow = FindObjectOfType<CameraFollow>();
        if (cameraFollow != null)
        {
            cameraFollow.ShakeCamera(0.1f, 0.05f);
        }
        
        IsAttacking = false;
    }
    
    public void ProjectileDestroyed()
    {
        // Floored at zero, so a report arriving with nothing counted leaves the count at 0.
        currentProjectiles = Mathf.Max(0, currentProjectiles - 1);
    }
    
    private void UpdateVisuals()
    {
        if (swimParticles != null)
        {
            var emission = swimParticles.emission;
            // Emission needs both input and actual speed above minParticleSpeed, so coasting
            // without input or pushing against a wall emits nothing.
            bool shouldEmit = isSwimming && CurrentSpeed > minParticleSpeed;
            emission.enabled = shouldEmit;
            
            if (shouldEmit)
            {
                // The emitter's up axis is turned to trail opposite the velocity.
                Vector2 particleDirection = -rb.velocity.normalized;
                swimParticles.transform.rotation = Quaternion.LookRotation(
                    Vector3.forward, particleDirection);
            }
        }
        
        if (virusAnimator != null)
        {
            virusAnimator.SetBool("IsSwimming", isSwimming);
            // Divided by the base maxSpeed, not CurrentMaxSpeed, and clamped, so with a raised cap
            // every speed above 3 reads as 1.
            virusAnimator.SetFloat("SwimSpeed", Mathf.Clamp01(CurrentSpeed / maxSpeed));
        }
        
        if (isSwimming && virusSprite != null)
        {
            // Scale pulses at 8 rad/s by up to 3%, weighted by speed: at speed 3 with maxSpeed 3
            // the sprite swings between 0.97 and 1.03.
            float wiggleAmount = 1f + Mathf.Sin(Time.time * 8f) * 0.03f * (CurrentSpeed / maxSpeed);
            virusSprite.localScale = Vector3.one * wiggleAmount;
        }
        else if (virusSprite != null)
        {
            virusSprite.localScale = Vector3.one;
        }
    }
    
    // Public методы
    public void ApplyKnockback(Vector2 direction, float force)
    {
        // An impulse, so the velocity changes at once by force over mass.
        rb.AddForce(direction * force, ForceMode2D.Impulse);
    }
    
    public Vector2 GetAttackDirection()
    {
        return attackDirection;
    }
    
    public void TakeDamage(float damage)
    {
        // Hits during invulnerability or after death are dropped entirely, with no sound, shake or
        // event.
        if (isInvulnerable || IsDead)
            return;
            
        currentHealth -= damage;
        // Clamped at zero: 200 health hit for 250 ends at 0, not -50, and IsDead then turns true.
        currentHealth = Mathf.Max(0, currentHealth);
        
        Debug.Log($"Вирус получил урон: {damage}. Здоровье: {currentHealth}/{maxHealth}");
        
        CameraFollow cameraFollow = FindObjectOfType<CameraFollow>();
        if (cameraFollow != null)
        {
            cameraFollow.ShakeCamera(0.2f, 0.1f);
        }
        
        PlayHurtSound();
        
        if (virusSprite != null)
        {
            StartCoroutine(DamageFlash());
        }
        
        if (GameManager.Instance != null)
        {
            // Reported before Die, so listeners see the final value, including 0, ahead of
            // OnPlayerDied.
            GameManager.Instance.OnPlayerHealthChanged(currentHealth, maxHealth);
        }
        
        if (IsDead)
        {
            Die();
        }
        else
        {
            // Invulnerability only follows a survivable hit; after death IsDead alone blocks
            // further damage.
            StartCoroutine(InvulnerabilityFrames());
        }
    }
    
    private System.Collections.IEnumerator DamageFlash()
    {
        if (virusSprite != null)
        {
            // The color is captured when the flash starts and put back after 0.1 s, so a color set
            // by other code during the flash is replaced.
            Color originalColor = virusSprite.GetComponent<SpriteRenderer>().color;
            virusSprite.GetComponent<SpriteRenderer>().color = Color.red;
            yield return new WaitForSeconds(0.1f);
            virusSprite.GetComponent<SpriteRenderer>().color = originalColor;
        }
    }
    
    private System.Collections.IEnumerator InvulnerabilityFrames()
    {
        isInvulnerable = true;
        float timer = 0f;
        
        while (timer < invulnerabilityDuration)
        {
            timer += Time.deltaTime;
            
            if (virusSprite != null)
            {
                // PingPong over timer times 10 takes alpha from 0 to 1 and back every 0.2 s, so
                // the default 1 s gives five blinks.
                float alpha = Mathf.PingPong(timer * 10, 1f);
                Color color = virusSprite.GetComponent<SpriteRenderer>().color;
                color.a = alpha;
                virusSprite.GetComponent<SpriteRenderer>().color = color;
            }
            
            yield return null;
        }
        
        // Full opacity is restored once the timer runs out.
        if (virusSprite != null)
        {
            Color color = virusSprite.GetComponent<SpriteRenderer>().color;
            color.a = 1f;
            virusSprite.GetComponent<SpriteRenderer>().color = color;
        }
        
        isInvulnerable = false;
    }
    
    private void PlayHurtSound()
    {
        if (hurtSound != null)
        {
            // Prefers the shared AudioController; without one the clip plays as a one-shot at the
            // virus's position.
            if (AudioController.Instance != null)
            {
                AudioController.Instance.PlaySFX(hurtSound, hurtSoundVolume);
            }
            else
            {
                AudioSource.PlayClipAtPoint(hurtSound, transform.position, hurtSoundVolume);
            }
        }
    }
    
    private void Die()
    {
        Debug.Log("Вирус умер! Перезапуск фазы...");
        
        if (virusSprite != null)
        {
            // Only the fade is started here; nothing in this class turns off input, movement or
            // firing.
            StartCoroutine(DeathEffect());
        }
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnPlayerDied();
        }
    }
    
    private System.Collections.IEnumerator DeathEffect()
    {
        if (virusSprite != null)
        {
            Color originalColor = virusSprite.GetComponent<SpriteRenderer>().color;
            float deathTimer = 0f;
            float deathDuration = 1f;
            
            while (deathTimer < deathDuration)
            {
                deathTimer += Time.deltaTime;
                // Over one second alpha runs from 1 to 0 and scale from 1 to 0.5; at half time
                // alpha is 0.5 and scale 0.75.
                float progress = deathTimer / deathDuration;
                
                Color fadeColor = originalColor;
                fadeColor.a = 1 - progress;
                virusSprite.GetComponent<SpriteRenderer>().color = fadeColor;
                
                virusSprite.localScale = Vector3.one * (1 - progress * 0.5f);
                
                yield return null;
            }
        }
    }
    
    public void Heal(float amount)
    {
        // A dead virus can't be healed here; FullHeal has no such check and is the way back from
        // zero.
        if (IsDead) return;
        
        float oldHealth = currentHealth;
        currentHealth += amount;
        // Capped at maxHealth: 190 plus 30 gives 200.
        currentHealth = Mathf.Min(maxHealth, currentHealth);
        
        // Opacity is reset only if health was below maximum before the heal; a running blink
        // coroutine keeps changing alpha afterwards.
        if (oldHealth < maxHealth && virusSprite != null)
        {
            SpriteRenderer sr = virusSprite.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                Color color = sr.color;
                color.a = 1f;
                sr.color = color;
            }
        }
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnPlayerHealthChanged(currentHealth, maxHealth);
        }
    }
    
    public void FullHeal()
    {
        // Unlike Heal, this runs even when dead, so IsDead turns false as soon as health is back
        // at maxHealth.
        currentHealth = maxHealth;
        
        if (virusSprite != null)
        {
            SpriteRenderer sr = virusSprite.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                Color color = sr.color;
                color.a = 1f;
                
                if (GameManager.Instance != null && GameManager.Instance.CurrentPhase != null)
                {
                    // The current phase's characterColor replaces the whole color, its alpha
                    // included, overriding the opaque value just set.
                    color = GameManager.Instance.CurrentPhase.characterColor;
                }
                
                sr.color = color;
            }
        }
        
        // Damage can land at once; a running blink coroutine still animates alpha until its own
        // timer ends.
        isInvulnerable = false;
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnPlayerHealthChanged(currentHealth, maxHealth);
        }
        
        Debug.Log($"FullHeal: здоровье восстановлено до {currentHealth}/{maxHealth}");
    }
    
    public void ApplyPhaseMultipliers(PhaseData phase)
    {
        // Multiplies the base fields themselves, so every call compounds: two calls with 1.2 turn
        // swimForce 5 into 7.2.
        swimForce *= phase.moveSpeedMultiplier;
        maxSpeed *= phase.moveSpeedMultiplier;
        // A larger attack speed shortens the cooldown: multiplier 2 turns 0.5 s into 0.25 s.
        attackCooldown /= phase.attackSpeedMultiplier;
        
        // Upgrade multipliers are then applied on top of the phase-scaled base values.
        ApplyUpgradeMultipliers();
        
        if (phase.unlockDoubleAttack)
        {
            // Raises the cap to at least 2 and never lowers a higher one.
            maxProjectiles = Mathf.Max(maxProjectiles, 2);
        }
        
        Debug.Log($"Применены множители фазы: скорость x{phase.moveSpeedMultiplier}, урон x{phase.attackDamageMultiplier}");
    }
    
    public void ApplyUpgradeMultipliers()
    {
        // With no UpgradeManager the current multipliers, including any set through the setters,
        // stay as they are.
        if (UpgradeManager.Instance != null)
        {
            // Each speed level adds 10%: level 3 gives 1.3.
            speedMultiplier = 1f + (UpgradeManager.Instance.SpeedLevel * 0.1f);
            // Each cooldown level removes 5%: level 4 gives 0.8, and from level 16 on the 0.2
            // floor holds.
            cooldownMultiplier = 1f - (UpgradeManager.Instance.CooldownLevel * 0.05f);
            cooldownMultiplier = Mathf.Max(0.2f, cooldownMultiplier);
            
            Debug.Log($"Применены улучшения: скорость x{speedMultiplier}, CD x{cooldownMultiplier}");
        }
    }
    
    public void SetSpeedMultiplier(float multiplier)
    {
        // Not clamped, unlike SetCooldownMultiplier; an ApplyUpgradeMultipliers call with an
        // UpgradeManager present replaces it.
        speedMultiplier = multiplier;
    }
    
    public void SetCooldownMultiplier(float multiplier)
    {
        cooldownMultiplier = Mathf.Max(0.2f, multiplier);
    }
}
