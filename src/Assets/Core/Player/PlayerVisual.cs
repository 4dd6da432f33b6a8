/*
 * Drives the player's on-screen look: a body Animator plus separately instantiated arm and leg
 * visuals whose own Animators are kept in step with it. Awake finds PlayerBody on this object or a
 * parent. OnEnable subscribes to its arm and leg change events, and each change destroys the old
 * limb instance, instantiates the module's prefab under its slot and shows or hides the default
 * limb object. Update copies the controller's walking flag into all three animators every frame,
 * and dodge, attack, pickup, death and revive requests fire triggers or play states on them.
 * Pickup and death hide the module visuals, and revive shows them again when it finishes.
 */
using UnityEngine;

/// <summary>
/// Управляет визуалом игрока.
/// Body animator + overlay анимации рук/ног из модулей.
/// </summary>
public class PlayerVisual : MonoBehaviour
{
    [Header("Body Animator")]
    [SerializeField] private Animator bodyAnimator;

    [Header("Module Slots")]
    [SerializeField] private Transform armSlot;
    [SerializeField] private Transform legSlot;

    [Header("Default Visuals (без модуля)")]
    [SerializeField] private GameObject defaultArm;
    [SerializeField] private GameObject defaultLeg;

    [Header("Body Sprite")]
    [SerializeField] private SpriteRenderer bodyRenderer;
    [SerializeField] private Sprite mannequinBodySprite;
    [SerializeField] private Sprite catBodySprite;

    private PlayerBody playerBody;
    /// <summary>
    /// Instance owned by this component; the next swap destroys it and clears both it and its
    /// animator reference.
    /// </summary>
    private GameObject currentArmVisual;
    private GameObject currentLegVisual;
    /// <summary>
    /// Animator on the root of the current instance, or null when the prefab root has none or no
    /// module visual exists.
    /// </summary>
    private Animator currentArmAnimator;
    private Animator currentLegAnimator;

    /// <summary>
    /// These names must match parameters in the animator controllers. TRIGGER_DODGE and
    /// TRIGGER_SLIDE hold the same value, so a dodge fires the Slide trigger.
    /// </summary>
    private const string IS_WALKING = "IsWalking";
    private const string TRIGGER_ARM = "ArmAttack";
    private const string TRIGGER_DODGE = "Slide";
    private const string TRIGGER_ATTACK = "Attack";
    private const string TRIGGER_SLIDE = "Slide";
    private const string TRIGGER_PICKUP = "Pickup";
    private const string TRIGGER_DEATH = "Death";

    private void Awake()
    {
        if (bodyAnimator == null)
            bodyAnimator = GetComponent<Animator>();

        // Checks this object first, then its parents, so the visual can sit on a child of the
        // player.
        playerBody = GetComponent<PlayerBody>() ?? GetComponentInParent<PlayerBody>();

        // Диагностика путей слотов: при отсутствии armSlot/legSlot
        // SwapVisual не создаёт визуал модуля.
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        string armPath = armSlot != null ? GetHierarchyPath(armSlot) : "NULL";
        string legPath = legSlot != null ? GetHierarchyPath(legSlot) : "NULL";
        GameLogger.Module(
            $"[PlayerVisual] Awake scene={scene} go={gameObject.name} " +
            $"playerBody={(playerBody != null ? playerBody.gameObject.name : "NULL")} " +
            $"armSlot={armPath} legSlot={legPath}"
        );
    }

    private void Start()
    {
        // The mannequin sprite is applied only when nothing has been assigned yet, so a sprite set
        // in the editor or by an earlier ApplyBodySprite call is kept.
        if (bodyRenderer != null && bodyRenderer.sprite == null)
        {
            ApplyBodySprite("mannequin");
        }

        // Подписка на уворот (кнопка Sprint); OnEnable мог уже подписаться.
        if (PlayerController.Instance != null)
        {
            // Removing before adding keeps a single subscription. OnEnable may already have
            // subscribed, and without the removal OnDodge would fire twice per dodge. When
            // Instance was still null during OnEnable, this is the first subscription.
            PlayerController.Instance.OnDodge -= OnDodge;
            PlayerController.Instance.OnDodge += OnDodge;
        }
    }

    private void OnEnable()
    {
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (playerBody != null)
        {
            playerBody.OnArmChanged += OnArmChanged;
            playerBody.OnLegChanged += OnLegChanged;
            GameLogger.Module(
                $"[PlayerVisual] OnEnable scene={scene} go={gameObject.name} " +
                $"— подписка OnArmChanged/OnLegChanged на PlayerBody={playerBody.gameObject.name}"
            );
        }
        else
        {
            GameLogger.Module(
                $"[PlayerVisual] OnEnable scene={scene} go={gameObject.name} " +
                $"— WARN: PlayerBody == null, события модулей не подписаны!"
            );
        }

        // Can run before PlayerController.Awake has set Instance; Start subscribes again in that
        // case.
        if (PlayerController.Instance != null)
            PlayerController.Instance.OnDodge += OnDodge;
    }

