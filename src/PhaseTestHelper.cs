/*
 * Test harness that feeds the game state held by GameManager.Instance and shows it on screen.
 * Start wires the two buttons. Each frame, Update adds 10 DNA at a fixed interval when auto add is
 * on and rewrites the info text. Every call checks that the instance exists, so the script does
 * nothing if the manager is absent.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PhaseTestHelper : MonoBehaviour
{
    [Header("UI элементы для тестирования")]
    [SerializeField] private Button nextPhaseButton;
    [SerializeField] private Button killAllEnemiesButton;
    [SerializeField] private TMP_Text phaseInfoText;
    
    [Header("Настройки")]
    [SerializeField] private bool autoAddDNA = true;
    [SerializeField] private float dnaAddInterval = 1f;
    
    private float timer;

    void Start()
    {
        // Привязываем кнопки к методам
        if (nextPhaseButton != null)
        {
            nextPhaseButton.onClick.AddListener(ForceNextPhase);
        }
        
        if (killAllEnemiesButton != null)
        {
            killAllEnemiesButton.onClick.AddListener(KillAllEnemies);
        }
        
        // Инициализируем текст
        UpdatePhaseInfo();
    }
    
    void Update()
    {
        if (autoAddDNA)
        {
            timer += Time.deltaTime;
            if (timer >= dnaAddInterval)
            {
                // Resetting to zero drops the overshoot: with an interval of 1 and frames of 0.3,
                // the timer reaches 1.2 and the extra 0.2 is lost.
                timer = 0f;
                AddDNATest();
            }
        }
        
        UpdatePhaseInfo();
    }
    
    void AddDNATest()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddDNA(10);
        }
    }
    
    void ForceNextPhase()
    {
        if (GameManager.Instance != null && !GameManager.Instance.IsInFinalPhase)
        {
            // Вычисляем, сколько ДНК нужно добавить, чтобы перейти на следующую фазу
            int dnaNeeded = GameManager.Instance.TotalDNARequired - GameManager.Instance.CurrentDNA;
            // With 100 required and 70 held, 30 is added. Nothing is added at or above the
            // requirement.
            if (dnaNeeded > 0)
            {
                GameManager.Instance.AddDNA(dnaNeeded);
            }
        }
    }
    
    void KillAllEnemies()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ClearAllEnemies();
        }
    }
    
    void UpdatePhaseInfo()
    {
        if (phaseInfoText != null && GameManager.Instance != null)
        {
            PhaseData currentPhase = GameManager.Instance.CurrentPhase;
            
            string info = $@"
Фаза: {currentPhase.phaseName}
ID: {currentPhase.phaseID}
Текущая ДНК: {GameManager.Instance.CurrentDNA}
Требуется ДНК: {GameManager.Instance.TotalDNARequired}
Акцентный цвет: {ColorToHex(currentPhase.accentColor)}
Прогресс: {Mathf.Round(GameManager.Instance.GetProgressPercentage() * 100)}%
";
            
            phaseInfoText.text = info;
        }
    }
    
    string ColorToHex(Color color)
    {
        // The cast turns 0–1 channels into 0–255 bytes, and X2 writes two uppercase hex digits.
        // Red (1,0,0) gives #FF0000, and alpha is not written.
        Color32 color32 = (Color32)color;
        return $"#{color32.r:X2}{color32.g:X2}{color32.b:X2}";
    }
}
