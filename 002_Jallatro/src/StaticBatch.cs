/*
 * At Start, merges the first skinned mesh and the first mesh filter found under this object into
 * one new mesh on an added MeshFilter.
 */
using UnityEngine;

public class StaticBatch : MonoBehaviour 
{
	void Start() 
	{
		SkinnedMeshRenderer filter = this.GetComponentInChildren<SkinnedMeshRenderer>();
		Debug.Log("Filter: " + filter);
		
		MeshFilter filter2 = this.GetComponentInChildren<MeshFilter>();
		Debug.Log("Filter2: " + filter2);
				
		CombineInstance[] combine = new CombineInstance[2];
		combine[0].mesh = filter.sharedMesh;
		// Using localToWorldMatrix puts each source mesh's vertices into world space in the
		// combined mesh.
		combine[0].transform = filter.transform.localToWorldMatrix;
		combine[1].mesh = filter2.sharedMesh;
		combine[1].transform = filter2.transform.localToWorldMatrix;
		MeshFilter mf = (MeshFilter) this.gameObject.AddComponent(typeof(MeshFilter));
		mf.mesh = new Mesh();
		mf.mesh.CombineMeshes(combine);
	}
}
