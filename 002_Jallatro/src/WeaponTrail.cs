/*
 * On start, instantiates the "TrailEnd" resource from UltraAssetManager and places it at the local
 * origin of this object's parent.
 */
using UnityEngine;

//Attach this to a weapon, on a CHARACTER
public class WeaponTrail : MonoBehaviour 
{

    public bool UseCurrentObject = true;

    private void Start()
    {
        GameObject endPiece = Instantiate(MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource("TrailEnd")) as GameObject;
        endPiece.transform.parent = gameObject.transform.parent;
        endPiece.transform.localPosition = Vector3.zero;
        Debug.Log("Trail Happened>>>");
    }
}
