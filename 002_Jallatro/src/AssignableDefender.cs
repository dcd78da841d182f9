/*
 * Holds a per-object integer index, editable in the Inspector, defaulting to 1.
 */
using UnityEngine;

public class AssignableDefender : MonoBehaviour {

    public int assignedIndex = 1;

}
