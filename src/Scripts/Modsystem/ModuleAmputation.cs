/*
 * Removes the module in a given slot through PlayerBody.UnequipModule and keeps nothing of it. It
 * logs either the lost module's name or that the slot was empty.
 */
using UnityEngine;

/// <summary>
/// Ампутация: модуль из слота отрезается и теряется.
/// </summary>
[RequireComponent(typeof(PlayerBody))]
public class ModuleAmputation : MonoBehaviour
{
    private PlayerBody playerBody;

    private void Awake()
    {
        playerBody = GetComponent<PlayerBody>();
    }

    public void Amputate(ModuleSlot slot)
    {
        ModuleData lost = playerBody.UnequipModule(slot);
        GameLogger.Module(lost != null
            ? $"[Amputation] {slot}: {lost.moduleName} отрезан и потерян"
            : $"[Amputation] {slot}: слот пуст, нечего отрезать");
    }
}
