/*
 * At start, creates a child container aligned with this object and fills it with 20 copies of the
 * fog prefab. Each copy is shifted randomly within a 400 by 400 area centred on the object. ySize
 * keeps its default of 0, so every copy stays at the object's height.
 */
using UnityEngine;

public class FogGenerator : MonoBehaviour {

	public GameObject fog;

	private float xSize = 400;
	private float ySize;
	private float zSize = 400;
	private int fogCount = 20;
	GameObject fogContainer;

	// Use this for initialization
	void Start () {
		fogContainer = new GameObject();
		fogContainer.name = "fogContainer";
		fogContainer.transform.parent = gameObject.transform;
		fogContainer.transform.position = gameObject.transform.position;
		fogContainer.transform.rotation = gameObject.transform.rotation;
		GenerateFog();


	}
	
	void GenerateFog (){
		
		for (int i = 0; i < fogCount; i++) {
			GameObject fogInstance = (GameObject)Instantiate (fog, gameObject.transform.position, Quaternion.identity);
			fogInstance.transform.parent = fogContainer.transform;
			fogInstance.transform.Translate(Random.Range(0, xSize) - xSize/2 , Random.Range(0, ySize) - ySize/2 , Random.Range(0, zSize) - zSize/2 );

		}
	}
}
