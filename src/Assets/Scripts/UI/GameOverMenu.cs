/*
 * Shows the game-over panel and records the end of a run. Show gathers every inventory module plus
 * the equipped arm and leg, then hands that list and the equipped pair to
 * G.gameState.SetEndRunSnapshot. If a meta-progression manager exists, each module also earns a
 * familiarity point. The static IsActive flag stays true from Show until the continue button loads
 * the end scene; Awake clears it and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Экран конца забега (последняя жизнь потеряна).
/// Снимает снапшот модулей для EndScene и записывает привыкание за забег.
/// </summary>
public class GameOverMenu : MonoBehaviour
{
    public static GameOverMenu Instance { get; private set; }
    public static bool IsActive { get; private set; }

    [SerializeField] private GameObject panel;
    [SerializeField] private string endSceneName = "EndScene";

    private void Awake()
    {
        // Instance is overwritten by whichever Awake runs last; duplicates are not checked.
        Instance = this;
        IsActive = false;
        if (panel != null) panel.SetActive(false);
    }

    public void Show()
    {
        IsActive = true;
        if (panel != null) panel.SetActive(true);

        // Снапшот: весь инвентарь + то, что надето
        List<ModuleData> all = new List<ModuleData>();
        ModuleData arm = null;
        ModuleData leg = null;
        PlayerBody body = FindFirstObjectByType<PlayerBody>();
        if (body != null)
        {
            ModuleInventory inventory = body.GetComponent<ModuleInventory>();
            if (inventory != null) all.AddRange(inventory.Modules);
            arm = body.equippedArm;
            leg = body.equippedLeg;
            if (arm != null) all.Add(arm);
            if (leg != null) all.Add(leg);
        }

        G.gameState.SetEndRunSnapshot(all, arm, leg);
        if (MetaProgressionManager.Instance != null)
            MetaProgressionManager.Instance.RecordRunGain(all);

        GameLogger.Level($"[GameOverMenu] Забег окончен, модулей в снапшоте: {all.Count}");
    }

    /// <summary>Кнопка «Дальше» — переход к выбору наследника.</summary>
    public void OnContinuePressed()
    {
        IsActive = false;
        SceneManager.LoadScene(endSceneName);
    }
}
