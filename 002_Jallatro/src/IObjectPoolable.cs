/*
 * Lets a pooled object report whether its pool initialization finished, and request that
 * initialization.
 */
using UnityEngine;

public interface IObjectPoolable
{
	bool ObjectPoolInitComplete();

	void RequestObjectPoolInit();
}
