/*
 * Makes occluders see-through between this object and watched objects. Each Update it first
 * restores the materials swapped on the previous frame. It then raycasts from here to each object
 * on layer 16. Any layer-18 collider in between gets a copy of HiderMaterial that keeps its main
 * texture. Watched objects whose DestroyableObject is destroyed are dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Utils;

public class OverlapHider : MonoBehaviour
{
	public Material HiderMaterial;
	
	/// <summary>
	/// Stays null until Init finds at least one layer-16 object, so Init is retried each frame
	/// until then.
	/// </summary>
	List<GameObject> m_watchTargets;
    LayerMask m_occluderMask;
	
	
	/// <summary>
	/// Maps each occluder swapped this frame to the material it had before, for restoring on the
	/// next Update.
	/// </summary>
	Dictionary<Transform,Material> m_changedTransforms;
	
    
    private void Start()
    {
        m_changedTransforms = new Dictionary<Transform, Material>();
        m_occluderMask = 1 << 18; 
    }
    
	void Init()
	{
		List<GameObject> possibleWatchTargets = GameObjectUtil.FindGameObjectsWithLayer(16);
		
		if(possibleWatchTargets.Count <=0)
		{
			return;	
		}
		m_watchTargets = new List<GameObject>();
		for(int i=0;i<possibleWatchTargets.Count;i++)
		{
			m_watchTargets.Add(possibleWatchTargets[i]);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if(m_watchTargets == null)
		{
			Init();	
		}
		
		if(m_changedTransforms.Count>0)
		{
			foreach(Transform t in m_changedTransforms.Keys)
			{
				// Occluders destroyed since the swap are skipped.
				if(t)
				{
					// Destroys the hider copy made below before the original material is put back.
					Destroy(t.GetComponent<Renderer>().sharedMaterial);
					t.GetComponent<Renderer>().material = m_changedTransforms[t];
				}
			}
			m_changedTransforms.Clear();
		}
		
		if(m_watchTargets != null)
		{
			// The loop runs backwards so RemoveAt does not skip the next entry.
			for(int i=m_watchTargets.Count -1;i>=0;i--)
			{
			
				GameObject g = m_watchTargets[i];
				DestroyableObject g_do = g.GetComponent<DestroyableObject>();
				if(g_do.destroyed)
				{
					m_watchTargets.RemoveAt(i);	
					continue;
				}
				
				// The ray length equals the distance to the target, so only colliders between this
				// object and the target are hit.
				RaycastHit[] hits = Physics.RaycastAll(transform.position, g.transform.position - transform.position, Vector3.Distance(g.transform.position,transform.position), m_occluderMask);
				
				if (hits.Length > 0)
				{
					foreach (RaycastHit hit in hits)
					{
						// Hits on the target or on anything under its root are ignored, and an
						// occluder already swapped this frame is not swapped twice.
						if(hit.collider.gameObject.transform != g.transform && hit.collider.transform.root != g.transform && !m_changedTransforms.ContainsKey(hit.collider.gameObject.transform))
						{
							
							m_changedTransforms.Add(hit.collider.gameObject.transform, hit.collider.gameObject.GetComponent<Renderer>().material);
							
							Material hider = new Material(HiderMaterial);
							hider.SetTexture("_MainTex",hit.collider.gameObject.GetComponent<Renderer>().material.GetTexture("_MainTex"));
							
							hit.collider.gameObject.GetComponent<Renderer>().material = hider;
													
							
						}
					}
				}
			}
		}
	}
}
