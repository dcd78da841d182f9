// Stand-in for a UI text-gradient effect script: a plain component (the game only turns it on and off).
using UnityEngine;

public class TextGradient : MonoBehaviour
{
}
