/*
 * Controls the player ship and its life cycle. Event overrides reset lives, score and HP and set
 * `blinkTimer`, which drives spawn and damage effects. While `blinkTimer` is above 2 the ship is
 * hidden; between 2 and 0 it scales up and flickers, and reaching 0 starts a life if the state is
 * Spawning. The rest of Update handles momentum steering from the axes, screen clamping, tilt,
 * three-shot bursts and slow HP regeneration. The ship's HP fraction is pushed to GameManager
 * through SetHealth, and the shared static counters are written directly.
 */
using UnityEngine;

public class MoveShip : LevelAwareBehaviour
{
    public Transform shipModel;
    public Transform shipPositioner;
    public Vector3 maxTurnRotationNormal = new Vector3(35, 35, -45);
	public Vector3 maxMoveSpeed = new Vector3(0, 10, 10);
	public Vector3 maxTurnSpeed = new Vector3(0, 20, 0);
	public float dampening = .05f;
	public GameObject bulletPrefab;
	public float bulletSpeed = 10;
	public AudioClip fireSound;
	public bool inverted = true;
    [HideInInspector]
    public float blinkTimer = 0;

    private float fireCooldown = 0;
    private float horizontal, vertical, horizontal2, vertical2;
    private bool hasAimAssist;
    private Vector3 aimAssist;
    private int shots;

    /// <summary>
    /// Health starts near zero so the spawn sequence can lerp the bar up from empty.
    /// </summary>
    override public void OnGameStart()
    {
        GameManager.lives = 3;
        GameManager.score = 0;
        GameManager.health = .001f;
        var ship = shipModel.GetComponent<ShipBehaviour>();
        ship.currentHP = ship.maxHP;
    }

    /// <summary>
    /// 2.5 s gives half a second hidden, then the 2-second grow-in.
    /// </summary>
    override public void OnLevelStart()
    {
        if (GameManager.state != GameState.Title &&
            GameManager.state != GameState.GameOver)
            blinkTimer = 2.5f;
    }

    /// <summary>
    /// Because .5 is below 2, damage also drops the scale to grow = (2 − .5)/2 = .75 and regrows it
    /// while flickering.
    /// </summary>
    override public void OnPlayerDamage()
    {
        blinkTimer = .5f;
    }

    /// <summary>
    /// Four seconds: 2 s hidden, then the grow-in. While the state is Dead, the first frame below 2
    /// calls SpawnLife.
    /// </summary>
    override public void OnPlayerDeath()
    {
        blinkTimer = 4;
        var ship = shipModel.GetComponent<ShipBehaviour>();
        ship.currentHP = ship.maxHP;
    }

