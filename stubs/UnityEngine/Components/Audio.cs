// Stand-in for Unity audio (AudioSource): no sound device here; settings are plain state and nothing is ever playing.
using UnityEngine;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_Loop;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
    }
}
