/*
 * Two PFX behaviors, FireInPlace and Follow, with FireInPlace as the zero default.
 */
using UnityEngine;

public enum PFXBehavior
{
	FireInPlace,
	Follow
}
