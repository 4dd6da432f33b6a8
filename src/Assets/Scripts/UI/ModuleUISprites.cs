using UnityEngine;

/// <summary>
/// Общие спрайты UI модулей.
/// </summary>
public static class ModuleUISprites
{
    private static Sprite emptyModuleSlotIcon;

    /// <summary>Заглушка для пустого слота — прозрачный спрайт, создаётся из кода один раз.</summary>
    public static Sprite EmptyModuleSlotIcon
    {
        get
        {
            if (emptyModuleSlotIcon == null)
            {
                Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                tex.SetPixel(0, 0, new Color(1f, 1f, 1f, 0f));
                tex.Apply();
                emptyModuleSlotIcon = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1);
                emptyModuleSlotIcon.name = "EmptyModuleSlot";
            }
            return emptyModuleSlotIcon;
        }
    }
}
