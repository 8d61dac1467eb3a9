// The host's part: builds the objects that the game's scene would hold, with blank placeholder art
// (clips, materials, title image), and loads them into the stand-in engine.
using System.Collections.Generic;
using UnityEngine;

public static class GameScene
{
    public static void Load()
    {
        // Prefabs: the game copies them into the scene.
        var boom = Craft("Untagged", -1, 0, Block(ShipBlock.GenericType.Cube, 0, 0, 0));
        boom.despawnTimer = 1;
        var playerBullet = Craft("Bullet", -1, .5f, Block(ShipBlock.GenericType.Point, 0, 0, 0));
        playerBullet.despawnTimer = 2;
        var enemyBullet = Craft("Bullet", -1, .5f, Block(ShipBlock.GenericType.Cube, 0, 0, 0));
        enemyBullet.despawnTimer = 4;

        var kamikaze = Enemy(Craft("Enemy", 2, 3, Block(ShipBlock.GenericType.Cube, 0, 0, 0), Block(ShipBlock.GenericType.Point, 0, 0, 1)), 100, boom);
        var homing = kamikaze.gameObject.AddComponent<KamikazeBehaviour>();
        homing.homingDelay = 1;
        homing.homingPower = 90;
        homing.speed = 30;

        var shooter = Enemy(Craft("Enemy", 4, 3, Block(ShipBlock.GenericType.Cube, 0, 0, 0),
            Block(ShipBlock.GenericType.VWedge, -1, 0, 0, ShipBlock.Facing.Left), Block(ShipBlock.GenericType.VWedge, 1, 0, 0, ShipBlock.Facing.Right)), 250, boom);
        var gun = shooter.gameObject.AddComponent<ShooterBehaviour>();
        gun.bullet = enemyBullet.gameObject;
        gun.salvoSize = 3;
        gun.fireAngle = 4;
        gun.firingFrequency = 2;
        gun.bulletSpeed = 60;
        var turret = new GameObject();
        turret.AddComponent<LookAtTarget>();
        turret.transform.parent = shooter.transform;

        var pointText = new GameObject();
        pointText.AddComponent<TextMesh>();
        var pickup = Craft("Powerup", -1, 2, Block(ShipBlock.GenericType.Cube, 0, 0, 0));
        var health = pickup.gameObject.AddComponent<PowerupBehaviour>();
        health.type = PowerupType.Health;
        health.explosion = boom.gameObject;
        health.collectSound = new AudioClip();

        // The scene.
        var manager = new GameObject();
        manager.AddComponent<GameManager>().titleImage = new Texture2D(1, 1);
        manager.AddComponent<Menu>();

        var rail = new GameObject();
        rail.tag = "Rail";
        var camera = new GameObject();
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -15);
        camera.transform.parent = rail.transform;
        var positioner = new GameObject();
        positioner.tag = "PlayerPositioner";
        positioner.transform.parent = rail.transform;
        var player = Craft("Player", 10, 1.5f, Block(ShipBlock.GenericType.Cube, 0, 0, 0), Block(ShipBlock.GenericType.Point, 0, 0, 1),
            Block(ShipBlock.GenericType.HWedge, -1, 0, 0, ShipBlock.Facing.Left), Block(ShipBlock.GenericType.HWedge, 1, 0, 0, ShipBlock.Facing.Right),
            Block(ShipBlock.GenericType.TopSlope, 0, 1, 0), Block(ShipBlock.GenericType.BottomSlope, 0, -1, 0));
        player.transform.parent = positioner.transform;
        player.isPlayer = true;
        player.explosion = boom.gameObject;
        player.gameObject.AddComponent<Light>();
        var move = rail.AddComponent<MoveShip>();
        move.shipModel = player.transform;
        move.shipPositioner = positioner.transform;
        move.maxMoveSpeed = new Vector3(10, 10, 0);
        move.bulletPrefab = playerBullet.gameObject;
        move.bulletSpeed = 150;
        move.fireSound = new AudioClip();

        var background = new GameObject();
        var tunnel = new GameObject().AddComponent<TunnelGenerator>();
        tunnel.tracker = rail.transform;
        tunnel.bgCamera = background.AddComponent<Camera>();
        tunnel.speed = 3;
        tunnel.pointTextPrefab = pointText.AddComponent<PointText>();
        tunnel.levelCompleteSound = new AudioClip();
        tunnel.titleMusic = new AudioClip();
        tunnel.levelMusic.AddRange(new[] { new AudioClip(), new AudioClip() });
        tunnel.drops.Add(pickup);
        tunnel.levels.Add(Level(300, 4, Spawner(kamikaze, 0, 2), Spawner(shooter, 60, 1)));
        tunnel.levels.Add(Level(400, 3, Spawner(kamikaze, 0, 1), Spawner(shooter, 0, 1)));

        Engine.Load(manager, rail, background, tunnel.gameObject);
    }

    /// <summary>
    /// A ship of blocks with a body, and a trigger sphere when radius is above zero.
    /// </summary>
    static ShipBehaviour Craft(string tag, float hp, float radius, params ShipBlock[] blocks)
    {
        var craft = new GameObject();
        craft.tag = tag;
        craft.AddComponent<MeshFilter>();
        craft.AddComponent<MeshRenderer>();
        craft.AddComponent<Rigidbody>();
        if (radius > 0)
            craft.AddComponent<SphereCollider>().radius = radius;
        var ship = craft.AddComponent<ShipBehaviour>();
        ship.ship.blocks.AddRange(blocks);
        ship.maxHP = hp;
        ship.damageSound = new AudioClip();
        ship.destroySound = new AudioClip();
        return ship;
    }

    static ShipBehaviour Enemy(ShipBehaviour enemy, int points, ShipBehaviour boom)
    {
        enemy.pointValue = points;
        enemy.explosion = boom.gameObject;
        enemy.damage = boom.gameObject;
        return enemy;
    }

    static ShipBlock Block(ShipBlock.GenericType type, float x, float y, float z, ShipBlock.Facing facing = ShipBlock.Facing.Forward)
    {
        var block = new ShipBlock(type, facing);
        block.position = new Vector3(x, y, z);
        return block;
    }

    static EnemySpawner Spawner(ShipBehaviour enemy, int minRange, float weight)
    {
        return new EnemySpawner { prefab = enemy.gameObject, minRange = minRange, maxRange = int.MaxValue, weight = weight };
    }

    static LevelDefinition Level(int length, int density, params EnemySpawner[] spawners)
    {
        return new LevelDefinition { spawners = new List<EnemySpawner>(spawners), material = new Material(), levelLength = length, spawnDensity = density, killsPerDrop = 5 };
    }
}
