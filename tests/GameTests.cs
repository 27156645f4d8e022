using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sharklib.ScriptableObjectDatabase;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// The engine and the game keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {

	GameScene scene;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own Reset and scene.
	/// </summary>
	public GameTests () {
		Engine.Reset();
		scene = Begin();
	}

	// A new scene, up to the menu; no handler of an earlier scene waits on a fade.
	static GameScene Begin () {
		// Engine.Reset clears only the engine's lists and PlayerPrefs, so the fader's static event
		// is cleared here by reflection. GetField gives null and SetValue throws unless
		// ScreenFader has a static non-public field of this name.
		typeof(ScreenFader).GetField("OnFadeDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		var scene = GameScene.Build();
		// Null is also the act the example's loop passes first, before any line is typed.
		scene.Play(null);
		return scene;
	}

	static void Run (float seconds) {
		// Steps are 0.1 s while the float sum stays below seconds; Run(0.2f) gives two frames,
		// since 0.1f + 0.1f equals 0.2f exactly.
		for (var time = 0f; time < seconds; time += 0.1f) {
			Engine.Frame(0.1f);
		}
	}

	// Taps, or picks the first choice, until the menu shows again; gives all that showed.
	string PlayToMenu () {
		var shown = string.Empty;
		// The cap of 50 acts ends a story that never returns to the menu, and the caller's
		// assertions then fail.
		for (int act = 0; act < 50 && !shown.Contains("[ MENU ]"); act++) {
			// An active first choice button means choices are showing, so "1" picks it; otherwise
			// the empty string taps.
			shown += scene.Play(scene.view.choiceButtons[0].gameObject.activeSelf ? "1" : string.Empty);
		}
		return shown;
	}

	static void AssertInOrder (string shown, params string[] parts) {
		var at = 0;
		foreach (var part in parts) {
			// Each search starts where the last part was found, not after it, so a repeated part
			// can match the same place.
			at = shown.IndexOf(part, at);
			Assert.True(at >= 0, part + " missing or out of order in:\n" + shown);
		}
	}

	AudioSource[] Speakers () {
		// Tests take element 0 as the main track; any later sources are layers.
		return scene.music.GetComponents<AudioSource>();
	}

	// Five games: the random season's picks differ from game to game.
	[Fact]
	public void PlaysEverySeasonFromTheMenuBackToTheMenu () {
		// All five games run on one scene, each one starting from the menu the previous game left.
		for (int game = 0; game < 5; game++) {
			var shown = PlayToMenu();
			AssertInOrder(shown, "=== Puppy ===", "background: kitchen_clean  character: -  dog: puppy", "A box opens", "music: kitchen_clean",
				"1) Lick his hand", "sound: lick", "Good dog.", "Mike takes you to the park.", "music: park", "=== Grown Dog ===", "[ MENU ]", "music: none");
			Assert.DoesNotContain("jogger", shown);
			Assert.Equal(2, new[] { "A tree stands", "Plates pile up", "not come home" }.Count(shown.Contains));
		}
	}

	[Fact]
	public void APickShowsTheChoicesThatItsBranchOffers () {
		scene.Play("");
		Assert.Contains("2) Bite his hand", scene.Play(""));
		var shown = scene.Play("1");
		Assert.Contains("Mike laughs.", shown);
		Assert.Contains("1) Wag your tail", shown);
		Assert.Contains("2) Bark at him", shown);
		Assert.DoesNotContain("3)", shown);
	}

	[Fact]
	public void StopFadesTheLayersOverTheTracksFadeOutTime () {
		// The layer's own fade-out is 5 s, yet every speaker must be silent 0.7 s after StopMusic.
		scene.music.musicClips.First(combo => combo.name == "xmas_inter").fadeOutTime = 5;
		MusicManager.PlayMusic("park");
		MusicManager.AddLayer("xmas_inter");
		MusicManager.AddLayer("kitchen_clean");
		Run(1);
		MusicManager.RemoveLayer("kitchen_clean");
		MusicManager.StopMusic();
		Run(0.7f);
		Assert.DoesNotContain(Speakers(), speaker => speaker.isPlaying);
	}

	[Fact]
	public void SwitchingOffStopsTheTrackAndLayersAndOnRestartsThem () {
		MusicManager.PlayMusic("park");
		MusicManager.AddLayer("xmas_inter");
		Run(1);
		scene.music.Switch(false);
		Assert.DoesNotContain(Speakers(), speaker => speaker.isPlaying);
		scene.music.Switch(true);
		Run(1);
		Assert.Equal(new[] { "park", "xmas_inter" }, Speakers().Where(speaker => speaker.isPlaying).Select(speaker => speaker.clip.name));
		Assert.True(MusicManager.IsLayerPlaying("xmas_inter"));
	}

	[Fact]
	public void StartLoadsTheClipsShowsTheMenuAndSwitchesTheMusicOnSilent () {
		Engine.Reset();
		// This is set after Reset, which clears PlayerPrefs, and before Begin builds the scene
		// that reads it.
		PlayerPrefs.SetFloat("MusicVolume", 0);
		scene = Begin();
		Assert.Equal(18, AudioProvider.dict.Count);
		Assert.True(scene.controller.menuCanvas.activeSelf);
		Assert.Equal(0, scene.music.GetVolume());
		Assert.True(scene.music.IsOn());
		Assert.False(MusicManager.IsCurrentlyPlaying());
	}

	[Fact]
	public void StartTapsAndPicksAreIgnoredWhileAFadeRuns () {
		// Each act below goes straight to its handler while a fade runs; the text shown after it
		// must still be what showed before.
		ScreenFader.FadeOutMain(1, 1);
		scene.controller.StartGame();
		Run(4);
		Assert.True(scene.controller.menuCanvas.activeSelf);
		scene.Play(string.Empty);
		ScreenFader.FadeOutMain(1, 1);
		scene.clicker.OnPointerDown(null);
		Assert.Contains("A box opens", scene.Play(null));
		scene.Play(string.Empty);
		ScreenFader.FadeOutMain(1, 1);
		scene.view.choiceButtons[0].PickChoice();
		Assert.Contains("1) Lick his hand", scene.Play(null));
	}

	[Fact]
	public void TestFuncRunsWhereTheStoryCallsIt () {
		var log = new StringWriter();
		var console = Console.Error;
		// Debug.Log writes to Console.Error, so swapping the error writer captures it; only the
		// second tap may log.
		Console.SetError(log);
		scene.Play(string.Empty);
		Assert.DoesNotContain("TestFunc triggered.", log.ToString());
		scene.Play(string.Empty);
		Console.SetError(console);
		Assert.Contains("TestFunc triggered.", log.ToString());
	}

	[Fact]
	public void AggroCarriesIntoTheNextStory () {
		scene.Play(string.Empty);
		scene.Play(string.Empty);
		scene.Play("1");
		scene.Play("2");
		Assert.Contains("A jogger steps away", scene.Play(string.Empty) + scene.Play(string.Empty));
	}

	[Fact]
	public void AnEpilogueFollowsItsStoryAndAnUnknownNameFallsBackToFled () {
		// The abandoned ending here sets a name that is none of the five.
		scene.controller.epilogueEscapeAbandoned = new TextAsset { text = """{"inkVersion":21,"root":[["^Left behind.","\n","ev","str","^bogus","/str","/ev",{"VAR=":"epilogue"},"done",null],null]}""" };
		// The stub's VAR= writes the value straight into values, so observers hear "bogus" when
		// Continue calls Notify.
		scene.Play(string.Empty);
		scene.Play(string.Empty);
		var shown = scene.Play("2") + scene.Play(string.Empty) + scene.Play(string.Empty) + scene.Play(string.Empty);
		AssertInOrder(shown, "Mike puts you back in the box.", "Left behind.", "You are free.", "[ MENU ]");
	}

	[Fact]
	public void ATrackFadesInAndAChangeWaitsForTheOldTracksFadeOut () {
		var track = Speakers()[0];
		MusicManager.PlayMusic("park");
		Run(0.2f);
		Assert.InRange(track.volume, 0.1f, 0.9f);
		Run(1);
		Assert.Equal(1, track.volume);
		MusicManager.PlayMusic("kitchen_clean");
		// The unknown name must not displace the pending change: kitchen_clean still follows park.
		MusicManager.PlayMusic("unknown");
		Run(0.2f);
		Assert.Equal("park", track.clip.name);
		Run(1);
		Assert.Equal("kitchen_clean", track.clip.name);
		Assert.True(track.isPlaying);
		// A removed layer's fade and a change under way go on when another change comes.
		MusicManager.AddLayer("xmas_inter");
		Run(1);
		MusicManager.RemoveLayer("xmas_inter");
		MusicManager.PlayMusic("park");
		Run(0.2f);
		MusicManager.PlayMusic("kitchen_dirty");
		Run(1.2f);
		Assert.Equal(new[] { "kitchen_dirty" }, Speakers().Where(speaker => speaker.isPlaying).Select(speaker => speaker.clip.name));
	}

	[Fact]
	public void VolumeGoesToPrefsAndToTheMixerInDecibelsAndZeroSwitchesOff () {
		// A fresh stub mixer: GetFloat reads back only what SetVolume sent through SetFloat.
		var mixer = scene.music.masterMixer = new AudioMixer();
		float decibels;
		scene.music.SetVolume(0.5f);
		mixer.GetFloat("MusicVolume", out decibels);
		// 20 × log10(0.5) = -6.0206 dB, checked to two decimal places.
		Assert.Equal(-6.02f, decibels, 2);
		scene.music.SetVolume(0);
		mixer.GetFloat("MusicVolume", out decibels);
		// log10(0) is minus infinity, and the mixer is expected to get -80 instead.
		Assert.Equal(-80, decibels);
		Assert.False(scene.music.IsOn());
		Assert.Equal(0, PlayerPrefs.GetFloat("MusicVolume", 1));
		scene.music.SetVolume(1);
		Assert.True(scene.music.IsOn());
	}

	[Fact]
	public void AFadeReachesItsTargetOverItsDurationAndTellsOnce () {
		var done = 0;
		// The event is static, so this handler outlives the test until the next Begin clears it.
		ScreenFader.OnFadeDone += () => done++;
		ScreenFader.FadeOutMain(1, 1);
		Run(0.9f);
		Assert.True(ScreenFader.isFading);
		Assert.InRange(GUI.color.a, 0.8f, 0.95f);
		Run(0.5f);
		Assert.False(ScreenFader.isFading);
		Run(1);
		// The extra second after the fade ends must not raise the event again.
		Assert.Equal(1, done);
		Assert.Equal(1, GUI.color.a);
	}

	[Fact]
	public void LookUpsGiveWhatIsNamedOrNull () {
		Assert.Equal("bark", AudioProvider.GetClip("bark").name);
		Assert.Null(AudioProvider.GetClip("unknown"));
		Assert.Equal("mike", SpriteProvider.GetSprite("mike").name);
		Assert.Null(SpriteProvider.GetSprite("unknown"));
		var seasons = DatabaseFactory.Instance.GetForGame<SeasonDatabase>(string.Empty);
		Assert.Equal("Grown Dog", seasons.GetDataByIndex(1).name);
		// An index past the data gives null rather than throwing.
		Assert.Null(seasons.GetDataByIndex(2));
		Assert.Same(scene.music, SbManagerProvider.Get<MusicManager>());
		Engine.Reset();
		// After Reset, FindObjectOfType searches an empty component list.
		Assert.Null(SbManagerProvider.Get<MusicManager>());
	}
}
