/*
 * Turns the object by a random 0 to 358 degree angle about its up axis on start.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    private void Start()
    {
        gameObject.transform.RotateAround(gameObject.transform.position, gameObject.transform.up, Random.Range(0, 359));
    }
}
