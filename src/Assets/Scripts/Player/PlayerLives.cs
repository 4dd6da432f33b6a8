/*
 * Handles losing a life. On Health.OnDeath it disables the PlayerController, takes a life through
 * G.gameState and either runs a death-and-revive sequence or, on game over, only plays the death
 * animation. The sequence pauses enemies, waits for the death clip plus a pause, restores health,
 * waits for PlayerVisual's revive callback, then resumes enemies and re-enables the controller.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Health))]
public class PlayerLives : MonoBehaviour
{
    [SerializeField] private float deathPauseDuration = 1.5f;

    private Health health;
    private PlayerVisual playerVisual;
    private PlayerController playerController;

    private void Awake()
    {
        health = GetComponent<Health>();
        // The visual may sit on a child object.
        playerVisual = GetComponentInChildren<PlayerVisual>();
        playerController = GetComponent<PlayerController>();
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so both handlers stay active while the
        // component is disabled.
        health.OnDeath += HandlePlayerDeath;
        G.gameState.OnGameOver += HandleGameOver;
    }

    private void OnDestroy()
    {
        health.OnDeath -= HandlePlayerDeath;
        G.gameState.OnGameOver -= HandleGameOver;
    }

    private void HandlePlayerDeath()
    {
        // PlayerController выключается СРАЗУ — до всего остального.
        // Компонент остаётся выключенным до конца revive.
        if (playerController != null)
            playerController.enabled = false;

        // The life is taken before IsGameOver is read, so losing the last life takes the game-over
        // branch.
        G.gameState.LoseLife();

        if (!G.gameState.IsGameOver)
        {
            StartCoroutine(DeathAndReviveSequence());
        }
        else
        {
            // GameOver — Death клип проигрывается в меню, не возвращаем игрока
            playerVisual?.TriggerDeath();
        }
    }

    private IEnumerator DeathAndReviveSequence()
    {
        // 1. Запускаем death клип с нуля
        playerVisual?.TriggerDeath();

        // 2. Глобально останавливаем врагов
        EnemyCoordinator.Instance?.PauseAll();

        GameLogger.HealthLog("[PlayerLives] Жизнь потеряна — анимация смерти");

        // 3. Ждём окончания death клипа + пауза
        float deathClipLength = GetDeathClipLength();
        // Example: a 1 s death clip with the default 1.5 s pause waits 2.5 s.
        yield return new WaitForSeconds(deathClipLength + deathPauseDuration);

        // 4. Восстанавливаем HP
        health.RestoreToFull();

        // 5. Проигрываем death клип в обратном порядке (revive)
        bool reviveDone = playerVisual == null;
        playerVisual?.TriggerRevive(() => reviveDone = true);
        yield return new WaitUntil(() => reviveDone);

        // 6. Возобновляем врагов и включаем PlayerController
        EnemyCoordinator.Instance?.ResumeAll();

        if (playerController != null)
            playerController.enabled = true;

        GameLogger.HealthLog("[PlayerLives] Воскрешение завершено");
    }

    private float GetDeathClipLength()
    {
        if (playerVisual == null) return 0.5f;

        // Reads the Animator on the visual's own object and matches "dead" the same way
        // PlayerVisual does, falling back to 0.5 s.
        Animator animator = playerVisual.GetComponent<Animator>();
        if (animator == null || animator.runtimeAnimatorController == null)
            return 0.5f;

        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            if (clip.name.Contains("dead", System.StringComparison.OrdinalIgnoreCase))
                return clip.length;
        }

        return 0.5f;
    }

    private void HandleGameOver()
    {
        GameLogger.HealthLog("[PlayerLives] GAME OVER");
        // Without a GameOverMenu in the scene, only an error is logged.
        if (GameOverMenu.Instance != null)
        {
            GameOverMenu.Instance.Show();
        }
        else
        {
            Debug.LogError("[PlayerLives] GameOverMenu.Instance == null! Добавьте GameOverMenu на активный объект в сцене.");
        }
    }
}
