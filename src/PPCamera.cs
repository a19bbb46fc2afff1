/*
 * Holds per-camera limits for orthographic size adaptation and asks PPGraphicsCore to apply them
 * on Awake.
 */
using UnityEngine;

public class PPCamera : MonoBehaviour
{
	public bool retainOrthographicSize;
	public float minOrthographicSize;
	public float minOrthographicWidth;

	[System.NonSerialized]
	public bool configured;

	void Awake ()
	{
		PPGraphicsCore.current.ConfigureCamera(this);
	}
}
