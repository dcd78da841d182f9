using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets the closest character.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Gets the closest game object using overlap sphere and distance.")]
    public class GetClosestByLayer : FsmStateAction
    {
        /// <summary>
        /// The game object.
        /// </summary>
        [RequiredField] public FsmOwnerDefault fsmOwnerObject;
        
        /// <summary>
        /// The layers to pick from.
        /// </summary>
        [UIHint(UIHint.Layer)]
		[Tooltip("Pick only from these layers.")]
		public FsmInt[] layerMask;

        /// <summary>
        /// The check area size. Uses an Euclidean OverlapSphere.
        /// </summary>
		[RequiredField]
		public FsmFloat areaSize;
		
        /// <summary>
        /// The store result.
        /// </summary>
        [UIHint(UIHint.Variable)]
		[Tooltip("Store the closest object.")]
		public FsmGameObject storeObject;

        /// <summary>
        /// Sphere cast check. Uses an Euclidean SphereCast.
        /// </summary>
		public bool sphereCheck;

        /// <summary>
        /// Traversable means that the ALL tiles between check areas and colliders must be walkable and that there is a path from the units to the target.
        /// </summary>
		public bool checkInvalidPath = true;
		
        /// <summary>
        /// Checks for unit type.
        /// </summary>
		public bool validateUnitType;
		
        /// <summary>
        /// Repeats every frame.
        /// </summary>
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
        /// <summary>
        /// The game object.
        /// </summary>
        private GameObject m_gameObject;

        /// <summary>
        /// The unit stats attached to game object.
        /// </summary>
        private UnitStats m_unitStats;

        /// <summary>
        /// The destroyable attached to game object.
        /// </summary>
        private DestroyableObject m_destroyable;

        /// <summary>
        /// The area to check.
        /// </summary>
		private float m_checkSize;

        /// <summary>
        /// The layer mask.
        /// </summary>
		private LayerMask m_layerMask;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
		public override void Reset()
		{
            fsmOwnerObject = null;
			areaSize = 5f;
			everyFrame = false;
			sphereCheck = false;
		}

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
			DoGetClosestByLayer();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

        /// <summary>
        /// Called for each update while in a state.
        /// </summary>
		public override void OnUpdate()
		{
			DoGetClosestByLayer();
		}

        /// <summary>
        /// Initializes the attributes.
        /// </summary>
        private void Init()
        {
            if(m_gameObject == null)
            {
                m_gameObject = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
                if (m_gameObject == null)
                {
                    return;
                }
                m_unitStats = m_gameObject.GetComponent<UnitStats>();
                m_destroyable = m_gameObject.GetComponent<DestroyableObject>();
                m_checkSize = areaSize.Value;
                m_layerMask = GetMaskFromInt(layerMask);
            }
        }

        /// <summary>
        /// Gets the closest game object.
        /// </summary>
        private void DoGetClosestByLayer()
        {
            Init();

            storeObject.Value = null;

            if (m_gameObject != null)
			{
                if (m_unitStats == null)
                {
                    return;
                }

                if (m_destroyable == null || m_destroyable.destroyed)
                {
                    return;
                }
                
				Collider[] overlaps = Physics.OverlapSphere(m_gameObject.transform.position, m_checkSize, m_layerMask);
				Collider closest = GameBehaviour.GetClosestCollider(m_gameObject, overlaps, sphereCheck, (LayerMask) (1 << m_gameObject.gameObject.layer), checkInvalidPath, validateUnitType);

                if (closest)
                {
                    DestroyableObject unit = closest.gameObject.GetComponent<DestroyableObject>();

                    if (unit != null && !unit.destroyed)
                    {
                        storeObject.Value = closest.gameObject;
                    }
                }
			}
        }

        /// <summary>
        /// Gets the mask from int.
        /// </summary>
        /// <returns>The mask from int.</returns>
        /// <param name="layers">The layers.</param>
        protected LayerMask GetMaskFromInt(FsmInt[] layers)
        {
            LayerMask mask = 0;
            foreach (FsmInt layer in layers)
            {
                mask |= (1 << (layer.Value & 0x1f));
            }

            return mask;
        }
	}
}
