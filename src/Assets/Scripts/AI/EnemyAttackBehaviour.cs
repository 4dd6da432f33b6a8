using UnityEngine;

/// <summary>
/// Базовый класс атаки врага. Наследуют BirdAttackBehaviour (пикирующий бросок),
/// CatAttackBehaviour (рывок + combo + отскок), OctopusAttackBehaviour.
/// Если у агента нет своего behaviour — используется DefaultAttackBehaviour
/// (базовый подход + короткий hit).
/// </summary>
public abstract class EnemyAttackBehaviour : MonoBehaviour
{
    protected EnemyAI AI { get; private set; }
    protected Rigidbody Rb { get; private set; }
    protected EnemyData Data { get; private set; }

    private bool _sequenceActive;

    public virtual bool NeedsApproachBeforeAttack => false;

    /// <summary>
    /// Атака может стартовать за пределом attackRange (Bird/Cat делают
    /// рывок/пикирование с дистанции). Базовый класс использует это в
    /// ShouldTransitionToAttack — если true, AI готов к атаке как только
    /// цель внутри attackRange, без промежуточного подхода.
    /// </summary>
    public virtual bool StartsAttackFromDistance => false;

    /// <summary>
    /// Расстояние до цели, с которого агент решает переключиться в ATTACK.
    /// По умолчанию = Data.attackRange. Octopus переопределяет
    /// на собственный attackDistance — иначе ноги упирались в цель визуально,
    /// потому что TickAttack ждёт дистанцию attackDistance для старта атаки.
    /// </summary>
    public virtual float AttackStartDistance => Data.attackRange;

    /// <summary>
    /// Вызывается из EnemyAI в OnEnable — после того как AI уже прочитал Data.
    /// </summary>
    public void Initialize(EnemyAI ai, Rigidbody rb, EnemyData data)
    {
        AI = ai;
        Rb = rb;
        Data = data;
    }

    /// <summary>
    /// Вызывается каждый FixedUpdate из EnemyAI (пока цель в attackRange).
    /// Возвращает true, когда атака завершена.
    /// </summary>
    public bool Execute(Transform target)
    {
        if (!_sequenceActive)
        {
            _sequenceActive = true;
            OnAttackBegin(target);
        }

        bool done = TickAttack(target);
        if (done) _sequenceActive = false;
        return done;
    }

    /// <summary>
    /// Один шаг атаки. Возвращает true, когда атака завершена.
    /// </summary>
    protected abstract bool TickAttack(Transform target);

    /// <summary>
    /// Вызывается один раз при старте атаки, до первого TickAttack.
    /// Тут обычно выбирают цель и фиксируют стартовые параметры.
    /// </summary>
    protected virtual void OnAttackBegin(Transform target) { }

    /// <summary>
    /// Прерывание атаки (например, игрок убежал за пределы attackRange).
    /// По умолчанию — ничего, конкретный behaviour сам чистит свои таймеры.
    /// </summary>
    public virtual void OnInterrupt() => _sequenceActive = false;

    /// <summary>
    /// Точка подхода к цели на attack-дистанции.
    /// Сторона определяется по текущему положению врага, и Z-атака ограничена:
    /// агент не должен пытаться подойти вплотную по Z.
    /// </summary>
    protected Vector3 GetAttackApproachPoint(Transform target)
    {
        float horizontalSide = transform.position.x < target.position.x ? -1f : 1f;
        float zOffset = Mathf.Clamp(transform.position.z - target.position.z, -0.4f, 0.4f);

        return new Vector3(
            target.position.x + horizontalSide * Data.attackApproachDistance,
            transform.position.y,
            target.position.z + zOffset
        );
    }

    protected void RotateTowards(Vector3 dir)
    {
        if (Mathf.Abs(dir.x) < 0.1f) return;
        transform.rotation = Quaternion.Euler(0f, dir.x > 0f ? 0f : 180f, 0f);
    }

    protected void DealDamage(Transform target, float damage, float knockbackMulty = 1f)
    {
        // Win-анимация отключает способность врага бить — проверяем флаг даже
        // если атака уже была начата до смерти/перехода в победу игрока.
        if (AI != null && !AI.CanDealDamage) return;

        if (!target.TryGetComponent(out IDamageable damageable) || !damageable.IsAlive) return;

        Vector3 dir = (target.position - transform.position).normalized;
        dir.y = 0f;
        
        GameLogger.Enemy($"{gameObject.name} hits {target.name} for {damage}");

        damageable.TakeDamage(damage, dir, DamageType.ENEMY, knockbackMulty);
    }
}
