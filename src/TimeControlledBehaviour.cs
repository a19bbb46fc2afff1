/*
 * Base for components that expose a settable TimeController.
 */
using UnityEngine;

public abstract class TimeControlledBehaviour : MonoBehaviour
{
	public abstract TimeController time { get; set; }
}
