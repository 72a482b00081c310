/*
 * Spawns enemies in timed waves and pays DNA through GameManager when a wave ends. OnEnable starts
 * StartSpawning, which after startDelay runs each wave through StartWave in turn and, when
 * looping, wraps to the first wave and scales every wave up. StartWave spawns one enemy per
 * interval, pausing while maxEnemies are alive, then waits until activeEnemies is empty; that list
 * is shared by all waves and OnEnemyDeath, and destroyed objects are pruned because Unity makes
 * them compare equal to null. OnDisable stops all coroutines but keeps currentWaveIndex.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawner : MonoBehaviour
{
    /// <summary>
    /// IncreaseDifficulty changes enemyCount and spawnInterval on these same objects, so each loop
    /// builds on the last one.
    /// </summary>
    [System.Serializable]
    public class SpawnWave
    {
        public GameObject[] enemyPrefabs;
        public string waveName = "Волна 1";
        public int enemyCount = 5;
        public float spawnInterval = 2.5f;
        public float waveDelay = 5f;
        /// <summary>
        /// Paid once the wave's spawning is done and activeEnemies has emptied.
        /// </summary>
        public int dnaReward = 10;
    }

    [Header("Волны врагов")]
    [SerializeField] private SpawnWave[] waves;
    [SerializeField] private bool loopWaves = true;

    [Header("Зона спавна")]
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private float spawnRadius = 2f;
    [SerializeField] private bool spawnAroundPlayer = false;
    [SerializeField] private float minDistanceFromPlayer = 8f;
    [SerializeField] private float maxDistanceFromPlayer = 20f;

    [Header("Настройки")]
    [SerializeField] private bool autoStart = true;
    [SerializeField] private float startDelay = 8f;
    /// <summary>
    /// Caps the live objects in activeEnemies, which includes enemies left over from earlier waves,
    /// not only the current one.
    /// </summary>
    [SerializeField] private int maxEnemies = 12;

    private Transform player;
    private List<GameObject> activeEnemies = new List<GameObject>();
    /// <summary>
    /// Not reset on disable or when a non-looping run ends; a wave cut short by StopSpawning is not
    /// counted, so it runs again from its first enemy after re-enabling.
    /// </summary>
    private int currentWaveIndex = 0;
    /// <summary>
    /// Set before the first yield of either coroutine, so it turns away a second start from
    /// OnEnable or StartNextWave at once.
    /// </summary>
    private bool isSpawning = false;
    /// <summary>
    /// Counts over the spawner's whole life and drives the bonus in OnEnemyDeath.
    /// </summary>
    private int totalEnemiesKilled = 0;
    private List<GameObject> spawnEffects = new List<GameObject>();

    private void Awake()
    {
        var playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
    }

    private void Start()
    {
        // Инициализация списка, если нужно
        if (activeEnemies == null)
        {
            activeEnemies = new List<GameObject>();
        }
    }

    private void OnEnable()
    {
        // Очищаем список при активации
        CleanupEnemyList();

        // Автозапуск при активации, если включен
        if (autoStart && !isSpawning)
        {
            StartCoroutine(StartSpawning());
        }
    }

    private void OnDisable()
    {
        StopSpawning();

        // Очищаем список при деактивации
        CleanupEnemyList();
    }

    private IEnumerator StartSpawning()
    {
        isSpawning = true;
        yield return new WaitForSeconds(startDelay);

        // With loopWaves false this ends after the last wave; with it true it runs until the
        // coroutines are stopped.
        while (loopWaves || currentWaveIndex < waves.Length)
        {
            if (currentWaveIndex >= waves.Length)
            {
                currentWaveIndex = 0;

                // Увеличиваем сложность при цикле
                IncreaseDifficulty();
            }

            yield return StartCoroutine(StartWave(waves[currentWaveIndex]));
            currentWaveIndex++;
        }

        isSpawning = false;
    }

    private void IncreaseDifficulty()
    {
        foreach (var wave in waves)
        {
            // Growth by 1.2 with rounding goes 5 → 6 → 7 → 8, while a count of 1 stays 1 because
            // 1.2 rounds to 1.
            wave.enemyCount = Mathf.RoundToInt(wave.enemyCount * 1.2f);
            // The interval shrinks by a tenth per loop, 2.5 → 2.25 → 2.025, and never below 0.3 s.
            wave.spawnInterval = Mathf.Max(0.3f, wave.spawnInterval * 0.9f);
        }
    }

    private IEnumerator StartWave(SpawnWave wave)
    {
        yield return new WaitForSeconds(wave.waveDelay);

        for (int i = 0; i < wave.enemyCount; i++)
        {
            // Удаляем null-элементы
            activeEnemies.RemoveAll(item => item == null);

            // Проверяем лимит врагов перед спавном
            if (activeEnemies.Count >= maxEnemies)
            {
                // With the cap of 12, the 13th spawn waits until one tracked enemy is destroyed or
                // reported dead.
                yield return new WaitUntil(() =>
                {
                    activeEnemies.RemoveAll(item => item == null);
                    return activeEnemies.Count < maxEnemies;
                });
            }

            SpawnEnemy(wave);
            yield return new WaitForSeconds(wave.spawnInterval);
        }

        // Ждем, пока все враги волны не будут убиты
        yield return new WaitUntil(() =>
        {
            // Waits on every tracked enemy, not only this wave's, before the reward is paid.
            activeEnemies.RemoveAll(item => item == null);
            return activeEnemies.Count == 0;
        });

        // Волна завершена
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddDNA(wave.dnaReward);
        }
    }

    private void SpawnEnemy(SpawnWave wave)
    {
        if (wave.enemyPrefabs.Length == 0) return;

        // Проверяем существование игрока перед спавном
        if (player == null)
        {
            // Searched again because the player may appear after Awake; if it is still missing,
            // the enemy is initialized with a null player.
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        // The int overload of Random.Range excludes the upper bound, so every prefab index can
        // come up and none past the end.
        GameObject prefab = wave.enemyPrefabs[Random.Range(0, wave.enemyPrefabs.Length)];
        Vector3 spawnPosition = GetSpawnPosition();

        GameObject enemyObj = Instantiate(prefab, spawnPosition, Quaternion.identity);
        EnemyController enemy = enemyObj.GetComponent<EnemyController>();

        if (enemy != null)
        {
            enemy.Initialize(spawnPosition, player);
            // Death events remove the enemy from the list before its object is destroyed, which
            // lets the waits in StartWave move on sooner.
            enemy.OnEnemyDeath += OnEnemyDeath;
        }

        // Added even without an EnemyController; such objects leave the list only once destroyed.
        activeEnemies.Add(enemyObj);

        // Эффект спавна
        StartCoroutine(SpawnEffect(spawnPosition));
    }

    private Vector3 GetSpawnPosition()
    {
        if (spawnAroundPlayer && player != null)
        {
            // Спавн вокруг игрока в случайном направлении
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            // Angle and distance are each uniform, so spawns fall in a ring between the two radii,
            // 8 to 20 units by default.
            float distance = Random.Range(minDistanceFromPlayer, maxDistanceFromPlayer);

            Vector3 offset = new Vector3(
                Mathf.Cos(angle),
                Mathf.Sin(angle),
                0
            ) * distance;

            return player.position + offset;
        }
        else if (spawnPoints.Length > 0)
        {
            Transform point = spawnPoints[Random.Range(0, spawnPoints.Length)];
            // insideUnitCircle lies in XY, so the offset has z 0 and spawns land within
            // spawnRadius of the point in that plane.
            Vector3 offset = Random.insideUnitCircle * spawnRadius;
            return point.position + offset;
        }
        else
        {
            Vector3 offset = Random.insideUnitCircle * spawnRadius;
            // Used when no spawn points are set and spawning around the player is off or the
            // player is missing.
            return transform.position + offset;
        }
    }

    private IEnumerator SpawnEffect(Vector3 position)
    {
        GameObject effect = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        effect.transform.position = position;
        effect.transform.localScale = Vector3.one * 0.5f;

        // Removed so the flash sphere has no collider in the scene.
        Collider collider = effect.GetComponent<Collider>();
        if (collider != null)
        {
            Destroy(collider);
        }

        Renderer renderer = effect.GetComponent<Renderer>();
        // A new material per effect, destroyed with the effect at the end; its alpha fades from 1
        // to 0 over 0.5 s while scale grows from 0.5 to 2.
        Material mat = new Material(Shader.Find("Sprites/Default"));
        mat.color = new Color(1, 0, 0, 1);
        renderer.material = mat;

        spawnEffects.Add(effect);

        float duration = 0.5f;
        float timer = 0f;

        while (timer < duration && effect != null)
        {
            timer += Time.deltaTime;
            // At timer 0.25 the sphere is 1.25 wide and half transparent; Lerp clamps, so the last
            // frame ends at scale 2 and alpha 0.
            effect.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 2f, timer / duration);

            Color color = renderer.material.color;
            color.a = Mathf.Lerp(1f, 0f, timer / duration);
            renderer.material.color = color;

            yield return null;
        }

        // Guards against the sphere having been destroyed elsewhere while the loop ran.
        if (effect != null)
        {
            spawnEffects.Remove(effect);
            Destroy(effect);
        }
        Destroy(mat);
    }

    private void OnEnemyDeath(EnemyController enemy)
    {
        // Добавляем проверку на null
        if (enemy == null) return;

        // Counted for every reported death, whether or not the enemy was still in the list.
        totalEnemiesKilled++;

        // Удаляем из списка активных врагов, если объект все еще существует
        if (activeEnemies.Contains(enemy.gameObject))
        {
            activeEnemies.Remove(enemy.gameObject);
        }

        // Каждые 10 убитых врагов даем бонус
        if (GameManager.Instance != null && totalEnemiesKilled % 10 == 0)
        {
            // The bonus of 5 lands on the 10th, 20th, 30th kill and so on.
            GameManager.Instance.AddDNA(5);
        }
    }

    private void CleanupEnemyList()
    {
        // Безопасная очистка списка врагов
        if (activeEnemies != null)
        {
            activeEnemies.RemoveAll(item => item == null);
        }
        else
        {
            activeEnemies = new List<GameObject>();
        }
    }

    public void StartNextWave()
    {
        // Turned away while the automatic loop runs, since it holds isSpawning, and once the index
        // has passed the last wave.
        if (!isSpawning && currentWaveIndex < waves.Length)
        {
            // Runs one wave outside the main loop; isSpawning turns further calls away until it
            // ends, and the next call runs the next wave.
            StartCoroutine(RunNextWave());
        }
    }

    private IEnumerator RunNextWave()
    {
        isSpawning = true;
        // Unlike the main loop, this never wraps the index or raises difficulty.
        yield return StartCoroutine(StartWave(waves[currentWaveIndex]));
        currentWaveIndex++;
        isSpawning = false;
    }

    public void StopSpawning()
    {
        // Stops the wave loop and every flash mid-fade; spawned enemies stay in the scene and in
        // activeEnemies.
        StopAllCoroutines();
        isSpawning = false;

        // Безопасная очистка эффектов
        for (int i = spawnEffects.Count - 1; i >= 0; i--)
        {
            if (spawnEffects[i] != null)
            {
                // The stopped flash coroutines never reached their own cleanup, so their materials
                // and spheres are destroyed here.
                Destroy(spawnEffects[i].GetComponent<Renderer>().material);
                Destroy(spawnEffects[i]);
            }
        }
        spawnEffects.Clear();
    }
}
