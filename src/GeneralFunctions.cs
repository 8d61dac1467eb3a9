using UnityEngine;

public class GeneralFunctions : MonoBehaviour 
{
	//goes towards target at a rate of rate per second. rate between 0 and 1
	public static float Approach(float current, float target, float rate, float deadZone = .1f)
	{
		// Inside the dead zone it snaps to the target so it stops instead of creeping forever.
		if (Mathf.Abs(current - target) < deadZone)
			return target;
		
		// Scales to a 60 fps frame count so the decay is frame-rate independent.
		float dRate = Time.deltaTime * 60;
		
		// Halves the gap each rate frames: rate 1 at 60 fps halves the distance every frame.
		return (current - target) * Mathf.Pow(.5f, rate * dRate) + target;
	}
}
