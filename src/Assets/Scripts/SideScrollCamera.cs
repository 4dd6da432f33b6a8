/*
 * Follows a target along X only and keeps Y and Z fixed at the offset values. Each LateUpdate
 * estimates the target's X speed and eases a look-ahead toward the direction of motion. It then
 * clamps the desired X so the visible area stays inside the zone bounds or level bounds, and lerps
 * toward that X. A fading sine shake is added on X on top of the stored base position. Other code
 * reaches the camera through the static Instance to trigger shakes and to lock or unlock zone
 * bounds.
 */
using UnityEngine;

/// <summary>
/// Camera following the player along X (side-scroll).
/// Жёсткие границы уровня задаются через SetLevelBounds().
/// </summary>
public class SideScrollCamera : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 offset = new Vector3(0, 4, -14);
    [SerializeField] private float smoothSpeed = 8f;
    
    [Header("Look Ahead")]
    [SerializeField] private float lookAheadDistance = 2f;
    [SerializeField] private float lookAheadSmooth = 4f;

    [Header("Level Bounds (глобальные)")]
    [Tooltip("Использовать глобальные ограничения уровня по X")]
    [SerializeField] private bool useLevelBounds = true;
    [SerializeField] private float levelMinX = -50f;
    [SerializeField] private float levelMaxX = 50f;

    [Header("Screen Shake")]
    [SerializeField] private float defaultShakeDuration = 0.12f;
    [SerializeField] private float defaultShakeMagnitude = 0.15f;
    [SerializeField] private float killShakeDuration = 0.20f;
    [SerializeField] private float killShakeMagnitude = 0.35f;

    private float currentLookAheadX;
    private float lastTargetX;
    private Rigidbody targetRb;

    // Локальные границы текущей зоны (переопределяют глобальные)
    private bool useZoneBounds;
    private float zoneMinX;
    private float zoneMaxX;

    // Shake state
    private float shakeTimer;
    private float shakeDuration;
    private float shakeMagnitude;
    private float shakeOscillations;
    private Vector3 basePosition;

    public static SideScrollCamera Instance { get; private set; }

    void Awake()
    {
        // Whichever camera runs Awake last becomes Instance.
        Instance = this;
    }

    void Start()
    {
        if (target == null) return;

        targetRb = target.GetComponent<Rigidbody>();
        lastTargetX = target.position.x;

        float camX = target.position.x + offset.x;
        if (useLevelBounds)
            camX = ClampCameraX(camX);

        basePosition = new Vector3(camX, offset.y, offset.z);
        transform.position = basePosition;
    }

    void LateUpdate()
    {
        if (target == null) return;

        float fixedY = offset.y;
        float fixedZ = offset.z;

        // === Velocity-based look-ahead ===
        float targetVelX = 0f;
        if (targetRb != null)
        {
            targetVelX = targetRb.linearVelocity.x;
        }
        else
        {
            // Without a Rigidbody, speed comes from the position change since the last frame; the
            // floor on deltaTime avoids a division by zero.
            targetVelX = (target.position.x - lastTargetX) / Mathf.Max(Time.deltaTime, 0.000001f);
        }

        // Speeds under 0.1 units per second aim the look-ahead back to 0, and faster motion aims
        // it at ±lookAheadDistance.
        float lookAheadTarget = Mathf.Abs(targetVelX) > 0.1f
            ? Mathf.Sign(targetVelX) * lookAheadDistance
            : 0f;

        // This lerp is scaled by frame time. At speed 5, with the defaults 2 and 4 and a 0.016 s
        // frame, the look-ahead moves from 0 to 2 × 0.064 = 0.128.
        currentLookAheadX = Mathf.Lerp(currentLookAheadX, lookAheadTarget, lookAheadSmooth * Time.deltaTime);

        // === Target camera X (с look-ahead) ===
        float targetX = target.position.x + offset.x + currentLookAheadX;

        // === Жёсткие границы уровня — камера НИКОГДА не выходит за края ===
        targetX = ClampCameraX(targetX);

        // === Плавное движение по X ===
        float x = Mathf.Lerp(transform.position.x, targetX, smoothSpeed * Time.deltaTime);

        // Store base position before shake
        basePosition = new Vector3(x, fixedY, fixedZ);
        // The unshaken position is written first and kept in basePosition, so the shake below is
        // an offset on top of it.
        transform.position = basePosition;

        lastTargetX = target.position.x;

        // === Screen shake ===
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.deltaTime;
            float elapsed = shakeDuration - shakeTimer;
            // normalizedTime falls from 1 to 0 as the timer runs out and fades the shake; the
            // floor guards against a zero duration.
            float normalizedTime = Mathf.Clamp01(shakeTimer / Mathf.Max(shakeDuration, 0.000001f));

            // The sine completes shakeOscillations cycles over the duration. With the defaults,
            // 0.03 s into a 0.12 s shake the wave is sin(π/2) = 1 and the fade is 0.75, which
            // gives an offset of 0.15 × 0.75 ≈ 0.11.
            float wave = Mathf.Sin(elapsed / Mathf.Max(shakeDuration, 0.000001f) * shakeOscillations * Mathf.PI * 2f);
            float shakeOffset = wave * shakeMagnitude * normalizedTime;

            transform.position = basePosition + new Vector3(shakeOffset, 0f, 0f);
        }
    }

    public void SetDeadZone(bool locked)
    {
        // This overload only unlocks; passing true does nothing.
        if (!locked) useZoneBounds = false;
    }

    public void SetDeadZone(bool locked, Transform leftBorder, Transform rightBorder)
    {
        if (locked && leftBorder != null && rightBorder != null)
        {
            useZoneBounds = true;
            // Min and max make the borders order-free, and zone bounds take priority over level
            // bounds in ClampCameraX.
            zoneMinX = Mathf.Min(leftBorder.position.x, rightBorder.position.x);
            zoneMaxX = Mathf.Max(leftBorder.position.x, rightBorder.position.x);
            GameLogger.Level($"[Camera] Zone LOCKED: {zoneMinX:F1}..{zoneMaxX:F1} (halfW={GetCameraHalfWidth():F1})");
        }
        else
        {
            // A null border also unlocks the zone, even when locked is true.
            useZoneBounds = false;
            GameLogger.Level($"[Camera] Zone UNLOCKED (locked={locked}, left={leftBorder}, right={rightBorder})");
        }
    }

    /// <summary>Invoke screen shake with default parameters.</summary>
    public void Shake()
    {
        Shake(defaultShakeDuration, defaultShakeMagnitude);
    }

    /// <summary>Invoke screen shake with kill parameters.</summary>
    public void ShakeKill()
    {
        Shake(killShakeDuration, killShakeMagnitude, 2f);
    }

    /// <summary>Invoke screen shake with custom parameters.</summary>
    public void Shake(float duration, float magnitude, float oscillations = 1f)
    {
        // A new shake replaces any running one instead of stacking with it.
        shakeTimer = duration;
        shakeDuration = duration;
        shakeMagnitude = magnitude;
        shakeOscillations = oscillations;
    }

    public void SetLevelBounds(float minX, float maxX)
    {
        useLevelBounds = true;
        levelMinX = minX;
        levelMaxX = maxX;
    }

    // =========================================================================
    // Границы камеры — камера НИКОГДА не выходит за края карты
    // =========================================================================

    /// <summary>
    /// Ограничивает X камеры так, чтобы её видимая область
    /// не выходила за границы карты. Применяется всегда.
    /// </summary>
    private float ClampCameraX(float x)
    {
        float halfW = GetCameraHalfWidth();
        float minB, maxB;
        if (useZoneBounds)
        {
            minB = zoneMinX;
            maxB = zoneMaxX;
        }
        else if (useLevelBounds)
        {
            minB = levelMinX;
            maxB = levelMaxX;
        }
        else
            return x;

        // Insetting by half the view width keeps the visible edges inside the bounds: for −50..50
        // with halfW 10 the camera X stays in −40..40. A span narrower than the view, such as 15
        // units wide with halfW 10, centres the camera instead.
        float minCamX = minB + halfW;
        float maxCamX = maxB - halfW;

        // Если камера шире уровня — фиксируем по центру
        if (minCamX > maxCamX)
            return (minB + maxB) * 0.5f;

        return Mathf.Clamp(x, minCamX, maxCamX);
    }

    /// <summary>
    /// Возвращает половину видимой ширины камеры в мировых единицах.
    /// </summary>
    private float GetCameraHalfWidth()
    {
        Camera cam = GetComponent<Camera>();
        // Without a Camera component the half-width is 0, so clamping uses the raw bounds.
        if (cam == null) return 0f;

        if (cam.orthographic)
        {
            // ОРТО: ширина = orthographicSize * aspect
            return cam.orthographicSize * cam.aspect;
        }
        else
        {
            // ПЕРСПЕКТИВА: горизонтальный FOV зависит от aspect ratio
            // halfWidth = distance * tan(halfVFOV) * aspect
            float distance = Mathf.Abs(offset.z);
            // Distance is |offset.z|, which is the camera's distance to the plane z = 0, since the
            // camera's Z is offset.z. With a 60° FOV, distance 14 and a 16:9 aspect: 14 × tan 30°
            // × 1.778 ≈ 14.4.
            float halfVFOV = cam.fieldOfView * 0.5f * Mathf.Deg2Rad;
            return distance * Mathf.Tan(halfVFOV) * cam.aspect;
        }
    }

    void OnDrawGizmosSelected()
    {
        // Only the level bounds are drawn, as 20-unit vertical lines at the camera's Y and Z.
        if (!useLevelBounds) return;

        Gizmos.color = Color.cyan;
        // Вертикальные линии границ
        float y = transform.position.y;
        float z = transform.position.z;
        Gizmos.DrawLine(new Vector3(levelMinX, y - 10, z), new Vector3(levelMinX, y + 10, z));
        Gizmos.DrawLine(new Vector3(levelMaxX, y - 10, z), new Vector3(levelMaxX, y + 10, z));
    }
}
