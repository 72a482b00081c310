using UnityEngine;
using TMPro;

/// <summary>
/// When debugText is left unassigned, Start falls back to the TMP_Text on this object, which this
/// attribute guarantees exists.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class PhaseTester : MonoBehaviour
{
    [Header("Настройки тестирования")]
    [SerializeField] private bool showDebugInfo = true;
    [SerializeField] private TMP_Text debugText;
    [SerializeField] private float updateInterval = 1f;
    
    private float timer;
    
    void Start()
    {
        // Получаем TMP_Text компонент
        if (debugText == null)
        {
            debugText = GetComponent<TMP_Text>();
        }
    }
    
    void Update()
    {
        // With debug info off, the timer stops advancing, so turning it back on resumes from the
        // stored time.
        if (!showDebugInfo) return;
        
        timer += Time.deltaTime;
        // The timer resets to zero rather than subtracting the interval, so each refresh happens
        // at least updateInterval after the previous one and the leftover time is dropped.
        if (timer >= updateInterval)
        {
            UpdateDebugInfo();
            timer = 0;
        }
        
    }
    
    /// <summary>
    /// ## Описание
    /// Обновление отладочной информации о текущей фазе и системных компонентах.
    /// ## Логика работы
    /// 1. Проверка наличия компонента debugText. Если компонент не назначен, метод завершает выполнение.
    /// 2. Проверка наличия GameManager.Instance. Если менеджер не инициализирован, метод завершает выполнение.
    /// 3. Получение данных о текущей фазе из GameManager.
    /// 4. Формирование строки с отладочной информацией, включая:
    ///    - Название, ID и прогресс ДНК для текущей фазы
    ///    - Информация о фоновых элементах и музыкальном сопровождении
    ///    - Состояние аудио системы (активна/не активна)
    ///    - Статус и текущие параметры фоновой системы
    /// 5. Обновление текста в компоненте debugText.
    /// ## Связанные компоненты
    /// - GameManager - для получения данных о текущей фазе
    /// - PhaseData - структура данных для хранения информации о фазе
    /// - AudioController - система управления звуком
    /// - BackgroundController - система управления фоном
    /// ## Особые случаи
    /// - Если debugText равен null, метод завершает выполнение
    /// - Если GameManager.Instance равен null, метод завершает выполнение
    /// - Если BackgroundController.Instance равен null, отображает "Не найден"
    /// - Если AudioController.Instance равен null, отображает "Не найден"
    /// </summary>
    void UpdateDebugInfo()
    {
        // Both checks run before any text is built, so the panel keeps its last text rather than
        // showing partial data while the manager is missing.
        if (debugText == null || GameManager.Instance == null) return;
        
        PhaseData currentPhase = GameManager.Instance.CurrentPhase;
        
        string info = $@"
=== ТЕСТИРОВАНИЕ ФАЗ ===
Текущая фаза: {currentPhase.phaseName}
ID: {currentPhase.phaseID}
ДНК: {GameManager.Instance.CurrentDNA}/{currentPhase.dnaForNextPhase}
Прогресс: {Mathf.Round(GameManager.Instance.GetProgressPercentage() * 100)}%

=== ФОН ===
Спрайт: {(currentPhase.backgroundSprite != null ? "Есть" : "Нет")}
Цвет: {currentPhase.backgroundColor}

=== МУЗЫКА ===
Клип: {(currentPhase.backgroundMusic != null ? "Есть" : "Нет")}

=== АУДИО СИСТЕМА ===
AudioController: {(AudioController.Instance != null ? "Активен" : "Не найден")}
Текущая музыка: {(AudioController.Instance != null ? 
                  (AudioController.Instance.GetCurrentMusic != null ? 
                      AudioController.Instance.GetCurrentMusic.name : "Нет") : "N/A")}

=== ФОН СИСТЕМА ===
BackgroundController: {(BackgroundController.Instance != null ? "Активен" : "Не найден")}
Текущий спрайт: {(BackgroundController.Instance != null ?
                   (BackgroundController.Instance.GetCurrentBackgroundSprite != null ?
                       BackgroundController.Instance.GetCurrentBackgroundSprite.name : "Нет") : "N/A")}
Текущий цвет: {(BackgroundController.Instance != null ?
                BackgroundController.Instance.GetCurrentBackgroundColor.ToString() : "N/A")}
";
        
        debugText.text = info;
    }
    
    public void TestNextPhase()
    {
        if (GameManager.Instance != null)
        {
            // Clamped to the last index, so pressing this on the final phase re-applies that phase
            // instead of stepping past the end of AllPhases.
            GameManager.Instance.SetPhase(Mathf.Min(GameManager.Instance.CurrentPhaseIndex + 1, GameManager.Instance.AllPhases.Count - 1));
        }
    }
    
    public void TestPreviousPhase()
    {
        if (GameManager.Instance != null)
        {
            // Clamped at zero, so on the first phase this re-applies phase 0.
            GameManager.Instance.SetPhase(Mathf.Max(GameManager.Instance.CurrentPhaseIndex - 1, 0));
        }
    }
    
    /// <summary>
    /// With the default, a button wired with no argument adds 50 DNA.
    /// </summary>
    public void TestAddDNA(int amount = 50)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddDNA(amount);
        }
    }
    
    public void TestClearBackground()
    {
        if (BackgroundController.Instance != null)
        {
            BackgroundController.Instance.ClearBackground();
        }
    }
    
    public void TestSetCustomBackground()
    {
        if (BackgroundController.Instance != null)
        {
            // Устанавливаем произвольный цвет для тестирования
            BackgroundController.Instance.SetBackgroundColor(Color.blue);
            
            // The color is set before the sprite is cleared, so the check shows a plain blue
            // background with no sprite.
            BackgroundController.Instance.SetBackgroundSprite(null); // Сброс спрайта
        }
    }
}
