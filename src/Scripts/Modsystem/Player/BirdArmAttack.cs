/*
 * Fires a feather projectile for the arm attack. ExecuteAttack starts a coroutine that waits out
 * the windup, picks the damage, aims along the horizontal facing of the combat component and
 * spawns one projectile.
 */
using UnityEngine;
using System.Collections;

public class BirdArmAttack : PlayerAttackBehaviour
{
    [Header("Projectile")]
    [SerializeField] private FeatherProjectile projectilePrefab;
    [SerializeField] private LayerMask enemyLayer;
    [SerializeField] private float spawnOffset = 0.6f;
    [SerializeField] private float windup = 0.08f;
    [SerializeField] private int projectilePierce = 1;

    [Header("Projectile parameters (fallback)")]
    [SerializeField] private float projectileSpeed = 12f;
    [SerializeField] private float projectileRange = 8f;
    [SerializeField] private float projectileDamage = 6f;

    public override void ExecuteAttack(int comboStep, bool rejected)
    {
        // comboStep is ignored, and each call runs its own coroutine, so rapid calls each produce
        // a projectile.
        StartCoroutine(DoAttack(rejected));
    }

    private IEnumerator DoAttack(bool rejected)
    {
        if (windup > 0f)
        {
            yield return new WaitForSeconds(windup);
        }

        // Checked after the wait, since Combat may be gone by then; in that case nothing is
        // spawned.
        if (Combat == null) yield break;

        // Конфиг-параметры (fallback)
        float dmg = projectileDamage;

        if (Body != null && Body.equippedArm != null)
        {
            dmg = Body.equippedArm.attackDamage;
        }

        if (rejected)
        {
            // A rejected module deals a tenth of the damage, so 6 becomes 0.6.
            dmg *= 0.1f;
        }

        Vector3 dir = Combat.transform.right;
        // Keeps only the sign of the facing's x: a right vector of (0.8, 0, 0.6) gives (1, 0, 0).
        dir = new Vector3(dir.x, 0f, 0f).normalized;
        Vector3 pos = Combat.AttackOrigin + dir * spawnOffset;

        SpawnProjectile(pos, dir, projectileSpeed, projectileRange, dmg);
    }

    public override void ExecuteDodge(Vector3 dir, bool rejected)
    {
    }

    private void SpawnProjectile(Vector3 pos, Vector3 dir, float speed, float range, float damage)
    {
        if (projectilePrefab == null)
        {
            Debug.LogWarning("[BirdArmAttack] projectilePrefab not assigned");
            return;
        }
        FeatherProjectile p = Instantiate(projectilePrefab, pos, Quaternion.identity);
        p.transform.position = pos;
        p.Initialize(dir, speed, range, damage, enemyLayer, projectilePierce);
    }
}
