/*
 * Slices along a world-space point and normal, returning the resulting GameObjects.
 */
using UnityEngine;

public interface ISliceable
{
	GameObject[] Slice(Vector3 positionInWorldSpace, Vector3 normalInWorldSpace);
}
