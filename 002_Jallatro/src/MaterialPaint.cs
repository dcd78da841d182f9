/*
 * On Start, tints this renderer's own material instance with color.
 */
using UnityEngine;

public class MaterialPaint : MonoBehaviour
{
    public Color color;

    void Start()
    {
        GetComponent<Renderer>().material.color = color;
    }

}
