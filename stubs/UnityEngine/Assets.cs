// Stand-in for the game engine, written for this project: assets (TextAsset, Texture, Texture2D, Sprite, AudioClip) and
// the built-in parts AudioSource (PlayOneShot prints the clip's name), Animator and CanvasGroup.
using System;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        public TextAsset() : this("") { }
        internal TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public partial class Texture : Object { }

    /// <summary>Holds the image bytes it was made from.</summary>
    public partial class Texture2D : Texture
    {
        internal readonly byte[] data;

        internal Texture2D(byte[] bytes) { data = bytes ?? new byte[0]; }
    }

    public partial class Sprite : Object { }

    public partial class AudioClip : Object { }

    public partial class AudioSource : Behaviour
    {
        /// <summary>Prints "sound NAME"; a disabled source or one on an inactive object plays nothing, as on a device.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (!isActiveAndEnabled) return;
            if (clip == null) { Engine.Log("PlayOneShot was called with a null AudioClip."); return; }
            Engine.Log("sound " + clip.name);
        }
    }

    public partial class Animator : Behaviour
    {
        internal string state = "";
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}
