/*
 * A collectible that floats, spins and pulses in place, drifts toward the player once they come
 * within attractionRadius, and on contact adds dnaValue to the GameManager, heals the player,
 * plays effects and removes itself. Start fixes a random phase, color and size. Update then
 * rebuilds position and scale each frame from startPosition and startScale, and the attraction
 * shifts startPosition along with the pickup so the float stays centered on it. The player is
 * found lazily by tag, and isCollected stops all animation and further triggers during the short
 * delay before destruction.
 */
using UnityEngine;

public class DNAPickupAnimated : MonoBehaviour
{
    [Header("Значение")]
    [SerializeField] private int dnaValue = 1;
    
    [Header("Анимация парения")]
    [SerializeField] private float floatSpeed = 2f;
    [SerializeField] private float floatHeight = 0.5f;
    [SerializeField] private float rotationSpeed = 50f;
    [SerializeField] private float bobbleFrequency = 3f;
    [SerializeField] private float bobbleAmount = 0.2f;
    
    [Header("Визуальные эффекты")]
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private ParticleSystem glowParticles;
    [SerializeField] private ParticleSystem sparkleParticles;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Light pointLight;
    
    [Header("Притяжение к игроку")]
    [SerializeField] private float attractionRadius = 3f;
    [SerializeField] private float attractionSpeed = 5f;
    [SerializeField] private AudioClip collectSound;
    
    [Header("Цвета")]
    [SerializeField] private Color[] dnaColors = new Color[]
    {
        new Color(0.2f, 0.8f, 0.2f), // Зеленый
        new Color(0.4f, 0.7f, 1f),   // Голубой
        new Color(0.8f, 0.3f, 0.9f)  // Фиолетовый
    };
    
    private VirusController playerVirusController;
    private Vector3 startPosition;
    private Vector3 startScale;
    private float randomOffset;
    private float lastWobble;
    private bool isAttracted;
    private Transform playerTransform;
    private bool isCollected;
    
    private void Start()
    {
        startPosition = transform.position;
        startScale = transform.localScale;
        // A random phase in [0, 2π) keeps pickups spawned together from moving in step.
        randomOffset = Random.Range(0f, Mathf.PI * 2f);
        
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        // The color is picked once; the glow particles get the same hue at alpha 0.3 to 0.1.
        if (spriteRenderer != null && dnaColors.Length > 0)
        {
            Color randomColor = dnaColors[Random.Range(0, dnaColors.Length)];
            spriteRenderer.color = randomColor;
            
            if (glowParticles != null)
            {
                var mainModule = glowParticles.main;
                mainModule.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(randomColor.r, randomColor.g, randomColor.b, 0.3f),
                    new Color(randomColor.r, randomColor.g, randomColor.b, 0.1f)
                );
            }
        }
        
        // The size varies between 80% and 120% of the prefab scale.
        float randomScale = Random.Range(0.8f, 1.2f);
        // The bobble scales around startScale, so the random size is kept in it.
        startScale *= randomScale;
        transform.localScale = startScale;
        
        if (glowParticles != null)
        {
            glowParticles.Play();
        }
        
