/*
 * Steers a physics body toward a point ahead of the player once `homingDelay` seconds have counted
 * down. It turns at most `homingPower` degrees per second and always moves at `speed` along its
 * current facing. The countdown keeps running even when the game is not running, but steering and
 * velocity updates stop outside the running states. Each physics step it looks up the nearest rail
 * node and the player again.
 */
using UnityEngine;

class KamikazeBehaviour : MonoBehaviour
{
    public float homingDelay;
    public float leadingRange = .5f;
    public float homingPower = 25;
    public float speed = 1;

    public void FixedUpdate()
    {
        if (homingDelay > 0)
        {
            homingDelay -= Time.deltaTime;
        }
        else
        {
            if (!GameManager.IsRunning())
                return;

            TunnelGenerator.Node n;
            TunnelGenerator.instance.NearestRail(gameObject.transform.position, out n);
            // Takes the first object tagged PlayerPositioner; with none, the array index throws.
            var player = GameObject.FindGameObjectsWithTag("PlayerPositioner")[0];
            var rigidBody = gameObject.GetComponent<Rigidbody>();
            var railForward = n.forward;
            // Aims `leadingRange` units ahead along the player's forward so the body leads a
            // moving target.
            var targetPosition = player.transform.position + player.transform.forward * leadingRange;

            // Turn budget in degrees for this step; with homingPower 25 and a 0.02 s step that is
            // 0.5°.
            float rate = homingPower * Time.deltaTime;
            float angle = Vector3.Angle(railForward, gameObject.transform.forward);
            if (angle > 360)
            {
                Vector3 axis = Vector3.Cross(railForward, gameObject.transform.forward);
                rigidBody.MoveRotation(Quaternion.AngleAxis(angle + rate * 100, axis));
            }
            else
            {
                var old = gameObject.transform.rotation;

                gameObject.transform.LookAt(targetPosition);
                var rot = gameObject.transform.rotation;
                angle = Quaternion.Angle(old, rot);
                // LookAt snaps straight to the target, then Slerp by rate/angle pulls the rotation
                // back so it advances only `rate` degrees. If the remaining angle is already
                // within `rate`, the full snap stands.
                if (angle > rate)
                {
                    gameObject.transform.rotation = Quaternion.Slerp(old, rot, rate / angle);
                }
            }
            // Velocity is overwritten every step, so the body always travels straight along its
            // current facing.
            rigidBody.velocity = transform.forward * speed;
        }
    }
}
