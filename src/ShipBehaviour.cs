/*
 * Drives ships, and the bullets that carry the same component. It builds the mesh from the Ship
 * blocks, counts down an optional despawn timer, culls the object once it is behind the camera,
 * keeps non-bullets inside the tunnel and resolves trigger hits. Damage to the player feeds
 * GameManager's health bar and lives. An enemy's death adds score and spawns floating point text.
 * On every killsPerDrop-th kill, counted in the static killCount, it also spawns a random drop
 * from TunnelGenerator.
 */
using UnityEngine;

[UnityEngine.ExecuteInEditMode]
public class ShipBehaviour : MonoBehaviour {
	public Ship ship = new Ship();
 
    /// <summary>
    /// A negative value disables the countdown. Zero or more counts down in Update, and the object
    /// is destroyed once the timer reaches zero.
    /// </summary>
    public float despawnTimer = -1;

    public GameObject explosion;
    public GameObject damage;

    /// <summary>
    /// Shared by all ships and reset in TunnelGenerator.OnGameStart; it sets the rhythm of drops.
    /// </summary>
    public static int killCount = 0;
    public int pointValue;
    public float currentHP = -1;
    public float maxHP = -1;
    public float damageHP = 1;

    public bool isPlayer;

    public AudioClip damageSound;
    public AudioClip destroySound;

    public void Start() {
		gameObject.GetComponent<MeshFilter>().mesh = ship.GenerateMesh();
        // Every ship starts at full health, so an inspector value for currentHP is overwritten
        // here.
        this.currentHP = this.maxHP;
	}

    public void Update() {
        if (gameObject.tag == "Player") {
            // Holding P drains one hit point per frame from the player and refreshes the health
            // bar.
            var drainKeyHeld = Input.GetKey("p");
            if (drainKeyHeld) {
                this.currentHP -= 1;
                GameManager.instance.SetHealth (this.currentHP / this.maxHP);
            }
        }

        if (despawnTimer >= 0) {
            despawnTimer -= Time.deltaTime;

            if(despawnTimer <= 0) {
                Destroy(gameObject);
            }
        }
    }

    public void LateUpdate() {
        if (gameObject.tag == "Player" || TunnelGenerator.instance == null) {
            return;
        }

        /*  Reverse-transform the enemy position with the camera's matrix, and if
            the z axis is negative (i. e. "behind" the camera), then destroy this object. */
        var camMatrix = Camera.main.transform.worldToLocalMatrix;
        var relative = camMatrix.MultiplyPoint3x4 (gameObject.transform.position);
        // Anything more than 5 units behind the camera along its view axis counts as passed and is
        // removed.
        if (relative.z < -5) {
            Destroy(gameObject);
        }

        if (gameObject.tag == "Bullet") {
            return;
        }

        TunnelGenerator.Node node;
        var distance = TunnelGenerator.instance.NearestRail (gameObject.transform.position, out node);
        // Going past 90% of the tunnel radius (18 units at radius 20) bounces the body. Its
        // velocity flips, and one frame of the new motion is applied at once so it heads back
        // inside.
        if (distance > TunnelGenerator.instance.tunnelRadius * 0.9f) {
            GetComponent<Rigidbody>().velocity *= -1;
            transform.position += GetComponent<Rigidbody>().velocity * Time.deltaTime;
        }
    }

    public void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Powerup" || gameObject.tag == "Powerup") {
            return;
        }

        if (other.gameObject.tag == "Bullet" ||
            (other.gameObject.tag == "Enemy" && gameObject.tag == "Player")) {
            var otherShip = other.gameObject.GetComponent<ShipBehaviour>();

            // No friendly fire.
            if (otherShip != null && this.isPlayer == otherShip.isPlayer) {
                return;
            }

            this.currentHP -= otherShip.damageHP;

            if (gameObject.tag == "Player") {
                var mover = GameObject.FindWithTag ("Rail").GetComponent<MoveShip> ();

                // Hits taken outside Playing, without a MoveShip on the Rail object, or while it
                // blinks are undone and return before the attacker is destroyed.
                if (GameManager.state != GameState.Playing || mover == null || mover.blinkTimer > 0) {
                    // HACK: Undo the bullet damage we did to the ship.
                    this.currentHP += otherShip.damageHP;
                    return;
                }

                // The health bar takes a fraction: 3 of 4 hit points gives 0.75.
                GameManager.instance.SetHealth (this.currentHP / this.maxHP);

                GameObject boom = null;
                if (this.currentHP <= 0) {
                    // On death the explosion is parented to the rail mover, so it travels with it.
                    boom = Instantiate (explosion, mover.transform);
                    GameManager.PlaySound (this.destroySound, 0, 1);

                    GameManager.instance.LoseLife ();
                } else {
                    boom = Instantiate (explosion, gameObject.transform.position - gameObject.transform.forward * 2, gameObject.transform.rotation);
                    GameManager.PlaySound (this.damageSound, 0, 1);

                    var light = gameObject.GetComponent<Light> ();
                    light.color = Color.red;
                    light.range = 3;
                }

                // speed counts segments per second, so multiplying by segmentSize gives world
                // units per second. For example, 1 × 5 × 1.1 = 5.5, which carries the debris
                // slightly ahead along the camera's view.
                boom.GetComponent<Rigidbody> ().velocity = UnityEngine.Camera.main.transform.forward
                    * TunnelGenerator.instance.speed
                    * TunnelGenerator.instance.segmentSize
                    * 1.1f;
            } else if (this.currentHP <= 0) {
                if (explosion != null) {
                    Instantiate (explosion, gameObject.transform.position, gameObject.transform.rotation);
                    GameManager.PlaySound (this.destroySound, 0, 1);
                }

                if (gameObject.tag == "Enemy") {
                    TunnelGenerator.Node node;

                    // Only the nearest node's orientation is used, to align the point text and the
                    // drop with the tunnel.
                    TunnelGenerator.instance.NearestRail (gameObject.transform.position, out node);
                    GameManager.score += this.pointValue;

                    var pointText = Instantiate (TunnelGenerator.instance.pointTextPrefab,
                            gameObject.transform.position,
                            Quaternion.LookRotation (node.forward, node.up)).GetComponent<PointText> ();
                    pointText.Text = string.Format("{0}", this.pointValue);

                    ++killCount;
                    // With killsPerDrop 10 this fires on kills 10, 20, 30 and so on.
                    if (killCount % TunnelGenerator.instance.killsPerDrop == 0) {
                        // The int overload excludes the upper bound, so the index always falls
                        // inside drops.
                        var dropNum = Random.Range(0, TunnelGenerator.instance.drops.Count);
                        var drop = TunnelGenerator.instance.drops[dropNum];

                        // Unity's bool conversion skips empty or destroyed drop entries.
                        if (drop) {
                            Instantiate (drop, gameObject.transform.position,
                            Quaternion.LookRotation (-node.forward, node.up));
                        }
                    }
                }

                Destroy (gameObject);
            } else if (this.damage != null) {
                Instantiate (damage, gameObject.transform.position, gameObject.transform.rotation);
                GameManager.PlaySound (this.damageSound, 0, 1);
            }

            // Every hit that did not return early ends here, removing the bullet, or the enemy
            // that rammed the player.
            Destroy(other.gameObject);
        }
    }
};
