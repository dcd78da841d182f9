/*
 * Stores the removeGameObjects string list and runs in edit mode as well.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SceneCleaner : MonoBehaviour
{
    public List<string> removeGameObjects;
}
