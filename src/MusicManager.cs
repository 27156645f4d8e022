using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System;

public class MusicManager : AudioManager
{
	[Serializable]
	public class MusicCombo
    {
		public string name;
		public AudioClip clip;
		public AudioMixerGroup output;
		public float fadeInTime;
		public float fadeOutTime;
		public float volume = 1;
    }
    // Keeps all our music mapped through their string key for easy lookups later on.
    private Dictionary<string, MusicCombo> music = new Dictionary<string, MusicCombo>();

	// Serialized array of our MusicCombos
	public MusicCombo[] musicClips;

	// The main speaker for playing music. If more music is played it will fade out the previous one during the first speaker.
	protected AudioSource audioSourceMusic;

	// Name of the clip that is currently playing, if any.
	private string currentlyPlaying = string.Empty;

	// Name of the clip that was playing before this one.
	private string lastTrack = string.Empty;

	// Name of the clip that is gonna be played after the current clip ends, if any.
	private string nextTrack = string.Empty;

	// Layered speakers that are added on top of the main music speaker.
	private List<AudioSource> layerSpeakers = new List<AudioSource>();

	// A list of music clips that have been added as layers.
	private List<string> currentPlayingLayers = new List<string>();

	// The fade of the main speaker, if one runs.
	private Coroutine trackFade;

	/// <summary>
	/// Gets an instance of the MusicManager.
	/// </summary>
	public static MusicManager Get()
	{
		// Null when no MusicManager is registered, which is why every static entry point checks
		// for it.
		return Instance;
	}

	protected static MusicManager Instance
	{
		get
		{
			return SbManagerProvider.Get<MusicManager>();
		}
	}

	// Initialize the manager, PlayerPrefs, main speaker and add the clips to the dictionary.
	private void Awake()
	{
		LoadVolume();
		audioSourceMusic = gameObject.AddComponent<AudioSource>();
		audioSourceMusic.loop = true;
		audioSourceMusic.playOnAwake = false;

		foreach(var mc in musicClips)
		{
		    // Later entries with the same name overwrite earlier ones.
		    music[mc.name] = mc;
		}
	}

	// Get the PlayerPref value for music volume.
	protected override string GetVolumeVariableName()
	{
		return "MusicVolume";
	}

	public override void Switch(bool turnOn)
	{
		base.Switch(turnOn);

		// Stop all layered music and the current playing track if there's one.
		if (!isOn && currentlyPlaying != string.Empty)
		{
			// Stops fades still in progress so that they cannot restart audio after switching off.
			StopAllCoroutines();
			lastTrack = currentlyPlaying;
		    currentlyPlaying = string.Empty;
			audioSourceMusic.Stop();
		    for (int i = 0; i < layerSpeakers.Count; i++)
		    {
		        layerSpeakers[i].Stop();
		    }
		}
		// If there was a song playing before and music was turned on, start the same track again.
		else if (isOn && currentlyPlaying == string.Empty && lastTrack != string.Empty)
		{
			// Layers are restarted too, since currentPlayingLayers is kept while the music is off;
			// the list is emptied first, as FadeInLayer skips the names it holds.
			StartTrack(lastTrack);
			var layers = new List<string>(currentPlayingLayers);
			currentPlayingLayers.Clear();
			for(int i = 0; i < layers.Count; i++)
			{
				FadeInLayer( layers[i], -1);
			}
		}
	}

	/// <summary>
	/// Start playing the track with given name. Will fade out the previous track if one is playing and should fade in.
	/// </summary>
	/// <param name="trackName">Track name.</param>
	public static void PlayMusic(string trackName)
	{
		if (Instance == null)
		{
			return;
		}
		
		Instance.StartTrack(trackName);
	}

	/// <summary>
	/// Stops playing the current track if one is playing.
	/// </summary>
	public static void StopMusic()
	{
		if (Instance == null)
		{
			return;
		}

	    Instance.StopTrack();
	}

	/// <summary>
	/// Adds a layer with a track, faded in with the track's fadeIn time.
	/// </summary>
	/// <param name="trackName">Track name.</param>
	public static void AddLayer(string trackName)
	{
		if (Instance == null)
		{
			return;
		}
		
		Instance.FadeInLayer(trackName, -1);
	}

