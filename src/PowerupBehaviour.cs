/*
 * Makes a spinning pickup home in on the Player-tagged object every physics step. When the
 * player's trigger touches it, it plays its sound, applies its effect, leaves an optional
 * explosion, tints the player's light yellow and removes itself.
 */
using UnityEngine;

public class PowerupBehaviour : MonoBehaviour {
    public PowerupType type;
    public float speed = 100f;

    public GameObject explosion;

    public AudioClip collectSound;

    void FixedUpdate() {
        gameObject.transform.rotation *= Quaternion.AngleAxis(720 * Time.deltaTime, Vector3.up);
        var body = GetComponent<Rigidbody> ();
        var player = GameObject.FindWithTag ("Player");
        // Velocity is reset every step, so the pickup keeps steering at the player's current
        // position at a constant speed.
        body.velocity = (player.transform.position - this.transform.position).normalized * this.speed;
    }

    public void OnTriggerEnter(Collider other) {
        if (other.tag != "Player") {
            return;
        }

        ShipBehaviour playerShip = other.gameObject.GetComponent<ShipBehaviour>();
        GameManager.PlaySound (collectSound, 1, 1f);

        switch (this.type) {
        case PowerupType.Health:
            // Example: with maxHP 4 and currentHP 3 this gives 3 + 2 = 5, which is clamped to 4,
            // and the health bar then gets 1.
            playerShip.currentHP = Mathf.Clamp (playerShip.currentHP + playerShip.maxHP / 2, 0, playerShip.maxHP); // heals 50%
            GameManager.instance.SetHealth (playerShip.currentHP / playerShip.maxHP);
            break;
        }

        if (this.explosion != null) {
            Instantiate (explosion, gameObject.transform.position, gameObject.transform.rotation);
        }

        var light = playerShip.GetComponent<Light> ();
        light.color = Color.yellow;
        light.range = 3;

        Destroy (gameObject);
    }
}
