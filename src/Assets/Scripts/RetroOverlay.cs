/*
 * Draws a CRT-style layer over the whole screen. At Start it builds a screen-space overlay canvas
 * with a stretched RawImage that shows a tiled scanline texture, and it attaches a glitch material
 * when a shader is assigned. Every Update re-tiles the texture to the current screen height and,
 * if the material exists, writes the five glitch settings into shader properties. The public
 * properties let other code change those settings at runtime, while tint and opacity are baked
 * into the texture once at Start. OnDestroy frees the texture and material created here.
 */
using UnityEngine;
using UnityEngine.UI;

public class RetroOverlay : MonoBehaviour
{
    [Header("Scanlines")]
    [Tooltip("Высота одной линии в пикселях")]
    [SerializeField] private int lineHeight = 2;

    [Tooltip("Прозрачность линий (0 = невидимы, 1 = чёрные)")]
    [Range(0f, 1f)]
    [SerializeField] private float opacity = 0.15f;

    [Tooltip("Цвет линий")]
    [SerializeField] private Color tint = Color.black;

    [Header("Glitch (как AnalogGlitch)")]
    [Tooltip("Шейдер UI/RetroOverlayGlitch — назначить в Inspector")]
    [SerializeField] private Shader glitchShader;

    [Tooltip("Дрожание строк по горизонтали")]
    [Range(0f, 1f)]
    [SerializeField] private float scanLineJitter;

    [Tooltip("Вертикальный скачок картинки")]
    [Range(0f, 1f)]
    [SerializeField] private float verticalJump;

    [Tooltip("Горизонтальная тряска")]
    [Range(0f, 1f)]
    [SerializeField] private float horizontalShake;

    [Tooltip("Смещение цветовых каналов")]
    [Range(0f, 1f)]
    [SerializeField] private float colorDrift;

    [Tooltip("Мерцание (случайное изменение прозрачности)")]
    [Range(0f, 1f)]
    [SerializeField] private float flicker;

    private Texture2D scanlineTexture;
    private RawImage overlay;
    private Canvas canvas;
    private Material glitchMaterial;
    private float verticalJumpTime;

    public float ScanLineJitter
    {
        get => scanLineJitter;
        set => scanLineJitter = value;
    }

    public float VerticalJump
    {
        get => verticalJump;
        set => verticalJump = value;
    }

    public float HorizontalShake
    {
        get => horizontalShake;
        set => horizontalShake = value;
    }

    public float ColorDrift
    {
        get => colorDrift;
        set => colorDrift = value;
    }

    public float Flicker
    {
        get => flicker;
        set => flicker = value;
    }

    private void Start()
    {
        CreateOverlay();
    }

    /// <summary>
    /// Создаёт Canvas и UI элемент со scanlines.
    /// </summary>
    private void CreateOverlay()
    {
        GameObject canvasObj = new GameObject("RetroOverlay_Canvas");
        canvasObj.transform.SetParent(transform);
        canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 999 draws this canvas above any overlay canvas with a lower order.
        canvas.sortingOrder = 999;

        GameObject imgObj = new GameObject("Scanlines");
        imgObj.transform.SetParent(canvasObj.transform, false);
        overlay = imgObj.AddComponent<RawImage>();

        RectTransform rt = overlay.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        // Turning off raycasts keeps the full-screen image from blocking clicks on the UI beneath
        // it.
        overlay.raycastTarget = false;

        if (glitchShader != null)
        {
            glitchMaterial = new Material(glitchShader);
            glitchMaterial.hideFlags = HideFlags.DontSave;
            overlay.material = glitchMaterial;
        }

        RegenerateTexture();
    }

    /// <summary>
    /// Генерирует 1px-широкую текстуру scanlines для RawImage.
    /// Чёрные линии с прозрачностью + прозрачные зазоры.
    /// </summary>
    private void RegenerateTexture()
    {
        // One tile is a line plus an equal gap. With lineHeight 2 the column is 4 pixels: rows 0–1
        // get the scanline colour and rows 2–3 are transparent.
        int pixelsPerTile = lineHeight * 2;
        scanlineTexture = new Texture2D(1, pixelsPerTile, TextureFormat.RGBA32, false);
        // Point filtering keeps the line edges hard, and Repeat wrapping is what lets the UV rect
        // tile the texture.
        scanlineTexture.filterMode = FilterMode.Point;
        scanlineTexture.wrapMode = TextureWrapMode.Repeat;

        Color transparent = new Color(tint.r, tint.g, tint.b, 0f);
        Color scanline = new Color(tint.r, tint.g, tint.b, opacity);

        for (int y = 0; y < pixelsPerTile; y++)
        {
            scanlineTexture.SetPixel(0, y, y < lineHeight ? scanline : transparent);
        }

        scanlineTexture.Apply();
        overlay.texture = scanlineTexture;

        // The UV height sets the tile count: 1080 / 4 gives 270 repeats, so each texel covers
        // about one screen pixel.
        overlay.uvRect = new Rect(0f, 0f, 1f, (float)Screen.height / pixelsPerTile);
    }

    private void Update()
    {
        if (overlay == null || scanlineTexture == null) return;

        float pixelsPerTile = lineHeight * 2f;
        overlay.uvRect = new Rect(0f, 0f, 1f, Screen.height / pixelsPerTile);

        if (glitchMaterial != null)
        {
            // Jump time advances at verticalJump × 11.3 per second and stops advancing when
            // verticalJump is 0.
            verticalJumpTime += Time.deltaTime * verticalJump * 11.3f;

            // A jitter of 0 gives threshold 1 and magnitude 0.002. A jitter of 0.5 gives 0.4 and
            // 0.002 + 0.125 × 0.05 = 0.00825. From about 0.834 upward the threshold is 0.
            float scanJitterThreshold = Mathf.Clamp01(1f - scanLineJitter * 1.2f);
            float scanJitterMagnitude = 0.002f + Mathf.Pow(scanLineJitter, 3f) * 0.05f;
            glitchMaterial.SetVector("_ScanLineJitter", new Vector2(scanJitterMagnitude, scanJitterThreshold));

            glitchMaterial.SetVector("_VerticalJump", new Vector2(verticalJump, verticalJumpTime));

            glitchMaterial.SetFloat("_HorizontalShake", horizontalShake * 0.2f);

            Vector2 colorDriftVec = new Vector2(colorDrift * 0.04f, Time.time * 606.11f);
            glitchMaterial.SetVector("_ColorDrift", colorDriftVec);

            glitchMaterial.SetFloat("_Flicker", flicker);
        }
    }

    private void OnDestroy()
    {
        // The texture and material were created in code, so they are destroyed here explicitly;
        // the canvas objects are children and go with this object.
        if (scanlineTexture != null) Destroy(scanlineTexture);
        if (glitchMaterial != null) Destroy(glitchMaterial);
    }
}
