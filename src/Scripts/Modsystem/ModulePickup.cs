/*
 * Turns a scene object into a collectible module. Start finds the PlayerBody, caches its
 * inventory, its visual and the sprite's base color, then builds a hidden "F" text prompt as a
 * child. Each frame, Update measures the player's horizontal distance and, while the player is in
 * range, shows the prompt and pulses the sprite tint. Pressing F adds the module to the inventory,
 * and right mouse equips it on the body; either way the pickup is destroyed. wasInRange carries
 * the previous frame's result so entering and leaving are each seen once, and SetModuleData can
 * swap the module and its sprite icon.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Подбор модуля — pickup предмет с логикой выбора при нажатии 'F'
/// Игрок подходит, появляется подсказка и подсветка
/// 
/// Setup:
/// 1. Добавь этот компонент на pickup-объект (со ссылкой на ModuleData)
/// 2. На сцене должен быть PlayerBody
/// 3. При нажатии 'F' — модуль в инвентарь, при 'ПКМ' — сразу экипируется
/// </summary>
public class ModulePickup : MonoBehaviour
{
    [SerializeField] private float pickupRadius = 2f;

    [Header("Highlight")]
    [Tooltip("Цвет подсветки при приближении игрока")]
    [SerializeField] private Color highlightColor = new Color(1f, 1f, 0.5f, 1f);
    [Tooltip("Скорость пульсации подсветки")]
    [SerializeField] private float pulseSpeed = 3f;

    [Header("Prompt")]
    [Tooltip("Смещение подсказки 'F' над объектом")]
    [SerializeField] private Vector3 promptOffset = new Vector3(0, 1.2f, 0);
    [Tooltip("Размер текста подсказки")]
    [SerializeField] private float promptFontSize = 0.3f;

    [SerializeField] private ModuleData moduleData;

    private Transform playerTransform;
    private PlayerBody playerBody;
    private ModuleInventory inventory;
    private PlayerVisual playerVisual;
    /// <summary>
    /// True while the player's horizontal distance is within pickupRadius, recomputed every Update.
    /// </summary>
    private bool playerInRange;
    /// <summary>
    /// Last frame's playerInRange, compared with the new value to detect the single frame of
    /// entering or leaving.
    /// </summary>
    private bool wasInRange;

    // ─── Highlight ───
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Sprite color captured in Start; it is restored when the player leaves and is the low end of
    /// the pulse.
    /// </summary>
    private Color originalColor;
    private GameObject promptGo;

    void Awake()
    {
    }

    void Start()
    {
        // Находим игрока через PlayerBody (а не по тегу)
        PlayerBody pb = FindFirstObjectByType<PlayerBody>();
        if (pb == null)
        {
            GameLogger.Module($"[ModulePickup] WARN: PlayerBody не найден на сцене! Pickup {gameObject.name} не будет работать.");
            // Returning here leaves playerTransform null, so Update exits at once and the pickup
            // never shows a prompt, highlights or can be taken.
            return;
        }

        playerTransform = pb.transform;
        playerBody = pb;
        inventory = pb.GetComponent<ModuleInventory>();
        playerVisual = pb.GetComponentInChildren<PlayerVisual>();

        string name = moduleData != null ? moduleData.moduleName : "???";
        GameLogger.Module($"[ModulePickup] Spawned: {name} | pickupRadius={pickupRadius}");

        if (inventory == null)
        {
            GameLogger.Module($"[ModulePickup] WARN: ModuleInventory не найден на Player!");
        }

        // Highlight setup
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Falls back to a child renderer when the sprite sits on a child object.
        if (spriteRenderer == null) spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
        }
        CreatePrompt();
    }

    void CreatePrompt()
    {
        promptGo = new GameObject("PromptF");
        promptGo.transform.SetParent(transform);
        promptGo.transform.localPosition = promptOffset;

        TextMesh tm = promptGo.AddComponent<TextMesh>();
        tm.text = "F";
        tm.fontSize = 20;
        // The 0.1 floor keeps the letter visible if promptFontSize is set to zero or below.
        tm.characterSize = Mathf.Max(promptFontSize, 0.1f);
        tm.anchor = TextAnchor.MiddleCenter;
        tm.alignment = TextAlignment.Center;
        tm.color = Color.white;

        MeshRenderer mr = promptGo.GetComponent<MeshRenderer>();
        if(mr != null)
        {
            // Sorting order 50 lets the text draw over sprites in the same sorting layer that have
            // a lower order.
            mr.sortingOrder = 50;
        }
        // Stays hidden until Update sees the player in range.
        promptGo.SetActive(false);
    }

    void Update()
    {
        if (playerTransform == null)
        {
            return;
        }

        Vector3 delta = playerTransform.position - transform.position;
        // Height is ignored: a player at offset (1, 5, 1) is about 1.41 away and counts as in
        // range for the default radius of 2.
        float dist = new Vector2(delta.x, delta.z).magnitude;
        playerInRange = dist <= pickupRadius;

        if (playerInRange && !wasInRange)
        {
            string name = moduleData != null ? moduleData.moduleName : "???";
            GameLogger.Module($"[ModulePickup] Игрок вошёл в зону [{name}] — нажми F (инвентарь) или ПКМ (экипировать)");
        }
        else if (!playerInRange && wasInRange)
        {
            GameLogger.Module($"[ModulePickup] Игрок вышел из зоны подбора");
        }

        // Show/hide prompt + orient to camera
        if (promptGo != null)
        {
            promptGo.SetActive(playerInRange);
            if (playerInRange)
            {
                Camera cam = Camera.main;
                if (cam != null)
                {
                    // Copying the camera rotation keeps the letter facing the view from any angle.
                    promptGo.transform.rotation = cam.transform.rotation;
                }
            }
        }

        UpdateHighlight();
        // Updated after UpdateHighlight so that on the leaving frame it still reads true and the
        // original color is restored exactly once.
        wasInRange = playerInRange;

        // Input — F: в инвентарь, ПКМ: сразу экипировать
        if (playerInRange && Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame)
        {
            // F is checked first, so if both inputs arrive in the same frame the module goes to
            // the inventory.
            PickupToInventory();
        }
        else if (playerInRange && Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame)
        {
            PickupAndEquip();
        }
    }

    void UpdateHighlight()
    {
        if (spriteRenderer == null) return;

        if (playerInRange)
        {
            // Maps the sine from -1..1 to 0..1; with pulseSpeed 3, one full pulse takes about 2.1
            // seconds.
            float pulse = (Mathf.Sin(Time.time * pulseSpeed) + 1f) * 0.5f;
            spriteRenderer.color = Color.Lerp(originalColor, highlightColor, pulse);
        }
        else if (wasInRange)
        {
            spriteRenderer.color = originalColor;
        }
    }

    void PickupToInventory()
    {
        // Without an inventory the F press does nothing and the pickup stays in the scene.
        if (inventory == null || moduleData == null) return;

        inventory.AddModule(moduleData);
        playerVisual?.TriggerPickup();

        GameLogger.Module($"[F] Picked up to inventory: {moduleData.moduleName}");

        Destroy(gameObject);
    }

    void PickupAndEquip()
    {
        if (playerBody == null || moduleData == null) return;

        // Only feeds the log below; an arm module reads the arm slot and any other slot reads the
        // leg.
        ModuleData oldModule = moduleData.slot == ModuleSlot.Arm
            ? playerBody.equippedArm : playerBody.equippedLeg;
        if (oldModule != null)
        {
            GameLogger.Module($"[ПКМ] Discarded old {moduleData.slot}: {oldModule.moduleName}");
        }

        playerBody.EquipModule(moduleData);
        playerVisual?.TriggerPickup();

        GameLogger.Module($"[ПКМ] Equipped directly: {moduleData.moduleName}");

        Destroy(gameObject);
    }

    // ─── Setup ───

    public void SetModuleData(ModuleData data)
    {
        moduleData = data;
        // The sprite is replaced only when the module has an icon; the base color captured in
        // Start is left as it was.
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        if (moduleData == null) return;

        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr == null) sr = GetComponentInChildren<SpriteRenderer>();
        if (sr == null) return;

        if (moduleData.icon != null)
            sr.sprite = moduleData.icon;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0f, 1f, 1f, 0.4f); // циан — видно издалека
        Gizmos.DrawWireSphere(transform.position, pickupRadius);
    }
}