    private void OnDisable()
    {
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        GameLogger.Module(
            $"[PlayerVisual] OnDisable scene={scene} go={gameObject.name}"
        );
        if (playerBody != null)
        {
            playerBody.OnArmChanged -= OnArmChanged;
            playerBody.OnLegChanged -= OnLegChanged;
        }

        if (PlayerController.Instance != null)
            PlayerController.Instance.OnDodge -= OnDodge;
    }

    /// <summary>
    /// Возвращает полный иерархический путь GameObject от корня
    /// до узла — например "Player/Body/ArmSlot". Используется в диагностических логах.
    /// </summary>
    private static string GetHierarchyPath(Transform t)
    {
        if (t == null) return "NULL";
        System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
        Transform cur = t;
        // Names are collected walking up toward the root, then reversed so the path reads root
        // first.
        while (cur != null)
        {
            parts.Add(cur.name);
            cur = cur.parent;
        }
        parts.Reverse();
        return string.Join("/", parts);
    }

    private void Update()
    {
        // Reads the flag Move last set; stays false when there is no controller.
        bool isWalking = PlayerController.Instance != null && PlayerController.Instance.IsRunning();

        bodyAnimator?.SetBool(IS_WALKING, isWalking);
        // Module animators get the same bool so their walk cycle matches the body; either may be
        // null and is then skipped.
        currentArmAnimator?.SetBool(IS_WALKING, isWalking);
        currentLegAnimator?.SetBool(IS_WALKING, isWalking);
    }

    private void OnArmChanged(ModuleData module)
    {
        GameLogger.Module($"[PlayerVisual] OnArmChanged module={(module != null ? module.moduleName : "null")} visualPrefab={(module?.visualPrefab != null ? module.visualPrefab.name : "NULL")}");
        // SwapVisual replaces currentArmAnimator by reference, so the module's arm controller goes
        // onto the new instance; without an armController the prefab's own controller stays.
        SwapVisual(ref currentArmVisual, ref currentArmAnimator, armSlot, defaultArm, module, isArm: true);
        if (currentArmAnimator != null)
        {
            if (module?.armController != null)
            {
                currentArmAnimator.runtimeAnimatorController = module.armController;
            }
        }
        GameLogger.Module($"[PlayerVisual] Arm готово → {(module != null ? module.moduleName : "none")}");
    }

    private void OnLegChanged(ModuleData module)
    {
        GameLogger.Module($"[PlayerVisual] OnLegChanged module={(module != null ? module.moduleName : "null")} visualPrefab={(module?.visualPrefab != null ? module.visualPrefab.name : "NULL")}");
        // Same path as the arm, using the leg slot, the default leg and the module's
        // legController.
        SwapVisual(ref currentLegVisual, ref currentLegAnimator, legSlot, defaultLeg, module, isArm: false);
        if (currentLegAnimator != null)
        {
            if (module?.legController != null)
            {
                currentLegAnimator.runtimeAnimatorController = module.legController;
            }
        }
        GameLogger.Module($"[PlayerVisual] Leg готово → {(module != null ? module.moduleName : "none")}");
    }

    public void TriggerArmAttack()
    {
        // The body receives ArmAttack while both limb animators receive Attack, so the controllers
        // use different trigger names.
        bodyAnimator?.SetTrigger(TRIGGER_ARM);
        currentArmAnimator?.SetTrigger(TRIGGER_ATTACK);
        currentLegAnimator?.SetTrigger(TRIGGER_ATTACK);
    }

    // Trigger Slide clip on body, arm and leg animators when player rolls.
    // PlayerController.OnDodge fires for the Sprint action.
    private void OnDodge()
    {
        bodyAnimator?.SetTrigger(TRIGGER_DODGE);
        currentArmAnimator?.SetTrigger(TRIGGER_DODGE);
        currentLegAnimator?.SetTrigger(TRIGGER_DODGE);
    }

    public void TriggerPickup()
    {
        bodyAnimator?.SetTrigger(TRIGGER_PICKUP);
        // Hides module visuals for the length of the first body clip whose name contains "Pickup"
        // (case ignored), or 0.5 s when none matches.
        StartCoroutine(HideModulesDuring(GetBodyClipLength(TRIGGER_PICKUP)));
    }

    public void TriggerDeath()
    {
        // Play restarts the Death state on layer 0 from normalized time 0, whatever state is
        // current.
        bodyAnimator?.Play(TRIGGER_DEATH, 0, 0f);
        SetModuleVisualsActive(false);
    }

