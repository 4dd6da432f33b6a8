/*
 * Drives one enemy through a state machine: Update advances hit timers and, from the distance to a
 * point beside the target, picks Patrol, Chase, Orbit or Attack, and FixedUpdate turns that state
 * into Rigidbody velocity. Health events feed HandleDamaged and HandleDeath, which force Stunned,
 * Knockdown or Dead and tell the EnemyCoordinator singleton to drop this enemy's attack claim.
 * Zone borders from SetZoneBorders turn patrol into a walk between the two X limits; without them
 * the enemy wanders to random points around its spawn. Update does nothing until EnemyData is
 * assigned, either in the inspector or through Init. At spawn the collider's bottom is placed on
 * the active Terrain.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Awake fetches both required components with GetComponent and uses them without null checks.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(Health))]
public class EnemyAI : MonoBehaviour
{
    [SerializeField]
    private EnemyData data;
    [SerializeField]
    private LayerMask playerLayer;

    private Rigidbody rb;
    private Collider col;
    private Health health;
    /// <summary>
    /// The current player transform; null sends Update into Patrol.
    /// </summary>
    private Transform target;

    /// <summary>
    /// Counts down to the next FindTarget call, which runs every 0.3 seconds rather than every
    /// frame.
    /// </summary>
    private float _targetSearchTimer;

    /// <summary>
    /// Each of these three timers is counted down only while the matching state is active;
    /// getUpTimer is preset by ApplyKnockdown so GetUp can start as soon as Knockdown ends.
    /// </summary>
    private float stunTimer;
    private float knockdownTimer;
    private float getUpTimer;

    private EnemyAttackBehaviour attackBehaviour;
    private Animator anim;
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Stun time for ARM hits; OCTOPUS hits scale it by a multiplier.
    /// </summary>
    [SerializeField]
    private float stun = 0.4f;

    [SerializeField]
    private float knockdown = 1.0f;

    [SerializeField]
    private float getUp = 1.0f;

    [SerializeField]
    private float patrolRadius = 4f;
    [SerializeField]
    private float patrolPointTolerance = 0.2f;

    [SerializeField]
    private float orbitSpeed = 1.5f;
    [SerializeField]
    private float orbitChangeInterval = 1.2f;

    /// <summary>
    /// Either 1 or -1, flipping the orbit between the two sideways directions.
    /// </summary>
    private float orbitDirection = 1f;

    private State state = State.Idle;
    private Vector3 spawnPoint;
    private Transform leftBorder;
    private Transform rightBorder;
    private Vector3 patrolTarget;
    /// <summary>
    /// Time.time after which Orbit may pick a new random orbitDirection.
    /// </summary>
    private float nextOrbitChange;

    /// <summary>
    /// Limits the FixedUpdate diagnostic log to the first three physics steps.
    /// </summary>
    private int _fixedUpdateLogCount = 0;
    private const int _fixedUpdateLogMax = 3;

    private bool patrolToRight = true;

    public EnemyData Data => data;
    public event Action<EnemyAI> OnDied;

    /// <summary>
    /// True in Idle, Patrol, Chase, Orbit and Attack, so hits can only come from an enemy that is
    /// not stunned, knocked down, getting up or dead.
    /// </summary>
    public bool CanDealDamage =>
        state != State.Stunned && state != State.Knockdown && state != State.Dead && state != State.GetUp;
    /// <summary>
    /// Assigning constraints replaces any constraint set on the prefab, leaving only rotation
    /// frozen so collisions cannot tip the body; Knockdown later adds a Y freeze and GetUp restores
    /// this value.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.linearDamping = 0f;
        rb.angularDamping = 0.05f;

        col = GetComponent<Collider>();
        health = GetComponent<Health>();

        attackBehaviour = GetComponent<EnemyAttackBehaviour>();
        // An enemy prefab without its own attack component falls back to DefaultAttackBehaviour,
        // so attackBehaviour is non-null after Awake.
        if (attackBehaviour == null)
        {
            attackBehaviour = gameObject.AddComponent<DefaultAttackBehaviour>();
        }

        anim = GetComponentInChildren<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    /// <summary>
    /// Runs before Start and only initializes when data came from the inspector; spawned enemies
    /// get their data through Init instead.
    /// </summary>
    private void OnEnable()
    {
        if (data != null) attackBehaviour.Initialize(this, rb, data);
    }

    private void Start()
    {
        // Recorded before the terrain snap, so random patrol points are centred on the placed
        // position; Patrol ignores their Y anyway.
        spawnPoint = transform.position;
        health.OnDeath += HandleDeath;
        health.OnDamaged += HandleDamaged;
        patrolToRight = true;
        SnapToTerrain();
        ClampToZone();
        StartCoroutine(EnsureGroundedAfterSpawnCoroutine());
        Debug.Log($"Spawn pos={transform.position} rbPos={rb?.position} rbVel={rb?.linearVelocity} colBounds={col?.bounds.extents}");
    }

    private void OnDestroy()
    {
        health.OnDeath -= HandleDeath;
        health.OnDamaged -= HandleDamaged;
    }

    private void Update()
    {
        // Dead enemies and enemies with no data skip all logic, as does everything while the
        // coordinator is paused.
        if (state == State.Dead || data == null) return;
        if (EnemyCoordinator.Instance != null && EnemyCoordinator.Instance.IsPaused)
            return;
        // The hit states are handled first and return early, so no target search or state choice
        // happens while stunned, knocked down or getting up.
        if (state == State.Stunned)
        {
            if (stunTimer > 0f)
            {
                stunTimer -= Time.deltaTime;
                UpdateAnimator();
                return;
            }
            else
            {
                // Leaving a stun fires no animator trigger; only IsWalking changes, and the next
                // frame re-evaluates the target.
                state = State.Chase;
                UpdateAnimator();
                return;
            }
        }
        if (state == State.Knockdown)
        {
            if (knockdownTimer > 0f)
            {
                knockdownTimer -= Time.deltaTime;
                UpdateAnimator();
                return;
            }
            else
            {
                // Knockdown ends in GetUp, whose timer was already set by ApplyKnockdown.
                state = State.GetUp;
                OnStateChanged(state);
                UpdateAnimator();
                return;
            }
        }
        if (state == State.GetUp)
        {
            if (getUpTimer > 0f)
            {
                getUpTimer -= Time.deltaTime;
                UpdateAnimator();
                return;
            }
            else
            {
                if (rb != null)
                {
                    // Removes the Y freeze that ApplyKnockdown added.
                    rb.constraints = RigidbodyConstraints.FreezeRotation;
                }
                col.enabled = true;
                state = State.Chase;
                UpdateAnimator();
                return;
            }
        }
        _targetSearchTimer -= Time.deltaTime;
        if (_targetSearchTimer <= 0f)
        {
            FindTarget();
            _targetSearchTimer = 0.3f;
        }

        if (target == null)
        {
            // A fresh patrol point is picked only on entering Patrol, so an ongoing walk is not
            // reset every frame.
            if (state != State.Patrol) SetNewPatrolPoint();
            state = State.Patrol;
            UpdateAnimator();
            return;
        }

        EnemyCoordinator.Instance?.RegisterAttacker(this);
        // Distances are measured to the point beside the target where the enemy wants to stand,
        // not to the target itself.
        Vector3 idlePoint = GetIdlePoint(target);

        float idleDist = Vector3.Distance(transform.position, idlePoint);

        if (state == State.Patrol && target != null)
        {
            GameLogger.Enemy($"{gameObject.name}: Patrol has target, dist={idleDist:F1} idleDist*1.2={data.idleDistance * 1.2f:F1}");
        }
        State prevState = state;
        // For example, with idleDistance 2 the attack band is under 2.4: there the enemy attacks
        // if there is no coordinator or the coordinator grants the attack, else it orbits; beyond
        // detectionRange the target is dropped and Idle lasts one frame before the null-target
        // branch turns it into Patrol; anything between is Chase. Because && binds tighter than
        // ||, TryBecomeAttacker is only called once CanStartAttack returns true.
        if (idleDist > data.detectionRange)
        {
            target = null;
            state = State.Idle;
        }
        else if (idleDist < data.idleDistance * 1.2f && (EnemyCoordinator.Instance == null || EnemyCoordinator.Instance.CanStartAttack() && EnemyCoordinator.Instance.TryBecomeAttacker(this)))
        {
            state = State.Attack;
        }
        else if (idleDist < data.idleDistance * 1.2f)
        {
            state = State.Orbit;
        }
        else
        {
            state = State.Chase;

        }
        if (state != prevState)
        {
            // Leaving Attack for any other state interrupts the attack behaviour and frees the
            // coordinator's attack slot.
            if (prevState == State.Attack && state != State.Attack)
            {
                if (attackBehaviour != null)
                {
                    attackBehaviour.OnInterrupt();
                }

                EnemyCoordinator.Instance?.ReleaseAttack(this);
            }
            GameLogger.Enemy($"{gameObject.name}: {prevState} → {state}");
            OnStateChanged(state);
        }

        UpdateAnimator();
    }

    private void FixedUpdate()
    {
        if (EnemyCoordinator.Instance != null && EnemyCoordinator.Instance.IsPaused)
            return;
        if (_fixedUpdateLogMax > _fixedUpdateLogCount)
        {
            Debug.Log($"[AI-{name}] Fixed#{_fixedUpdateLogCount} rb.isKinematic={rb.isKinematic} rb.pos={rb.position} transform.pos={transform.position} rb.vel={rb.linearVelocity}");
            _fixedUpdateLogCount++;
        }
        // Kinematic bodies, such as a dead enemy or one being snapped to the ground, get no
        // movement; Stunned, Knockdown and Dead have no case and keep the velocity set when they
        // were entered.
        if (rb != null && rb.isKinematic) return;
        switch (state)
        {
            case State.Chase:
                ChaseTarget();
                break;

            case State.Attack:
                AttackTarget();
                break;

            case State.Patrol:
                Patrol();
                break;

            case State.Orbit:
                Orbit();
                break;

            case State.Idle:
            case State.GetUp:
                // Horizontal motion stops but vertical velocity is kept so gravity still acts.
                SetLinearVelocitySafe(new Vector3(0f, rb.linearVelocity.y, 0f));
                break;
        }
    }
    public void SetZoneBorders(Transform left, Transform right)
    {
        leftBorder = left;
        rightBorder = right;
        // Clamping first keeps the enemy inside the new zone before a patrol point is chosen
        // there.
        ClampToZone();
        SetNewPatrolPoint();
    }
    /// <summary>
    /// With borders, for example at x=10 and x=0, a rightward walk targets x=9.9 after the 0.1
    /// margin, at the current Y and Z so the walk is along X only; without borders a random point
    /// within patrolRadius of the spawn is chosen on the XZ plane.
    /// </summary>
    void SetNewPatrolPoint()
    {
        if (leftBorder != null && rightBorder != null)
        {
            float leftX = Mathf.Min(leftBorder.position.x, rightBorder.position.x);
            float rightX = Mathf.Max(leftBorder.position.x, rightBorder.position.x);

            float targetX = patrolToRight ? rightX : leftX;
            float minMargin = 0.1f;
            targetX = Mathf.Clamp(targetX, leftX + minMargin, rightX - minMargin);

            patrolTarget = new Vector3(
                targetX,
                transform.position.y,
                transform.position.z
            );
            return;
        }

        Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * patrolRadius;
        patrolTarget = spawnPoint + new Vector3(randomCircle.x, 0, randomCircle.y);
    }
    private void Patrol()
    {
        Vector3 toTarget = patrolTarget - transform.position;
        toTarget.y = 0f;

        // Arrival is checked on the flat squared distance, so a tolerance of 0.2 means within 0.04
        // squared units; the step that arrives sets no velocity and only picks the next point.
        if (toTarget.sqrMagnitude < patrolPointTolerance * patrolPointTolerance)
        {
            if (leftBorder != null && rightBorder != null)
            {
                // Between borders, arriving flips the direction so the enemy walks back and forth.
                patrolToRight = !patrolToRight;
                SetNewPatrolPoint();
            }
            else
            {
                SetNewPatrolPoint();
            }
            return;
        }


        Vector3 dir = toTarget.normalized;
        if (leftBorder != null && rightBorder != null)
        {
            float leftX = Mathf.Min(leftBorder.position.x, rightBorder.position.x);
            float rightX = Mathf.Max(leftBorder.position.x, rightBorder.position.x);

            // Вычисляем предполагаемую X-позицию после окончательного движения
            float nextX = transform.position.x + dir.x * data.moveSpeed * Time.fixedDeltaTime;

            // Если следующее положение вне границ, очищаем компонент X
            // чтобы враг двигался только по оси Z (верх-вниз на 2D плоскости)
            if (nextX < leftX)
            {
                dir.x = 0;
            }
            else if (nextX > rightX)
            {
                dir.x = 0;
            }
        }

        // With x cleared at a border, the remaining Z part of the normalized direction gives a
        // speed below moveSpeed.
        SetLinearVelocitySafe(new Vector3(dir.x * data.moveSpeed, rb.linearVelocity.y, dir.z * data.moveSpeed));
        RotateTowards(dir);
    }
    /// <summary>
    /// The direction (-z, 0, x) is the flat vector to the player turned by 90 degrees, so the enemy
    /// circles sideways while facing the player; the random flip every orbitChangeInterval varies
    /// the circling. The velocity set here has zero Y, unlike Chase and Patrol, which keep vertical
    /// velocity.
    /// </summary>
    private void Orbit()
    {
        if (Time.time >= nextOrbitChange)
        {
            orbitDirection = UnityEngine.Random.value > 0.5f ? 1f : -1f;
            nextOrbitChange = Time.time + orbitChangeInterval;
        }

        Vector3 toPlayer = target.position - transform.position;
        toPlayer.y = 0;


        Vector3 orbitDir = new Vector3(-toPlayer.z, 0, toPlayer.x).normalized * orbitDirection;

        SetLinearVelocitySafe(orbitDir * orbitSpeed);
        RotateTowards(toPlayer);
    }
    private void FindTarget()
    {

        // A target that is still active is kept, so FindTarget only scans again after the target
        // is lost or deactivated.
        if (target != null && target.gameObject.activeInHierarchy)
        {
            return;
        }


        // Of all colliders on playerLayer within detectionRange, the one whose standing point is
        // nearest wins; with no hits the target stays null.
        Collider[] hits = Physics.OverlapSphere(transform.position, data.detectionRange, playerLayer);

        float closestDist = float.MaxValue;
        target = null;

        foreach (Collider hit in hits)
        {
            Vector3 idlePoint = GetIdlePoint(hit.transform);
            float dist = Vector3.Distance(transform.position, idlePoint);

            if (dist < closestDist)
            {
                closestDist = dist;
                target = hit.transform;
            }
        }
    }
    /// <summary>
    /// Returns a spot idleDistance from the target on the enemy's own side, at the enemy's height.
    /// For example, enemy at x=3, z=5, target at x=10, z=1, idleDistance 2: x becomes 8 and the Z
    /// gap of 4 is clamped to 1.5, giving z=2.5.
    /// </summary>
    Vector3 GetIdlePoint(Transform tf)
    {
        Vector3 pos = tf.position;
        float offset = (transform.position.x < pos.x ? -1f : 1f) * data.idleDistance;

        float zOffset = Mathf.Clamp(transform.position.z - pos.z, -1.5f, 1.5f);

        return new Vector3(pos.x + offset, transform.position.y, pos.z + zOffset);
    }
    private void ChaseTarget()
    {
        if (target == null) return;

        // Chase uses a Z offset handed out by the coordinator, or 0 without one, instead of the
        // clamped offset from GetIdlePoint, so chasers can line up at different depths.
        float zOffset = EnemyCoordinator.Instance != null ? EnemyCoordinator.Instance.GetVerticalOffsetFor(this) : 0f;
        Vector3 idlePoint = target.position + new Vector3(
                transform.position.x < target.position.x ? -data.idleDistance : data.idleDistance,
                0,
                zOffset
            ) - transform.position;
        idlePoint.y = 0f;

        // Within 0.2 units of the standing point the enemy stops horizontally instead of jittering
        // around it.
        if (idlePoint.sqrMagnitude < 0.04f)
        {
            SetLinearVelocitySafe(new Vector3(0f, rb.linearVelocity.y, 0f));
            return;
        }

        Vector3 dir = idlePoint.normalized;
        SetLinearVelocitySafe(new Vector3(dir.x * data.moveSpeed, rb.linearVelocity.y, dir.z * data.moveSpeed));
        RotateTowards(dir);
    }

    private void AttackTarget()
    {
        if (target == null) return;

        // Execute returns true once the attack behaviour has finished its attack.
        bool finished = attackBehaviour.Execute(target);
        if (finished)
        {
            GameLogger.Enemy($"{gameObject.name}: AttackBehaviour done (FixedUpdate#{Time.frameCount}), returning to Chase");
            EnemyCoordinator.Instance?.NotifyAttackStarted();
            EnemyCoordinator.Instance?.ReleaseAttack(this);
            // This switches to Chase from the physics step without OnStateChanged; Update then
            // sees Chase as the previous state, so the interrupt branch is skipped, and if the
            // target is still in range Update may pick Attack again and fire a new Attack trigger.
            state = State.Chase;
            GameLogger.Enemy($"{gameObject.name}: State changed to Chase in FixedUpdate, waiting for Update()");
        }
    }

    private void RotateTowards(Vector3 dir)
    {
        // When movement is almost purely along Z, the current facing is kept so the sprite does
        // not flip back and forth.
        if (Mathf.Abs(dir.x) < 0.1f)
            return;

        float yRotation = dir.x > 0 ? 0f : 180f;
        transform.rotation = Quaternion.Euler(0, yRotation, 0);
    }

    /// <summary>
    /// Overrides any current state, including Attack, and a new stun replaces the remaining stun
    /// time instead of adding to it.
    /// </summary>
    public void ApplyStun(float duration)
    {
        stunTimer = duration;
        state = State.Stunned;
        SetLinearVelocitySafe(Vector3.zero);
        EnemyCoordinator.Instance?.ReleaseAttack(this);

        if (attackBehaviour != null)
        {
            attackBehaviour.OnInterrupt();
        }

        OnStateChanged(state);
    }
    private void HandleDamaged(DamageType type)
    {
        // Hits during Knockdown or GetUp are ignored so those cannot be chained, while a hit
        // during a stun restarts it; DamageType values without a case change nothing.
        if (state == State.Dead || state == State.Knockdown || state == State.GetUp)
            return;

        switch (type)
        {
            case DamageType.ARM:
                ApplyStun(stun);
                break;
            case DamageType.LEG:
                ApplyKnockdown(knockdown, getUp);
                break;
            case DamageType.OCTOPUS:
                ApplyStun(stun * OctopusArmAttack.Instance.StunMultiplier);
                break;
        }
    }
    /// <summary>
    /// The Y freeze holds the enemy at its height while it lies down; Update removes it when GetUp
    /// ends.
    /// </summary>
    private void ApplyKnockdown(float knockDuration, float getUpDuration)
    {
        knockdownTimer = knockDuration;
        state = State.Knockdown;
        getUpTimer = getUpDuration;
        if (rb != null)
        {
            SetLinearVelocitySafe(Vector3.zero);
            rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        }

        EnemyCoordinator.Instance?.ReleaseAttack(this);

        if (attackBehaviour != null)
        {
            attackBehaviour.OnInterrupt();
        }

        OnStateChanged(state);
    }
    private void HandleDeath()
    {
        // Velocities are zeroed before the body becomes kinematic because SetLinearVelocitySafe
        // and SetAngularVelocitySafe do nothing on kinematic bodies.
        state = State.Dead; SetLinearVelocitySafe(Vector3.zero); SetAngularVelocitySafe(Vector3.zero);

        rb.isKinematic = true;

        if (attackBehaviour != null)
        {
            attackBehaviour.OnInterrupt();
        }

        OnStateChanged(state);
        // Subscribers hear of the death before the coordinator releases the attack and slot.
        OnDied?.Invoke(this);




        EnemyCoordinator.Instance?.ReleaseAttack(this);
        EnemyCoordinator.Instance?.ReleaseSlot(this);

        // The object stays for seven seconds, leaving time for the death animation.
        Destroy(gameObject, 7f);
    }

    private void UpdateAnimator()
    {
        if (anim == null) return;

        // IsWalking is true only in the three moving states.
        bool isWalking = state == State.Patrol || state == State.Chase || state == State.Orbit;

        anim.SetBool("IsWalking", isWalking);

        if (state == State.Attack || (isWalking && state == State.Chase))
        {
            GameLogger.Enemy($"{gameObject.name}: UpdateAnimator IsWalking={isWalking} state={state}");
        }
    }

    private void OnStateChanged(State newState)
    {
        if (anim == null) return;

        // All triggers are cleared first so one set earlier but not yet consumed cannot fire
        // later; Idle, Patrol, Chase and Orbit only clear them.
        anim.ResetTrigger("Attack");
        anim.ResetTrigger("Stunned");
        anim.ResetTrigger("Knockdown");
        anim.ResetTrigger("GetUp");
        anim.ResetTrigger("Death");

        switch (newState)
        {
            case State.Attack:
                anim.SetTrigger("Attack");
                break;

            case State.Stunned:
                anim.SetTrigger("Stunned");
                break;

            case State.Knockdown:
                anim.SetTrigger("Knockdown");
                break;

            case State.GetUp:
                anim.SetTrigger("GetUp");
                break;

            case State.Dead:
                anim.SetTrigger("Death");
                break;
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (data == null) return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, data.detectionRange);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, data.attackRange);

        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(patrolTarget, 0.1f);
    }





    /// <summary>
    /// Must run after Awake, since it uses attackBehaviour and rb from there; an animator
    /// controller in the data replaces the one on the child Animator.
    /// </summary>
    public void Init(EnemyData enemyData)
    {
        data = enemyData;
        attackBehaviour.Initialize(this, rb, data);

        if (data.animatorController != null && anim != null)
        {
            anim.runtimeAnimatorController = data.animatorController;
        }
    }


    /// <summary>
    /// The pivot is placed so the collider's bottom sits 0.01 above the terrain. For example,
    /// terrain height 5, a capsule of height 2 with centre Y 1 at scale 1 gives halfHeight 1 and
    /// offset 1, so desiredY is 5.01; with centre Y 0 it is 6.01.
    /// </summary>
    public void SnapToTerrain()
    {
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null) return;


        // Syncs transforms so collider bounds and position reflect any change made this frame
        // before sampling.
        Physics.SyncTransforms();
        Vector3 tPos = transform.position;
        float terrainY = terrain.SampleHeight(tPos) + terrain.GetPosition().y;
        ComputeColliderMetrics(out float halfHeight, out float localCenterY);
        float scaleY = transform.lossyScale.y;
        float scaledCenterOffset = localCenterY * scaleY;
        float desiredY = terrainY + 0.01f - scaledCenterOffset + halfHeight;
        if (rb != null)
        {
            bool wasKinematic = rb.isKinematic;
            // The body is made kinematic while it is moved so physics does not act on it, then its
            // previous mode is restored.
            rb.isKinematic = true;
            Vector3 p = transform.position;
            p.y = desiredY;
            rb.position = p;
            rb.MovePosition(p);
            Physics.SyncTransforms();
            transform.position = rb.position;
            rb.isKinematic = wasKinematic;
        }
        else
        {
            tPos.y = desiredY;
            transform.position = tPos;
        }

        Debug.Log($"[AI-{name}] SnapToTerrain terrainY={terrainY:F3} halfHeight={halfHeight:F3} localCenterY={localCenterY:F3} desiredY={desiredY:F3}");

    }

    void ClampToZone()
    {
        // Uses the same 0.1 margin as SetNewPatrolPoint, so a clamped enemy is never outside its
        // patrol range.
        if (leftBorder == null || rightBorder == null) return;

        float minX = Mathf.Min(leftBorder.position.x, rightBorder.position.x);
        float maxX = Mathf.Max(leftBorder.position.x, rightBorder.position.x);

        Vector3 pos = transform.position;
        pos.x = Mathf.Clamp(pos.x, minX + 0.1f, maxX - 0.1f);
        transform.position = pos;
    }

    private IEnumerator EnsureGroundedAfterSpawnCoroutine()
    {
        Debug.Log($"[AI-{name}] Start enter pos={transform.position} rb.isKinematic={rb.isKinematic} rb.vel={rb.linearVelocity}");

        // Enemies whose name contains "bird", in any case, skip grounding.
        if (data != null && data.enemyName != null && data.enemyName.ToLower().Contains("bird"))
        {
            yield break;
        }
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null) yield break;
        Physics.SyncTransforms();

        Vector3 tPos = transform.position;
        float terrainY = terrain.SampleHeight(tPos) + terrain.GetPosition().y;
        ComputeColliderMetrics(out float halfHeight, out float localCenterY);
        float scaleY = transform.lossyScale.y;
        float scaledCenterOffset = localCenterY * scaleY;
        float desiredY = terrainY + 0.01f - scaledCenterOffset + halfHeight;
        Debug.Log($"[AI-{name}] EnsureGrounded desiredY={desiredY:F3} curY={transform.position.y:F3} halfHeight={halfHeight:F3} localCenterY={localCenterY:F3}");
        const float eps = 1e-3f;
        // Only corrects a height off by more than 0.001, keeping the body kinematic for one
        // physics step before restoring it.
        if (Mathf.Abs(transform.position.y - desiredY) > eps && rb != null)
        {
            bool prevKinematic = rb.isKinematic;
            rb.isKinematic = true;
            Vector3 p = transform.position;
            p.y = desiredY;
            rb.position = p;
            rb.MovePosition(p);
            Physics.SyncTransforms();
            transform.position = rb.position;
            yield return new WaitForFixedUpdate();
            rb.isKinematic = prevKinematic;
        }

        // Clears any fall speed gathered before the snap, keeping horizontal velocity.
        if (rb != null && !rb.isKinematic)
        {
            SetLinearVelocitySafe(new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z));
        }

        Debug.Log($"[AI-{name}] EnsureGroundedAfterSpawn end pos={transform.position} rb.vel={rb.linearVelocity}");


    }
    /// <summary>
    /// Gives the collider's world half-height by collider type, 0.5 with no collider; the capsule
    /// case uses height alone.
    /// </summary>
    private float ComputeHalfHeightReliable()
    {
        if (col == null) return 0.5f;
        if (col is CapsuleCollider cap)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            return cap.height * 0.5f * ly;
        }
        if (col is BoxCollider box)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            return box.size.y * 0.5f * ly;
        }
        if (col is SphereCollider sph)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            return sph.radius * ly;
        }
        Physics.SyncTransforms();
        return col.bounds.extents.y;
    }
    /// <summary>
    /// halfHeight is in world units, but localCenterY stays in unscaled local units for known
    /// collider types; callers multiply it by lossyScale.y. Other collider types derive both from
    /// world bounds.
    /// </summary>
    private void ComputeColliderMetrics(out float halfHeight, out float localCenterY)
    {
        halfHeight = 0f;
        localCenterY = 0f;
        if (col == null) return;
        localCenterY = 0f;

        if (col is CapsuleCollider cap)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            halfHeight = cap.height * 0.5f * ly;
            localCenterY = cap.center.y;
            return;
        }
        if (col is BoxCollider box)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            halfHeight = box.size.y * 0.5f * ly;
            localCenterY = box.center.y;
            return;
        }
        if (col is SphereCollider sph)
        {
            float ly = Mathf.Abs(transform.lossyScale.y);
            halfHeight = sph.radius * ly;
            localCenterY = sph.center.y;
            return;
        }
        Physics.SyncTransforms();
        halfHeight = col.bounds.extents.y;
        localCenterY = (col.bounds.center.y - transform.position.y) / transform.lossyScale.y;
    }
    /// <summary>
    /// Kinematic or missing bodies are left untouched, so callers can call this in any state.
    /// </summary>
    private void SetLinearVelocitySafe(Vector3 v)
    {
        if (rb == null) return;

        if (rb.isKinematic) return;
        rb.linearVelocity = v;
    }
    private void SetAngularVelocitySafe(Vector3 v)
    {
        if (rb == null) return;

        if (rb.isKinematic) return;
        rb.angularVelocity = v;
    }


    /// <summary>
    /// Stunned, Knockdown, GetUp and Dead are only entered through hit and death handlers, never
    /// chosen from distance.
    /// </summary>
    private enum State { Idle, Patrol, Chase, Orbit, Attack, Stunned, Knockdown, GetUp, Dead }
}
