/*
 * When the assigned target enters this object's trigger, destroys both the target and this whole
 * object; other colliders are ignored.
 */
using UnityEngine;

public class KillGameObjectAndSelfWhenClose : MonoBehaviour
{

  public GameObject target;

  void Start()
  {
    if (target == null)
    {
      Debug.LogError("We need a target to work..");
    }
  }

  void OnTriggerEnter(Collider other)
  {
    if (other.gameObject != target)
      return;

    Kill();
  }

  void Kill()
  {
    Destroy(target);
    Destroy(gameObject);
  }

}
