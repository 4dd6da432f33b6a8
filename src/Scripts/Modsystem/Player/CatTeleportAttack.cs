/*
 * Works as a leg dodge. It moves the rigidbody teleportDistance along dir at once, then, after one
 * physics step, slides it a further slideDistance along the flattened dir over DodgeDuration with
 * SmoothStep easing. When PlayerController zone limits are active, x is clamped to
 * ZoneMinX..ZoneMaxX at the teleport target, at the slide target and at every slide step. The
 * slide ends early at a limit and zeroes horizontal velocity there. A new dodge stops the running
 * coroutine, and each exit clears _teleportCoroutine. ExecuteAttack does nothing.
 */
using UnityEngine;
using System.Collections;

public class CatTeleportAttack : PlayerAttackBehaviour
{
    [Tooltip("Дистанция телепорта")]
    [SerializeField] private float teleportDistance = 2f;
    [Tooltip("Дистанция скольжения")]
    [SerializeField] private float slideDistance = 1f;
    /// <summary>
    /// Set at the start of each dodge from PlayerController.DodgeDuration, falling back to 0.5 s
    /// when there is no instance.
    /// </summary>
    private float slideDuration;

    Coroutine _teleportCoroutine;

    public override void ExecuteAttack(int comboStep, bool rejected)
    {
    }


    public override void ExecuteDodge(Vector3 dir, bool rejected)
    {
        Vector3 from = Combat.transform.position;
        // The teleport keeps any vertical part of dir, and only x is clamped; the slide below uses
        // the flattened direction.
        Vector3 target = from + dir.normalized * teleportDistance;

        // Ограничить телепорт боевой зоной
        Vector3 clampedTarget = target;
        if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
        {
            float minX = PlayerController.Instance.ZoneMinX;
            float maxX = PlayerController.Instance.ZoneMaxX;
            clampedTarget.x = Mathf.Clamp(target.x, minX, maxX);
        }

        // Stopping the running dodge keeps two coroutines from moving the same rigidbody at once.
        if (_teleportCoroutine != null)
        {
            StopCoroutine(_teleportCoroutine);
        }

        _teleportCoroutine = StartCoroutine(DoTeleportAndSlide(from, clampedTarget, dir));
        GameLogger.Combat($"[CatLeg] Teleport requested from {from} to {clampedTarget}");

        // Сообщаем менеджеру волн новые координаты
        EnemyWaveController.NotifyPosition(from, clampedTarget);
    }

    private IEnumerator DoTeleportAndSlide(Vector3 startPos, Vector3 targetPos, Vector3 dir)
    {
        slideDuration = PlayerController.Instance != null ? PlayerController.Instance.DodgeDuration : 0.5f;
        // 1) основной телепорт
        Rb.MovePosition(targetPos);

        // Waiting one fixed step lets the MovePosition take effect, so Rb.position read below is
        // the teleported spot.
        Physics.SyncTransforms();
        // дождаться применения перемещения
        yield return new WaitForFixedUpdate();

        // 2) после телепорта — запускаем скольжение на slideDistance в изначальном направлении
        Vector3 flatDir = new Vector3(dir.x, 0f, dir.z);
        // A zero or purely vertical dir falls back to the object's flat forward direction.
        if (flatDir.sqrMagnitude < 0.0001f)
        {
            Vector3 forward = transform.forward;
            flatDir = new Vector3(forward.x, 0f, forward.z);
        }
        flatDir = flatDir.normalized;

        Vector3 rawSlideTarget = Rb.position + flatDir * slideDistance;

        // Ограничиваем слайд-цель боевой зоной
        Vector3 slideTarget = rawSlideTarget;
        if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
        {
            float minX = PlayerController.Instance.ZoneMinX;
            float maxX = PlayerController.Instance.ZoneMaxX;
            slideTarget.x = Mathf.Clamp(rawSlideTarget.x, minX, maxX);
        }

        // Если слайд уже упёрся в границу — скользить не нужно
        if (Vector3.Distance(Rb.position, slideTarget) <= 0.001f)
        {
            _teleportCoroutine = null;
            yield break;
        }

        // линейная интерполяция в FixedUpdate, останавливаемся у границ зоны
        float elapsed = 0f;
        Vector3 slideStart = Rb.position;

        // Example: with duration 0.5 and fixedDeltaTime 0.02 the loop makes 25 steps. Time
        // advances by fixedDeltaTime per step, not by real elapsed time.
        while (elapsed < slideDuration)
        {
            float t = slideDuration <= 0f ? 1f : (elapsed / slideDuration);
            float eased = Mathf.SmoothStep(0f, 1f, t);

            Vector3 next = Vector3.Lerp(slideStart, slideTarget, eased);

            // Жёсткое ограничение по зоне на каждом шаге
            if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
            {
                float minX = PlayerController.Instance.ZoneMinX;
                float maxX = PlayerController.Instance.ZoneMaxX;
                next.x = Mathf.Clamp(next.x, minX, maxX);
            }

            Rb.MovePosition(next);

            // Если достигли одной из границ — останавливаемся
            if (PlayerController.Instance != null && PlayerController.Instance.ZoneLimitsActive)
            {
                float currentX = Rb.position.x;
                // x is compared with Approximately, so a step landing on either limit ends the
                // slide before the full duration.
                if (Mathf.Approximately(currentX, PlayerController.Instance.ZoneMinX) ||
                    Mathf.Approximately(currentX, PlayerController.Instance.ZoneMaxX))
                {
                    // Обнуляем горизонтальную скорость
                    Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
                    _teleportCoroutine = null;
                    yield break;
                }
            }

            elapsed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        // финальная фиксация слайда (уже ограничена зоной)
        Rb.MovePosition(slideTarget);

        // сбрасываем горизонтальную скорость
        Rb.linearVelocity = new Vector3(0f, Rb.linearVelocity.y, 0f);
        _teleportCoroutine = null;
    }
}