	/// <summary>
	/// Removes the layer with track name, faded out with the track's fadeOut time.
	/// </summary>
	/// <param name="trackName">Track name.</param>
	public static void RemoveLayer(string trackName)
	{
		if (Instance == null)
		{
			return;
		}
		
		Instance.FadeOutLayer(trackName, -1);
	}

	/// <summary>
	/// Removes all the layers.
	/// </summary>
	public static void RemoveAllLayers()
	{
		if (Instance == null)
		{
			return;
		}
		
		Instance.FadeOutAllLayers();
	}

	/// <summary>
	/// Returns if currently a track is playing or not.
	/// </summary>
	public static bool IsCurrentlyPlaying()
	{
		if (Instance == null)
		{
			return false;
		}

		return Instance.currentlyPlaying != string.Empty;
	}

	/// <summary>
	/// Returns if any layers are playing or not.
	/// </summary>
	public static bool IsLayerPlaying()
	{
		if (Instance == null)
		{
			return false;
		}
		
		return Instance.currentPlayingLayers.Count > 0;
	}

	/// <summary>
	/// Returns if a specific layered track is playing or not.
	/// </summary>
	/// <param name="trackName">Track name.</param>
	public static bool IsLayerPlaying(string trackName)
	{
		if (Instance == null)
		{
			return false;
		}

		return Instance.currentPlayingLayers.Contains(trackName);
	}

	// Starts a track with given name if it exists and isn't already playing.
	// Fades out the current track first if one is playing, otherwise starts fading this track in.
	private void StartTrack(string trackName)
	{
		// Ignores requests while off, for the track already playing, or for unknown names; a null
		// name would make the dictionary lookup throw.
		if (!isOn || (audioSourceMusic.isPlaying && trackName == currentlyPlaying) || GetMusic(trackName) == null)
        {
            return;
        }

		// Cancels the main track's fade-in; a fade-out under way goes on and then starts the new
		// track, and layer fades go on.
		if (currentlyPlaying != string.Empty && trackFade != null)
		{
			StopCoroutine(trackFade);
		}
		
        if (audioSourceMusic.isPlaying)
        {
            // The new track starts only after the old one has faded out, in DoFadeOutSpeaker.
            nextTrack = trackName;
			FadeOutTrack(currentlyPlaying);
        }
        else
        {
			FadeInTrack(trackName);
        }
	}

	// Stops playing the current track and starts fading out the track.
	private void StopTrack()
    {
		if (currentlyPlaying == string.Empty)
        {
            return;
        }

		// Read before the fade so the layers fade out over the same time as the track.
		var trackFadeOutTime = GetMusic(currentlyPlaying).fadeOutTime;
		if (trackFade != null)
		{
			StopCoroutine(trackFade);
		}
		FadeOutTrack(currentlyPlaying);

		FadeOutAllLayers(trackFadeOutTime);
    }

	// Starts fading in the new track so that it is the one that is currently playing.
	// Starts the DoFadeInSpeaker coroutine to do the actual volume handling and also starts the music.
	private void FadeInTrack(string trackName, float duration = -1)
	{
		var track = GetMusic(trackName);

		if (track == null)
		{
			return;
		}

		lastTrack = currentlyPlaying;
        currentlyPlaying = trackName;

		trackFade = StartCoroutine(DoFadeInSpeaker(trackName, track, audioSourceMusic, duration));
	}

	// Fades in a layer of music if possible.
	private void FadeInLayer(string trackName, float duration = -1)
	{
		if (!isOn || currentPlayingLayers.Contains(trackName))
		{
			return;
		}
		
		var track = GetMusic(trackName);
		var source = GetFreeLayerSpeaker();

		if (track == null || source == null)
		{
			return;
		}
		
        currentPlayingLayers.Add(trackName);

		StartCoroutine(DoFadeInSpeaker(trackName, track, source, duration));
	}

	// The actual fadeIn logic, which can be used to fade in the main track, a layered track or any track that is not currently playing.
	// Sets the music settings before starting to play the track.
	protected IEnumerator DoFadeInSpeaker(string trackName, MusicCombo music, AudioSource source, float duration)
	{
		float time = 0.0f;
		float startValue = 0;

		source.clip = music.clip;
		source.volume = startValue;

		if (music.output != null)
		{
			source.outputAudioMixerGroup = music.output;
		}

		if (!IsBaseLayer(source))
		{
			// Layers jump to the main track's sample position to stay in sync with it.
			source.timeSamples = audioSourceMusic.timeSamples;
		}

		source.Play();

		// A negative duration means the track's own configured fade time is used.
		if (duration < 0)
		{
			duration = music.fadeInTime;
		}

		// A duration of 0 skips the loop and sets full volume at once.
		while (time < duration)
		{
			yield return null;
			time += Time.deltaTime;

			source.volume = Mathf.Lerp(startValue, music.volume, time / duration);
		}

		source.volume = music.volume;
	}

