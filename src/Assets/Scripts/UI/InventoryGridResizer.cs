using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Квадратные ячейки инвентаря: заданное число колонок заполняет ширину контейнера.
/// Вешается на Content с GridLayoutGroup.
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
public class InventoryGridResizer : MonoBehaviour
{
    [SerializeField] private int columns = 4;

    public void RecalculateCellSize()
    {
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        RectTransform rt = transform as RectTransform;
        if (grid == null || rt == null || columns <= 0) return;

        float width = rt.rect.width - grid.spacing.x * (columns - 1);
        float cell = Mathf.Max(0f, width / columns);
        grid.cellSize = new Vector2(cell, cell);
    }
}
