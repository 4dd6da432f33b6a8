using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Инвентарь модулей игрока (подобранные, но не надетые).
/// Вешается на Player рядом с PlayerBody.
/// </summary>
public class ModuleInventory : MonoBehaviour
{
    [SerializeField] private List<ModuleData> modules = new List<ModuleData>();

    public List<ModuleData> Modules => modules;

    public void AddModule(ModuleData module)
    {
        if (module == null) return;
        modules.Add(module);
        GameLogger.Module($"[Inventory] + {module.moduleName} [{module.slot}] (всего {modules.Count})");
    }

    public void ClearAllModules()
    {
        modules.Clear();
    }

    /// <summary>
    /// Надеть модуль из инвентаря. Снятый модуль того же слота возвращается в инвентарь.
    /// Отторжение сбрасывает сам ModuleRejection по событию смены модуля (rejection может быть null).
    /// </summary>
    public void EquipFromInventory(ModuleData module, PlayerBody body, ModuleRejection rejection)
    {
        if (module == null || body == null || !modules.Remove(module)) return;

        ModuleData old = module.slot == ModuleSlot.Arm ? body.equippedArm : body.equippedLeg;
        if (old != null) modules.Add(old);

        body.EquipModule(module);
        GameLogger.Module($"[Inventory] Надет {module.moduleName}, в инвентарь: {(old != null ? old.moduleName : "—")}");
    }
}