	// Starts fading out the currently playing track.
	// Starts the DoFadeOutSpeaker coroutine to do the actual volume handling and also stops the music.
	private void FadeOutTrack(string trackName, float duration = -1)
    {
		var track = GetMusic(trackName);

        if (track == null)
        {
            return;
        }

		lastTrack = currentlyPlaying;
        currentlyPlaying = string.Empty;

		trackFade = StartCoroutine(DoFadeOutSpeaker(trackName, track, audioSourceMusic, duration));
    }

	// Fades out all the layers that are currently playing.
	private void FadeOutAllLayers(float duration = -1)
	{
		for (var i = currentPlayingLayers.Count - 1; i >= 0; i--)
		{
			FadeOutLayer(currentPlayingLayers[i], duration);
		}
	}

	// Fades out a specific layer.
	private void FadeOutLayer(string trackName, float duration = -1)
	{
		var track = GetMusic(trackName);
		
		if (track == null)
		{
		    return;
		}

		var source = GetPlayingLayerSpeaker(track);
		
		if (source == null)
		{
		    return;
		}
		
		currentPlayingLayers.Remove(trackName);
		
		StartCoroutine(DoFadeOutSpeaker(trackName, track, source, duration));
	}

	// The actual fadeOut logic. Stops the playing track after the music has faded out.
	// If we have a next track in place, we'll play that after the current track has faded out.
	private IEnumerator DoFadeOutSpeaker(string trackName, MusicCombo music, AudioSource source, float duration)
	{
		float time = 0.0f;
		float startValue = source.volume;

		if (duration < 0)
		{
			duration = music.fadeOutTime;
		}

		while (time < duration)
		{
			yield return null;
			time += Time.deltaTime;

			source.volume = Mathf.Lerp(startValue, 0, time / duration);
		}

		source.volume = 0;
		source.Stop();

		// Only the main speaker chains to the queued track; layer speakers just stop.
		if (IsBaseLayer(source) && nextTrack != string.Empty)
        {
			FadeInTrack(nextTrack);
			FadeOutAllLayers();
            nextTrack = string.Empty;
        }
	}

	// Returns if the currently playing source is the base music source.
	private bool IsBaseLayer(AudioSource source)
	{
		return source == audioSourceMusic;
	}

	// Gets the track with given name if it exists.
	private MusicCombo GetMusic(string trackName)
	{
		MusicCombo track;
		
		if (music.TryGetValue(trackName, out track))
		{
		    return track;
		}

		return null;
	}

	// Gets the layer speaker that is currently playing specific music with given name.
	private AudioSource GetPlayingLayerSpeaker(MusicCombo music)
	{
		for (int i = 0; i < layerSpeakers.Count; i++)
		{
			// Matches by clip name, so two tracks that share a clip would match the same speaker.
			if (layerSpeakers[i].isPlaying && layerSpeakers[i].clip.name == music.clip.name)
			{
				return layerSpeakers[i];
			}
		}
		return null;
	}

	// Get a free layer speaker or create a new one if all the layers are currently being used.
	private AudioSource GetFreeLayerSpeaker()
	{
		for(int i = 0; i < layerSpeakers.Count; i++)
		{
			if (!layerSpeakers[i].isPlaying)
			{
				return layerSpeakers[i];
			}
		}
		
		// Speakers are reused once they stop, so the pool only grows while layers overlap.
		return AddNewLayerSpeaker();
	}

	// Creates a new layer source, sets the correct variables and adds it to a list of layer speakers.
	private AudioSource AddNewLayerSpeaker()
	{
		var layerSpeaker = gameObject.AddComponent<AudioSource>();
		layerSpeaker.loop = true;
		layerSpeaker.playOnAwake = false;

		layerSpeakers.Add(layerSpeaker);

		return layerSpeaker;
	}
}
