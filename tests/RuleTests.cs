/*
 * Checks the guards behind the jobs: refused purchases, ignored repeats, caps on live objects, and
 * branches that must leave state unchanged. Each test starts from Play.Start and pushes the game
 * past a limit through public methods or Host.Set. It then asserts both the log message and that
 * DNA, levels, health or counts did not move.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Play;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void UpgradesAreRefusedWhenDnaIsShortAtTheMaximumAndWhilePaused()
    {
        Start();
        UpgradeManager upgrades = UpgradeManager.Instance;
        upgrades.BuyDamageUpgrade();
        Assert.True(Logged("Недостаточно ДНК! Нужно 50"));
        Assert.Equal(0, upgrades.DamageLevel);

        Game.SetPhase(2);
        Game.AddDNA(5000);
        for (int level = 0; level < 10; level++)
        {
            // The cooldown price rises by 30 per level from 60. Over levels 0 to 9 the total is 10
            // × 60 + 30 × 45 = 1950, which is what leaves 5000 − 1950 DNA.
            Assert.Equal(60 + 30 * level, upgrades.GetCooldownPrice());
            upgrades.BuyCooldownUpgrade();
        }
        Assert.Equal(5000 - 1950, Game.CurrentDNA);
        Assert.Equal(0.1f, upgrades.CurrentCooldown, 4);
        // An eleventh purchase at level 10 is refused and takes no DNA.
        upgrades.BuyCooldownUpgrade();
        Assert.True(Logged("Достигнут максимальный уровень CD!"));
        Assert.Equal(10, upgrades.CooldownLevel);
        Assert.Equal(5000 - 1950, Game.CurrentDNA);

        Click("OpenUpgrades");
        Host.Run(0.5f);
        Assert.Equal("MAX", Text("CooldownPrice"));
        Assert.False(Host.Find("BuyCooldown").GetComponent<Button>().interactable);
        // BuyDamage stays enabled because 3050 DNA covers its price of 50.
        Assert.True(Host.Find("BuyDamage").GetComponent<Button>().interactable);

        Click("CloseUpgrades");
        Host.Run(0.5f);
        // Opening the panel while paused is refused with a log line, and no panel appears.
        PauseManager.Instance.SetPauseImmediate(true);
        Click("OpenUpgrades");
        Host.Run(0.5f);
        Assert.True(Logged("Нельзя открыть панель улучшений во время паузы"));
        Assert.Null(Host.Find("UpgradePanel"));
    }

    [Fact]
    public void DnaAndPhaseJumpsAreIgnoredDuringATransitionAndTheFinalPhaseNeverTransitions()
    {
        Start();
        Game.AddDNA(50);
        // The extra DNA and the jump to phase 2 arrive during the transition and are dropped.
        // After it ends, the phase index is 1 and DNA is 0.
        Game.AddDNA(10);
        Game.SetPhase(2);
        Host.Run(5f);
        Assert.Equal(1, Game.CurrentPhaseIndex);
        Assert.Equal(0, Game.CurrentDNA);

        Game.SetPhase(2);
        // Outside a transition, the jump to the final phase succeeds. DNA added there is kept and
        // starts no transition.
        Game.AddDNA(1000);
        Host.Run(1f);
        Assert.Equal(2, Game.CurrentPhaseIndex);
        Assert.Equal(1000, Game.CurrentDNA);
        Assert.Null(Host.Find("PhaseTransitionPanel"));
    }

    [Fact]
    public void HitsAreIgnoredWhileInvulnerableAndASecondDeathReportIsIgnored()
    {
        Start();
        Virus.TakeDamage(10f);
        // The second hit lands inside the invulnerability window and changes nothing, so health
        // stays at 190.
        Virus.TakeDamage(10f);
        Assert.Equal(190f, Virus.CurrentHealth);

        Game.OnPlayerDied();
        Game.OnPlayerDied();
        // Two death reports and a forced restart still produce a single restart log line.
        Game.ForceRestartPhase();
        Host.Run(3.5f);
        Assert.Equal(1, LogCount("Перезапуск текущей фазы..."));
    }

    [Fact]
    public void LiveProjectilesAndEnemiesStayUnderTheirCaps()
    {
        Start();
        // A 0.05 cooldown fires far faster than normal, yet no more than 3 projectiles are ever
        // alive together.
        Host.Set(Virus, "attackCooldown", 0.05f);
        Host.SetMouse(1280f, 360f);
        Host.KeyDown(KeyCode.Space);
        int mostProjectiles = 0;
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            mostProjectiles = Mathf.Max(mostProjectiles, Object.FindObjectsOfType<VirusProjectile>().Length);
        }
        Assert.Equal(3, mostProjectiles);
        Host.KeyUp(KeyCode.Space);

        // The count includes dying enemies, so a cap of 1 must hold for every EnemyController.
        Host.Set(Find<EnemySpawner>(), "maxEnemies", 1);
        int mostEnemies = 0;
        for (int i = 0; i < 600; i++)
        {
            Host.Step();
            mostEnemies = Mathf.Max(mostEnemies, Object.FindObjectsOfType<EnemyController>().Length);
        }
        Assert.Equal(1, mostEnemies);
    }

    [Fact]
    public void ADeadEnemyIgnoresDamageAndClearedEnemiesDropNothing()
    {
        Start();
        EnemyController first = WaitForEnemy();
        Kill(first);
        first.TakeDamage(10f, Vector2.zero, 0f);
        // Damage to an enemy that is already dead is not logged, which leaves only the kill's
        // line.
        Assert.Equal(1, LogCount("Враг получил урон"));
        Assert.Equal(1, LogCount("Враг уничтожен"));

        EnemyController second = WaitForEnemy();
        Click("KillAllEnemies");
        Assert.False(second.IsAlive);
        Host.Run(2.1f);
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // detect.
        Assert.True(second == null);
        // Enemies cleared by KillAllEnemies drop no pickup and log no destruction, so the counts
        // stay at the first kill's.
        Assert.Single(Object.FindObjectsOfType<DNAPickupAnimated>());
        Assert.Equal(1, LogCount("Враг уничтожен"));
    }

    [Fact]
    public void EveryTenthKillAddsFiveDna()
    {
        Start();
        Game.SetPhase(2);
        for (int kill = 1; kill <= 10; kill++)
        {
            EnemyController enemy = WaitForEnemy();
            int before = Game.CurrentDNA;
            Kill(enemy);
            // Only the tenth kill adds 5 DNA; each earlier kill leaves DNA as it was.
            Assert.Equal(kill == 10 ? before + 5 : before, Game.CurrentDNA);
        }
    }

    [Fact]
    public void EnemyBulletsPassThroughEnemiesAndEndOnAnythingElse()
    {
        Start();
        EnemyController enemy = Park(WaitForEnemy(), new Vector3(0f, -5f, 0f));
        for (int i = 0; i < 300 && Find<EnemyBullet>() == null; i++) Host.Step();

        EnemyBullet through = Object.Instantiate(Find<EnemyBullet>(), enemy.transform.position, Quaternion.identity);
        through.Initialize(Vector2.zero, 0f, 10f);
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<CircleCollider2D>();
        wall.transform.position = new Vector3(20f, 20f, 0f);
        EnemyBullet stopped = Object.Instantiate(through, wall.transform.position, Quaternion.identity);
        stopped.Initialize(Vector2.zero, 0f, 10f);
        Host.Run(0.1f);
        // The != and == checks rely on Unity's null for destroyed objects. The copy placed inside
        // the enemy survives, while the one on the wall's collider is removed.
        Assert.True(through != null);
        Assert.True(stopped == null);
    }

    [Fact]
    public void TheIndicatorHidesForACloseEnemyOrTooManyAlive()
    {
        Start();
        EnemyController enemy = Park(WaitForEnemy(), new Vector3(0f, 8f, 0f));
        Host.Run(0.3f);
        Assert.NotNull(Host.Find("Arrow"));

        // A threshold of 0 treats the single living enemy as too many, so the arrow is hidden.
        Game.SetEnemyIndicatorThreshold(0);
        Host.Run(0.3f);
        Assert.Null(Host.Find("Arrow"));

        Game.SetEnemyIndicatorThreshold(3);
        // Within the threshold again, an enemy only 3 units away is too close for the arrow.
        enemy.transform.position = Virus.transform.position + new Vector3(0f, 3f, 0f);
        Host.Run(0.3f);
        Assert.Null(Host.Find("Arrow"));
    }
}
