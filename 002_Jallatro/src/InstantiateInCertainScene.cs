/*
 * Spawns one of two prefabs at this object's parent's position and rotation, chosen by whether the
 * game manager has an assault scene controller, parents it there, then removes this component.
 */
using UnityEngine;

/// <summary>
/// Instantiate in certain scene.
/// </summary>
public class InstantiateInCertainScene : MonoBehaviour {

  public GameObject assaultPrefab;
  public GameObject cityPrefab;

  private void Awake() {
    bool inAssault = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null;

    GameObject obj = null;
    GameObject currParent = this.transform.parent.gameObject;
    if(inAssault) {
      if(assaultPrefab != null) {
        obj = (GameObject)Instantiate(assaultPrefab, currParent.transform.position, currParent.transform.rotation);
      }
    }
    else {
      if(cityPrefab != null) {
        obj = (GameObject)Instantiate(cityPrefab, currParent.transform.position, currParent.transform.rotation);
      }
    }

    if(obj != null) {
      obj.transform.SetParent(currParent.transform);
    }

    // Destroys only this component, not its GameObject, so the spawn happens once.
    Destroy(this);
  }

}
