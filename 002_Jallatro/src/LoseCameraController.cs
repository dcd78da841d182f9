/*
 * Circles the camera around the current hero. Start takes the hero from SwapHero once and cancels
 * its death tween. Each Update, unless an SNCameraController sits on the same object, the camera
 * eases toward a point Range units from the hero at CameraHeight. It looks at the hero at ground
 * level, sidesteps along its right axis and looks again, so it keeps orbiting.
 */
using UnityEngine;

public class LoseCameraController : MonoBehaviour 
{
	GameObject m_hero;
	public float Range = 13f;
	public float MoveSpeed = 5f;
	public float RotateSpeed = 9f;
	public float CameraHeight = 10f;
	
		
	// Use this for initialization
	void Start() 
	{
		FindHero();
		if(m_hero == null)
		{
			return;
		}
		// The hero is found only here, so a hero swap after Start is not followed.
		DestroyableObject herpes = m_hero.GetComponent<DestroyableObject>();
		herpes.CancelDeathTween();
	}
	
	// Update is called once per frame
	void Update () 
	{
		//Cancel camera if sncamera controller present
		if(gameObject.GetComponent<SNCameraController>() != null)
		{
			return;
		}
		
		//don't update camera if there's no hero
		if(m_hero == null)
		{
			return;	
		}
		
		Vector3 dir = (transform.position - m_hero.transform.position).normalized;
		Vector3 rangeV = dir * Range;
		Vector3 wantedPosition = m_hero.transform.position;
		wantedPosition += rangeV;
		wantedPosition.y=CameraHeight;
		// The lerp factor is MoveSpeed times deltaTime; at 5 and 0.02 s it closes a tenth of the
		// remaining gap each frame.
		transform.position = Vector3.Lerp(transform.position, wantedPosition,MoveSpeed * Time.deltaTime);
		
		
		//look at
		Vector3 heroPos = m_hero.transform.position;
		SkinnedMeshRenderer body = m_hero.GetComponentInChildren<SkinnedMeshRenderer>();
		if(body != null)
		{
			heroPos = body.rootBone.position;	
		}
		// Projecting the point onto y = 0 makes the camera look at the ground under the hero's
		// root bone.
		heroPos.y = 0;
		transform.LookAt(heroPos);
		
		
		transform.Translate(transform.right.normalized * Time.deltaTime * RotateSpeed);
		
		transform.LookAt(heroPos);
	}
	
	void FindHero() 
	{
		if (SwapHero.instance)
		{
			m_hero = SwapHero.instance.currentHero;
		}
		else
		{
			m_hero = null;	
		}
	}
}
