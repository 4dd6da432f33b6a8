/*
 * Saves progress when a collider tagged with playerTag enters this object's trigger. It marks
 * itself activated, tints the optional flag renderer, calls SaveSystem.SaveCheckpoint with its id
 * and logs the event. The activated flag is never reset here, so each instance saves at most once
 * in its lifetime.
 */
using UnityEngine;

/// <summary>
/// Checkpoint — триггер для сохранения прогресса.
/// Вешается на GameObject с коллайдером (isTrigger = true).
/// При пересечении игроком сохраняет состояние через SaveSystem.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Tooltip("Уникальный ID чекпоинта (используется в SaveData)")]
    private string checkpointId;
    public string CheckpointId => checkpointId;
    
    [SerializeField, Tooltip("Tag игрока")] private string playerTag = "Player";
    
    [Header("Visual Feedback (опционально)")]
    [SerializeField] private SpriteRenderer flagRenderer;
    [SerializeField] private Color activeColor = Color.green;
    
    private bool activated = false;
    
    private void Awake()
    {
        // Проверяем, что checkpointId заполнен
        if (string.IsNullOrEmpty(checkpointId))
        {
            // Falling back to the GameObject name keeps the id non-empty. Two checkpoints sharing
            // an object name and left without an id would then share the same id.
            checkpointId = gameObject.name;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (activated) return;
        if (!other.CompareTag(playerTag)) return;
        
        activated = true;
        
        // Визуальный фидбек
        if (flagRenderer != null)
            flagRenderer.color = activeColor;
        
        // Сохраняем прогресс
        if (SaveSystem.Instance != null)
        {
            SaveSystem.Instance.SaveCheckpoint(checkpointId);
        }
        
        GameLogger.Level($"Чекпоинт пройден: {checkpointId}, позиция: {transform.position}");
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = activated ? Color.green : Color.yellow;
        // Only a BoxCollider gets a gizmo, and other collider shapes draw nothing. The gizmo is
        // yellow before activation and green after.
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            Gizmos.DrawWireCube(transform.position + box.center, box.size);
        }
    }
}