    public void TriggerRevive(System.Action onComplete = null)
    {
        StartCoroutine(PlayDeathReverse(onComplete));
    }

    private System.Collections.IEnumerator PlayDeathReverse(System.Action onComplete)
    {
        // The wait uses the first clip whose name contains "dead". The Death state starts at
        // normalized time 1 with the Speed parameter at -1. After the wait, Speed goes back to 1,
        // PlayerIdle plays, modules reappear and onComplete runs; PlayerLives waits on that
        // callback.
        float length = GetBodyClipLength("dead");
        bodyAnimator?.Play(TRIGGER_DEATH, 0, 1f);
        bodyAnimator?.SetFloat("Speed", -1f);

        yield return new WaitForSeconds(length);

        bodyAnimator?.SetFloat("Speed", 1f);
        bodyAnimator?.Play("PlayerIdle", 0, 0f);
        SetModuleVisualsActive(true);
        onComplete?.Invoke();
    }

    private void SetModuleVisualsActive(bool active)
    {
        // Touches only the module instances; the default limb objects keep their state.
        if (currentArmVisual != null) currentArmVisual.SetActive(active);
        if (currentLegVisual != null) currentLegVisual.SetActive(active);
    }

    private System.Collections.IEnumerator HideModulesDuring(float duration)
    {
        SetModuleVisualsActive(false);
        yield return new WaitForSeconds(duration);
        SetModuleVisualsActive(true);
    }

    /// <summary>
    /// First clip whose name contains stateName, ignoring case, wins; "dead" would match
    /// "PlayerDead". It returns 0.5 s when there is no animator, no controller or no match.
    /// </summary>
    private float GetBodyClipLength(string stateName)
    {
        if (bodyAnimator == null || bodyAnimator.runtimeAnimatorController == null)
            return 0.5f;

        AnimationClip[] clips = bodyAnimator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            if (clip.name.Contains(stateName, System.StringComparison.OrdinalIgnoreCase))
                return clip.length;
        }
        return 0.5f;
    }

    public void ApplyBodySprite(string species)
    {
        if (bodyRenderer == null) return;

        // Any species other than "cat" in any case, null included, gets the mannequin sprite. An
        // unassigned sprite leaves the current one in place, though the log still reports the
        // species.
        Sprite sprite = string.Equals(species, "cat", System.StringComparison.OrdinalIgnoreCase)
            ? catBodySprite
            : mannequinBodySprite;

        if (sprite != null)
            bodyRenderer.sprite = sprite;

        GameLogger.Module($"[PlayerVisual] Body sprite → {species}");
    }

    private void SwapVisual(ref GameObject current, ref Animator currentAnim, Transform slot, GameObject defaultVisual, ModuleData module, bool isArm)
    {
        string limb = isArm ? "Arm" : "Leg";

        // The old instance goes first and both references are cleared, so a null module or missing
        // slot leaves no stale visual, and Update and the triggers skip the limb.
        if (current != null)
        {
            GameLogger.Module($"[PlayerVisual] SwapVisual {limb}: уничтожаю старый визуал {current.name}");
            Destroy(current);
            current = null;
            currentAnim = null;
        }

        // A module instance needs both a prefab and a slot.
        bool hasVisual = module?.visualPrefab != null && slot != null;

        if (module?.visualPrefab != null && slot == null)
        {
            GameLogger.Module($"[PlayerVisual] SwapVisual {limb}: WARN visualPrefab={module.visualPrefab.name} но slot=NULL — визуал не создаётся!");
        }

        if (hasVisual)
        {
            // Created as a child of the slot, so the module's offset, Euler rotation and scale are
            // local to that slot.
            current = Instantiate(module.visualPrefab, slot);
            current.transform.localPosition = module.visualOffset;
            current.transform.localRotation = Quaternion.Euler(module.visualRotation);
            current.transform.localScale = module.visualScale;
            current.name = isArm ? "ArmVisual" : "LegVisual";

            // Only an Animator on the instance's root is picked up.
            currentAnim = current.GetComponent<Animator>();

            string parentPath = GetHierarchyPath(current.transform.parent);
            GameLogger.Module($"[PlayerVisual] SwapVisual {limb}: Instantiate prefab={module.visualPrefab.name} " +
                $"instance={current.name} parent={parentPath} worldPos={current.transform.position}");
        }
        else
        {
            GameLogger.Module($"[PlayerVisual] SwapVisual {limb}: hasVisual=false (visualPrefab={(module?.visualPrefab != null ? module.visualPrefab.name : "null")}, slot={(slot != null ? slot.name : "NULL")})");
        }

        // The default limb object is shown exactly when no module instance was created, so
        // unequipping (a null module) brings it back.
        if (defaultVisual != null)
            defaultVisual.SetActive(!hasVisual);
    }
}
