/*
 * Two pool lifecycle hooks, PoolAwake and PoolStart, for implementers to provide.
 */
using UnityEngine;

public interface IObjectPoolable2
{
	void PoolAwake();

	void PoolStart();
}
