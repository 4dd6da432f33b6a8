/*
 * Pauses the game on Escape and, while it is paused, shows the player's equipped arm and leg
 * modules, their sprites on a UI model of the player, and the module inventory as buttons that
 * equip a module when clicked. Pausing sets Time.timeScale to 0, looks up the player's body
 * components again, and calls RefreshUI, which rebuilds every display from scratch. Equipping,
 * amputating and pausing again each call RefreshUI once more. Volume sliders are read from
 * PlayerPrefs in Start and written back on unpause, resume, closing settings and exiting to the
 * main menu. Escape is ignored while GameOverMenu reports that it is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour
{
    [Header("Панель")]
    [SerializeField] private GameObject panel;

    [Header("Информация об экипировке")]
    [SerializeField] private Text equippedArmText;
    [SerializeField] private Text equippedLegText;
    [Tooltip("Image для иконки экипированного модуля руки (ArmModule_Icon)")]
    [SerializeField] private Image armModuleIcon;
    [Tooltip("Text для названия экипированного модуля руки (ArmModule_Label)")]
    [SerializeField] private Text armModuleLabel;
    [Tooltip("Image для иконки экипированного модуля ноги (LegModule_Icon)")]
    [SerializeField] private Image legModuleIcon;
    [Tooltip("Text для названия экипированного модуля ноги (LegModule_Label)")]
    [SerializeField] private Text legModuleLabel;

    [Header("Визуал модулей на модельке")]
    [Tooltip("Transform PlayerArmSlot — сюда спавнится visualPrefab руки")]
    [SerializeField] private Transform playerArmSlot;
    [Tooltip("Transform PlayerLegSlot — сюда спавнится visualPrefab ноги")]
    [SerializeField] private Transform playerLegSlot;

    [Header("Ссылка на игрока (назначить вручную чтобы не искать по сцене)")]
    [SerializeField] private PlayerBody playerBodyDirect;

    [Header("Инвентарь (UI)")]
    [Tooltip("Content Scroll View Arm — только модули руки")]
    [SerializeField] private RectTransform inventoryArmContainer;
    [Tooltip("Content Scroll View Leg — только модули ноги")]
    [SerializeField] private RectTransform inventoryLegContainer;
    [Tooltip("Устарело: один общий Content — если Arm/Leg не заданы, все модули сюда")]
    [SerializeField] private RectTransform inventoryContainer;
    [Tooltip("Prefab слота: Button/Image рамка с дочерним Image 'ModuleIcon' и (опционально) Text")]
    [SerializeField] private GameObject inventoryItemPrefab;
    [Tooltip("GridLayoutGroup на Content рук (опционально)")]
    [SerializeField] private InventoryGridResizer gridResizerArm;
    [Tooltip("GridLayoutGroup на Content ног (опционально)")]
    [SerializeField] private InventoryGridResizer gridResizerLeg;
    [Tooltip("Устарело: один ресайзер — если Arm/Leg не заданы")]
    [SerializeField] private InventoryGridResizer gridResizer;

    [Header("Пауза: настройки и выход")]
    [Tooltip("Панель настроек (как в главном меню), изначально выключена")]
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private Slider sfxVolumeSlider;
    [Tooltip("Индекс сцены главного меню в Build Settings")]
    [SerializeField] private int mainMenuSceneBuildIndex;

    /// <summary>
    /// PlayerPrefs keys shared by LoadVolumeSlidersFromPrefs and SaveVolumeFromSliders; changing
    /// one loses previously saved values.
    /// </summary>
    private const string KeyMaster = "MasterVolume";
    private const string KeyMusic = "MusicVolume";
    private const string KeySfx = "SFXVolume";

    /// <summary>
    /// OnResume and OnExitToMainMenu force this to false, so the next Escape after either of them
    /// pauses again instead of unpausing.
    /// </summary>
    private bool isPaused = false;
    /// <summary>
    /// Filled by TryFindPlayer; they keep their previous values when a later lookup finds no
    /// PlayerBody.
    /// </summary>
    private PlayerBody playerBody;
    private ModuleInventory inventory;
    private ModuleRejection rejection;
    private ModuleAmputation amputation;

    /// <summary>
    /// Hides both panels and applies saved volumes before the first pause.
    /// </summary>
    private void Start()
    {
        if (panel != null) panel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
        LoadVolumeSlidersFromPrefs();
        TryFindPlayer();
    }

    private void TryFindPlayer()
    {
        // The inspector reference takes priority; otherwise the first PlayerBody in the scene is
        // used. The three modules are read from that body's own GameObject, so each is null if it
        // sits elsewhere.
        PlayerBody body = playerBodyDirect != null ? playerBodyDirect : Object.FindFirstObjectByType<PlayerBody>();
        if (body == null)
        {
            Debug.LogWarning("[PauseMenu] PlayerBody не найден на сцене.");
            return;
        }
        playerBody = body;
        inventory = body.GetComponent<ModuleInventory>();
        rejection = body.GetComponent<ModuleRejection>();
        amputation = body.GetComponent<ModuleAmputation>();
    }

    private void Update()
    {
        // Keyboard.current is null when no keyboard is connected; the check avoids a null
        // dereference every frame.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (!GameOverMenu.IsActive)
                TogglePause();
        }
    }

    private void TogglePause()
    {
        isPaused = !isPaused;
        if (panel != null) panel.SetActive(isPaused);
        // Update still runs at timeScale 0, which is what lets Escape unpause.
        Time.timeScale = isPaused ? 0f : 1f;

        if (isPaused)
        {
            TryFindPlayer();
            RefreshUI();
        }
        else
        {
            // Leaving the pause with Escape persists the sliders and closes settings, so the next
            // pause opens on the main panel.
            SaveVolumeFromSliders();
            if (settingsPanel != null) settingsPanel.SetActive(false);
        }
    }

    private void RefreshUI()
    {
        // Forces the layout to be recomputed now instead of at the end of the frame.
        static void Rebuild(RectTransform rt)
        {
            if (rt == null) return;
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
        // Re-finding the player on every refresh means button clicks and amputations always act on
        // the current components.
        TryFindPlayer();

        // Экипировано: одна строка на слот.
        if (equippedArmText != null)
            equippedArmText.text = FormatEquippedSlot("Рука", playerBody != null ? playerBody.equippedArm : null,
                rejection != null ? rejection.ArmRejection : 0f);

        if (equippedLegText != null)
            equippedLegText.text = FormatEquippedSlot("Нога", playerBody != null ? playerBody.equippedLeg : null,
                rejection != null ? rejection.LegRejection : 0f);

        // Иконки и названия экипированных модулей
        RefreshSlotUI(armModuleIcon, armModuleLabel, playerBody != null ? playerBody.equippedArm : null);
        RefreshSlotUI(legModuleIcon, legModuleLabel, playerBody != null ? playerBody.equippedLeg : null);

        // Визуал модулей на модельке
        RefreshPlayerModelVisual(playerArmSlot, playerBody != null ? playerBody.equippedArm : null);
        RefreshPlayerModelVisual(playerLegSlot, playerBody != null ? playerBody.equippedLeg : null);

        // Инвентарь
        string armName = inventoryArmContainer != null ? inventoryArmContainer.name : "NULL";
        string legName = inventoryLegContainer != null ? inventoryLegContainer.name : "NULL";
        string legacyName = inventoryContainer != null ? inventoryContainer.name : "NULL";
        GameLogger.Module($"[PauseMenu] RefreshUI: arm={armName}, leg={legName}, legacy={legacyName}, prefab={(inventoryItemPrefab != null ? inventoryItemPrefab.name : "NULL")}, inventory={(inventory != null ? "OK" : "NULL")}, modules={(inventory != null ? inventory.Modules.Count : -1)}");

        // Example: arm container set, leg container unset, legacy set gives arm modules in the arm
        // container and leg modules in the legacy one.
        RectTransform armTarget = inventoryArmContainer != null ? inventoryArmContainer : inventoryContainer;
        RectTransform legTarget = inventoryLegContainer != null ? inventoryLegContainer : inventoryContainer;
        if (armTarget == null && legTarget == null)
        {
            GameLogger.Module("[PauseMenu] Нет контейнеров инвентаря — назначите Arm/Leg Content или legacy inventoryContainer!");
            return;
        }
        // When both targets fall back to the same legacy container, it is cleared only once.
        ClearInventoryContainer(armTarget);
        if (legTarget != armTarget)
            ClearInventoryContainer(legTarget);

        if (inventory == null)
        {
            GameLogger.Module("[PauseMenu] inventory == NULL — ModuleInventory не найден на Player!");
            return;
        }

        // Iterates a copy, so the loop does not depend on inventory.Modules staying the same while
        // buttons are created.
        List<ModuleData> snapshot = new List<ModuleData>(inventory.Modules);
        if (snapshot.Count == 0)
            GameLogger.Module("[PauseMenu] Инвентарь пуст — модули не подбирались (F/ПКМ)");

        bool splitLayout = inventoryArmContainer != null && inventoryLegContainer != null;

        foreach (ModuleData module in snapshot)
        {
            // Checked inside the loop, so an empty inventory produces no warning about the prefab;
            // with modules present it logs once and stops.
            if (inventoryItemPrefab == null)
            {
                GameLogger.Module("[PauseMenu] inventoryItemPrefab не назначен — кнопки не создаются!");
                break;
            }

            RectTransform slotParent;
            if (splitLayout)
                slotParent = module.slot == ModuleSlot.Arm ? inventoryArmContainer : inventoryLegContainer;
            else
                slotParent = module.slot == ModuleSlot.Arm ? armTarget : legTarget;

            // A module is skipped silently when its side has no container and no legacy fallback.
            if (slotParent == null) continue;
            CreateInventorySlotItem(module, slotParent);
        }

        Rebuild(armTarget);
        if (legTarget != armTarget)
            Rebuild(legTarget);

        if (gridResizerArm != null) gridResizerArm.RecalculateCellSize();
        if (gridResizerLeg != null) gridResizerLeg.RecalculateCellSize();
        if (gridResizer != null) gridResizer.RecalculateCellSize();
    }

    private void ClearInventoryContainer(RectTransform container)
    {
        if (container == null) return;
        for (int i = container.childCount - 1; i >= 0; i--)
            Destroy(container.GetChild(i).gameObject);
    }

    /// <summary>
    /// Instantiates with worldPositionStays false and resets scale, rotation and position so the
    /// parent's layout places the item.
    /// </summary>
    private void CreateInventorySlotItem(ModuleData captured, RectTransform parent)
    {
        GameObject go = Instantiate(inventoryItemPrefab, parent, false);
        GameLogger.Module($"[PauseMenu] Создана кнопка: {captured.moduleName} [{captured.slot}]");

        if (go.TryGetComponent<RectTransform>(out RectTransform rt))
        {
            rt.localScale = Vector3.one;
            rt.localRotation = Quaternion.identity;
            rt.anchoredPosition = Vector2.zero;
        }

        // The first Text found on the item or its children receives the formatted name, role,
        // damage and attack line.
        Text nameText = go.GetComponentInChildren<Text>();
        if (nameText != null)
            nameText.text = FormatInventoryItem(captured);

        Sprite placeholder = ModuleUISprites.EmptyModuleSlotIcon;

        // Иконка модуля в слоте: дочерний Image с именем ModuleIcon или Icon
        Transform iconTransform = go.transform.Find("ModuleIcon") ?? go.transform.Find("Icon");
        if (iconTransform != null)
        {
            Image icon = iconTransform.GetComponent<Image>();
            if (icon != null)
            {
                // Modules without an icon show the shared empty-slot sprite rather than an empty
                // Image.
                icon.sprite = captured.icon != null ? captured.icon : placeholder;
                icon.enabled = true;
            }
            iconTransform.gameObject.SetActive(true);
        }

        // Клик — экипировать
        Button btn = go.GetComponent<Button>();
        if (btn != null)
        {
            // The lambda captures this module and reads inventory, playerBody and rejection when
            // the button is clicked. RefreshUI then destroys this button and builds a new set.
            btn.onClick.AddListener(() =>
            {
                inventory.EquipFromInventory(captured, playerBody, rejection);
                RefreshUI();
            });
        }
    }

    /// <summary>
    /// The icon Image is always enabled and shows the placeholder when there is no module or the
    /// module has no icon. The label shows the rejection of the module's own slot and its
    /// compatibility; for example, a compatibility of 0.756 prints as "76%".
    /// </summary>
    private void RefreshSlotUI(Image iconImage, Text labelText, ModuleData module)
    {
        Sprite placeholder = ModuleUISprites.EmptyModuleSlotIcon;
        if (iconImage != null)
        {
            // Если у модуля иконка есть — показываем её, иначе пустую.
            iconImage.sprite = module?.icon != null ? module.icon : placeholder;
            iconImage.enabled = true;
        }

        if (labelText != null)
        {
            if (module == null)
            {
                labelText.text = "— пусто —";
            }
            else
            {
                float rejectionPercent = rejection != null
                    ? (module.slot == ModuleSlot.Arm ? rejection.ArmRejection : rejection.LegRejection)
                    : 0f;
                string compatibility = playerBody != null
                    ? $"{playerBody.GetCompatibility(module) * 100f:F0}%"
                    : "?";
                labelText.text = $"{module.moduleName}\nОтт. {rejectionPercent:F0}%  Совм. {compatibility}";
            }
        }
    }

    /// <summary>Отображает визуал экипированного модуля на модельке игрока.</summary>
    private void RefreshPlayerModelVisual(Transform slot, ModuleData module)
    {
        // Without a slot nothing is cleared, so an earlier visual stays in place.
        if (slot == null)
        {
            GameLogger.Module("[PauseMenu] RefreshModelVisual: slot == NULL");
            return;
        }

        GameLogger.Module($"[PauseMenu] RefreshModelVisual: slot={slot.name}, module={(module != null ? module.moduleName : "NULL")}, children={slot.childCount}");

        // Удаляем предыдущий визуал
        for (int i = slot.childCount - 1; i >= 0; i--)
            Destroy(slot.GetChild(i).gameObject);

        // Отключаем фоновый Image слота (Btn frame), чтобы не мешал показу модуля
        Image slotImage = slot.GetComponent<Image>();
        // The frame stays disabled even when no sprite is found below.
        if (slotImage != null) slotImage.enabled = false;

        // Визуал: спрайт из SpriteRenderer на visualPrefab модуля
        GameObject visualPrefab = module != null ? module.visualPrefab : null;
        Sprite visualSprite = null;

        if (visualPrefab != null)
        {
            // Only a SpriteRenderer on the prefab's root is read; the prefab itself is never
            // instantiated.
            SpriteRenderer sr = visualPrefab.GetComponent<SpriteRenderer>();
            GameLogger.Module($"[PauseMenu] visualPrefab={visualPrefab.name}, SR={(sr != null ? "OK" : "NULL")}, sprite={(sr?.sprite != null ? sr.sprite.name : "NULL")}");
            if (sr != null)
                visualSprite = sr.sprite;
        }
        else
        {
            GameLogger.Module($"[PauseMenu] module={(module != null ? "OK" : "NULL")}, visualPrefab={(module?.visualPrefab != null ? "OK" : "NULL")} → нет спрайта");
        }

        if (visualSprite == null)
        {
            GameLogger.Module("[PauseMenu] visual == NULL → ничего не показываем");
            return;
        }

        // The new object gets a RectTransform when the Image is added, which is why GetComponent
        // below finds one.
        GameObject visualObj = new GameObject("ModuleVisual");
        visualObj.transform.SetParent(slot, false);
        Image img = visualObj.AddComponent<Image>();
        img.sprite = visualSprite;
        img.color = Color.white;
        img.preserveAspect = true;
        // Not a raycast target, so the visual never blocks clicks on UI beneath it.
        img.raycastTarget = false;
        RectTransform rt = visualObj.GetComponent<RectTransform>();
        rt.anchoredPosition = module.uiVisualOffset;
        rt.localEulerAngles = new Vector3(0f, 0f, module.uiVisualRotation);
        rt.localScale = new Vector3(module.uiVisualScale.x, module.uiVisualScale.y, 1f);
        // Sized to the sprite rect in pixels before scaling: a 64x32 sprite with uiVisualScale
        // (2,1) is drawn 128 wide and 32 high.
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, visualSprite.rect.width);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, visualSprite.rect.height);
        GameLogger.Module($"[PauseMenu] Создан ModuleVisual: sprite={visualSprite.name}, size=({visualSprite.rect.width}x{visualSprite.rect.height}), offset={module.uiVisualOffset}, rot={module.uiVisualRotation}, scale={module.uiVisualScale}");
    }

    /// <summary>
    /// Example result: "Arm: Claw  |  Урон 12  |  Совм. 80%  |  Отт. 15%", followed by an indented
    /// attack line when the module has one.
    /// </summary>
    private string FormatEquippedSlot(string slotLabel, ModuleData module, float rejectionPercent)
    {
        if (module == null)
            return slotLabel + ": — пусто —";

        string compatibility = playerBody != null
            ? $"{playerBody.GetCompatibility(module) * 100f:F0}%"
            : "?";

        string attack = string.IsNullOrEmpty(module.attackDescription) ? "" : "\n  " + module.attackDescription;

        return $"{slotLabel}: {module.moduleName}  |  Урон {module.attackDamage:F0}  |  Совм. {compatibility}  |  Отт. {rejectionPercent:F0}%{attack}";
    }

    private string FormatInventoryItem(ModuleData module)
    {
        if (module == null) return "???";

        // Any slot other than Arm is labelled as a leg.
        string role = module.slot == ModuleSlot.Arm ? "Рука" : "Нога";
        string attack = string.IsNullOrEmpty(module.attackDescription) ? "" : "\n" + module.attackDescription;

        return $"{module.moduleName} [{role}]  Урон: {module.attackDamage:F0}{attack}";
    }

    // ── Расчленение ──

    public void OnAmputateArm()
    {
        // If no ModuleAmputation was found, this only refreshes the UI.
        amputation?.Amputate(ModuleSlot.Arm);
        RefreshUI();
    }

    public void OnAmputateLeg()
    {
        amputation?.Amputate(ModuleSlot.Leg);
        RefreshUI();
    }

    /// <summary>
    /// Leaves the same state as unpausing with Escape, but always ends unpaused.
    /// </summary>
    public void OnResume()
    {
        isPaused = false;
        if (panel != null) panel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
        Time.timeScale = 1f;
        SaveVolumeFromSliders();
    }

    public void OnOpenSettings()
    {
        // Sliders are not reloaded here, so they keep any unsaved values changed earlier in this
        // pause.
        if (settingsPanel != null) settingsPanel.SetActive(true);
    }

    public void OnCloseSettings()
    {
        SaveVolumeFromSliders();
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    public void OnMasterVolumeChanged(float value)
    {
        // Applied immediately but saved only when SaveVolumeFromSliders runs.
        AudioListener.volume = value;
    }

    public void OnMusicVolumeChanged(float value)
    {
        // Has no effect when no AudioManager instance exists.
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetMusicVolume(value);
    }

    public void OnSFXVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetSFXVolume(value);
    }

    public void OnExitToMainMenu()
    {
        SaveVolumeFromSliders();
        // Time.timeScale is global and carries over into the next scene, so it is reset before
        // loading.
        Time.timeScale = 1f;
        isPaused = false;
        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (panel != null) panel.SetActive(false);
        SceneManager.LoadScene(mainMenuSceneBuildIndex);
    }

    private void LoadVolumeSlidersFromPrefs()
    {
        // Missing keys default to full volume, 1.
        float master = PlayerPrefs.GetFloat(KeyMaster, 1f);
        float music = PlayerPrefs.GetFloat(KeyMusic, 1f);
        float sfx = PlayerPrefs.GetFloat(KeySfx, 1f);
        AudioListener.volume = master;
        if (masterVolumeSlider != null) masterVolumeSlider.value = master;
        if (musicVolumeSlider != null) musicVolumeSlider.value = music;
        if (sfxVolumeSlider != null) sfxVolumeSlider.value = sfx;
        // If no AudioManager exists at Start, the saved music and effects levels are not applied
        // here, though the sliders still show them.
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(music);
            AudioManager.Instance.SetSFXVolume(sfx);
        }
    }

    /// <summary>
    /// Only assigned sliders are written; PlayerPrefs.Save then writes the stored values to disk.
    /// </summary>
    private void SaveVolumeFromSliders()
    {
        if (masterVolumeSlider != null)
            PlayerPrefs.SetFloat(KeyMaster, masterVolumeSlider.value);
        if (musicVolumeSlider != null)
            PlayerPrefs.SetFloat(KeyMusic, musicVolumeSlider.value);
        if (sfxVolumeSlider != null)
            PlayerPrefs.SetFloat(KeySfx, sfxVolumeSlider.value);
        PlayerPrefs.Save();
    }
}
