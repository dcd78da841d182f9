/*
 * Caches the Animator in Awake, then on every inverse-kinematics pass gives both feet full
 * position and rotation goal weights.
 */
using UnityEngine;

public class IKController : MonoBehaviour {
    private Animator m_animator;
    
    public IKController() {
    }
    
	private void Awake () {
        // initialize any components
        m_animator = GetComponent<Animator>();
    }
    
    private void OnAnimatorIK (int Layer) {
        //ママママ IK Settings ママママ//
        
        // set weights
        m_animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1f);
        m_animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1f);
        m_animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1f);
        m_animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1f);
    }
}
