/*
 * Checks single rules of GameManager, TunnelGenerator and GeneralFunctions directly. Private
 * methods are called by reflection through SceneTest's Call, and GameManager's statics are set by
 * hand, not through play.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests : SceneTest
{
    /// <summary>
    /// Reads the ten table slots, with -1 for a slot that holds no score.
    /// </summary>
    static IEnumerable<int> Table() => Enumerable.Range(0, 10).Select(i => PlayerPrefs.GetInt("score " + i, -1));

    [Fact]
    public void RankScoreSortsNewScoresInKeepsNoneBelowOneAndDropsTheLowestOfAFullTable()
    {
        // 0 and -5 leave no entry, so only 50 is ranked.
        foreach (var score in new[] { 50, 0, -5 })
            Call(Game, "RankScore", score);
        Assert.Equal(new[] { 50 }, Table().Where(s => s != -1));

        // With 50 already in the table, these ten make eleven scores, and the lowest one, 5, is
        // dropped.
        foreach (var score in new[] { 5, 70, 60, 10, 20, 30, 40, 80, 90, 100 })
            Call(Game, "RankScore", score);
        Assert.Equal(new[] { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10 }, Table());
    }

    [Fact]
    public void SpawnLifeSpendsALifeOnlyFromDeadAndEndsTheGameBelowZero()
    {
        GameManager.lives = 1;
        // From LevelLoad no life is spent. From Dead, one life is spent, and when none is left,
        // the game ends instead and ranks the score.
        GameManager.state = GameState.LevelLoad;
        Game.SpawnLife();
        Assert.Equal((1, GameState.Spawning), (GameManager.lives, GameManager.state));

        GameManager.state = GameState.Dead;
        Game.SpawnLife();
        Assert.Equal((0, GameState.Spawning), (GameManager.lives, GameManager.state));

        GameManager.state = GameState.Dead;
        GameManager.score = 70;
        Game.SpawnLife();
        Assert.Equal((0, GameState.GameOver), (GameManager.lives, GameManager.state));
        Assert.Equal(70, Table().First());
    }

    [Fact]
    public void SetHealthBlinksOnDamageNotOnHealAndKillsAtZero()
    {
        GameManager.state = GameState.Playing;
        Game.SetHealth(.5f);
        Assert.Equal(.5f, Rail.blinkTimer);

        Rail.blinkTimer = 0;
        // Setting the same health again is not damage, so no blink starts.
        Game.SetHealth(.5f);
        Assert.Equal(0, Rail.blinkTimer);

        Game.SetHealth(0);
        // Health 0 kills the player and sets the blink timer to 4.
        Assert.Equal((0f, GameState.Dead, 4f), (GameManager.health, GameManager.state, Rail.blinkTimer));
    }

    [Fact]
    public void PickSpawnerPicksByWeightOnlyAmongThoseWhoseRangeCoversTheNode()
    {
        var near = new EnemySpawner { minRange = 0, maxRange = 20, weight = 3 };
        var far = new EnemySpawner { minRange = 10, maxRange = 100, weight = 1 };
        Tunnel.spawners = new List<EnemySpawner> { near, far };

        // Node 5 is covered by near only, node 50 by far only, and node 200 by neither, which
        // gives null.
        Assert.Same(near, Call(Tunnel, "PickSpawner", 5));
        Assert.Same(far, Call(Tunnel, "PickSpawner", 50));
        Assert.Null(Call(Tunnel, "PickSpawner", 200));
        var picks = Enumerable.Range(0, 400).Select(_ => Call(Tunnel, "PickSpawner", 15)).ToList();
        // Both spawners cover node 15. Weights 3 and 1 give near about 300 of 400 picks, and the
        // range allows 60 either way.
        Assert.InRange(picks.Count(p => p == near), 240, 360);
    }

    [Fact]
    public void ApproachSnapsInsideTheDeadZoneAndHalvesTheGapEachFrameAtRateOne()
    {
        // 4.95 is close enough to snap to 5. From 4, rate 1 halves the gap of 1, which gives 4.5.
        Assert.Equal(5f, GeneralFunctions.Approach(4.95f, 5, 1));
        Assert.Equal(4.5f, GeneralFunctions.Approach(4, 5, 1), 4);
    }
}
