using UnityEngine;

public class BatchedChildren : MonoBehaviour
{
    /// <summary>
    /// This script batches the children of a GameObject so it has less drawcalls.
    /// This is an easy batching script wich allows you to reduce the drawcall of your game,
    /// You can use this script by adding this script to a parent gameObject,
    /// It must contain children, children of children etc. That will be batched into one single mesh.
    /// Please not that if you use a lot of different materials/textures it will still be slow.
    /// Unfortunaly you can't use LOD groups together with this script.
    /// 
    /// </summary>
    void Start()
    {
        StaticBatchingUtility.Combine(gameObject);
    }
}
