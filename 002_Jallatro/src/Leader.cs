/*
 * On disable, starts the destruction sequence of every tracked unit that still exists, if
 * destroyUnitsOnDisable is set, and empties the list in every case.
 */
using UnityEngine;
using System.Collections.Generic;

public class Leader : MonoBehaviour
{
  public List<DestroyableObject> destroyables = new List<DestroyableObject>();

  public bool destroyUnitsOnDisable = true;

  void OnDisable()
  {
    foreach (DestroyableObject destroyable in destroyables)
    {
      if (destroyUnitsOnDisable && destroyable)
        destroyable.StartDestructionSequence();
    }
    destroyables.Clear();
  }
}
