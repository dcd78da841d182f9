using UnityEngine;
using System.Reflection;

/// <summary>
/// Component used for creating prefabs on the fly from other prefabs.
/// Please don't check in references to this or use it for anything else.
/// </summary>
public class CopyComponentsComponent : MonoBehaviour
{
	public GameObject CopyFromGameObject;
	public GameObject CopyToGameObject;
	
	void Start ()
	{
		Component[] copiedComponents = CopyFromGameObject.GetComponents(typeof(Component));
		
		foreach (Component component in copiedComponents)
		{
		    Component copy = CopyToGameObject.AddComponent(component.GetType());
		    System.Type type = component.GetType();

		    FieldInfo[] fields = type.GetFields();
		    foreach (FieldInfo field in fields)
		    {
		        field.SetValue(copy, field.GetValue(component));
		    }

			// fsm setup
			if(copy is PlayMakerFSM)
			{
				PlayMakerFSM fsmComponent = (PlayMakerFSM) component;
				PlayMakerFSM fsmCopy = (PlayMakerFSM) copy;

				fsmCopy.FsmName = fsmComponent.FsmName;
				fsmCopy.SetFsmTemplate(fsmComponent.FsmTemplate);
			}

			// animator
			if(copy is Animator)
			{
				Animator animator = (Animator) component;
				Animator newAnimator = (Animator) copy;

				newAnimator.runtimeAnimatorController = animator.runtimeAnimatorController;
			}
		}

		CopyToGameObject.layer = CopyFromGameObject.layer;

		Debug.Break();
	}
}
