/*
 * Puts the renderer of this object's ParticleSystem on the "Foreground" sorting layer at Start.
 */
using UnityEngine;

public class ParticleComponent2D : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {        
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Foreground";
    }
}
