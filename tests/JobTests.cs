using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>One test for each job that the game offers, played as a player plays it.</summary>
public class JobTests
{
    [Fact]
    public void Move_WalksAtLegSpeedAndFacesTheWayItGoes()
    {
        Play.Launch();
        Play.Do("hold d 0.5");
        // Half a second of walking lands near x = 3, so the leg speed is about 6 units a second.
        Assert.InRange(Play.PlayerPos.x, 2.9f, 3.1f);
        Assert.Equal(0f, Play.Body.transform.rotation.eulerAngles.y, 1);

        Play.Body.EquipModule(Play.Module("CatTeleport")); // passiveSpeedBonus 0.2
        Play.Do("hold a 0.5");
        // With the 0.2 bonus, 6 × 1.2 × 0.5 = 3.6 units to the left, from 3 to about −0.6.
        Assert.InRange(Play.PlayerPos.x, -0.7f, -0.5f);
        Assert.Equal(180f, Play.Body.transform.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void ArmAttack_MannequinArmHitsAfterItsWindup()
    {
        Play.Launch();
        EnemyAI enemy = Play.Enemy("Brawler", 1.5f);
        Play.Do("wait 0.5", "press lmb");
        // The press alone does no damage; the 10-point hit lands within the following 0.3 s.
        Assert.Equal(30f, Play.Hp(enemy));
        Play.Do("wait 0.3");
        Assert.Equal(20f, Play.Hp(enemy));
    }

    [Fact]
    public void Dodge_MannequinLegKicksAroundThePlayerAndDashes()
    {
        Play.Launch();
        Play.Do("hold w 0.5"); // walking straight up keeps facing right
        EnemyAI enemy = Play.Enemy("Brawler", 1f, Play.PlayerPos.z);
        AudioSource[] sources = AudioManager.Instance.GetComponentsInChildren<AudioSource>();
        Play.Do("press shift", "wait 0.3");
        // From the 30 hp shown in the arm test, the kick deals 8.
        Assert.Equal(22f, Play.Hp(enemy));
        Assert.InRange(Play.PlayerPos.x, 1.5f, 3f);
        Animator animator = Play.Body.GetComponent<Animator>();
        Assert.True(animator.GetBool("Slide"));
        Assert.Single(sources, s => UnityPlayer.LastOneShot(s)?.name == "FOOTSTEP_0"); // the leg slides once a dodge

        // With PlayerVisual off, a second dodge leaves Slide false, so that flag is set by
        // PlayerVisual. The one-second wait lets the first dodge finish.
        Play.Body.GetComponent<PlayerVisual>().enabled = false;
        animator.ResetTrigger("Slide");
        Play.Do("wait 1", "press shift");
        Assert.False(animator.GetBool("Slide"));
    }

    [Fact]
    public void Damage_AKillHealsThePlayerTintsTheEnemyAndRemovesIt()
    {
        Play.Launch();
        EnemyAI enemy = Play.Enemy("Brawler", 1.5f);
        Play.Do("wait 0.5");
        Play.PlayerHealth.SetHealth(50f);
        enemy.GetComponent<Health>().SetHealth(5f);
        Play.Do("press lmb", "wait 0.3");

        Assert.False(enemy.GetComponent<Health>().IsAlive);
        // Health is set to 50 before the kill, so a kill heals 2.
        Assert.Equal(52f, Play.PlayerHealth.CurrentHealth);
        var block = new MaterialPropertyBlock();
        enemy.GetComponentInChildren<SpriteRenderer>().GetPropertyBlock(block);
        Assert.Equal(0.25f, block.GetColor(Shader.PropertyToID("_BaseColor")).r, 2);
        // The dead enemy stays tinted for a while and is gone within 7 s.
        Play.Do("wait 7");
        Assert.True(enemy == null);
    }

    [Fact]
    public void EnemyAI_FindsThePlayerAndAttacks()
    {
        Play.Launch();
        Play.Enemy("Brawler", 5f);
        Play.Do("wait 4");
        // Health starts at 100, so this needs at least 10 damage within 4 s.
        Assert.True(Play.PlayerHealth.CurrentHealth <= 90f);

        // a scene without a coordinator: the enemy still chases and attacks
        Play.Launch();
        // Destroy takes effect later, so the static is cleared by hand for the enemy spawned next
        // to see no coordinator.
        Object.Destroy(EnemyCoordinator.Instance.gameObject);
        EnemyCoordinator.Instance = null;
        Play.Enemy("Brawler", 5f);
        Play.Do("wait 4");
        Assert.True(Play.PlayerHealth.CurrentHealth <= 90f);
    }

    [Fact]
    public void Waves_LockTheZoneSpawnEachWaveAndUnlockAtTheEnd()
    {
        Play.Launch();
        // About 6 units a second for 2.5 s brings the player to x ≈ 15, inside the 10–30 zone,
        // which locks it.
        Play.Do("hold d 2.5");
        PlayerController pc = PlayerController.Instance;
        Assert.True(pc.ZoneLimitsActive);
        Assert.Equal(10f, pc.ZoneMinX);
        Assert.Equal(30f, pc.ZoneMaxX);

        EnemySpawner spawner = Object.FindFirstObjectByType<EnemySpawner>();
        Play.Do("wait 1.5");
        // The first wave has 2 enemies, the second 3; the zone stays locked until the last one
        // dies.
        Assert.Equal(2, spawner.AliveCount);
        KillAll();
        Play.Do("wait 5");
        Assert.Equal(3, spawner.AliveCount);
        Assert.True(pc.ZoneLimitsActive);
        KillAll();
        Play.Do("wait 0.2");
        Assert.False(pc.ZoneLimitsActive);
        Assert.True(Object.FindFirstObjectByType<EnemyWaveController>().IsCompleted);
    }

    internal static void KillAll()
    {
        foreach (EnemyAI e in Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None))
            e.GetComponent<Health>().TakeDamage(1000f, Vector3.right, DamageType.ARM);
    }

    [Fact]
    public void Drops_ADyingEnemyDropsAPickupOfItsModuleByItsChance()
    {
        Play.Launch();
        EnemyAI never = Play.Enemy("Octopus", 8f), always = Play.Enemy("Octopus", 9f);
        // Chances of 0 and 1 make each drop roll give a fixed result.
        UnityPlayer.Set(never.GetComponent<EnemyDrop>(), "armDropChance", 0f);
        UnityPlayer.Set(always.GetComponent<EnemyDrop>(), "armDropChance", 1f);
        Play.Do("wait 0.1");
        never.GetComponent<Health>().TakeDamage(1000f, Vector3.right, DamageType.ARM);
        // The scene already holds one pickup, so Single means the enemy with a chance of 0 dropped
        // nothing.
        Assert.Single(Object.FindObjectsByType<ModulePickup>(FindObjectsSortMode.None));
        always.GetComponent<Health>().TakeDamage(1000f, Vector3.right, DamageType.ARM);
        ModulePickup dropped = Object.FindObjectsByType<ModulePickup>(FindObjectsSortMode.None).Single(p => p.name == "OctopusArmPickup(Clone)");
        Assert.Same(Play.Module("OctopusArm").icon, dropped.GetComponent<SpriteRenderer>().sprite);
    }

    [Fact]
    public void Pickup_FPutsItInTheInventoryRightMouseEquipsIt()
    {
        Play.Launch();
        ModulePickup lying = Object.FindFirstObjectByType<ModulePickup>();
        // 0.45 s of walking, about 2.7 units, brings the player close enough to the pickup for its
        // prompt to show.
        Play.Do("hold d 0.45");
        Assert.True(lying.transform.Find("PromptF").gameObject.activeSelf);
        Play.Do("press f");
        Assert.Equal(new[] { "CatPaw" }, Play.Body.GetComponent<ModuleInventory>().Modules.Select(m => m.moduleName));
        Assert.True(lying == null);

        // Spawned at the player, so right mouse acts on it without walking.
        Object.Instantiate(Play.Module("OctopusArm").pickupPrefab, Play.PlayerPos, Quaternion.identity);
        Play.Do("wait 0.1", "press rmb");
        Assert.Equal("OctopusArm", Play.Body.equippedArm.moduleName);
    }

    [Fact]
    public void Body_StartsWithItsSpeciesModulesAndSwapsBehaviourAndVisual()
    {
        Play.Launch();
        Assert.Equal("MannequinArm", Play.Body.equippedArm.moduleName);
        Assert.Equal("MannequinLeg", Play.Body.equippedLeg.moduleName);
        Assert.NotNull(Play.Body.GetComponentInChildren<MannequinArmAttack>());

        Play.Body.EquipModule(Play.Module("CatPaw"));
        Play.Do("wait 0.1");
        Assert.Null(Play.Body.GetComponentInChildren<MannequinArmAttack>());
        Assert.NotNull(Play.Body.GetComponentInChildren<CatPawAttack>());
        Assert.Equal("CatPaw_sprite", Play.Body.transform.Find("ArmSlot/ArmVisual").GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void Rejection_GrowsToFullThenHurtsThePlayer()
    {
        Play.Launch();
        Play.Body.baseRejectionSpeed = 50f; // × (1 − 0.1) = 45 % a second
        Play.Body.EquipModule(Play.Module("CatPaw"));
        ModuleRejection rejection = Play.Body.GetComponent<ModuleRejection>();
        Play.Do("wait 1");
        Assert.InRange(rejection.ArmRejection, 40f, 50f);
        Play.Do("wait 2");
        // 45 a second would reach 135 after 3 s; rejection stops at 100 and then takes a little of
        // the player's health.
        Assert.Equal(100f, rejection.ArmRejection);
        Assert.Equal(0f, rejection.LegRejection);
        Assert.InRange(Play.PlayerHealth.CurrentHealth, 90f, 95f);
    }

    [Fact]
    public void Lives_ADeathCostsALifeAndTheBodyRevives()
    {
        Play.Launch();
        Play.PlayerHealth.TakeDamage(1000f, Vector3.zero, DamageType.ENEMY);
        // A run starts with 2 lives, so one death leaves 1. Enemies pause and input stops until
        // the body revives.
        Assert.Equal(1, G.gameState.Lives);
        Assert.True(EnemyCoordinator.Instance.IsPaused);
        Assert.False(PlayerController.Instance.enabled);
        Play.Do("wait 3");
        Assert.Equal(100f, Play.PlayerHealth.CurrentHealth);
        Assert.False(EnemyCoordinator.Instance.IsPaused);
        Assert.True(PlayerController.Instance.enabled);
    }

    /// <summary>Both lives lost: the game over menu shows.</summary>
    internal static void LoseBothLives()
    {
        Play.PlayerHealth.TakeDamage(1000f, Vector3.zero, DamageType.ENEMY);
        Play.Do("wait 3");
        // The wait after the first death lets the body revive, so the second hit counts as a new
        // death.
        Play.PlayerHealth.TakeDamage(1000f, Vector3.zero, DamageType.ENEMY);
        Play.Do("wait 0.1");
    }

    [Fact]
    public void GameOver_TakesTheSnapshotAndFamiliarityAndGoesToEndScene()
    {
        Play.Launch();
        LoseBothLives();
        Assert.True(GameOverMenu.IsActive);
        Assert.Equal(new[] { "MannequinArm", "MannequinLeg" }, G.gameState.EndRunInventorySnapshot.Select(m => m.moduleName));
        Assert.Equal(2, MetaProgressionManager.Instance.LastRunGain["mannequin"]);
        Play.Do("click GameOverButton");
        Assert.Equal("EndScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EndOfRun_ChoosesAChildAndModulesAndStartsTheNextRun()
    {
        Play.Launch();
        LoseBothLives();
        Play.Do("click GameOverButton", "wait 0.1");
        Assert.Equal("MannequinArm", Play.Body.equippedArm.moduleName);
        Assert.Contains(Object.FindObjectsByType<Text>(FindObjectsSortMode.None), t => t.text == "mannequin: +2 → 2 (0.3 совм.)");

        Button confirm = Play.Find<Button>("ConfirmButton");
        Play.Do("click Child_cat", "click MannequinArm");
        // Confirm needs a child, an arm and a leg; after the arm alone it stays off.
        Assert.False(confirm.interactable);
        Play.Do("click MannequinLeg");
        Assert.True(confirm.interactable);
        Play.Do("click ConfirmButton");
        Assert.True(Play.Find<Animator>("Child_cat").GetBool("Attack"));
        // The chosen child plays its attack before the next run loads.
        Play.Do("wait 2.5");

        Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("cat", Play.Body.playerSpecies);
        Assert.Equal(2, G.gameState.Lives);
        Assert.Equal("MannequinArm", Play.Body.equippedArm.moduleName);
        Assert.Equal("MannequinLeg", Play.Body.equippedLeg.moduleName);
        Assert.Equal(1f, Play.Body.GetCompatibility(Play.Module("MannequinArm")));
    }

    [Fact]
    public void PauseMenu_ShowsEquipsAmputatesKeepsVolumeAndExits()
    {
        Play.Launch();
        Play.Do("hold d 0.45", "press f", "press esc");
        // Opening the menu stops game time; closing it sets the scale back to 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.StartsWith("Рука: MannequinArm  |  Урон 10  |  Совм. 100%", Play.Find<Text>("EquippedArm").text);

        Play.Do("click CatPaw");
        Assert.Equal("CatPaw", Play.Body.equippedArm.moduleName);
        Assert.Equal("MannequinArm", Play.Body.GetComponent<ModuleInventory>().Modules.Single().moduleName);
        Play.Do("click AmputateLegButton");
        Assert.Null(Play.Body.equippedLeg);

        Play.Do("click SettingsButton", "slider MusicVolume 0.3", "press esc");
        Assert.Equal(1f, Time.timeScale);
        // A slider change is written to PlayerPrefs.json at once, without leaving the menu.
        Assert.Contains("\"MusicVolume\":0.3", File.ReadAllText(Path.Combine(Play.DataDir, "PlayerPrefs.json")));

        Play.Do("press esc", "click SettingsButton", "slider MusicVolume 0.9", "slider SFXVolume 0.5", "click ResumeButton");
        Assert.Contains("\"MusicVolume\":0.9", File.ReadAllText(Path.Combine(Play.DataDir, "PlayerPrefs.json")));
        AudioSource[] sources = AudioManager.Instance.GetComponentsInChildren<AudioSource>();
        Play.PlayerHealth.TakeDamage(1f, Vector3.zero, DamageType.ENEMY);
        // Only the source that played the hurt sound has a one-shot, and it takes the SFX volume
        // of 0.5.
        Assert.Equal(0.5f, sources.Single(s => UnityPlayer.LastOneShot(s) != null).volume);

        Play.Do("press esc", "click ExitButton");
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // sources[0] plays the music, so the 0.9 music volume outlasts the scene change.
        Assert.Equal(0.9f, sources[0].volume);
    }

    [Fact]
    public void Checkpoint_SavesAndTheNextLaunchContinues()
    {
        Play.Launch();
        // The second walk passes a checkpoint, which writes save.json.
        Play.Do("hold d 0.45", "press f", "hold d 0.6");
        Assert.True(File.Exists(Path.Combine(Play.DataDir, "save.json")));
        float savedX = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(Play.DataDir, "save.json"))).playerPositionX;

        Play.Launch(keepData: true);
        Play.Do("wait 0.1");
        Assert.False(SaveSystem.Instance.IsPendingLoad);
        // Position must match to 3 decimals, so the load is finished by now.
        Assert.Equal(savedX, Play.PlayerPos.x, 3);
        Assert.Equal("CatPaw", Play.Body.GetComponent<ModuleInventory>().Modules.Single().moduleName);
        Assert.Equal("MannequinArm", Play.Body.equippedArm.moduleName);
    }

    [Fact]
    public void Audio_PlaysSceneMusicAndOneShotsBySoundType()
    {
        Play.Launch();
        AudioSource[] sources = AudioManager.Instance.GetComponentsInChildren<AudioSource>();
        Assert.Equal("MUSIC_1", sources[0].clip.name);
        Assert.True(sources[0].isPlaying);

        Play.Enemy("Brawler", 1.5f);
        Play.Do("wait 0.5", "press lmb", "wait 0.3", "press shift");
        string[] played = sources.Select(UnityPlayer.LastOneShot).Where(c => c != null).Select(c => c.name).ToArray();
        Assert.Contains("SWING_0", played);
        Assert.Contains("PUNCH_0", played);
        Assert.Contains("FOOTSTEP_0", played);
    }

    [Fact]
    public void Camera_FollowsThePlayerShakesOnHitsAndKeepsInsideTheLockedZone()
    {
        Play.Launch();
        Transform cam = Camera.main.transform;
        Play.Do("hold d 1", "wait 2");
        float settled = cam.position.x;
        // About 6 units of walking, then 2 s for the camera to catch up.
        Assert.InRange(settled, 5.5f, 6.5f);

        // The enemy is placed far off at x = 40 so that only the hit, and no fight, moves the
        // camera.
        Play.Enemy("RoboDog", 40f).GetComponent<Health>().TakeDamage(1f, Vector3.right, DamageType.ARM);
        Play.Do("wait 0.02");
        Assert.True(Mathf.Abs(cam.position.x - settled) > 0.05f);
        Play.Do("wait 0.3");
        Assert.InRange(cam.position.x, settled - 0.02f, settled + 0.02f);

        Play.Do("hold d 1.6", "wait 1");
        // Half of a 5-unit-high view at 1920 × 1080 is 5 × 1920 / 1080 ≈ 8.89, so the camera
        // centre must stay within 18.89–21.11.
        float halfWidth = 5f * 1920f / 1080f;
        Assert.InRange(cam.position.x, 10f + halfWidth - 0.01f, 30f - halfWidth + 0.01f);
    }

    [Fact]
    public void Looks_ShadowOverlayBodySpriteAndModulesHiddenDuringPickup()
    {
        Play.Launch();
        Assert.NotNull(Play.Body.transform.Find("BlobShadow").GetComponent<SpriteRenderer>().sprite);
        RawImage overlay = Object.FindFirstObjectByType<RetroOverlay>().transform.Find("RetroOverlay_Canvas/Scanlines").GetComponent<RawImage>();
        Assert.NotNull(overlay.texture);
        Assert.NotNull(overlay.material);
        Assert.Equal("mannequin_body", Play.Body.transform.Find("Body").GetComponent<SpriteRenderer>().sprite.name);
        BodyRuleTests.NewRun("cat");
        Play.Do("wait 0.1");
        Assert.Equal("cat_body", Play.Body.transform.Find("Body").GetComponent<SpriteRenderer>().sprite.name);

        Play.Do("hold d 0.45", "press f");
        GameObject arm = Play.Body.transform.Find("ArmSlot/ArmVisual").gameObject;
        // The arm visual is hidden at pickup and shown again within 0.5 s.
        Assert.False(arm.activeSelf);
        Play.Do("wait 0.5");
        Assert.True(arm.activeSelf);
    }

    [Fact]
    public void Logging_PrintsACategoryOnlyWhileItsToggleIsOn()
    {
        Play.Launch();
        GameLogger.Instance.logCombat = false;
        // No enemy is near, so the swing logs a miss.
        Play.Do("wait 0.5", "press lmb", "wait 0.5");
        Assert.DoesNotContain("[COMBAT] MISS", Play.Log.ToString());
        GameLogger.Instance.logCombat = true;
        Play.Do("press lmb", "wait 0.5");
        Assert.Contains("[COMBAT] MISS", Play.Log.ToString());
    }
}
