/*
 * Asset describing one arm or leg module: its species and slot, a compatibility value limited to
 * 0..1 in the inspector, attack and speed stats, prefabs, and the local transforms for its visual
 * on the player and in the UI.
 */
using UnityEngine;

/// <summary>
/// Данные модуля (рука или нога животного), который игрок может надеть.
/// </summary>
[CreateAssetMenu(fileName = "NewModule", menuName = "Game/Module Data")]
public class ModuleData : ScriptableObject
{
    [Header("Info")]
    public string moduleName;
    public string species;
    public ModuleSlot slot;
    [Tooltip("Совместимость, если нет знакомства с видом (0..1)")]
    [Range(0f, 1f)] public float compatibility = 0.1f;

    [Header("Stats")]
    public float attackDamage = 10f;
    public float attackRange = 1.5f;
    public float attackCooldown = 0.5f;
    public float passiveSpeedBonus;
    public string attackDescription;

    [Header("Prefabs")]
    public Sprite icon;
    public GameObject visualPrefab;
    public GameObject pickupPrefab;
    public PlayerAttackBehaviour attackBehaviourPrefab;

    [Header("Animation")]
    public RuntimeAnimatorController armController;
    public RuntimeAnimatorController legController;

    [Header("Visual (на игроке)")]
    public Vector3 visualOffset;
    public Vector3 visualRotation;
    /// <summary>
    /// Defaults to one so that an untouched module keeps its prefab size. ChildNPC applies the
    /// offset, the rotation as Euler degrees and this scale as local values.
    /// </summary>
    public Vector3 visualScale = Vector3.one;

    [Header("Visual (в UI)")]
    public Vector2 uiVisualOffset;
    public Vector2 uiVisualScale = Vector2.one;
    public float uiVisualRotation;
}

public enum ModuleSlot { Arm, Leg }