        if (sparkleParticles != null)
        {
            sparkleParticles.Play();
        }
    }
    
    private void Update()
    {
        if (isCollected) return;
        
        FloatAnimation();
        RotateAnimation();
        BobbleAnimation();
        CheckPlayerProximity();
        
        if (isAttracted && playerTransform != null)
        {
            MoveTowardsPlayer();
        }
    }
    
    private void FloatAnimation()
    {
        // Y swings around startPosition.y by floatHeight, and x sways at 0.7 of that frequency
        // with 0.3 of the height: with floatHeight 0.5, x stays within ±0.15.
        float newY = startPosition.y + Mathf.Sin((Time.time + randomOffset) * floatSpeed) * floatHeight;
        Vector3 newPosition = new Vector3(transform.position.x, newY, transform.position.z);
        
        float xOffset = Mathf.Sin((Time.time + randomOffset) * floatSpeed * 0.7f) * floatHeight * 0.3f;
        newPosition.x = startPosition.x + xOffset;
        
        // Because position is rebuilt from startPosition each frame, any outside move not added to
        // startPosition is undone on the next frame.
        transform.position = newPosition;
    }
    
    private void RotateAnimation()
    {
        // The steady spin is rotationSpeed degrees per second around z.
        transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
        
        // The z angle swings by ±5 degrees around the spin: each frame turns by the wobble's change.
        float wobble = Mathf.Sin((Time.time + randomOffset) * floatSpeed * 1.5f) * 5f;
        transform.Rotate(0f, 0f, wobble - lastWobble);
        lastWobble = wobble;
    }
    
    private void BobbleAnimation()
    {
        // Scale runs between 1 - bobbleAmount and 1 + bobbleAmount times startScale, which is 0.8
        // to 1.2 with the default 0.2.
        float scaleMultiplier = 1f + Mathf.Sin((Time.time + randomOffset) * bobbleFrequency) * bobbleAmount;
        transform.localScale = startScale * scaleMultiplier;
        
        if (spriteRenderer != null)
        {
            // Alpha pulses between 0.4 and 1.0, using a phase that differs from the scale pulse.
            float alpha = 0.7f + Mathf.Sin((Time.time + randomOffset * 2f) * 2f) * 0.3f;
            Color color = spriteRenderer.color;
            spriteRenderer.color = new Color(color.r, color.g, color.b, alpha);
        }
        
        if (pointLight != null)
        {
            // The light intensity pulses between 0.5 and 1.5.
            pointLight.intensity = 1f + Mathf.Sin((Time.time + randomOffset) * 3f) * 0.5f;
        }
    }
    
    private void CheckPlayerProximity()
    {
        // The frame that first finds the player only caches it and returns, so the distance check
        // begins on the next frame; with no Player-tagged object, the search repeats every frame.
        if (playerTransform == null)
        {
            // Ищем игрока по тегу "Player"
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerTransform = player.transform;
                
                // Используем VirusController
                playerVirusController = player.GetComponent<VirusController>();
            }
            return;
        }
        
        float distance = Vector3.Distance(transform.position, playerTransform.position);
        
        // Attraction switches on once and is never cleared, so the faster, flatter float applies
        // from then on and the pull continues at any distance.
        if (distance < attractionRadius && !isAttracted)
        {
            isAttracted = true;
            floatSpeed *= 1.5f;
            floatHeight *= 0.5f;
            
            if (sparkleParticles != null)
            {
                var emissionModule = sparkleParticles.emission;
                emissionModule.rateOverTime = 20f;
            }
        }
    }
    
    private void MoveTowardsPlayer()
    {
        if (playerTransform == null) return;
        
        Vector3 positionBefore = transform.position;
        Vector3 direction = (playerTransform.position - transform.position).normalized;
        transform.position += direction * attractionSpeed * Time.deltaTime;
        
        float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);
        // The multiplier runs from 1 at the radius edge toward 2 at the player, measured after the
        // first step: with radius 3 and distance 1.5 it is 1.5, and with attractionSpeed 5 the two
        // steps give 5 + 7.5 = 12.5 units per second.
        float speedMultiplier = Mathf.Clamp(1f + (attractionRadius - distanceToPlayer) / attractionRadius, 1f, 3f);
        transform.position += direction * attractionSpeed * speedMultiplier * Time.deltaTime;
        
        if (distanceToPlayer > 0.5f)
        {
            // The sideways wobble is perpendicular to the pull in the xy plane, at most 0.5 units
            // per second, and stops within 0.5 units of the player.
            Vector3 wobbleDirection = Vector3.Cross(direction, Vector3.forward).normalized;
            transform.position += wobbleDirection * Mathf.Sin(Time.time * 10f) * 0.5f * Time.deltaTime;
        }
        
        // FloatAnimation places the pickup around startPosition every frame, so the pull moves it too.
        startPosition += transform.position - positionBefore;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isCollected)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            CollectDNA(other.gameObject);
            // Healing uses the controller cached by the proximity search, not the object that
            // entered, and is skipped if that cache is still empty.
            playerVirusController?.Heal(1);
        }
    }
    
    private void CollectDNA(GameObject player)
    {
        // The flag is set first because the object lives 0.5 s more, and it blocks Update and
        // repeat triggers until then.
        isCollected = true;
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddDNA(dnaValue);
        }
        else
        {
            Debug.LogWarning("GameManager не найден! ДНК не добавлена.");
        }
        
        PlayCollectionEffects();
        
        Destroy(gameObject, 0.5f);
    }
    
    private void PlayCollectionEffects()
    {
        if (collectSound != null)
        {
            // PlayClipAtPoint plays on its own temporary source, so the sound continues after this
            // object is destroyed.
            AudioSource.PlayClipAtPoint(collectSound, transform.position, 0.7f);
        }
        
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }
        
        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = false;
        }
        
        if (glowParticles != null)
        {
            var emissionModule = glowParticles.emission;
            emissionModule.rateOverTime = 50f;
            // Unparenting keeps the particles alive past the pickup's destruction at 0.5 s, so the
            // boosted burst plays for 2 s.
            glowParticles.transform.parent = null;
            Destroy(glowParticles.gameObject, 2f);
        }
        
        if (sparkleParticles != null)
        {
            var emissionModule = sparkleParticles.emission;
            emissionModule.rateOverTime = 100f;
            sparkleParticles.transform.parent = null;
            Destroy(sparkleParticles.gameObject, 2f);
        }
        
        CreateExplosionEffect();
    }
    
    private void CreateExplosionEffect()
    {
        if (explosionPrefab != null)
        {
            GameObject explosion = Instantiate(explosionPrefab);
            explosion.transform.position = transform.position;
            // The explosion instance is removed after one second.
            Destroy(explosion, 1f);
        }
    }
    
    private void ShowCollectionEffect(Vector3 playerPosition)
    {
        GameObject textEffect = new GameObject("DNA_TextEffect");
        textEffect.transform.position = transform.position;
        
        Destroy(textEffect, 1f);
    }
    
    public void SetDNAValue(int value)
    {
        // Values below 1 are raised to 1.
        dnaValue = Mathf.Max(1, value);
    }
    
    private void OnDrawGizmosSelected()
    {
        // The editor gizmo shows attractionRadius while the object is selected.
        Gizmos.color = new Color(0, 1, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, attractionRadius);
    }
}
