// Stand-in for Unity's audio, which is not to be had here: the sources and the mixer keep their
// state only, and nothing is heard.
using UnityEngine.Audio;

namespace UnityEngine {

	public class AudioClip : Object {
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool playOnAwake = true;
		public int timeSamples;
		public AudioMixerGroup outputAudioMixerGroup;

		public bool isPlaying { get; private set; }

		public void Play () {
			isPlaying = clip != null;
		}

		public void Stop () {
			isPlaying = false;
		}
	}
}

namespace UnityEngine.Audio {

	public class AudioMixerGroup : Object {
	}

	public class AudioMixer : Object {
		private System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();

		public bool SetFloat (string name, float value) {
			values[name] = value;
			return true;
		}

		public bool GetFloat (string name, out float value) {
			return values.TryGetValue(name, out value);
		}
	}
}
