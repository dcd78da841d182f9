// Stand-in for Unity animation (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController,
// AnimatorOverrideController, Motion, AnimationClip): no poses. The Animator keeps its parameter values,
// and its current state changes only through Play, SetTrigger, which enters the state named as the trigger, or a
// state's exit time. A view may list, as the controller asset and its clips would hold them: a state's
// StateMachineBehaviours ("State:TypeName" in m_StateBehaviours; entering that state runs their OnStateEnter), its tag
// ("State:tag" in m_StateTags), its clip's events ("State:time:Function" in m_StateEvents; each frame, after Update, the
// state's playback, scaled by speed, passing that time sends the function to the animator's GameObject) and its exit
// ("State:time:NextState" in m_StateExits: playback passing that time enters the next state).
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
        [SerializeField] List<string> m_StateTags = new List<string>();
        [SerializeField] List<string> m_StateEvents = new List<string>();
        [SerializeField] List<string> m_StateExits = new List<string>();
        string m_StateName = "";
        float m_StateTime;
        static readonly List<Animator> s_playing = new List<Animator>();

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
        // The state last entered (a default state before that), with its tag.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo(m_State, StringToHash(Entry(m_StateTags, m_StateName)?.Substring(m_StateName.Length + 1)));

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
        public void SetTrigger(string name)
        {
            m_Params[StringToHash(name)] = true;
            if (Entry(m_StateBehaviours, name) != null) { m_State = StringToHash(name); Enter(name); }
        }

        string Entry(List<string> list, string state) => list.Find(e => e.StartsWith(state + ":"));

        void Enter(string state)
        {
            m_StateName = state;
            m_StateTime = 0f;
            if (Entry(m_StateEvents, state) != null || Entry(m_StateExits, state) != null) { if (!s_playing.Contains(this)) s_playing.Add(this); }
            else s_playing.Remove(this);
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
        // The player loop's animation step: the playing states' clip events and exits the frame's playback passes.
        internal static void Advance(float deltaTime)
        {
            foreach (Animator a in s_playing.ToArray())
            {
                if (a.m_destroyed || !a.m_enabled || a.m_gameObject == null || !a.m_gameObject.activeInHierarchy) continue;
                string state = a.m_StateName;
                float from = a.m_StateTime, to = a.m_StateTime += deltaTime * a.m_Speed;
                foreach (string e in a.m_StateEvents.ToArray())
                {
                    string[] p = e.Split(':');
                    if (p[0] == state && a.Passes(p[1], from, to)) a.m_gameObject.SendMessage(p[2]);
                    if (a.m_StateName != state) break;
                }
                string exit = a.m_StateName == state ? a.Entry(a.m_StateExits, state) : null;
                if (exit != null && a.Passes(exit.Split(':')[1], from, to)) a.Play(exit.Split(':')[2]);
            }
        }
        bool Passes(string time, float from, float to)
        { float t = float.Parse(time, System.Globalization.CultureInfo.InvariantCulture); return from <= t && t < to; }
        internal static void Clear() => s_playing.Clear();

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
