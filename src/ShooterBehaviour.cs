/*
 * A turret that optionally faces the player and, within 300 units, fires `salvoSize` bullets every
 * `firingFrequency` seconds. The bullets are spread evenly around its forward axis and angled
 * outward by `fireAngle`.
 */
using UnityEngine;

public class ShooterBehaviour : MonoBehaviour
{
    public bool facePlayer = true;
    public GameObject bullet;
    public int salvoSize = 1;
    public float fireAngle = 0;
    public float firingFrequency = 1;
    public float bulletSpeed = 50;

    private float fireCooldown;

	// Use this for initialization
	public void Start () {
        // A tiny starting cooldown makes the first salvo fire on the first in-range frame.
        fireCooldown = .001f;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
	}
	
	// Update is called once per frame
	public void Update () {
        var player = GameObject.FindGameObjectsWithTag("PlayerPositioner")[0];
        if (facePlayer)
        {
            gameObject.transform.LookAt(player.transform);
        }

        // Out of range, the cooldown does not count down.
        if (Vector3.Distance(player.transform.position, gameObject.transform.position) > 300)
            return;

        fireCooldown -= Time.deltaTime;

        if (fireCooldown < 0 )
        {
            fireCooldown = firingFrequency;
            for (var i = 0; i < salvoSize; i++)
            {
                var fired = Instantiate(bullet, gameObject.transform.position + gameObject.transform.forward * 2, gameObject.transform.rotation);
                // Splits the prefab's damage across the salvo, so four bullets each carry a
                // quarter.
                fired.GetComponent<ShipBehaviour>().damageHP /= salvoSize;
                var bulletBody = fired.GetComponent<Rigidbody>();
                // Rolls each bullet to an even share of 360°; with salvoSize 4 that is 0, 90, 180
                // and 270. The yaw of `fireAngle` then tips each one outward in its own direction.
                fired.transform.Rotate(0, 0, 360f / salvoSize * i);
                fired.transform.Rotate(0, fireAngle, 0);

                bulletBody.velocity = fired.transform.forward * bulletSpeed;
            }
        }
	}
}
