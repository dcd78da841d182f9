/*
 * Declares Trinket as an empty abstract MonoBehaviour base type.
 */
using UnityEngine;
using Jallatro;

public abstract class Trinket : MonoBehaviour
{
}
