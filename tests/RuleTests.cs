/*
 * Tests that pin down the smaller combat, enemy, body and run rules, each beginning with
 * Play.Launch, directly or through NewRun, and driving the game with Play.Do commands such as
 * wait, press, hold and click. A test places modules and enemies, sometimes overrides private
 * fields through UnityPlayer.Set, and then compares health, positions, combo steps or UI state
 * with numbers traced from the rules. The tests share the static Play state, singletons such as
 * EnemyCoordinator.Instance and the redirected console log, so they run one at a time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rules, branches and harmless mistakes that the jobs rest on.</summary>
public class CombatRuleTests
{
    /// <summary>
    /// Builds a module in memory with no behaviour attached, so its attacks take the fallback
    /// damage path that the combo test measures.
    /// </summary>
    private static ModuleData ArmWithoutBehaviour()
    {
        ModuleData arm = ScriptableObject.CreateInstance<ModuleData>();
        arm.moduleName = "BareArm";
        arm.species = "mannequin";
        arm.attackDamage = 10f;
        arm.attackCooldown = 0.4f;
        return arm;
    }

    [Fact]
    public void Combo_StepsWithinTheWindowHonoursTheCooldownAndRestartsAfterTheWindow()
    {
        Play.Launch();
        Play.Body.EquipModule(ArmWithoutBehaviour());
        EnemyAI enemy = Play.Enemy("Octopus", 1.5f);
        EnemyCoordinator.Instance.PauseAll(); // the target holds still
        PlayerCombat combat = Play.Body.GetComponent<PlayerCombat>();
        // The first press after the 0.5 s settle opens step 1. A second press at once falls inside
        // the 0.4 s cooldown and changes nothing, and a press after 0.4 s advances the combo.
        Play.Do("wait 0.5", "press lmb");
        Assert.Equal(1, combat.ComboStep);
        // The step-1 hit takes the arm's full 10 damage.
        Assert.Equal(26f, Play.Hp(enemy));
        Play.Do("press lmb");
        Assert.Equal(1, combat.ComboStep); // still cooling down
        Play.Do("wait 0.4", "press lmb");
        Assert.Equal(2, combat.ComboStep);
        Assert.Equal(13.5f, Play.Hp(enemy)); // fallback damage grows with the step: 10 × 1.25
        Play.Do("wait 0.4", "press lmb", "wait 0.4", "press lmb");
        Assert.Equal(1, combat.ComboStep); // 3 wraps to 1
        // After the wrap, a press 0.4 s later makes step 2. The next press comes 1 s after that,
        // past the window, so the combo restarts at 1 instead of reaching 3.
        Play.Do("wait 0.4", "press lmb", "wait 1", "press lmb");
        Assert.Equal(1, combat.ComboStep); // the window ran out
    }

    [Fact]
    public void RejectedArm_DealsATenthOfItsDamage()
    {
        Play.Launch();
        EnemyAI enemy = Play.Enemy("Brawler", 1.5f);
        Play.Body.GetComponent<ModuleRejection>().SetRejection(ModuleSlot.Arm, 100f);
        Play.Do("wait 0.5", "press lmb", "wait 0.3");
        // A Brawler starts at 30 (see the cat paw test), so 29 means one point of damage, a tenth
        // of the default arm's 10.
        Assert.Equal(29f, Play.Hp(enemy));
    }

    [Fact]
    public void CatPaw_HitsThreeTimesAtAThirdOfTheDamage()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("CatPaw"));
        EnemyAI enemy = Play.Enemy("Brawler", 1.5f);
        Play.Do("wait 0.5", "press lmb", "wait 0.4");
        // Three hits of 9 × 0.3 = 2.7 each give 30 − 8.1 = 21.9, compared to three decimals.
        Assert.Equal(30f - 3 * 9f * 0.3f, Play.Hp(enemy), 3);
    }

    [Fact]
    public void BirdArm_FeatherFliesAlongXAndHitsTheFirstEnemyOnce()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("BirdArm"));
        EnemyAI near = Play.Enemy("RoboDog", 4f);
        EnemyAI far = Play.Enemy("RoboDog", 6f);
        EnemyCoordinator.Instance.PauseAll();
        Play.Do("wait 0.5", "press lmb", "wait 0.5");
        // A RoboDog starts at 40. The near one takes 6, the far one is untouched, and the feather
        // is gone after its hit.
        Assert.Equal(34f, Play.Hp(near));
        Assert.Equal(40f, Play.Hp(far));
        Assert.Null(Object.FindFirstObjectByType<FeatherProjectile>());
    }

    [Fact]
    public void BirdArm_WithoutItsProjectilePrefabOnlyWarns()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("BirdArm"));
        UnityPlayer.Set(Play.Body.GetComponentInChildren<BirdArmAttack>(), "projectilePrefab", null);
        Play.Do("wait 0.5", "press lmb", "wait 0.3");
        // Play.Do also fails on any "Exception:" in the log, so the missing prefab must produce
        // only this warning.
        Assert.Contains("projectilePrefab not assigned", Play.Log.ToString());
    }

    [Fact]
    public void DashLeg_HitsEachEnemyOnceAndStopsAtTheZoneBorder()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("DashLeg"));
        Play.Body.transform.position = new Vector3(25f, 0f, 0f);
        PlayerController.Instance.SetZoneLimits(10f, 30f);
        EnemyAI enemy = Play.Enemy("RoboDog", 27f);
        Play.Do("press shift", "wait 0.5");
        // Starting at 25 inside a 10–30 zone, the dash passes the RoboDog at 27 once (40 → 33) and
        // is clamped at the 30 border.
        Assert.Equal(33f, Play.Hp(enemy));
        Assert.Equal(30f, Play.PlayerPos.x, 3);

        // a second dash that starts while one runs still hands the body back to physics
        UnityPlayer.Set(PlayerController.Instance, "dodgeCooldown", 0.1f);
        Play.Do("press a", "press shift", "wait 0.1", "press shift", "wait 0.5");
        float dashedTo = Play.PlayerPos.x;
        Play.Do("hold d 0.5");
        // Walking 0.5 s afterwards still covers 3.2–3.4 units, which only happens if movement
        // control came back after the overlapping dashes.
        Assert.InRange(Play.PlayerPos.x - dashedTo, 3.2f, 3.4f);

        // so does a dash cut short by amputating the leg from the pause menu
        Play.Do("press shift", "press esc", "click AmputateLegButton", "press esc", "wait 0.3");
        dashedTo = Play.PlayerPos.x;
        Play.Do("hold a 0.5");
        // After the leg is amputated mid-dash, a 0.5 s walk must still move the body 2.9–3.1
        // units.
        Assert.InRange(dashedTo - Play.PlayerPos.x, 2.9f, 3.1f);
    }

    [Fact]
    public void CatTeleport_CrossingATriggerLocksItsZoneAndStaysInside()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("CatTeleport"));
        Play.Body.transform.position = new Vector3(13.9f, 0f, 0f);
        Play.Do("press shift", "wait 0.5");
        Assert.True(PlayerController.Instance.ZoneLimitsActive);
        // From 13.9 the 2-unit teleport and the 1-unit slide end at 16.9, and crossing a zone
        // trigger on the way turns the limits on.
        Assert.Equal(16.9f, Play.PlayerPos.x, 2); // teleport 2 + slide 1

        Play.Body.transform.position = new Vector3(29f, 0f, 0f);
        // The 1.1 s wait lets the next teleport fire. From 29 it would pass 30, so it is clamped
        // to the border.
        Play.Do("wait 1.1", "press shift", "wait 0.5");
        Assert.Equal(30f, Play.PlayerPos.x, 3);
    }

    [Fact]
    public void Move_StaysInsideTheLockedZone()
    {
        Play.Launch();
        Play.Do("hold d 2.5", "hold a 2");
        // Two seconds of walking left ends within 0.13 of the locked zone's left limit at 10, not
        // beyond it.
        Assert.InRange(Play.PlayerPos.x, 10f, 10.13f);
    }
}

public class EnemyRuleTests
{
    [Fact]
    public void Coordinator_LetsTheFirstInTheQueueAttackAndSpacesAttacks()
    {
        Play.Launch();
        EnemyCoordinator c = EnemyCoordinator.Instance;
        EnemyAI a = Play.Enemy("Brawler", 100f), b = Play.Enemy("Brawler", 110f);
        c.RegisterAttacker(a);
        c.RegisterAttacker(b);
        // Attack turns follow registration order. Only the head of the queue may attack until it
        // releases.
        Assert.True(c.TryBecomeAttacker(a));
        Assert.False(c.TryBecomeAttacker(b));
        c.ReleaseAttack(a);
        Assert.True(c.TryBecomeAttacker(b));

        // Starting an attack blocks the next one for a spacing of at most 0.5 s.
        c.NotifyAttackStarted();
        Assert.False(c.CanStartAttack());
        Play.Do("wait 0.5");
        Assert.True(c.CanStartAttack());
    }

    [Fact]
    public void Hits_ArmStunsOctopusStunsLongerLegKnocksDownThenGetsUp()
    {
        Play.Launch();
        Play.Body.EquipModule(Play.Module("OctopusArm")); // its behaviour holds the stun multiplier
        EnemyAI arm = Play.Enemy("Brawler", 3f), octopus = Play.Enemy("Brawler", 4f), leg = Play.Enemy("Brawler", 15f); // out of sight: gets up with no target
        // Damage from each type lands at 0.1 s, then the recovery times are checked. An arm stun
        // is over within 0.5 s, an octopus stun lasts between 0.5 and 0.7 s, and a leg knockdown
        // lasts between 0.7 and 2.1 s.
        Play.Do("wait 0.1");
        arm.GetComponent<Health>().TakeDamage(1f, Vector3.right, DamageType.ARM);
        octopus.GetComponent<Health>().TakeDamage(1f, Vector3.right, DamageType.OCTOPUS);
        leg.GetComponent<Health>().TakeDamage(1f, Vector3.right, DamageType.LEG);
        Assert.False(arm.CanDealDamage || octopus.CanDealDamage || leg.CanDealDamage);
        // A knocked-down enemy also has its vertical position frozen, and getting up removes that
        // freeze again.
        Assert.Equal(RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY, leg.GetComponent<Rigidbody>().constraints);

        Play.Do("wait 0.5");
        Assert.True(arm.CanDealDamage);
        Assert.False(octopus.CanDealDamage);
        Play.Do("wait 0.2");
        Assert.True(octopus.CanDealDamage);
        Assert.False(leg.CanDealDamage);
        Play.Do("wait 1.4");
        Assert.True(leg.CanDealDamage);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, leg.GetComponent<Rigidbody>().constraints);
    }

    [Fact]
    public void Bird_DivesFromTheFloorOntoThePlayer()
    {
        Play.Launch();
        EnemyAI bird = Play.Enemy("Bird", 4f);
        float strikeY = float.NaN;
        // Records the bird's height at the moment the player is hurt. If no strike ever comes,
        // strikeY stays NaN and the comparison below fails.
        Play.PlayerHealth.OnDamaged += _ => strikeY = bird.transform.position.y;
        Play.Do("wait 3");
        Assert.True(Play.PlayerHealth.CurrentHealth < 100f);
        Assert.True(strikeY < 1f, $"struck from y = {strikeY}"); // the floor is at -1, the peak at 2
    }

    [Fact]
    public void Spawner_KeepsToMaxAliveAndTheInterval()
    {
        Play.Launch();
        EnemySpawner spawner = Object.FindFirstObjectByType<EnemySpawner>();
        UnityPlayer.Set(spawner, "maxEnemiesAlive", 2);
        // Three Brawlers one second apart under a cap of two alive: the first appears at once and
        // the second after 1 s. The third is held back for as long as two are alive.
        var wave = new Wave { spawnInterval = 1f, enemies = new[] { new WaveEnemy { data = Scenes.Enemies["Brawler"], count = 3 } } };
        spawner.BeginWave(wave, null, null);
        Play.Do("wait 0.1");
        Assert.Equal(1, spawner.AliveCount);
        Play.Do("wait 1");
        Assert.Equal(2, spawner.AliveCount);
        Play.Do("wait 2");
        Assert.Equal(2, spawner.AliveCount);
        JobTests.KillAll();
        Play.Do("wait 0.1");
        // Once the living ones are killed, the held-back third spawns, so one is alive again.
        Assert.Equal(1, spawner.AliveCount);
    }
}

public class BodyRuleTests
{
    /// <summary>MainScene loaded again with the given species chosen, stopping before its Start.</summary>
    internal static void NewRun(string species)
    {
        Play.Launch();
        // The species is chosen before the scene loads so that the reloaded body picks starting
        // modules for it. Fields set after this call and before the first wait still take effect.
        G.gameState.StartNewRun(species);
        UnityPlayer.LoadScene("MainScene");
    }

    [Fact]
    public void StartingModules_MatchTheSpeciesElseComeFromTheWholePool()
    {
        NewRun("cat");
        Play.Do("wait 0.1");
        // A cat gets its own arm and leg. For robodog the test only checks that both slots are
        // filled from the whole pool.
        Assert.Equal("CatPaw", Play.Body.equippedArm.moduleName);
        Assert.Equal("CatTeleport", Play.Body.equippedLeg.moduleName);

        NewRun("robodog");
        Play.Do("wait 0.1");
        Assert.NotNull(Play.Body.equippedArm);
        Assert.NotNull(Play.Body.equippedLeg);
    }

    [Fact]
    public void StartingModules_FromAnEmptyPoolNothingIsWorn()
    {
        NewRun("mannequin");
        UnityPlayer.Set(Play.Body, "startingArmPool", new ModuleData[0]);
        Play.Do("wait 0.1");
        // With an empty arm pool the arm slot stays empty, while the leg still comes from the
        // mannequin's own modules.
        Assert.Null(Play.Body.equippedArm);
        Assert.Equal("MannequinLeg", Play.Body.equippedLeg.moduleName);
    }

    [Fact]
    public void Compatibility_OwnSpeciesInheritedFamiliarityOrTheModulesOwn()
    {
        Play.Launch();
        PlayerBody body = Play.Body;
        Assert.Equal(1f, body.GetCompatibility(Play.Module("MannequinArm")));
        // A foreign module gives 0.1. Each familiarity point for its species adds 0.1, so 3 points
        // give 0.4, and 23 points are capped at 1. An inherited module counts as fully compatible.
        Assert.Equal(0.1f, body.GetCompatibility(Play.Module("CatPaw")), 3);
        MetaProgressionManager.Instance.Data.AddPoints("cat", 3);
        Assert.Equal(0.4f, body.GetCompatibility(Play.Module("CatPaw")), 3);
        MetaProgressionManager.Instance.Data.AddPoints("cat", 20);
        Assert.Equal(1f, body.GetCompatibility(Play.Module("CatPaw")), 3);
        G.gameState.SetInheritedModules(Play.Module("BirdArm"), null);
        Assert.Equal(1f, body.GetCompatibility(Play.Module("BirdArm")));

        // EndScene opened with no meta progression: the module's own value
        UnityPlayer.StartClean(Play.DataDir, typeof(PlayerBody).Assembly);
        Scenes.Register();
        UnityPlayer.LoadScene("EndScene");
        Play.Module("OctopusArm").compatibility = 0.5f;
        Assert.Equal(0.5f, Play.Body.GetCompatibility(Play.Module("OctopusArm")));
    }

    [Fact]
    public void Rejection_EachRejectedModuleHurtsEveryTick()
    {
        Play.Launch();
        ModuleRejection rejection = Play.Body.GetComponent<ModuleRejection>();
        rejection.SetRejection(ModuleSlot.Arm, 100f);
        rejection.SetRejection(ModuleSlot.Leg, 100f);
        Play.Do("wait 1.05");
        // Two rejected slots together cost 10 health by 1.05 s, so each slot deals its own damage.
        Assert.Equal(90f, Play.PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void Pickup_OutOfRangeOrWithoutAnInventoryStaysWhereItIs()
    {
        Play.Launch();
        ModulePickup lying = Object.FindFirstObjectByType<ModulePickup>();
        // No pickup is in range at the start, so pressing F adds nothing.
        Play.Do("press f");
        Assert.Empty(Play.Body.GetComponent<ModuleInventory>().Modules);

        Object.Destroy(Play.Body.GetComponent<ModuleInventory>());
        Play.Do("hold d 0.45", "press f");
        // With the inventory removed, a pickup within reach is not taken. Unity's overloaded
        // comparison makes a destroyed object equal null, so this checks that the pickup survived.
        Assert.True(lying != null);
    }
}

public class RunRuleTests
{
    [Fact]
    public void Esc_IsIgnoredDuringGameOver()
    {
        Play.Launch();
        JobTests.LoseBothLives();
        Play.Do("press esc");
        Assert.Equal(1f, Time.timeScale);
        // During game over, Esc neither stops time nor shows the pause panel.
        Assert.False(Play.Find<PauseMenu>("PauseMenu").transform.Find("PausePanel").gameObject.activeSelf);
    }

    [Fact]
    public void Confirm_IsEnabledAtOnceWhenNoSlotHasModules()
    {
        Play.Launch();
        Play.Do("wait 0.5", "press esc", "click AmputateArmButton", "click AmputateLegButton", "press esc");
        JobTests.LoseBothLives();
        Play.Do("click GameOverButton", "wait 0.1");
        // With both slots amputated there is nothing to choose on the end screen, so Confirm
        // starts enabled. The mannequin's summary line reports zero points gained.
        Assert.True(Play.Find<Button>("ConfirmButton").interactable);
        Assert.Contains(Object.FindObjectsByType<Text>(FindObjectsSortMode.None), t => t.text == "mannequin: +0 → 0 (0.1 совм.)");
    }
}
