/*
 * Turns a Wave into a shuffled queue of enemy entries, then releases them one at a time from
 * Update, spaced by the wave's spawnInterval and held back while maxEnemiesAlive tracked enemies
 * exist. Each spawn lands just outside a randomly chosen zone border. It is lifted while it
 * overlaps other colliders, then placed on the active terrain height, and its Rigidbody is made
 * dynamic again by a coroutine after a physics step. BeginWave must be called first, and
 * OnWaveCleared fires once the queue and the live list are both empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [Header("Spawn Area")]
    [SerializeField] float spawnRadius = 1.0f;
    /// <summary>
    /// Pushed outward along X: subtracted at the left border and added at the right one.
    /// </summary>
    [SerializeField] float spawnOffset = 1.5f;   // вытолкнуть за границу

    [Header("Limits")]
    [SerializeField] int maxEnemiesAlive = 8;

    // Границы зоны — передаются из EnemyWaveController
    private Transform _leftBorder;
    private Transform _rightBorder;

    /// <summary>
    /// Destroyed Unity objects compare equal to null, so RemoveAll(e =&gt; e == null) also drops
    /// enemies that were destroyed without raising OnDied.
    /// </summary>
    private readonly List<EnemyAI> _aliveEnemies = new List<EnemyAI>();
    private readonly Queue<EnemyData> _spawnQueue = new Queue<EnemyData>();

    /// <summary>
    /// Raised synchronously inside BeginWave for a null or empty wave, otherwise from Update when
    /// the wave finishes.
    /// </summary>
    public event System.Action OnWaveCleared;
    public int AliveCount => _aliveEnemies.Count;

    // ── Запуск волны ──
    private Wave _currentWave;
    private float _nextSpawnTime;
    private bool _waveActive;

    public void BeginWave(Wave wave, Transform leftBorder, Transform rightBorder)
    {
        _currentWave = wave;
        _leftBorder = leftBorder;
        _rightBorder = rightBorder;
        // Leftover queue entries are discarded, but enemies still alive from an earlier wave stay
        // tracked and count toward the cap and toward completion.
        _spawnQueue.Clear();
        _aliveEnemies.RemoveAll(e => e == null);

        if (_currentWave == null || _currentWave.enemies == null || _currentWave.enemies.Length == 0)
        {
            OnWaveCleared?.Invoke();
            return;
        }

        // Each entry is expanded into count copies, so {A x2, B x1} becomes [A, A, B]. If every
        // entry is skipped, the queue stays empty and Update reports the wave cleared once no
        // enemies remain.
        var list = new List<EnemyData>();
        foreach (WaveEnemy we in _currentWave.enemies)
        {
            if (we.data == null || we.count <= 0) continue;
            for (int i = 0; i < we.count; i++)
                list.Add(we.data);
        }

        // Fisher–Yates shuffle. The int Random.Range excludes its max, so i + 1 lets j equal i and
        // every element can stay in place.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }

        foreach (var data in list)
            _spawnQueue.Enqueue(data);

        _waveActive = true;
        // Lets the first enemy appear on the very next Update with no delay.
        _nextSpawnTime = Time.time;
    }

    void Update()
    {
        if (!_waveActive || _currentWave == null) return;

        _aliveEnemies.RemoveAll(e => e == null);

        // _waveActive is cleared before invoking, so the event fires only once per wave.
        if (_spawnQueue.Count == 0 && _aliveEnemies.Count == 0)
        {
            _waveActive = false;
            OnWaveCleared?.Invoke();
            return;
        }

        // The interval is counted from the last spawn. If the cap blocked spawning past
        // _nextSpawnTime, the next enemy appears as soon as a slot frees.
        if (_spawnQueue.Count > 0 && _aliveEnemies.Count < maxEnemiesAlive)
        {
            if (Time.time >= _nextSpawnTime)
            {
                SpawnNextEnemy();
                _nextSpawnTime = Time.time + _currentWave.spawnInterval;
            }
        }
    }

    // ── Спавн из очереди ──
    private void SpawnNextEnemy()
    {
        if (_spawnQueue.Count == 0) return;

        // A null entry or prefab still uses up its queue slot, and Update still restarts the
        // interval timer.
        var data = _spawnQueue.Dequeue();
        if (data == null || data.prefab == null) return;

        // Определяем точку спавна
        Vector3 spawnPos = GetRandomPointOnBorder();

        // Добавляем случайный оффсет в пределах spawnRadius
        Vector2 offset = Random.insideUnitCircle * spawnRadius;
        // Jitter is applied on X and Z only; Y comes from the border and is replaced later by
        // terrain placement.
        Vector3 pos = spawnPos + new Vector3(offset.x, 0f, offset.y);

        var go = Instantiate(data.prefab, pos, Quaternion.identity);
        GameLogger.Spawner($"Spawned {data.enemyName} at border");
        var rb = go.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Kept kinematic during placement so physics does not push against the position edits;
            // EnablePhysicsSafe turns this off later.
            rb.isKinematic = true;          // запретить физике толкать
        }

        int dbgId = go.GetInstanceID();
        Debug.Log($"[SPAWN-{dbgId}] Instantiated pos={go.transform.position} rb.isKinematic={rb?.isKinematic} rb.vel={rb?.linearVelocity}");

        // Prefabs without EnemyAI are instantiated but never tracked, so they count neither toward
        // the cap nor toward completion.
        if (go.TryGetComponent(out EnemyAI ai))
        {
            ai.Init(data);
            ai.SetZoneBorders(_leftBorder, _rightBorder);


            // 1) Быстрое выравнивание по высоте через SnapToTerrain
            ai.SnapToTerrain();
            Debug.Log($"[SPAWN-{dbgId}] After SnapToTerrain pos={ai.transform.position} rb.pos={rb?.position} rb.isKinematic={rb?.isKinematic}");

            // 2) Быстрая проверка overlaps в той же самой позиции — если есть, корректируем вверх небольшими шагами,
            Collider[] overlaps = Physics.OverlapSphere(ai.transform.position, 0.1f, ~0, QueryTriggerInteraction.Ignore);
            // The ~0 mask queries every layer with triggers ignored. The filter drops the enemy's
            // own collider and its children's, so only foreign colliders count.
            var filtered = new List<Collider>();
            foreach (var c in overlaps)
            {
                if (c == null) continue;
                if (c.transform.IsChildOf(ai.transform)) continue;
                if (c.gameObject == ai.gameObject) continue;
                filtered.Add(c);
            }
            overlaps = filtered.ToArray();

            int adjustTries = 0;
            // At most six 0.2-unit steps, so up to 1.2 units of lift. If overlaps remain after
            // that, placement continues anyway.
            while (overlaps.Length > 0 && adjustTries < 6)
            {
                Vector3 newPos = (rb != null ? rb.position : ai.transform.position) + Vector3.up * 0.2f;
                if (rb != null)
                {
                    rb.position = newPos;
                    rb.MovePosition(newPos);
                    // Pushes the moved pose to the physics scene so the next OverlapSphere tests
                    // the new position.
                    Physics.SyncTransforms();
                    ai.transform.position = rb.position;
                }
                else
                {
                    ai.transform.position = newPos;
                }

                overlaps = Physics.OverlapSphere(ai.transform.position, 0.1f, ~0, QueryTriggerInteraction.Ignore);
                filtered.Clear();
                foreach (var c in overlaps)
                {
                    if (c == null) continue;
                    if (c.transform.IsChildOf(ai.transform)) continue;
                    if (c.gameObject == ai.gameObject) continue;
                    filtered.Add(c);
                }
                overlaps = filtered.ToArray();

                adjustTries++;
                Debug.Log($"[SPAWN-{dbgId}] adjust#{adjustTries} pos={ai.transform.position} rb.pos={rb?.position} overlaps={overlaps.Length}");
            }

            Debug.Log($"Enemy spawned at {ai.transform.position} after {adjustTries} adjustments with {overlaps}");

            // 3) Финальная установка Y через активный Terrain + pivot->bottom compensation
            var terrain = Terrain.activeTerrain;
            if (terrain != null)
            {
                Physics.SyncTransforms(); // убедиться, фиксируем позицию
                Vector3 horiz = ai.transform.position;
                // SampleHeight is relative to the terrain, so adding the terrain's world Y gives a
                // world-space height.
                float terrainY = terrain.SampleHeight(horiz) + terrain.GetPosition().y;

                float colliderBottom = 0f;
                var col = ai.GetComponent<Collider>();
                if (col != null)
                {
                    // Half-extent below the pivot, scaled by lossy Y. For example, a capsule of
                    // height 2 at scale 1.5 gives 2 × 0.5 × 1.5 = 1.5.
                    if (col is CapsuleCollider cc) colliderBottom = (cc.height * 0.5f) * Mathf.Abs(ai.transform.lossyScale.y);
                    else if (col is BoxCollider bc) colliderBottom = (bc.size.y * 0.5f) * Mathf.Abs(ai.transform.lossyScale.y);
                    else if (col is SphereCollider sc) colliderBottom = sc.radius * Mathf.Abs(ai.transform.lossyScale.y);
                    else colliderBottom = col.bounds.extents.y;
                }

                // The 0.01 margin leaves the collider bottom just above the sampled surface.
                float targetY = terrainY + colliderBottom + 0.01f;

                if (rb != null)
                {
                    // отключаем интерполяцию, жёстко выставляем rb.position и transform,
                    // перед включением физики делаем MovePosition и SyncTransforms, затем включаем
                    var prevInterp = rb.interpolation;
                    // Interpolation is turned off while teleporting, and the coroutine restores
                    // prevInterp.
                    rb.interpolation = RigidbodyInterpolation.None;

                    Vector3 p = rb.position;
                    p.y = targetY;
                    rb.position = p; // изменяет rb.position напрямую
                    rb.MovePosition(p); // попытка "синхронной" фиксации через физику
                    Physics.SyncTransforms();

                    ai.transform.position = p;

                    // Включаем физику после FixedUpdate чтобы движок применил transform->rb свойства.
                    StartCoroutine(EnablePhysicsSafe(rb, prevInterp));
                    Debug.Log($"[SPAWN-{dbgId}] before enable physics (coroutine started) rb.pos={rb.position} rb.isKinematic={rb.isKinematic}");
                }
                else
                {
                    Vector3 p = ai.transform.position;
                    p.y = targetY;
                    ai.transform.position = p;
                }
            }
            else
            {
                // fallback: если terrain нет, включаем physics через coroutine чтобы избежать рывка
                if (rb != null)
                {
                    // Without terrain, Y keeps whatever the overlap lift produced, and physics is
                    // still re-enabled.
                    StartCoroutine(EnablePhysicsSafe(rb, rb.interpolation));
                    Debug.Log($"[SPAWN-{dbgId}] before enable physics (no terrain) coroutine started");
                }
            }

            // HandleEnemyDied removes this subscription again.
            ai.OnDied += HandleEnemyDied;
            _aliveEnemies.Add(ai);
        }
    }

    // ── Точка спавна за границей ──
    private Vector3 GetRandomPointOnBorder()
    {
        // Without both borders, enemies spawn around the spawner's own position.
        if (_leftBorder == null || _rightBorder == null)
            return transform.position;

        // 50/50: лево или право
        bool spawnLeft = Random.value < 0.5f;
        Transform border = spawnLeft ? _leftBorder : _rightBorder;

        // По оси Z между границами
        float minZ = Mathf.Min(_leftBorder.position.z, _rightBorder.position.z);
        float maxZ = Mathf.Max(_leftBorder.position.z, _rightBorder.position.z);
        // Z is picked uniformly between the two borders, while X comes from the chosen border plus
        // the offset.
        float spawnZ = Random.Range(minZ, maxZ);

        return new Vector3(
            border.position.x + (spawnLeft ? -spawnOffset : spawnOffset),
            border.position.y,
            spawnZ
        );
    }

    // коррутина для безопасного включения физики: ждём FixedUpdate, применяем операции и синхронизации
    private IEnumerator EnablePhysicsSafe(Rigidbody rb, RigidbodyInterpolation prevInterpolation = RigidbodyInterpolation.Interpolate)
    {
        // The body can be destroyed before the coroutine runs, so the null check covers enemies
        // removed right after spawning.
        if (rb == null) yield break;

        // Убедимся, всё синхронизировано
        Physics.SyncTransforms();

        // Дать физике отработать текущий FixedUpdate (чтобы MovePosition/позиции применились)
        yield return new WaitForFixedUpdate();

        // Runs after one physics step, so the kinematic placement is applied before the body
        // becomes dynamic.
        rb.isKinematic = false;
        rb.interpolation = prevInterpolation;

        // После включения — гарантируем, что transform.position == rb.position и убираем вертикальную скорость
        Physics.SyncTransforms();
        if (rb.transform != null)
        {
            rb.transform.position = rb.position;
        }

        // Vertical and angular velocity are cleared so no drop or spin is carried into the first
        // dynamic step; horizontal velocity is kept.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.angularVelocity = Vector3.zero;
    }

    // Вызывается когда враг умирает: убираем из списка и отписываемся.
    private void HandleEnemyDied(EnemyAI enemy)
    {
        if (enemy == null) return;
        enemy.OnDied -= HandleEnemyDied;
        // Removing the enemy here frees a slot for the cap, and Update's completion check can then
        // pass.
        _aliveEnemies.Remove(enemy);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // The drawn sphere sits at the spawner itself, while the radius is actually applied around
        // the border point chosen at spawn time.
        Gizmos.DrawWireSphere(transform.position, spawnRadius);
    }
}
