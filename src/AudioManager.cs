using UnityEngine;
using UnityEngine.Audio;

public abstract class AudioManager : SbAbstractManager
{
	/// <summary>
	/// Used as silence: volume 0 gives Log10 of 0, which is minus infinity, and is clamped to this
	/// value.
	/// </summary>
	private const float minDB = -80.0f; // Our custom min DB value
	
	/// <summary>
	/// The audio mixer used for audio levels.
	/// </summary>
	public AudioMixer masterMixer;
	
	/// <summary>
	/// Whether the audio is on or not.
	/// </summary>
	protected bool isOn = true;

	//The current volume of the sounds
	private float volume = 1.0f;

	//Returns the name of the volume property that should be used.
	protected abstract string GetVolumeVariableName();

	//Loads this manager's volume from the PlayerPrefs. It will set it to its max volume if it doesn't already have one saved.
	protected void LoadVolume()
	{
		SetVolume(PlayerPrefs.GetFloat(GetVolumeVariableName(), 1.0f));
	}

	/// <summary>
	/// Sets the volume level. Values must be between 0 - 1. If 0 is passed, will switch off the sound.
	/// This function also updates PlayerPrefs.
	/// </summary>
	/// <param name="newVolume">New volume.</param>
	public void SetVolume(float newVolume)
	{
		// An unchanged volume skips the mixer and PlayerPrefs writes.
		if (Mathf.Approximately(volume, newVolume))
		{
			return;
		}

		volume = newVolume;
		// A volume of 0 switches the manager off, and any positive volume switches it back on.
		Switch(volume > 0);

		if (masterMixer != null)
		{
			masterMixer.SetFloat(GetVolumeVariableName(), GetDBFromVolumeLevel(volume));
		}
		
		PlayerPrefs.SetFloat(GetVolumeVariableName(), volume);
	}

	// Convert volume between 0 - 1 to DB between min and 0.
	private float GetDBFromVolumeLevel(float volume)
	{
		// Example: volume 0.5 gives 20 × log10(0.5), about -6 dB.
		return Mathf.Max(minDB, Mathf.Log10(volume) * 20);
	}

	/// <summary>
	/// Gets the volume of this manager.
	/// </summary>
	/// <returns>The volume.</returns>
	public float GetVolume()
	{
		return volume;
	}

	/// <summary>
	/// Switch the specified audio off or on.
	/// </summary>
	/// <param name="turnOn">If set to <c>true</c> turns the audio from <c>isOn</c> to true and vice versa.</param>
	public virtual void Switch(bool turnOn)
	{
		if (isOn == turnOn)
		{
			return;
		}

		isOn = turnOn;
	}

	/// <summary>
	/// Returns if the specific audio manager is currently on.
	/// </summary>
	public bool IsOn()
	{
		return isOn;
	}
}
