/*
 * Turns this object to face the first object tagged "Player" on every physics step.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	
	}
	
	void FixedUpdate () 
	{
		transform.LookAt(GameObject.FindGameObjectWithTag("Player").transform);
	}
}
