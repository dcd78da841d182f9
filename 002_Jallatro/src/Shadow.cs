/*
 * Holds an object's shadow settings. On start it loads a default circle shadow material through
 * the asset manager when no material was assigned.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
	public ShadowRendererSystem shadowRenderer;
	public Material shadowMaterial;
	public float scaleFactor = 1.0f;
	public bool useCollider = true;
	public float shadowHoverHeight = 0.2f;
	public bool isStatic = true;
	public Vector3 shadowScale = Vector3.one;
	public Vector3 shadowOffset = Vector3.zero;
	public float opacity = 0.5f;

	void Start()
	{
		if (shadowMaterial == null)
		{
			shadowMaterial = (Material)MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource("shadows/FS_ShadowCircleMaterial");
		}

		if (shadowRenderer == ShadowRendererSystem.ShadowSimple)
		{
		}
	}
	
	public void RemoveShadow()
	{	
	}	
}
