/*
 * Holds game-wide services in the static class G. It has five plain fields and two properties that
 * forward to singleton Instance values, which are read again on each access.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

internal static class G
{
    public static Service service;
    public static AudioManager audioManager;
    public static LocSystem locSystem;
    public static SceneLoader sceneLoader;
    public static GameState gameState;

    // Статические свойства для удобства
    public static MetaProgressionManager metaProgression => MetaProgressionManager.Instance;
    public static SaveSystem saveSystem => SaveSystem.Instance;
    /// <summary>
    /// Creates a single GameState before G is first used, so gameState starts non-null.
    /// </summary>
    static G() // статический конструктор, вызывается один раз до первого обращения
    {
        gameState = new GameState();
    }
}
