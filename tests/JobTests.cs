/*
 * Drives the whole game through the Engine frame by frame, with keys held as a player would, and
 * checks each job of the game: the title screen, starting a game, the tunnel, enemies, steering,
 * shooting, damage, death, pickups, level changes, pausing, the screen mode, the HUD, ship meshes,
 * despawning and the P key. Each test gets a fresh scene and PlayerPrefs file from SceneTest's
 * constructor. Most tests call Quiet so that spawners add no enemies, and Play so that the ship is
 * already in control. Results are read from GameManager's statics, GUI.texts, GUI.meter,
 * Graphics.drawn and private fields fetched by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of the game, in the scene that the start builds, with keys held as a player would.
/// </summary>
public class JobTests : SceneTest
{
    /// <summary>
    /// The keys score 0 and score 1 are the first two slots of the high score table that RuleTests
    /// reads, so the title starts with two ranked scores.
    /// </summary>
    [Fact]
    public void TitleScreenShowsTheHighScoresBestFirstOverTheTunnel()
    {
        PlayerPrefs.SetInt("score 0", 900);
        PlayerPrefs.SetInt("score 1", 300);
        var start = Rail.transform.position;
        Engine.Run(60);

        Assert.Equal(GameState.Title, GameManager.state);
        var high = GUI.texts.IndexOf("HIGH SCORES");
        // IndexOf gives -1 for a missing line. Once high is at least 0, each later index must be
        // greater than the one before it, which proves that the line is present and comes after
        // the previous one.
        Assert.True(high >= 0 && GUI.texts.IndexOf("1:    900") > high && GUI.texts.IndexOf("2:    300") > GUI.texts.IndexOf("1:    900"));
        Assert.Same(Tunnel.titleMusic, Game.musicSource.clip);
        // The rail keeps moving on the title screen, so the tunnel scrolls behind the scores.
        Assert.True(Vector3.Distance(start, Rail.transform.position) > 10);
    }

    [Fact]
    public void AnyKeyStartsAGameThatPlaysWhenTheShipHasBlinkedIn()
    {
        Quiet();
        // Health is lowered first so that the full health checked after the key press shows that
        // starting a game restores it.
        Player.currentHP = 1;
        Engine.Run(1, KeyCode.Space);

        // One step after the key, the game is set up but still loading, and the ship stays hidden
        // until it has blinked in.
        Assert.Equal((3, 0, 1, GameState.LevelLoad), (GameManager.lives, GameManager.score, GameManager.level, GameManager.state));
        Assert.Equal(Player.maxHP, Player.currentHP);
        Assert.Same(Tunnel.levelMusic[1], Game.musicSource.clip);
        Assert.False(Player.GetComponent<MeshRenderer>().enabled);
        // 160 steps are as many as Play waits, so the ship is visible and in control afterwards.
        Engine.Run(160);
        Assert.Equal(GameState.Playing, GameManager.state);
        Assert.True(Player.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void TheTunnelIsARailOfTubesThatTurnBothWaysInRuns()
    {
        Quiet();
        Play();
        // The high speed lays many nodes in 400 steps, which gives enough turns to find runs in.
        Tunnel.speed = 60;
        Engine.Run(400);

        var rail = Field<List<TunnelGenerator.Node>>(Tunnel, "rail");
        var index = Field<int>(Tunnel, "segmentIndex");
        // i goes from 2 to Count - 1, so node 0 is never compared. The y of the cross product of
        // two consecutive forward vectors is positive for a turn one way and negative for the
        // other.
        var turns = Enumerable.Range(2, rail.Count - 2).Select(i => Vector3.Cross(rail[i - 1].forward, rail[i].forward).y).ToList();
        Assert.Contains(turns, t => t > 1e-4f);
        Assert.Contains(turns, t => t < -1e-4f);
        var runs = new List<int> { 1 };
        // A turn within 1e-6 of the previous one lengthens the current run, and any other turn
        // starts a new run. For example, turns a, a, a, b give runs 3 and 1.
        for (var i = 1; i < turns.Count; i++)
            if (Mathf.Abs(turns[i] - turns[i - 1]) < 1e-6f)
                runs[runs.Count - 1]++;
            else
                runs.Add(1);
        // The first and last runs are skipped because the ends of the sampled rail can cut them
        // short. Every run in between must last 5 to 14 nodes.
        Assert.All(runs.Skip(1).SkipLast(1), run => Assert.InRange(run, 5, 14));

        // The node just ahead already has its 32 vertex tube mesh.
        Assert.Equal(32, rail[index + 1].mesh.vertices.Length);
        // GetRange(1, index - 2) covers nodes 1 to index - 2. All of these are behind the ship and
        // must have lost their meshes.
        Assert.All(rail.GetRange(1, index - 2), node => Assert.Null(node.mesh));
        // Exactly drawDistance meshes are drawn, starting at the current node and in rail order.
        Assert.Equal(rail.GetRange(index, Tunnel.drawDistance).Select(node => node.mesh), Graphics.drawn);
        // The ship's rail lies within one segment of the node it is on.
        Assert.InRange(Vector3.Distance(rail[index].position, Rail.transform.position), 0, Tunnel.segmentSize);
    }

    [Fact]
    public void EnemiesOfTheLevelsSpawnersComeOnlyInAGame()
    {
        // The delay is set on the prefab, so every kamikaze copied from it starts with it.
        Kamikaze.GetComponent<KamikazeBehaviour>().homingDelay = 100;
        // Spawners are left active here, yet 300 steps on the title screen add no enemy.
        Engine.Run(300);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Enemy"));

        Play();
        Engine.Run(120);
        var enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Assert.NotEmpty(enemies);
        // Shooters come only from node 60 on.
        Assert.All(enemies, enemy => Assert.NotNull(enemy.GetComponent<KamikazeBehaviour>()));
    }

    [Fact]
    public void ArrowsMoveAndTiltTheShipWithMomentumInsideTheView()
    {
        Quiet();
        Play();
        var ship = Rail.shipPositioner;
        // Right and up are held together for 30 steps. The ship's position is then read in the
        // rail's local frame.
        Engine.Run(30, KeyCode.RightArrow, KeyCode.UpArrow);
        var moved = Rail.transform.worldToLocalMatrix.MultiplyPoint3x4(ship.position);
        // Vertical is inverted: up moves down.
        Assert.True(moved.x > 0 && moved.y < 0);
        // Steering also tilts the model more than 10 degrees away from the rail's facing.
        Assert.True(Quaternion.Angle(Rail.transform.rotation, Rail.shipModel.rotation) > 10);

        Engine.Run(10);
        // After the keys are released, x keeps growing for 10 steps, which shows the momentum.
        Assert.True(Rail.transform.worldToLocalMatrix.MultiplyPoint3x4(ship.position).x > moved.x);
        Engine.Run(300, KeyCode.RightArrow);
        // After 300 more steps of holding right, the ship's screen x stays between 0 and the
        // screen width, with .01 allowed for rounding at the edge.
        Assert.InRange(Camera.main.WorldToScreenPoint(ship.position).x, 0, Camera.main.pixelWidth + .01f);
    }

    [Fact]
    public void Fire1ShootsABurstOfThreeAndRestingHeals()
    {
        Quiet();
        Play();
        // Holding fire for 20 steps gives exactly three bullets, one burst. Each belongs to the
        // player and flies within 2 degrees of the model's facing.
        Engine.Run(20, KeyCode.LeftControl);

        var bullets = GameObject.FindGameObjectsWithTag("Bullet");
        Assert.Equal(3, bullets.Length);
        Assert.All(bullets, b => Assert.True(b.GetComponent<ShipBehaviour>().isPlayer));
        Assert.All(bullets, b => Assert.InRange(Vector3.Angle(b.GetComponent<Rigidbody>().velocity, Rail.shipModel.forward), 0, 2));

        Player.currentHP = 5;
        // For 60 steps there is no fire and no damage, and health rises above 5.
        Engine.Run(60);
        Assert.True(Player.currentHP > 5);
        // GameManager.health is the player's hit points as a fraction of the maximum.
        Assert.Equal(Player.currentHP / Player.maxHP, GameManager.health);
    }

    [Fact]
    public void ShotsDamageThenKillAnEnemyForItsPointsAndADrop()
    {
        Quiet();
        Play();
        // With one kill per drop, the first kill must leave a powerup.
        Tunnel.killsPerDrop = 1;
        var enemy = Object.Instantiate(Kamikaze, Ahead(40), Rail.transform.rotation).GetComponent<ShipBehaviour>();
        enemy.GetComponent<KamikazeBehaviour>().homingDelay = 100;
        // A shooter's bullet is placed on the kamikaze. Within 2 steps it takes the kamikaze to 2
        // hit points, and the bullet is then destroyed so that it does no more.
        var friendly = Object.Instantiate(Shooter.GetComponent<ShooterBehaviour>().bullet, enemy.transform.position, Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(2, enemy.currentHP);
        Object.Destroy(friendly);

        Engine.Run(15, KeyCode.LeftControl);
        // The loop runs until the enemy tests false, which happens once the player's shots have
        // destroyed it.
        RunWhile(() => enemy);
        Assert.Equal(100, GameManager.score);
        Assert.Equal(2, All<ShipBehaviour>().Count(s => s.tag == "Untagged"));
        Assert.Single(GameObject.FindGameObjectsWithTag("Powerup"));
        // The kill shows its 100 points as floating text, which is gone within 130 steps.
        var points = Assert.Single(All<PointText>());
        Assert.Equal("100", points.Text);
        Engine.Run(130);
        Assert.False(points);
    }

    [Fact]
    public void KamikazesHomeInShootersFireSalvosAndTurretsFaceThePlayer()
    {
        Quiet();
        Play();
        // The kamikaze starts 5 units above the rail so that it has to turn to reach the ship. The
        // second shooter is placed 400 ahead.
        var kamikaze = Object.Instantiate(Kamikaze, Ahead(60) + Vector3.up * 5, Rail.transform.rotation);
        var shooter = Object.Instantiate(Shooter, Ahead(100), Rail.transform.rotation);
        Object.Instantiate(Shooter, Ahead(400), Rail.transform.rotation);
        Engine.Run(2);

        // Three bullets of a third of a hit point each make one salvo, which adds up to one point.
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("Bullet").Length);
        Assert.All(GameObject.FindGameObjectsWithTag("Bullet"), b => Assert.Equal(1f / 3, b.GetComponent<ShipBehaviour>().damageHP));
        // The shooter faces the ship's positioner within 1 degree, and the first turret found
        // faces the player within 1 degree.
        Assert.InRange(Vector3.Angle(shooter.transform.forward, Rail.shipPositioner.position - shooter.transform.position), 0, 1);
        var turret = All<LookAtTarget>().First().transform;
        Assert.InRange(Vector3.Angle(turret.forward, Player.transform.position - turret.position), 0, 1);

        var heading = kamikaze.transform.forward;
        // Turning is measured only after the homing delay has run out.
        RunWhile(() => kamikaze.GetComponent<KamikazeBehaviour>().homingDelay > 0);
        Engine.Run(12);
        var turned = Vector3.Angle(heading, kamikaze.transform.forward);
        // 90 degrees a second: at most 1.8 a step.
        Assert.InRange(turned, 1, 12 * 1.8f);
        // The kamikaze still flies at 30 units a second, to three decimal places.
        Assert.Equal(30, kamikaze.GetComponent<Rigidbody>().velocity.magnitude, 3);
    }

    [Fact]
    public void EnemyBulletsAndRammersHurtWithARedFlashButNotWhileBlinking()
    {
        Quiet();
        // This bullet is fired on the title screen, before any game, and it takes no health.
        Object.Instantiate(Shooter.GetComponent<ShooterBehaviour>().bullet, Player.transform.position, Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(Player.maxHP, Player.currentHP);
        Play();
        Object.Instantiate(Shooter.GetComponent<ShooterBehaviour>().bullet, Player.transform.position, Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(Player.maxHP - 1, Player.currentHP);
        // One point lost from the maximum gives .9, so the maximum is 10, and the ship's light
        // flashes red.
        Assert.Equal(.9f, GameManager.health);
        Assert.Equal(Color.red, Player.GetComponent<Light>().color);

        // This kamikaze hits while the ship is still blinking from the bullet, so health does not
        // change.
        Object.Instantiate(Kamikaze, Player.transform.position, Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(Player.maxHP - 1, Player.currentHP);
        // After 40 steps the blink is over, and the next kamikaze costs one point.
        Engine.Run(40);
        var before = Player.currentHP;
        Object.Instantiate(Kamikaze, Player.transform.position, Quaternion.identity);
        Engine.Run(2);
        Assert.Equal(before - 1, Player.currentHP);
    }

    [Fact]
    public void LosingTheLastLifeEndsTheGameAndRanksTheScoreForTheNextRun()
    {
        Quiet();
        Tunnel.levels[0].levelLength = 40;
        Play();
        GameManager.score = 1234;
        // Each pass kills the ship with one bullet at 1 hit point and checks the lives left: 3, 2,
        // 1 and 0. The 250 steps after each death let the next life spawn.
        for (var lives = 3; lives >= 0; lives--)
        {
            Assert.Equal(lives, GameManager.lives);
            Player.currentHP = 1;
            Object.Instantiate(Shooter.GetComponent<ShooterBehaviour>().bullet, Player.transform.position, Quaternion.identity);
            Engine.Run(2);
            Assert.Equal(GameState.Dead, GameManager.state);
            Engine.Run(250);
        }

        // With no lives left, the last death ends the game.
        Engine.Run(600);
        Assert.Equal(GameState.GameOver, GameManager.state);
        // The HUD lines also contain a colon, so a table that is the only line with a colon shows
        // that the HUD is gone and that 1234 was ranked first.
        Assert.Equal(new[] { "1:    1234" }, GUI.texts.Where(t => t.Contains(":")));
        // NewRun loads the scene again with the same PlayerPrefs file, so the title shows the
        // score that the earlier run saved.
        NewRun();
        Assert.Contains("1:    1234", GUI.texts);
    }

    [Fact]
    public void AHealthPickupSpinsHomesInAndHealsHalfUpToTheMaximum()
    {
        Quiet();
        Play();
        // From 7 of 10 hit points, a heal of half the maximum would reach 12, so the check of full
        // health tests the cap.
        Player.currentHP = 7;
        var pickup = Object.Instantiate(Tunnel.drops[0], Ahead(30), Rail.transform.rotation);
        Engine.Run(2);
        // Two steps after it is placed, the pickup has turned more than 10 degrees away from the
        // rail's facing, because it spins.
        Assert.True(Quaternion.Angle(Rail.transform.rotation, pickup.transform.rotation) > 10);

        // The pickup tests false once it has been collected.
        RunWhile(() => pickup);
        Assert.Equal(Player.maxHP, Player.currentHP);
        Assert.Equal(1, GameManager.health);
        // A heal turns the ship's light yellow, where damage turns it red.
        Assert.Equal(Color.yellow, Player.GetComponent<Light>().color);
    }

    [Fact]
    public void TheRailsEndFadesIntoTheNextLevelWithItsOwnDefinition()
    {
        Quiet();
        Tunnel.levels[0].levelLength = 40;
        Tunnel.levels[1].levelLength = 50;
        Play();
        // At slow speed, the loop can stop at node 36, four nodes before the 40 node level ends,
        // while the fade is in progress.
        Tunnel.speed = 10;
        RunWhile(() => Field<int>(Tunnel, "segmentIndex") < 36);
        Assert.True(Game.musicSource.volume < .4f);
        // Near the end of the level, the music volume drops below .4 and the fog moves away from
        // the level's own color.
        Assert.NotEqual(Tunnel.fogColor, RenderSettings.fogColor);

        // This enemy exists only to show that the change of level clears the enemies.
        Object.Instantiate(Kamikaze, Ahead(30), Rail.transform.rotation);
        RunWhile(() => GameManager.level == 1);
        Assert.Same(Tunnel.levelMusic[0], Game.musicSource.clip);
        // Level 2 uses the second definition: its length is 50, the field is empty of enemies and
        // the ship is blinking.
        Assert.Equal(50, Tunnel.totalCount);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Enemy"));
        Assert.True(Rail.blinkTimer > 0);

        RunWhile(() => GameManager.level == 2);
        // Level 3 still reports the 50 nodes set for the second definition.
        Assert.Equal(50, Tunnel.totalCount);
    }

    [Fact]
    public void CancelPausesARunningGameAndAnyKeyResumesIt()
    {
        Quiet();
        Play();
        // Cancel is pressed for one step. The rail's position is read after that step, so any
        // movement during it does not count.
        Engine.Run(1, KeyCode.Escape);
        var at = Rail.transform.position;
        Engine.Run(30);
        Assert.Equal(GameState.Paused, GameManager.state);
        Assert.Equal(0, Time.timeScale);
        // The time scale is 0, so 30 steps leave the rail exactly where it was.
        Assert.Equal(at, Rail.transform.position);

        Engine.Run(2, KeyCode.Space);
        Assert.Equal(GameState.Playing, GameManager.state);
        Assert.NotEqual(at, Rail.transform.position);
    }

    [Fact]
    public void AltEnterSwitchesToTheLargestResolutionFullScreenAndBack()
    {
        // Left Alt with Return switches to 1920 by 1080 full screen.
        Engine.Run(1, KeyCode.LeftAlt, KeyCode.Return);
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        // The empty step releases the keys before the second combination, where Right Alt does the
        // same job and returns to 1024 by 768 in a window.
        Engine.Run(1);
        Engine.Run(1, KeyCode.RightAlt, KeyCode.Return);
        Assert.Equal((1024, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
    }

    [Fact]
    public void TheHudShowsScoreLivesLevelAndTheHealthMeter()
    {
        Quiet();
        Play();
        // Health is set directly, and the meter follows it within one step, to four places.
        GameManager.health = .25f;
        Engine.Run(1);
        // The HUD shows exactly three lines with a colon, in this order.
        Assert.Equal(new[] { "Score: 0", "Lives: 3", "Level: 1" }, GUI.texts.Where(t => t.Contains(":")));
        Assert.Equal(.25f, GUI.meter, 4);
    }

    [Fact]
    public void AShipsMeshHoldsEachBlockAtItsPositionTurnedByItsFacing()
    {
        var nose = new ShipBlock(ShipBlock.GenericType.Point, ShipBlock.Facing.Right);
        // Facing Right turns the block 90 degrees about y, and the block stands at z 2.
        nose.position = new Vector3(0, 0, 2);
        var ship = new Ship();
        // The None block adds no vertices or triangles.
        ship.blocks.AddRange(new[] { ShipBlock.Cube, nose, new ShipBlock(ShipBlock.GenericType.None) });
        var mesh = ship.GenerateMesh();

        var prefabs = new ShipBlockPrefabs();
        // The cube's vertices come first, unchanged. Each vertex of the point follows, turned by
        // 90 degrees and then moved by the block's position, to within 1e-5.
        Assert.Equal(prefabs.cube.vertices.Concat(prefabs.point.vertices.Select(v => nose.position + Quaternion.Euler(0, 90, 0) * v)),
            mesh.vertices, (a, b) => Vector3.Distance(a, b) < 1e-5f);
        // The point's indices are offset by the 8 cube vertices before them. For example, its
        // index 0 becomes 8.
        Assert.Equal(prefabs.cube.triangles.Concat(prefabs.point.triangles.Select(i => i + 8)), mesh.triangles);
    }

    [Fact]
    public void ObjectsBehindTheCameraGoWallsBounceAndTimersDespawn()
    {
        Quiet();
        Play();
        // This kamikaze starts 6 units behind the camera and is gone after one step.
        var behind = Object.Instantiate(Kamikaze, Camera.main.transform.position - Rail.transform.forward * 6, Quaternion.identity);
        var rail = Field<List<TunnelGenerator.Node>>(Tunnel, "rail");
        var node = rail[Field<int>(Tunnel, "segmentIndex") + 6];
        // This kamikaze starts 19 units out from the node six ahead and moves outward at 5 units a
        // second. After one step its velocity points more than 90 degrees away, so it has bounced
        // off the wall.
        var straying = Object.Instantiate(Kamikaze, node.position + node.up * 19, Quaternion.identity).GetComponent<Rigidbody>();
        straying.GetComponent<KamikazeBehaviour>().homingDelay = 100;
        straying.velocity = node.up * 5;
        // The explosion is still there after one step and despawns within 60.
        var boom = Object.Instantiate(Player.explosion, Ahead(30), Quaternion.identity);
        Engine.Run(1);

        Assert.False(behind);
        Assert.True(Vector3.Angle(straying.velocity, node.up) > 90);
        Assert.True(boom);
        Engine.Run(60);
        Assert.False(boom);
    }

    [Fact]
    public void HoldingPDrainsThePlayersHealth()
    {
        Quiet();
        Play();
        // Three steps with P held cost 3 hit points, one per step, which leaves 7 of 10, or .7.
        Engine.Run(3, KeyCode.P);
        Assert.Equal(Player.maxHP - 3, Player.currentHP);
        Assert.Equal(.7f, GameManager.health, 4);
    }
}
