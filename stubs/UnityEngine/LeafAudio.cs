// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener; playing prints a line (Unity engine, absent here).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        AudioClip _clip;

        // An AudioSource with no clip set gets a blank placeholder clip, as missing art does.
        public AudioClip clip {
            get { if (_clip == null) _clip = new AudioClip(); return _clip; }
            set { _clip = value; }
        }

        public bool isPlaying { get; private set; }

        // As in Unity: a source that plays on awake starts whenever it becomes enabled and active, and stops when it no longer is.
        public bool playOnAwake = true;

        void OnEnable() { if (playOnAwake) Play(); }

        void OnDisable() { Stop(); }

        // A disabled source, or one on an inactive object, plays nothing (Unity only warns).
        public void Play() {
            if (!isActiveAndEnabled) return;
            isPlaying = true;
            Console.Out.WriteLine("[sound] " + gameObject.name);
        }

        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        static float _volume = 1f;

        static AudioListener() { Engine.Resetting += () => _volume = 1f; }

        public static float volume { get { return _volume; } set { _volume = value; } }
    }
}
