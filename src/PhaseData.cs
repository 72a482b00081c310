/*
 * Holds the inspector-edited settings of one evolution phase as an asset created from the
 * BIOMUTATOR menu: name, description and ID, DNA thresholds, character look and stat multipliers,
 * world colors and camera size, transition effects, UI colors, unlock flags, music and sprites. It
 * contains no logic.
 */
using UnityEngine;

/// <summary>
/// ScriptableObject для хранения данных о фазе эволюции
/// </summary>
[CreateAssetMenu(fileName = "NewPhase", menuName = "BIOMUTATOR/Phase Data")]
public class PhaseData : ScriptableObject
{
    [Header("Основные настройки")]
    public string phaseName = "Клеточная фаза";
    public string phaseDescription = "Начни как микроскопический вирус";
    public int phaseID;

    [Header("Требования")]
    public int dnaRequired = 100;
    public Material characterMaterial;
    public int dnaForNextPhase = 200;

    [Header("Визуальные изменения")]
    public Sprite characterSprite;

    [Header("Изменения персонажа")]
    public float sizeMultiplier = 1f;
    public Color characterColor = Color.white;

    [Header("Способности фазы")]
    public float moveSpeedMultiplier = 1f;
    public float attackDamageMultiplier = 1f;
    public float attackSpeedMultiplier = 1f;

    [Header("Настройки мира")]
    public Color ambientLightColor = Color.white;
    public float cameraSize = 5f;
    public Color backgroundColor = Color.white;

    public ParticleSystem phaseTransitionParticles;
    public AudioClip transitionSound;

    [Header("Индикаторы UI")]
    public Color phaseColor = Color.green;
    public Color accentColor = Color.white;

    // Новые поля для боевой системы
    public bool unlockDoubleAttack = false;
    public bool unlockDash = false;

    public AudioClip backgroundMusic;

    public Sprite backgroundSprite; // Фоновое изображение для этой фазы
    
    public Sprite phaseIcon;  // Одна иконка для всех состояний
}
