/*
 * Debug hotkeys and an on-screen readout for testing the virus health system. Each frame, Update
 * polls six keys and sends each press to a helper. Heal, kill, phase restart and spawn point calls
 * go through the GameManager singleton. Full heal and damage go straight to a VirusController
 * found in the scene. OnGUI draws health, enemy count, phase, DNA and the key list, and the
 * component keeps no state beyond its two inspector flags.
 */
using UnityEngine;

/// <summary>
/// Скрипт для тестирования системы здоровья вируса
/// </summary>
public class HealthSystemTester : MonoBehaviour
{
    [Header("Настройки тестирования")]
    [SerializeField] private bool enableHotkeys = true;
    /// <summary>
    /// This flag gates both the log lines after each test action and the whole OnGUI overlay, so
    /// turning it off hides the readout entirely.
    /// </summary>
    [SerializeField] private bool showDebugInfo = true;
    
    private void Update()
    {
        // Only input is switched off here; the overlay in OnGUI still draws when hotkeys are
        // disabled.
        if (!enableHotkeys) return;
        
        // Нажатие H - излечить игрока на 25 единиц
        if (Input.GetKeyDown(KeyCode.H))
        {
            // Each key is tested separately with GetKeyDown, so several keys pressed in the same
            // frame all fire, in the order H, J, K, R, T, D.
            TestHealPlayer(25f);
        }
        
        // Нажатие J - полное излечение
        if (Input.GetKeyDown(KeyCode.J))
        {
            TestFullHeal();
        }
        
        // Нажатие K - убить игрока
        if (Input.GetKeyDown(KeyCode.K))
        {
            TestKillPlayer();
        }
        
        // Нажатие R - перезапустить текущую фазу
        if (Input.GetKeyDown(KeyCode.R))
        {
            TestForceRestartPhase();
        }
        
        // Нажатие T - установить спавн-поинт в текущей позиции
        if (Input.GetKeyDown(KeyCode.T))
        {
            TestSetSpawnPoint();
        }
        
        // Нажатие D - нанести урон игроку 10 единиц
        if (Input.GetKeyDown(KeyCode.D))
        {
            TestTakeDamage(10f);
        }
    }
    
    /// <summary>
    /// Тестирует лечение игрока на указанную величину
    /// </summary>
    private void TestHealPlayer(float amount)
    {
        // When the singleton is missing, the action is skipped and a warning is logged even if
        // showDebugInfo is off.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.HealPlayer(amount);
            if (showDebugInfo)
            {
                Debug.Log($"Тест: Игрок излечен на {amount} единиц");
            }
        }
        else
        {
            Debug.LogWarning("GameManager не найден!");
        }
    }
    
    /// <summary>
    /// Тестирует полное излечение игрока
    /// </summary>
    private void TestFullHeal()
    {
        // FindObjectOfType returns one active VirusController, so with several in the scene only
        // that one is healed.
        VirusController virus = FindObjectOfType<VirusController>();
        if (virus != null)
        {
            virus.FullHeal();
            if (showDebugInfo)
            {
                Debug.Log("Тест: Игрок полностью излечен");
            }
        }
        else
        {
            Debug.LogWarning("VirusController не найден!");
        }
    }
    
    /// <summary>
    /// Тестирует смерть игрока
    /// </summary>
    private void TestKillPlayer()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.KillPlayer();
            if (showDebugInfo)
            {
                Debug.Log("Тест: Игрок убит (вызван TakeDamage с полным здоровьем)");
            }
        }
        else
        {
            Debug.LogWarning("GameManager не найден!");
        }
    }
    
    /// <summary>
    /// Тестирует перезапуск текущей фазы
    /// </summary>
    private void TestForceRestartPhase()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ForceRestartPhase();
            if (showDebugInfo)
            {
                Debug.Log("Тест: Принудительный перезапуск фазы");
            }
        }
        else
        {
            Debug.LogWarning("GameManager не найден!");
        }
    }
    
    /// <summary>
    /// Тестирует установку спавн-поинта
    /// </summary>
    private void TestSetSpawnPoint()
    {
        if (GameManager.Instance != null)
        {
            // This uses the position of the GameObject holding this tester, not the player's, so
            // the tester must be placed where the spawn point is wanted.
            GameManager.Instance.SetPlayerSpawnPoint(transform.position);
            if (showDebugInfo)
            {
                Debug.Log($"Тест: Спавн-поинт установлен на позицию: {transform.position}");
            }
        }
        else
        {
            Debug.LogWarning("GameManager не найден!");
        }
    }
    
    /// <summary>
    /// Тестирует нанесение урона игроку
    /// </summary>
    private void TestTakeDamage(float damage)
    {
        // The damage path bypasses GameManager and goes directly to the controller's TakeDamage,
        // unlike the kill path, which goes through GameManager.
        VirusController virus = FindObjectOfType<VirusController>();
        if (virus != null)
        {
            virus.TakeDamage(damage);
            if (showDebugInfo)
            {
                Debug.Log($"Тест: Игрок получил {damage} урона");
            }
        }
        else
        {
            Debug.LogWarning("VirusController не найден!");
        }
    }
    
    /// <summary>
    /// Отображает информацию об текущем состоянии системы здоровья
    /// </summary>
    private void OnGUI()
    {
        // Both scene searches below repeat on every GUI event, which can mean more than once per
        // frame.
        if (!showDebugInfo) return;
        
        VirusController virus = FindObjectOfType<VirusController>();
        if (virus != null)
        {
            // Rows sit at fixed 20-pixel steps from the top left: 10, 30 and 50 for the virus, 70
            // for enemies, and 90 and 110 for phase and DNA. If no VirusController exists, its
            // rows are skipped and a gap is left above the enemy count.
            GUI.Label(new Rect(10, 10, 300, 20), $"Здоровье: {virus.CurrentHealth}/{virus.MaxHealth}");
            GUI.Label(new Rect(10, 30, 300, 20), $"Мертв: {virus.IsDead}");
            GUI.Label(new Rect(10, 50, 300, 20), $"Неуязвим: {virus.IsInvulnerable}");
        }
        
        // Показывать количество врагов на карте
        EnemyController[] enemies = FindObjectsOfType<EnemyController>();
        // The count includes only active EnemyController objects found by FindObjectsOfType at
        // draw time.
        GUI.Label(new Rect(10, 70, 300, 20), $"Врагов на карте: {enemies.Length}");
        
        // Показывать информацию о текущей фазе
        if (GameManager.Instance != null)
        {
            GUI.Label(new Rect(10, 90, 300, 20), $"Текущая фаза: {GameManager.Instance.CurrentPhase.phaseName}");
            GUI.Label(new Rect(10, 110, 300, 20), $"ДНК: {GameManager.Instance.CurrentDNA}");
        }
        
        // Информация о клавишах
        GUI.Label(new Rect(10, 140, 400, 100), "ТЕСТОВЫЕ КЛАВИШИ:\nH - лечение на 25\nJ - полное лечение\nK - убить игрока\nR - перезапуск фазы\nT - установить спавн-поинт\nD - получить урон 10");
    }
}
