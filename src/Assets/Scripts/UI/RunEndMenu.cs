/*
 * Builds a post-run screen from the global state G: one familiarity row per species from
 * meta-progression, plus arm and leg module buttons taken from the end-of-run inventory snapshot.
 * Clicking a button stores one module per slot, turns that button yellow and refreshes the status
 * text and confirm button. Confirming passes the chosen modules and the species set through
 * SetSelectedSpecies to game state and starts a new run. A coroutine then hides the panel, plays
 * the NPC attack, fades to black and loads the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

/// <summary>
/// Меню перезапуска ран после проигрыша.
/// Показ привыкания по видам → выбор модулей рука+нога → запуск новой раны.
/// Если модулей нет — можно начать ран с чистого листа.
/// </summary>
public class RunEndMenu : MonoBehaviour
{
    [Header("Сцены")]
    [SerializeField] private string mainSceneName = "MainScene";

    [Header("Сводка привыкания")]
    [SerializeField] private Transform familiarityContainer;
    [SerializeField] private GameObject familiarityRowPrefab;

    [Header("Выбор модулей")]
    [SerializeField] private Transform armContainer;
    [SerializeField] private Transform legContainer;
    [SerializeField] private GameObject moduleButtonPrefab; // Button с иконкой + именем

    [Header("UI")]
    [SerializeField] private Button confirmButton;
    [SerializeField] private Text statusText;

    [Header("Переход")]
    [Tooltip("Длительность затемнения в секундах")]
    [SerializeField] private float fadeDuration = 1.5f;
    [Tooltip("Пауза перед началом затемнения (ждём конца анимации атаки)")]
    [SerializeField] private float delayBeforeFade = 0.3f;
    [Tooltip("Image для затемнения экрана (катсцена)")]
    [SerializeField] private Image fadeImage;

    private ModuleData selectedArm;
    private ModuleData selectedLeg;
    /// <summary>
    /// Used by StartNewRun whenever SetSelectedSpecies is never called before confirming.
    /// </summary>
    private string selectedNpcSpecies = "mannequin";
    /// <summary>
    /// When null, confirming skips ShowInheritedModules, and the cutscene skips the attack and its
    /// delay.
    /// </summary>
    private ChildNPC sourceNpc; // NPC, у которого игрок нажал кнопку
    /// <summary>
    /// Buttons currently painted yellow in each column, kept so SetHighlight can repaint them white
    /// when another one is picked.
    /// </summary>
    private GameObject highlightedArmBtn;
    private GameObject highlightedLegBtn;

    // --- Публичный метод для установки вида при клике на NPC ---
    public void SetSelectedSpecies(string species, ChildNPC npc = null)
    {
        selectedNpcSpecies = species;
        sourceNpc = npc;
        GameLogger.Module($"[RunEndMenu] Выбран вид ребёнка: {selectedNpcSpecies}");
    }

    // --- Внутренние переменные состояния ---
    private bool hasArmModules;
    private bool hasLegModules;

    void Start()
    {
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmPressed);
            // Confirm starts disabled until UpdateStatus finds both slots satisfied.
            confirmButton.interactable = false;
        }

        // BuildModuleSelection must run before UpdateStatus because it sets the flags UpdateStatus
        // reads; with no modules in either slot the confirm button becomes interactable at once.
        BuildSummary();
        BuildModuleSelection();
        UpdateStatus();
    }

    // --- Сводка привыкания за раны ---
    private void BuildSummary()
    {
        if (familiarityContainer == null || familiarityRowPrefab == null)
            return;

        // Without meta-progression, gain is an empty dictionary, so every species shows +0.
        var gain = G.metaProgression?.LastRunGain ?? new System.Collections.Generic.Dictionary<string, int>();
        var data = G.metaProgression?.Data;

        foreach (var species in FamiliarityData.AllSpecies)
        {
            gain.TryGetValue(species, out int newGain);
            // Null data gives a total of 0 and a compatibility of 0.1; a gain of 3, a total of 10
            // and a compatibility of 0.5 render as "species: +3 → 10 (0.5 совм.)", with one
            // decimal place.
            int total = data?.Get(species) ?? 0;
            float compat = data?.GetCompatibility(species) ?? 0.1f;

            var row = Instantiate(familiarityRowPrefab, familiarityContainer);
            var txt = row.GetComponentInChildren<Text>();
            if (txt != null)
                txt.text = $"{species}: +{newGain} → {total} ({compat:F1} совм.)";
        }
    }

    // --- Построение списка модулей для выбора ---
    private void BuildModuleSelection()
    {
        // A null snapshot gives an empty list; null entries are skipped, and modules whose slot is
        // neither Arm nor Leg appear in neither column.
        var armStorage = G.gameState.EndRunInventorySnapshot
            ?.Where(m => m != null && m.slot == ModuleSlot.Arm).ToList() ?? new System.Collections.Generic.List<ModuleData>();
        var legStorage = G.gameState.EndRunInventorySnapshot
            ?.Where(m => m != null && m.slot == ModuleSlot.Leg).ToList() ?? new System.Collections.Generic.List<ModuleData>();

        hasArmModules = armStorage.Count > 0;
        hasLegModules = legStorage.Count > 0;

        if (!hasArmModules)
            GameLogger.Module("[RunEndMenu] Нет модулей руки для передачи.");
        if (!hasLegModules)
            GameLogger.Module("[RunEndMenu] Нет модулей ноги для передачи.");

        // Создаём кнопки для каждого модуля
        foreach (var module in armStorage)
            CreateModuleButton(armContainer, module, true);

        foreach (var module in legStorage)
            CreateModuleButton(legContainer, module, false);
    }

    /// <summary>
    /// Builds nothing when the container or prefab is missing; the label shows moduleName.
    /// </summary>
    private void CreateModuleButton(Transform container, ModuleData module, bool isArm)
    {
        if (container == null || moduleButtonPrefab == null)
            return;

        var item = Instantiate(moduleButtonPrefab, container);
        var text = item.GetComponentInChildren<Text>();
        if (text != null)
            text.text = module.moduleName;

        // Иконка — ищем Image с именем "Icon"
        var iconTransform = item.transform.Find("Icon");
        if (iconTransform != null)
        {
            var iconImage = iconTransform.GetComponent<Image>();
            if (iconImage != null && module.icon != null)
                iconImage.sprite = module.icon;
        }

        var button = item.GetComponent<Button>();
        if (button != null)
        {
            // Each listener captures its own module, item and slot flag, so a click replaces the
            // earlier choice for that slot only.
            button.onClick.AddListener(() =>
            {
                if (isArm)
                {
                    selectedArm = module;
                    SetHighlight(armContainer, item, ref highlightedArmBtn);
                }
                else
                {
                    selectedLeg = module;
                    SetHighlight(legContainer, item, ref highlightedLegBtn);
                }
                UpdateStatus();
            });
        }
    }

    /// <summary>
    /// prev is passed by ref so the highlight field itself is updated; clicking the
    /// already-selected button resets it to white and then paints it yellow again.
    /// </summary>
    private void SetHighlight(Transform container, GameObject selected, ref GameObject prev)
    {
        // Сбрасываем предыдущую
        if (prev != null)
        {
            var prevBtn = prev.GetComponent<Button>();
            if (prevBtn != null)
            {
                var colors = prevBtn.colors;
                colors.normalColor = Color.white;
                prevBtn.colors = colors;
            }
        }

        // Подсвечиваем выбранную
        var newBtn = selected.GetComponent<Button>();
        if (newBtn != null)
        {
            var colors = newBtn.colors;
            // Only the normal-state color changes; the button's pressed and hover colors stay as
            // in the prefab.
            colors.normalColor = new Color(1f, 0.85f, 0.2f); // жёлтый
            newBtn.colors = colors;
        }

        prev = selected;
    }

    // --- Статус и кнопка подтверждения ---
    private void UpdateStatus()
    {
        // A slot is satisfied when a module is chosen or there was none to choose.
        bool avalaibleArm = selectedArm != null || !hasArmModules;
        bool avalaibleLeg = selectedLeg != null || !hasLegModules;
        
        if (statusText != null)
            statusText.text = $"Рука: {(selectedArm != null ? selectedArm.moduleName : "—")}  |  Нога: {(selectedLeg != null ? selectedLeg.moduleName : "—")}";

        if (confirmButton != null)
            confirmButton.interactable = avalaibleArm && avalaibleLeg;
    }

    // --- Подтверждение: запуск новой раны ---
    public void OnConfirmPressed()
    {
        // The same check as UpdateStatus is repeated because this method is public and can be
        // called without the button.
        bool avalaibleArm = selectedArm != null || !hasArmModules;
        bool avalaibleLeg = selectedLeg != null || !hasLegModules;

        if (!avalaibleArm || !avalaibleLeg)
            return;
        
        // Disabling the button stops a second press from starting another run and a second
        // coroutine.
        if (confirmButton != null)
            confirmButton.interactable = false;
        
        // Показываем выбранные модули на ребёнке
        sourceNpc?.ShowInheritedModules(selectedArm, selectedLeg);
        
        // Either module may be null here when its slot had no modules to offer.
        G.gameState.SetInheritedModules(selectedArm, selectedLeg);
        G.gameState.StartNewRun(selectedNpcSpecies);

        GameLogger.Module($"[RunEndMenu] Подтверждено. Рука: {selectedArm?.moduleName ?? "—"}, Нога: {selectedLeg?.moduleName ?? "—"}. Запускаю катсцену...");
        // Everything after this runs in the coroutine, so game state is already switched to the
        // new run before the cutscene plays.
        StartCoroutine(PlayCatsceneAndTransition());
    }

    /// <summary>
    /// Проигрывает катсцену: ребёнок атакует, экран затемняется, затем переход к новой ранае.
    /// </summary>
    private System.Collections.IEnumerator PlayCatsceneAndTransition()
    {
        GameLogger.Module($"[RunEndMenu] Начинаю корутину катсцены. sourceNpc={sourceNpc}");
        
        // Если FadeImage не задана в инспекторе, ищем на Canvas
        if (fadeImage == null)
        {
            GameLogger.Module("[RunEndMenu] fadeImage не задана в инспекторе, ищу на Canvas...");
            var canvas = GetComponentInParent<Canvas>();
            GameLogger.Module($"[RunEndMenu] canvas={canvas}");
            if (canvas != null)
            {
                // Ищем FadeImage как child GameObject
                var fadeTransform = canvas.transform.Find("FadeImage");
                GameLogger.Module($"[RunEndMenu] fadeTransform (по имени)={fadeTransform}");
                if (fadeTransform != null)
                {
                    fadeImage = fadeTransform.GetComponent<Image>();
                    GameLogger.Module($"[RunEndMenu] Image component найден={fadeImage}");
                }
                else
                {
                    GameLogger.Module("[RunEndMenu] ⚠️ FadeImage GameObject не найден на Canvas!");
                    // Выводим все child GameObjects на Canvas для диагностики
                    var images = canvas.GetComponentsInChildren<Image>();
                    foreach (var img in images)
                    {
                        GameLogger.Module($"[RunEndMenu] Найден Image компонент: {img.gameObject.name}");
                    }
                }
            }
            else
            {
                GameLogger.Module("[RunEndMenu] ⚠️ Canvas не найден!");
            }
        }
        else
        {
            GameLogger.Module($"[RunEndMenu] fadeImage уже задана в инспекторе: {fadeImage.gameObject.name}");
        }
        
        // ВАЖНО: деактивируем FadeImage ЗДЕСЬ, в корутине, чтобы RunEndMenu UI остался видимым
        if (fadeImage != null)
        {
            fadeImage.gameObject.SetActive(false);
        }
        GameLogger.Module("[RunEndMenu] Инициализирован FadeImage, скрываю панель...");
        
        // Скрываем панель RunEndMenu
        var canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        
        yield return null; // Ждём кадр для скрытия панели
        
        GameLogger.Module($"[RunEndMenu] Панель скрыта. sourceNpc != null: {sourceNpc != null}");
        
        // Запускаем анимацию атаки у ребёнка
        if (sourceNpc != null)
        {
            GameLogger.Module($"[RunEndMenu] Запускаю атаку NPC для {sourceNpc.name}...");
            sourceNpc.PlayAttackAnimation();
            
            // Ждём паузу перед затемнением
            GameLogger.Module($"[RunEndMenu] Атака запущена. Жду {delayBeforeFade} секунд...");
            // WaitForSeconds uses scaled time, so the delay only runs out while Time.timeScale is
            // above zero.
            yield return new WaitForSeconds(delayBeforeFade);
            GameLogger.Module($"[RunEndMenu] Пауза закончилась, начинаю затемнение.");
        }
        else
        {
            GameLogger.Module($"[RunEndMenu] ⚠️ ОШИБКА: sourceNpc == null! Не могу запустить атаку");
        }
        
        GameLogger.Module($"[RunEndMenu] Проверяю fadeImage: fadeImage={fadeImage}");
        
        // Затемнение экрана
        if (fadeImage != null)
        {
            GameLogger.Module($"[RunEndMenu] FadeImage найден! gameObject.active={fadeImage.gameObject.activeSelf}");
            GameLogger.Module($"[RunEndMenu] FadeImage properties: sprite={fadeImage.sprite}, color={fadeImage.color}, raycastTarget={fadeImage.raycastTarget}");
            GameLogger.Module($"[RunEndMenu] Начинаю затемнение экрана за {fadeDuration} секунд...");
            
            // Убеждаемся что FadeImage активирован
            fadeImage.gameObject.SetActive(true);
            GameLogger.Module($"[RunEndMenu] FadeImage активирован. gameObject.active={fadeImage.gameObject.activeSelf}");
            
            // Убеждаемся что fadeImage в правильном состоянии
            fadeImage.color = new Color(0f, 0f, 0f, 0f);
            fadeImage.raycastTarget = false;
            GameLogger.Module($"[RunEndMenu] Установлена настройка FadeImage: чёрный цвет, прозрачность 0, raycastTarget=false");
            
            float elapsed = 0f;
            Color c = fadeImage.color;
            c.a = 0f; // Начинаем полностью прозрачным
            fadeImage.color = c;
            
            GameLogger.Module($"[RunEndMenu] Начальный цвет установлен: {fadeImage.color} (r={fadeImage.color.r}, g={fadeImage.color.g}, b={fadeImage.color.b}, a={fadeImage.color.a})");
            
            // Счётчик итераций для диагностики
            int iterations = 0;
            
            // Alpha follows elapsed/fadeDuration each frame using scaled deltaTime; with
            // fadeDuration 1.5 at 60 fps, alpha is about 0.5 after 45 frames and the loop ends
            // after about 90.
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                float progress = Mathf.Clamp01(elapsed / fadeDuration);
                
                Color newColor = fadeImage.color;
                newColor.a = progress;
                fadeImage.color = newColor;
                
                // Логируем первые кадры и каждый 10-й кадр для справки
                iterations++;
                // Logs iterations 1 and 2 and then every tenth one.
                if (iterations % 10 == 0 || iterations < 3)
                {
                    GameLogger.Module($"[RunEndMenu] Затемнение: {progress*100:F1}% alpha={fadeImage.color.a:F3} ({elapsed:F2}сек)");
                }
                
                yield return null;
            }
            
            // Финальный убедиться что alpha = 1
            Color finalColor = fadeImage.color;
            // Forcing alpha to 1 covers a fadeDuration of zero or less, where the loop never runs.
            finalColor.a = 1f;
            fadeImage.color = finalColor;
            
            GameLogger.Module($"[RunEndMenu] Затемнение завершено (итераций={iterations}). Финальный цвет: {fadeImage.color}. Загружаю {mainSceneName}...");
        }
        else
        {
            GameLogger.Module($"[RunEndMenu] ⚠️ FadeImage == null! Жду {fadeDuration} секунд без затемнения...");
            // Without an overlay the same duration is still waited, so the scene loads at the same
            // moment as with a fade.
            yield return new WaitForSeconds(fadeDuration);
            GameLogger.Module($"[RunEndMenu] Пауза завершена (без затемнения). Загружаю {mainSceneName}...");
        }
        
        // Загружаем основную сцену
        SceneManager.LoadScene(mainSceneName);
    }
}
