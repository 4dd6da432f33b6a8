/*
 * Gives a character a soft oval shadow. At Start it creates a child SpriteRenderer placed yOffset
 * below the pivot, scaled to size, tinted by shadowColor and drawn at sortingOrder. Without an
 * Inspector sprite it uses a 32×32 radial-fade texture built in code. Each LateUpdate resets the
 * child's world rotation, so the shadow stays unrotated when the parent turns.
 */
using UnityEngine;

/// <summary>
/// Круглая тень под ногами — дочерний объект с SpriteRenderer.
/// Работает в 2D и 3D сценах. Если спрайт не задан — генерирует круг из кода.
/// </summary>
public class BlobShadow : MonoBehaviour
{
    [Header("Shadow Settings")]
    [Tooltip("Спрайт тени (если пусто — генерируется круг)")]
    [SerializeField] private Sprite shadowSprite;
    [Tooltip("Цвет тени")]
    [SerializeField] private Color shadowColor = new Color(0, 0, 0, 0.6f);
    [Tooltip("Размер тени")]
    [SerializeField] private Vector2 size = new Vector2(1.2f, 0.4f);
    [Tooltip("Смещение тени по Y от pivot персонажа (обычно отрицательное — под ногами)")]
    [SerializeField] private float yOffset = -0.5f;
    [Tooltip("Sorting Order (выше фона, ниже персонажей)")]
    [SerializeField] private int sortingOrder = 1;

    private SpriteRenderer shadowRenderer;

    private void Start()
    {
        CreateShadow();
    }

    private void CreateShadow()
    {
        // Создаём дочерний объект для тени
        GameObject shadowObj = new GameObject("BlobShadow");
        shadowObj.transform.SetParent(transform, false);
        shadowObj.transform.localPosition = new Vector3(0, yOffset, 0);
        shadowObj.transform.localRotation = Quaternion.identity;
        // The generated sprite is one world unit across, so scale is the shadow's size in units:
        // the default 1.2 by 0.4 gives a flat ellipse.
        shadowObj.transform.localScale = new Vector3(size.x, size.y, 1f);

        // SpriteRenderer
        shadowRenderer = shadowObj.AddComponent<SpriteRenderer>();
        shadowRenderer.sprite = shadowSprite != null ? shadowSprite : CreateCircleSprite();
        shadowRenderer.color = shadowColor;
        shadowRenderer.sortingOrder = sortingOrder;
    }

    /// Генерирует круглый спрайт программно
    private Sprite CreateCircleSprite()
    {
        int resolution = 32;
        Texture2D tex = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;

        float centerX = resolution / 2f;
        float centerY = resolution / 2f;
        float radius = resolution / 2f;

        for (int y = 0; y < resolution; y++)
        {
            for (int x = 0; x < resolution; x++)
            {
                float dx = x - centerX + 0.5f;
                float dy = y - centerY + 0.5f;
                float dist = Mathf.Sqrt(dx * dx + dy * dy) / radius;
                
                // Мягкие края
                float alpha = Mathf.Clamp01(1f - dist * dist);
                tex.SetPixel(x, y, new Color(1, 1, 1, alpha));
            }
        }

        tex.Apply();
        // Pixels-per-unit equals the resolution, which makes the sprite 1×1 world units with a
        // centred pivot; the white pixels take their colour from the renderer's tint.
        return Sprite.Create(tex, new Rect(0, 0, resolution, resolution), new Vector2(0.5f, 0.5f), resolution);
    }

    private void LateUpdate()
    {
        if (shadowRenderer != null)
        {
            shadowRenderer.transform.rotation = Quaternion.identity;
        }
    }
}
