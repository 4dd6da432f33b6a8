/*
 * A clickable child in the end scene: a mouse click passes its species string and the child itself
 * to a RunEndMenu. Two public methods are called from elsewhere: ShowInheritedModules rebuilds the
 * arm and leg slots from module data, and PlayAttackAnimation fires the Attack trigger.
 */
using UnityEngine;

/// <summary>
/// Ребёнок в EndScene: клик выбирает его вид для следующего забега,
/// после подтверждения показывает унаследованные модули и атакует.
/// </summary>
public class ChildNPC : MonoBehaviour
{
    [SerializeField] private string species = "mannequin";
    [SerializeField] private RunEndMenu runEndMenu;

    [Header("Слоты модулей")]
    [SerializeField] private Transform armSlot;
    [SerializeField] private Transform legSlot;

    [SerializeField] private Animator animator;

    private void OnMouseDown()
    {
        // The serialized menu reference is used first. Without it, the scene is searched on every
        // click, and if no menu exists the click does nothing.
        RunEndMenu menu = runEndMenu != null ? runEndMenu : FindFirstObjectByType<RunEndMenu>();
        if (menu != null)
            menu.SetSelectedSpecies(species, this);
    }

    public void ShowInheritedModules(ModuleData arm, ModuleData leg)
    {
        ShowModule(armSlot, arm);
        ShowModule(legSlot, leg);
    }

    private void ShowModule(Transform slot, ModuleData module)
    {
        if (slot == null) return;
        // Old visuals are removed back to front. Destroy is deferred, so they still exist until
        // the frame ends. A null module leaves the slot empty.
        for (int i = slot.childCount - 1; i >= 0; i--)
            Destroy(slot.GetChild(i).gameObject);
        if (module == null) return;

        GameObject visual;
        if (module.visualPrefab != null)
        {
            visual = Instantiate(module.visualPrefab, slot);
            visual.transform.localPosition = module.visualOffset;
            visual.transform.localRotation = Quaternion.Euler(module.visualRotation);
            visual.transform.localScale = module.visualScale;
        }
        else
        {
            // Without a prefab, a plain object with a SpriteRenderer showing the icon is made
            // instead. Because SetParent is called with false, it keeps a default local transform.
            visual = new GameObject(module.moduleName);
            visual.transform.SetParent(slot, false);
            visual.AddComponent<SpriteRenderer>().sprite = module.icon;
        }
        GameLogger.Module($"[ChildNPC] {species}: {module.slot} → {module.moduleName}");
    }

    public void PlayAttackAnimation()
    {
        // The animator is looked up among the children once, on first use, and then cached.
        if (animator == null) animator = GetComponentInChildren<Animator>();
        if (animator != null) animator.SetTrigger("Attack");
    }
}