    void Update()
    {
        if (GameManager.state == GameState.Title ||
            GameManager.state == GameState.GameOver)
        {
            shipModel.GetComponent<MeshRenderer>().enabled = false;
            return;
        }

        // Counts the spawn or damage sequence down; hitting 0 restores full scale, shows the model
        // and, if spawning, starts the life.
        if (blinkTimer > 0)
        {
            blinkTimer -= Time.deltaTime;
            if (blinkTimer <= 0)
            {
                shipPositioner.localScale = Vector3.one;
                shipModel.GetComponent<MeshRenderer>().enabled = true;
                if (GameManager.state == GameState.Spawning)
                    GameManager.instance.StartLife();
            }
            else
            {
                if (blinkTimer > 2)
                {
                    shipModel.GetComponent<MeshRenderer>().enabled = false;
                    return;
                }
                // Maps the timer from 2 to 0 onto a scale from 0 to 1; a timer of 1.5 gives .25.
                var grow = (2 - blinkTimer)/2;
                // SpawnLife changes the state to Spawning or GameOver, so it runs only once per
                // sequence.
                if (GameManager.state == GameState.Dead || GameManager.state == GameState.LevelLoad)
                    GameManager.instance.SpawnLife();
                else if (GameManager.state == GameState.Spawning)
                {
                    var ship = shipModel.GetComponent<ShipBehaviour>();
                    // Fills the health bar from 0 up to the ship's HP fraction as the ship grows
                    // in.
                    GameManager.health = Mathf.Lerp(0, ship.currentHP / ship.maxHP, grow);
                }
                shipPositioner.localScale = Vector3.one * grow;
                // The visible flag flips every 0.05 s: blinkTimer × 20 changes by 1 each 0.05 s
                // and the modulo alternates halves.
                shipModel.GetComponent<MeshRenderer>().enabled = (blinkTimer * 20) % 2 < 1;
            }
        }

        var light = shipModel.GetComponent<Light>();
        // Control, firing and regeneration run only while Playing or Spawning; otherwise the ship
        // light is switched off.
        if (GameManager.state != GameState.Playing &&
            GameManager.state != GameState.Spawning)
        {
            light.range = 0;
            return;
        }
        if (light.range > 0)
        {
            light.range -= Time.deltaTime * 5;
        }
        
        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");
        bool fireHeld = Input.GetButton("Fire1");
        // Each new Fire1 press arms a burst of 3 shots; holding the button does not re-arm.
        if (Input.GetButtonDown("Fire1"))
            shots = 3;

        var shooting = fireHeld && fireCooldown <= 0;
        // Regeneration needs Playing, a released trigger, an elapsed cooldown and no blink
        // sequence running.
        var reloading = GameManager.state == GameState.Playing && !fireHeld && fireCooldown <= 0 && blinkTimer<=0;

        if (inverted)
            v = -v;

        float h2 = h;
        float v2 = v;
        // Only hook up input that isn't counteracting the momentum of the ship
        float sign = Mathf.Sign(h);
        if (Mathf.Sign(horizontal) == sign)
			if (Mathf.Abs(h) > Mathf.Abs(horizontal))
				h2 = (Mathf.Abs(h) - Mathf.Abs(horizontal)) * sign;
			else
				h2 = 0;

        sign = Mathf.Sign(v);
        if (Mathf.Sign(vertical) == sign)
			if (Mathf.Abs(v) > Mathf.Abs(vertical))
				v2 = (Mathf.Abs(v) - Mathf.Abs(vertical)) * sign;
			else
				v2 = 0;
		// Speeds change by h2 × dampening per 60 Hz frame and are clamped to −1..1. horizontal2
		// and vertical2 get the same increments but are not eased back below; they feed only the
		// model tilt.
		horizontal =  Mathf.Clamp(horizontal + h2 * dampening * Time.deltaTime * 60, -1, 1);
		vertical = Mathf.Clamp(vertical + v2 * dampening * Time.deltaTime * 60, -1, 1);
		
		horizontal2 = Mathf.Clamp(horizontal2 + h2 * dampening * Time.deltaTime * 60, -1, 1);
		vertical2 = Mathf.Clamp(vertical2 + v2 * dampening * Time.deltaTime * 60, -1, 1);
		
        // With the stick near centre, speed eases back to zero through Approach.
        if(h > -0.01f && h < 0.01f)
            horizontal = GeneralFunctions.Approach(horizontal, 0, dampening, .01f);
        if(v > -0.01f && v < 0.01f)
            vertical = GeneralFunctions.Approach(vertical, 0, dampening, .01f);

        shipModel.transform.Rotate(-vertical * maxTurnSpeed.x * Time.deltaTime, horizontal * maxTurnSpeed.y * Time.deltaTime, 0);
        shipPositioner.transform.Translate(horizontal * maxMoveSpeed.x * Time.deltaTime, 
                       vertical * maxMoveSpeed.y * Time.deltaTime,
                       maxMoveSpeed.z * Time.deltaTime);

        Camera.main.transform.localEulerAngles = new Vector3(0, 0, 0);
		var deviceScreenPos = Camera.main.WorldToScreenPoint(shipPositioner.transform.position);
		// Clamps the ship's screen position to the camera's pixel bounds, then converts it back to
		// world space so the ship cannot leave the view.
		deviceScreenPos.x = Mathf.Clamp(deviceScreenPos.x, 0, Camera.main.pixelWidth);

		deviceScreenPos.y = Mathf.Clamp(deviceScreenPos.y, 0, Camera.main.pixelHeight);
		shipPositioner.transform.position = Camera.main.ScreenToWorldPoint(deviceScreenPos);
		
		// Maps −1..1 onto 0..1 as the lerp factor, with the vertical axis reversed.
		float rx = horizontal2 / 2 + .5f;
		float ry = 1 - (vertical2 / 2 + .5f);

        var tilt = this.maxTurnRotationNormal;
        var sx = Mathf.LerpAngle(-tilt.x, tilt.x, ry);
        var sy = Mathf.LerpAngle(-tilt.y, tilt.y, rx);
        var sz = Mathf.LerpAngle(-tilt.z, tilt.z, rx);

        shipModel.localEulerAngles = new Vector3(sx, sy, sz);

        fireCooldown -= Time.deltaTime;
        if (shooting && shots > 0)
        {
            // Shots are spaced 0.075 s apart, so a three-shot burst spans about 0.15 s.
            fireCooldown = .075f;
            shots--;
            GameObject fired = Instantiate(bulletPrefab, 
                shipPositioner.position + shipModel.transform.forward * (2 + bulletPrefab.transform.localScale.z), 
                shipModel.rotation);
            GameManager.PlaySound(fireSound);
            // Marks the bullet as the player's on its ShipBehaviour.
            fired.GetComponent<ShipBehaviour>().isPlayer = true;
            
			if (hasAimAssist)
			{
                Rigidbody bulletBody = fired.GetComponent<Rigidbody>();
                bulletBody.velocity = Vector3.Normalize(aimAssist - shipModel.transform.position) * bulletSpeed;
			}
			else
			{
                Rigidbody bulletBody = fired.GetComponent<Rigidbody>();
                bulletBody.velocity = shipModel.transform.forward * bulletSpeed;
			}
        }
        else if(reloading)
        {
            // Regenerates 0.1 HP per second of frame time; the rising fraction makes SetHealth
            // send OnPlayerHeal.
            fireCooldown = .05f;
            var ship = shipModel.GetComponent<ShipBehaviour>();
            if (ship.currentHP < ship.maxHP)
            {
                ship.currentHP += Time.deltaTime * .1f;
                GameManager.instance.SetHealth(ship.currentHP / ship.maxHP);
            }
        }
	}

    private float transition(float current, float target, float percentPerFrame)
    {
        return current + (target - current) * Mathf.Clamp(percentPerFrame, 0, 1);
    }

    /// <summary>
    /// Re-centres the ship and clears all momentum and tilt state for the new life.
    /// </summary>
    override public void OnPlayerSpawn()
    {
        GameManager.health = .01f;
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        shipPositioner.position = Vector3.zero;

        shipModel.rotation = Quaternion.identity;
        horizontal = vertical = horizontal2 = vertical2 = 0;
    }

}
