using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {

	GameScene scene;

	public GameTests () {
		scene = Begin();
	}

	// A new scene, up to the menu; no handler of an earlier scene waits on a fade.
	static GameScene Begin () {
		Engine.Reset();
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

	AudioSource[] Speakers () {
		return scene.music.GetComponents<AudioSource>();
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
