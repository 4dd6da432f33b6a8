/*
 * Holds one enemy type's prefab, animator, combat stats and score reward as an asset made from the
 * Game/Enemy Data menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewEnemy", menuName = "Game/Enemy Data")]
public class EnemyData : ScriptableObject
{
    [Header("Info")]
    public string enemyName;
    public GameObject prefab;

    [Header("Animation")]
    public RuntimeAnimatorController animatorController;

    [Header("Stats")]
    public float maxHealth = 50f;
    public float moveSpeed = 3f;
    public float attackDamage = 10f;
    public float attackRange = 1.5f;
    public float attackCooldown = 1.0f;
    public float detectionRange = 8f;
    public float idleDistance = 3.5f;
    public float attackApproachDistance = 1.3f;
    [Header("Rewards")]
    public int scoreValue = 100;
}
