/*
 * Loads every AudioClip under the Resources folder "Audio/" once into a static name-keyed
 * dictionary, and maps the graphic names a story sets to sound-effect and music-track names.
 * GetClip and GetEffect load the clips on first use. PlayMusic hands the track to MusicManager, or
 * stops the music when a name has no track.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioProvider : MonoBehaviour {

	public static Dictionary<string, AudioClip> dict;
	private static bool init;

    public static void Init () {
		
		if (init) {
			return;
        }
		AudioClip[] clips = Resources.LoadAll<AudioClip>("Audio/");

		dict = new Dictionary<string, AudioClip>(clips.Length);

		for (int i = 0; i < clips.Length; i++) {
			// Dictionary.Add throws on a duplicate key, so each clip under Audio/ needs a unique
			// name.
			dict.Add(clips[i].name,clips[i]);
        }

		// The flag is set only after the loop, so an exception while loading leaves it false.
		init = true;
		Debug.Log("Audio Loaded " + clips.Length + " - " + dict.Count);
    }

	public static AudioClip GetClip(string name) {
		if (!init) {
			Init();
		}
		AudioClip clip;
		// TryGetValue leaves clip null on a miss, so an unknown name returns null.
		dict.TryGetValue(name, out clip);
		return clip;
    }

	public static AudioClip GetEffect (string name) {
		if (!init) {
			Init();
		}
		var audioName = GetAudioName(name);
		if (audioName == null) {
			return null;
		}
		AudioClip clip;
		dict.TryGetValue(audioName, out clip);
		return clip;
	}

	public static void PlayMusic (string gfxName) {
		// For example, "outside" maps to "park", while "menu", null or any unlisted name maps to
		// null and stops the music.
		var trackName = GetMusicName(gfxName);
		Debug.Log("TRACK NAME: " + trackName);
		if (trackName == null) {
			MusicManager.StopMusic();
		} else {
			MusicManager.PlayMusic(trackName);
		}
    }

	static string GetAudioName (string gfxName) {
		// Both the puppy and dog variants share one sound. The plain "puppy" and "dog" poses have
		// no sound.
		switch (gfxName) {
			case "dog_angry_bark": return "bark";
			case "puppy_happy_FriendlyBark":
			case "dog_happy_FriendlyBark": return "happy_bark";
			case "dog_mixed_yelp": return "yelp";
			case "dog_mixed_whine": return "whine";
			case "dog_mixed_scratch": return "scratch";
			case "dog_angry_bite": return "bite";
			case "dog_angry_growl": return "growl";
			case "dog_angry_maul": return "maul";
			case "dog_angry_snarl": return "snarl";
			case "puppy_happy_Lick":
			case "dog_happy_lick": return "lick";
			case "puppy_happy_WagTail":
			case "dog_happy_WagTail": return "wag";
			case "puppy_happy_JumpUp": return "happy_bark";
			case "dog_happy_JumpUp": return "happy_bark";
			case "puppy":
			case "dog":
			default: return null;
        }
    }

	static string GetMusicName (string gfxName) {
		switch (gfxName) {
			case "kitchen_clean": return "kitchen_clean";
			case "kitchen_dirty": return "kitchen_dirty";
			case "intro-music": return "intro_music";
			case "livingroom_christmas": return "xmas_inter";
			case "livingroom_clean": return "livingroom_clean";
			case "livingroom_dirty": return "livingroom_dirty";
			case "outside": return "park";
			case "menu": return null;
			default: return null;
        }
    }

}
