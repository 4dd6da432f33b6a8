/*
 * Tints every renderer under the object red for a moment when Health drops, removes the tint on
 * healing, and turns them grey on death. Colours go through one MaterialPropertyBlock that sets
 * both _BaseColor and _Color, so shaders using either name pick up the tint, and clearing applies
 * an empty block. The renderer cache is rebuilt when a PlayerBody swaps an arm or leg and is
 * pruned of destroyed renderers before each use. lastHealth keeps the previous value so damage can
 * be told from healing.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class HitFlash : MonoBehaviour
{
    [Header("Hit")]
    [SerializeField] private Color hitColor = new Color(1f, 0.15f, 0.15f); // неоново-красный
    [SerializeField] private float flashDuration = 0.12f;

    [Header("Death")]
    [SerializeField] private Color deathColor = new Color(0.25f, 0.25f, 0.25f); // тёмно-серый

    private Health health;
    private Renderer[] renderers;
    private MaterialPropertyBlock mpb;
    private Coroutine flashCoroutine;
    private float lastHealth;

    private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorID = Shader.PropertyToID("_Color");

    private void Awake()
    {
        health = GetComponent<Health>();
        // Starting at max means the first drop below max counts as damage.
        lastHealth = health.MaxHealth;
        mpb = new MaterialPropertyBlock();

        RefreshRenderers();

        var body = GetComponent<PlayerBody>();
        if (body != null)
        {
            body.OnArmChanged += _ => RefreshRenderers();
            body.OnLegChanged += _ => RefreshRenderers();
        }
    }

    private void OnEnable()
    {
        health.OnHealthChanged += OnHealthChanged;
        health.OnDeath += OnDeath;
    }

    private void OnDisable()
    {
        health.OnHealthChanged -= OnHealthChanged;
        health.OnDeath -= OnDeath;
    }

    public void RefreshRenderers()
    {
        // Includes inactive children, so parts switched on later also flash.
        renderers = GetComponentsInChildren<Renderer>(true);
    }

    /// <summary>Убирает из кэша renderers, что Destroy'или до нас.</summary>
    private void CleanupRenderers()
    {
        if (renderers == null) return;

        var list = new System.Collections.Generic.List<Renderer>(renderers.Length);
        foreach (var r in renderers)
        {
            // Destroyed Unity objects compare equal to null, so this drops renderers that were
            // destroyed.
            if (r != null) list.Add(r);
        }
        renderers = list.ToArray();
    }

    private void OnHealthChanged(float current, float max)
    {
        // Stops a running flash so its pending ClearColor cannot undo the new colour.
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        // Красная вспышка только при потере HP; лечение и воскрешение снимают цвет
        if (current < lastHealth) flashCoroutine = StartCoroutine(DoFlash());
        else ClearColor();
        lastHealth = current;
    }

    private void OnDeath()
    {
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        SetColor(deathColor);
    }

    private System.Collections.IEnumerator DoFlash()
    {
        SetColor(hitColor);
        yield return new WaitForSeconds(flashDuration);
        ClearColor();
    }

    private void SetColor(Color color)
    {
        CleanupRenderers();
        mpb.SetColor(BaseColorID, color);
        mpb.SetColor(ColorID, color);
        foreach (var r in renderers)
        {
            r.SetPropertyBlock(mpb);
        }
    }

    private void ClearColor()
    {
        CleanupRenderers();
        // An empty block makes the renderers show their material values again.
        mpb.Clear();
        foreach (var r in renderers)
        {
            r.SetPropertyBlock(mpb);
        }
    }
}
