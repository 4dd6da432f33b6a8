/*
 * Reads move input each frame and drives a Rigidbody on the X–Z plane with Y position and rotation
 * frozen, facing only left or right. FixedUpdate moves the body only while it is neither dodging
 * nor attacking. Dodges come from the Sprint action, pass a direction to PlayerCombat and raise
 * OnDodge for listeners such as PlayerVisual. BeginAttack locks movement for a given time through
 * a restartable coroutine. Optional zone limits clamp X between two bounds when set, each physics
 * step outside a dodge, and right after a dodge starts.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened controller wins.
    /// </summary>
    public static PlayerController Instance;

    [Header("Movement")]
    [SerializeField] private float moveSpeed = 6f;

    [Header("Dodge")]
    [SerializeField] private float dodgeCooldown = 1f;
    [SerializeField] private float dodgeDuration = 0.2f;
    /// <summary>
    /// Starting far in the past lets the first dodge pass: with cooldown 1, Time.time + 10 is
    /// already above 1.
    /// </summary>
    private float lastDodgeTime = -10f;

    // Событие уворота
    public event System.Action OnDodge;

    // Состояние
    private Rigidbody rb;
    private InputSystem_Actions inputActions;
    private PlayerBody playerBody;
    private PlayerCombat playerCombat;

    private Vector2 moveInput;

    private bool isAttacking;
    private bool isDodging;
    private float dodgeEndTime;
    /// <summary>
    /// Only x changes, to 1 or -1; it is the dodge direction when there is no input.
    /// </summary>
    private Vector3 lastMoveDir = Vector3.right;
    private Coroutine _attackLockCoroutine;

    /// <summary>
    /// Infinite bounds leave Clamp without effect, which is what "no limit" means here.
    /// </summary>
    private float zoneMinX = float.NegativeInfinity;
    private float zoneMaxX = float.PositiveInfinity;
    private bool zoneLimitsActive;
    /// <summary>
    /// Changes only inside Move, so it keeps its last value while a dodge or attack skips Move.
    /// </summary>
    private bool isWalking;

    public float DodgeDuration => dodgeDuration;
    public bool ZoneLimitsActive => zoneLimitsActive;
    public float ZoneMinX => zoneMinX;
    public float ZoneMaxX => zoneMaxX;

    private void Awake()
    {
        Instance = this;
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        // Ротация и позиция по Y заморожены.
        rb.constraints = RigidbodyConstraints.FreezeRotation
                       | RigidbodyConstraints.FreezePositionY;

        inputActions = new InputSystem_Actions();
        playerBody = GetComponent<PlayerBody>();
        playerCombat = GetComponent<PlayerCombat>();
    }

    private void OnEnable()
    {
        inputActions.Player.Enable();
        // started fires once per press, not repeatedly while held.
        inputActions.Player.Sprint.started += OnDodgeInput;
    }

    private void OnDisable()
    {
        inputActions.Player.Sprint.started -= OnDodgeInput;
        inputActions.Player.Disable();
    }

    private void Update()
    {
        moveInput = inputActions.Player.Move.ReadValue<Vector2>();

        // The dodge ends by elapsed time and not by physics steps.
        if (isDodging && Time.time >= dodgeEndTime)
            isDodging = false;
    }

    private void FixedUpdate()
    {
        // During a dodge the velocity from PerformLegDodge is left untouched.
        if (!isDodging && !isAttacking)
            Move();

        // Pulls the body back inside with MovePosition once the dodge has ended.
        if (zoneLimitsActive && !isDodging)
        {
            Vector3 pos = transform.position;
            float clampedX = Mathf.Clamp(pos.x, zoneMinX, zoneMaxX);
            if (!Mathf.Approximately(pos.x, clampedX))
            {
                pos.x = clampedX;
                rb.MovePosition(pos);
            }
        }
    }

    private void Move()
    {
        Vector3 dir = new Vector3(moveInput.x, 0, moveInput.y);

        // 0.01 squared magnitude is a dead zone of stick length 0.1.
        if (dir.sqrMagnitude > 0.01f)
        {
            isWalking = true;

            if (dir.x > 0)
                lastMoveDir.x = 1;
            else if (dir.x < 0)
                lastMoveDir.x = -1;

            // Бонус скорости от ноги с pasive_speed_bonus
            float speedBonus = playerBody != null && playerBody.equippedLeg != null
                ? playerBody.equippedLeg.passiveSpeedBonus
                : 0f;
            // Example: moveSpeed 6 with passiveSpeedBonus 0.25 gives 6 × 1.25 = 7.5.
            float effectiveSpeed = moveSpeed * (1f + speedBonus);

            Vector3 velocity = new Vector3(
                dir.normalized.x * effectiveSpeed,
                rb.linearVelocity.y,
                dir.normalized.z * effectiveSpeed
            );

            if (zoneLimitsActive)
            {
                // Predicts X one fixed step ahead and zeroes only outward X velocity, so the
                // player can still move back inside or along Z.
                float nextX = transform.position.x + velocity.x * Time.fixedDeltaTime;
                if (nextX < zoneMinX - 0.0001f && velocity.x < 0f) velocity.x = 0f;
                else if (nextX > zoneMaxX + 0.0001f && velocity.x > 0f) velocity.x = 0f;
            }

            // A kinematic body ignores velocity, so it is not written then.
            if (!rb.isKinematic)
                rb.linearVelocity = velocity;

            // The Vector2 converts to (x, y, 0); only x decides facing.
            RotateTowards(moveInput);
        }
        else
        {
            isWalking = false;

            if (!rb.isKinematic)
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
        }

        if (zoneLimitsActive)
        {
            Vector3 posAfterMove = transform.position;
            // Second check on the current position stops velocity that would keep pushing against
            // a bound the body already touches.
            bool atMin = posAfterMove.x <= zoneMinX + 0.001f;
            bool atMax = posAfterMove.x >= zoneMaxX - 0.001f;

            if (atMin && rb.linearVelocity.x < 0f)
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, rb.linearVelocity.z);
            if (atMax && rb.linearVelocity.x > 0f)
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, rb.linearVelocity.z);
        }
    }

    public void SetZoneLimits(float minX, float maxX)
    {
        zoneLimitsActive = true;
        // Arguments given in either order are sorted, and the position is snapped into range at
        // once through the transform.
        zoneMinX = Mathf.Min(minX, maxX);
        zoneMaxX = Mathf.Max(minX, maxX);

        Vector3 pos = transform.position;
        pos.x = Mathf.Clamp(pos.x, zoneMinX, zoneMaxX);
        transform.position = pos;
    }

    public void ClearZoneLimits()
    {
        // Only removes the limits; the player is not moved.
        zoneLimitsActive = false;
        zoneMinX = float.NegativeInfinity;
        zoneMaxX = float.PositiveInfinity;
    }

    public void BeginAttack(float lockTime)
    {
        // Stopping the previous lock means a new attack counts its lock from now, instead of an
        // older coroutine clearing isAttacking early.
        if (_attackLockCoroutine != null)
        {
            StopCoroutine(_attackLockCoroutine);
            _attackLockCoroutine = null;
        }

        isAttacking = true;
        rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
        _attackLockCoroutine = StartCoroutine(AttackLockCoroutine(lockTime));
    }

    private System.Collections.IEnumerator AttackLockCoroutine(float lockTime)
    {
        // A zero or negative lock clears the flag at once, during StartCoroutine itself.
        if (lockTime <= 0f)
        {
            isAttacking = false;
            _attackLockCoroutine = null;
            yield break;
        }

        yield return new WaitForSeconds(lockTime);
        isAttacking = false;
        _attackLockCoroutine = null;
    }

    private void OnDodgeInput(InputAction.CallbackContext ctx)
    {
        // Example: cooldown 1 and last dodge at 3.0 s; a press at 3.6 s is ignored and one at 4.0
        // s is accepted.
        if (Time.time - lastDodgeTime < dodgeCooldown)
            return;

        lastDodgeTime = Time.time;

        isDodging = true;
        dodgeEndTime = Time.time + dodgeDuration;

        Vector3 dodgeDir;
        if (moveInput.sqrMagnitude > 0.01f)
            dodgeDir = new Vector3(moveInput.x, 0, moveInput.y).normalized;
        else
            dodgeDir = new Vector3(lastMoveDir.x, 0, 0).normalized;

        // Horizontal velocity is cleared first so PerformLegDodge starts from rest.
        rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
        playerCombat.PerformLegDodge(dodgeDir);

        // Ограничиваем границу И ТОЛЬКО ПОСЛЕ ПЕРЕКАТА
        if (zoneLimitsActive)
        {
            Vector3 pos = transform.position;
            float clampedX = Mathf.Clamp(pos.x, zoneMinX, zoneMaxX);
            if (!Mathf.Approximately(pos.x, clampedX))
            {
                pos.x = clampedX;
                transform.position = pos;
            }

            // Обнуляем velocity.x если ушли за границу
            if ((transform.position.x <= zoneMinX + 0.001f && rb.linearVelocity.x < 0f) ||
                (transform.position.x >= zoneMaxX - 0.001f && rb.linearVelocity.x > 0f))
                rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, rb.linearVelocity.z);
        }

        // Raised only for accepted dodges, after the combat call.
        OnDodge?.Invoke();
    }

    private void RotateTowards(Vector3 dir)
    {
        // Near-vertical input keeps the current facing; 180° turns the player left.
        if (Mathf.Abs(dir.x) < 0.1f)
            return;

        float angle = dir.x > 0 ? 0f : 180f;
        transform.rotation = Quaternion.Euler(0f, angle, 0f);
    }

    public bool IsRunning()
    {
        return isWalking;
    }
}
