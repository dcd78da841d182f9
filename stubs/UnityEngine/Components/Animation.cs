// Stand-in for Unity animation (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController,
// AnimatorOverrideController, Motion, AnimationClip): no clips play. The Animator keeps its parameter values,
// and its current state changes only through Play, or SetTrigger, which enters the state named as the trigger.
// A view may list a state's StateMachineBehaviours ("State:TypeName" in m_StateBehaviours, as the controller
// asset would hold them); entering that state runs their OnStateEnter.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        int m_Name, m_Tag;
        internal AnimatorStateInfo(int nameHash, int tagHash) { m_Name = nameHash; m_Tag = tagHash; }

        public int tagHash => m_Tag;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Name;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_State;
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        [SerializeField] bool m_ApplyRootMotion;
        float m_Speed = 1f;
        [SerializeField] List<string> m_StateBehaviours = new List<string>();

        // FNV-1a: a fixed hash, as Unity's is.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public float speed { get => m_Speed; set => m_Speed = value; }
        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public AnimatorCullingMode cullingMode { get => m_CullingMode; set => m_CullingMode = value; }
        public bool applyRootMotion { get => m_ApplyRootMotion; set => m_ApplyRootMotion = value; }

        public void Play(string stateName) { m_State = StringToHash(stateName); Enter(stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); }
        // The state set by the last Play (a default state before that); states carry no tags here.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_State, 0);

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
        public void SetTrigger(string name)
        {
            m_Params[StringToHash(name)] = true;
            if (m_StateBehaviours.Exists(e => e.StartsWith(name + ":"))) { m_State = StringToHash(name); Enter(name); }
        }

        void Enter(string state)
        {
            foreach (string entry in m_StateBehaviours.ToArray())
                if (entry.StartsWith(state + ":"))
                    foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                    {
                        System.Type t = asm.IsDynamic ? null : System.Array.Find(asm.GetExportedTypes(), x => x.Name == entry.Substring(state.Length + 1));
                        if (t == null || !typeof(StateMachineBehaviour).IsAssignableFrom(t)) continue;
                        ((StateMachineBehaviour)System.Activator.CreateInstance(t)).OnStateEnter(this, new AnimatorStateInfo(m_State, 0), 0);
                        break;
                    }
        }
        public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
        public bool GetBool(string name) => Get<bool>(name);
        public float GetFloat(string name) => Get<float>(name);
        public int GetInteger(string name) => Get<int>(name);
        T Get<T>(string name) => m_Params.TryGetValue(StringToHash(name), out object v) && v is T t ? t : default;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get => m_Clips.TryGetValue(name, out AnimationClip c) ? c : null;
            set => m_Clips[name] = value;
        }
    }

    public class Motion : Object { }
    public class AnimationClip : Motion { }
}
