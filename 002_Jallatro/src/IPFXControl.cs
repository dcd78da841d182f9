/*
 * Implementers hand out a list of GameObjects through PFXList.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IPFXControl
{
	List<GameObject> PFXList();
}
