// Stand-in for iTween (tween library): the game only stops tweens and starts none, so Stop has nothing to end.
using UnityEngine;

public class iTween : MonoBehaviour
{
    public static void Stop(GameObject target) { }
}
