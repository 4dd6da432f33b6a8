/*
 * Keeps one shared coordinator that spreads enemies over five vertical offsets and takes turns for
 * their attacks. An enemy asks GetVerticalOffsetFor for a slot and keeps it until ReleaseSlot or
 * the random clearing in each Update frees it. For attacks, an enemy calls RegisterAttacker, gets
 * a turn from TryBecomeAttacker only while it heads the queue, and must call ReleaseAttack so the
 * next one can go. CanStartAttack and NotifyAttackStarted also space out attack starts by
 * GlobalAttackDelay.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyCoordinator : MonoBehaviour
{
    public static EnemyCoordinator Instance;
    public bool IsPaused { get; private set; }

    public void PauseAll()
    {
        IsPaused = true;
    }

    public void ResumeAll()
    {
        IsPaused = false;
    }

    /// <summary>
    /// Starting at -999 lets the first CanStartAttack return true at once.
    /// </summary>
    private float _lastGlobalAttackTime = -999f;
    [SerializeField]
    public float GlobalAttackDelay = 0.4f;


    private class Slot
    {
        public EnemyAI occupant;
        public float verticalOffset;
    }

    private readonly LinkedList<EnemyAI> attackQueue = new();

    private readonly Slot[] slots = new Slot[]
    {
        new Slot { verticalOffset = -0.1f },
        new Slot { verticalOffset = -0.05f },
        new Slot { verticalOffset =  0.0f },
        new Slot { verticalOffset =  0.05f },
        new Slot { verticalOffset =  0.1f },
    };

    private void Awake()
    {
        // A second coordinator destroys its own object, so the first one stays in Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    private void Update()
    {

        ShuffleSlots();
    }

    // Назначение слота врагу
    public float GetVerticalOffsetFor(EnemyAI enemy)
    {

        // Returning the slot the enemy already holds keeps its offset the same across calls.
        foreach (var slot in slots)
            if (slot.occupant == enemy)
                return slot.verticalOffset;


        foreach (var slot in slots)
        {
            if (slot.occupant == null)
            {
                slot.occupant = enemy;
                return slot.verticalOffset;
            }
        }

        // With all five slots taken, nothing is stored and the result is 0.1 plus a random value
        // from -0.3 to 0.3, so it lands between -0.2 and 0.4 and changes on each call.
        return slots[slots.Length - 1].verticalOffset + Random.Range(-0.3f, 0.3f);

    }

    public void ReleaseSlot(EnemyAI enemy)
    {
        foreach (var slot in slots)
            if (slot.occupant == enemy)
                slot.occupant = null;
    }

    // Перемешиваем слоты, случайно освобождая их
    public void ShuffleSlots()
    {
        foreach (var slot in slots)
        {
            // At 2% per slot per frame, a slot stays held for about 50 frames on average.
            if (Random.value < 0.02f)
            {
                slot.occupant = null;
            }
        }
    }

    // Добавление врага в очередь на атаку (если он ещё не там)
    public void RegisterAttacker(EnemyAI enemy)
    {
        // A duplicate call keeps the enemy at its current place in the queue.
        if (!attackQueue.Contains(enemy))
            attackQueue.AddLast(enemy);
    }

    public bool TryBecomeAttacker(EnemyAI enemy)
    {
        if (attackQueue.First == null)
            return false;

        return attackQueue.First.Value == enemy;
    }

    public void ReleaseAttack(EnemyAI enemy)
    {
        attackQueue.Remove(enemy);
    }



    public bool CanStartAttack()
    {
        // Example: after an attack at 10.0 with a 0.4 delay, this returns true from 10.4.
        return Time.time >= _lastGlobalAttackTime + GlobalAttackDelay;
    }

    public void NotifyAttackStarted()
    {
        _lastGlobalAttackTime = Time.time;
    }
}
