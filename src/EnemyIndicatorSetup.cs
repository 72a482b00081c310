using UnityEngine;
using TMPro;

/// <summary>
/// Builds the indicator arrow and its distance label from code, either on Start or from the
/// component context menu.
/// </summary>
public class EnemyIndicatorSetup : MonoBehaviour
{
    [Header("Настройки для быстрого создания")]
    [SerializeField] private bool createPrefabOnStart = false;
    [SerializeField] private string prefabPath = "Assets/Prefabs/EnemyIndicator.prefab";

    private void Start()
    {
        if (createPrefabOnStart)
        {
            // Runs at runtime too, so the object is created in the scene each time the flag is set
            // and play starts.
            CreateIndicatorPrefab();
        }
    }

    [ContextMenu("Создать префаб индикатора")]
    public void CreateIndicatorPrefab()
    {
        // Создаем корневой объект
        GameObject indicatorRoot = new GameObject("EnemyIndicator");

        // Добавляем спрайт-рендерер для стрелки
        // The arrow is a child, since the indicator script hides and shows it and has to keep
        // running on the root.
        GameObject arrow = new GameObject("Arrow");
        arrow.transform.SetParent(indicatorRoot.transform);
        SpriteRenderer spriteRenderer = arrow.AddComponent<SpriteRenderer>();

        // Создаем простую стрелку программно
        spriteRenderer.sprite = CreateArrowSprite();
        spriteRenderer.color = Color.red;
        spriteRenderer.sortingOrder = 100;

        // Добавляем скрипт индикатора
        EnemyIndicator script = indicatorRoot.AddComponent<EnemyIndicator>();

        // Настраиваем размер
        indicatorRoot.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        // Создаем текстовый лейбл
        GameObject textObj = new GameObject("DistanceText");
        textObj.transform.SetParent(indicatorRoot.transform);
        // Local offsets and scales are relative to the root's 0.5 scale, so the label's 0.3 scale
        // gives 0.15 in world terms.
        textObj.transform.localPosition = Vector3.zero;

        // Добавляем TextMeshPro
        TextMeshPro textMesh = textObj.AddComponent<TextMeshPro>();
        textMesh.text = "0м";
        textMesh.fontSize = 4;
        textMesh.color = Color.white;
        textMesh.alignment = TextAlignmentOptions.Center;
        textMesh.fontStyle = FontStyles.Bold;
        textObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        script.SetIndicatorParts(arrow, textMesh);

        // Only a scene object is made here; prefabPath is not used by this method.
        Debug.Log("Префаб индикатора создан! Теперь нужно сохранить его как префаб.");
    }

    private Sprite CreateArrowSprite()
    {
        // Создаем текстуру стрелки программно
        int width = 64;
        int height = 64;

        // Pixel writes need a readable texture, which a texture built this way is; the result is
        // not saved to disk.
        Texture2D texture = new Texture2D(width, height);
        Color[] pixels = new Color[width * height];

        // Заполняем фон прозрачным
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = Color.clear;
        }

        // Рисуем стрелку вверх
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Простая стрелка-треугольник
                float centerX = x - width / 2f;

                bool isArrow = false;

                // Верхняя часть стрелки
                if (y >= 0 && y < height / 3)
                {
                    // y counts rows down from the top of the texture (see the pixel index below), so
                    // the point is at the top edge and the head widens to about 17 pixels each side
                    // at y = 21.
                    float arrowWidth = y * 0.8f;
                    if (Mathf.Abs(centerX) <= arrowWidth)
                    {
                        isArrow = true;
                    }
                }
                // Нижняя часть стрелки (ствол)
                else if (y >= height / 3 && y < height * 0.7f)
                {
                    // Constant half-width of about 10.7 pixels from y = 21 down to y = 44.
                    float trunkWidth = (height / 3f) * 0.5f;
                    if (Mathf.Abs(centerX) <= trunkWidth)
                    {
                        isArrow = true;
                    }
                }
                // Основание
                else if (y >= height * 0.7f)
                {
                    // Thin bottom section with half-width about 5.3 pixels from y = 45 to the edge.
                    float baseWidth = (height / 3f) * 0.25f;
                    if (Mathf.Abs(centerX) <= baseWidth)
                    {
                        isArrow = true;
                    }
                }

                if (isArrow)
                {
                    // Row 0 of the pixels is the bottom of the texture, so y is counted from the top.
                    pixels[(height - 1 - y) * width + x] = Color.white;
                }
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();

        // 64 pixels per unit makes the 64x64 texture exactly one world unit before the 0.5 root
        // scale; the pivot is centred.
        return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 64);
    }

    [ContextMenu("Создать тестовый индикатор на сцене")]
    public void CreateTestIndicator()
    {
        GameObject indicator = new GameObject("Test_EnemyIndicator");
        indicator.transform.position = Vector3.zero;

        GameObject arrow = new GameObject("Arrow");
        arrow.transform.SetParent(indicator.transform);
        SpriteRenderer spriteRenderer = arrow.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = CreateArrowSprite();
        spriteRenderer.color = Color.red;
        spriteRenderer.sortingOrder = 100;

        EnemyIndicator script = indicator.AddComponent<EnemyIndicator>();
        indicator.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        // Текст
        GameObject textObj = new GameObject("DistanceText");
        textObj.transform.SetParent(indicator.transform);
        // Unlike the prefab version, the label starts 1.5 units above the arrow, matching
        // EnemyIndicator's default text offset.
        textObj.transform.localPosition = new Vector3(0, 1.5f, 0);

        TextMeshPro textMesh = textObj.AddComponent<TextMeshPro>();
        textMesh.text = "0м";
        textMesh.fontSize = 4;
        textMesh.color = Color.white;
        textMesh.alignment = TextAlignmentOptions.Center;
        textMesh.fontStyle = FontStyles.Bold;
        textObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

        // Настройка
        script.SetIndicatorParts(arrow, textMesh);
        script.SetMinEnemiesThreshold(3);

        Debug.Log("Тестовый индикатор создан! Перетащите его в GameManager или на сцену.");
    }
}
