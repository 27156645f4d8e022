using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {

	GameScene scene;

	public GameTests () {
		Engine.Reset();
		scene = Begin();
	}

	// A new scene, up to the menu; no handler of an earlier scene waits on a fade.
	static GameScene Begin () {
		typeof(ScreenFader).GetField("OnFadeDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		var scene = GameScene.Build();
		scene.Play(null);
		return scene;
	}

	static void Run (float seconds) {
		for (var time = 0f; time < seconds; time += 0.1f) {
			Engine.Frame(0.1f);
		}
	}

	// Taps, or picks the first choice, until the menu shows again; gives all that showed.
	string PlayToMenu () {
		var shown = string.Empty;
		for (int act = 0; act < 50 && !shown.Contains("[ MENU ]"); act++) {
			shown += scene.Play(scene.view.choiceButtons[0].gameObject.activeSelf ? "1" : string.Empty);
		}
		return shown;
	}

	static void AssertInOrder (string shown, params string[] parts) {
		var at = 0;
		foreach (var part in parts) {
			at = shown.IndexOf(part, at);
			Assert.True(at >= 0, part + " missing or out of order in:\n" + shown);
		}
	}

	AudioSource[] Speakers () {
		return scene.music.GetComponents<AudioSource>();
	}

	// Five games: the random season's picks differ from game to game.
	[Fact]
	public void PlaysEverySeasonFromTheMenuBackToTheMenu () {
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
		scene.music.musicClips.First(combo => combo.name == "xmas_inter").fadeOutTime = 5;
		MusicManager.PlayMusic("park");
		MusicManager.AddLayer("xmas_inter");
		Run(1);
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
}
