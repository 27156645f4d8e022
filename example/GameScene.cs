using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds what the Unity scene holds, and plays it one act of the player at a
/// time.
/// </summary>
public class GameScene {

	// Every track that AudioProvider maps a background to.
	static readonly string[] tracks = { "kitchen_clean", "kitchen_dirty", "intro_music", "xmas_inter", "livingroom_clean", "livingroom_dirty", "park" };

	public GameController controller;
	public GameView view;
	public ContinueClicker clicker;
	public MusicManager music;

	/// <summary>
	/// Inspector fields are set while the objects are inactive; activating them then runs Awake
	/// and OnEnable, and the first frame runs Start.
	/// </summary>
	public static GameScene Build () {
		var scene = new GameScene();
		var game = Inactive("Game");
		scene.controller = game.AddComponent<GameController>();
		scene.view = game.AddComponent<GameView>();
		scene.controller.menuCanvas = Inactive("MenuCanvas");
		scene.controller.epilogueDeathVet = Resources.Load<TextAsset>("Stories/death_vet");
		scene.controller.epilogueDeathAnimalControl = Resources.Load<TextAsset>("Stories/death_animalcontrol");
		scene.controller.epilogueDeathMike = Resources.Load<TextAsset>("Stories/death_mike");
		scene.controller.epilogueEscapeAbandoned = Resources.Load<TextAsset>("Stories/escape_abandoned");
		scene.controller.epilogueEscapeFled = Resources.Load<TextAsset>("Stories/escape_fled");

		var view = scene.view;
		view.gameHolder = Inactive("GameHolder");
		view.seasonTitle = Inactive("SeasonTitle");
		view.seasonTitleText = view.seasonTitle.AddComponent<TextMeshProUGUI>();
		view.Background = new GameObject("Background").AddComponent<Image>();
		view.Character = new GameObject("Character").AddComponent<Image>();
		view.Dog = new GameObject("Dog").AddComponent<Image>();
		view.output = new GameObject("Output").AddComponent<TextMeshProUGUI>();
		// Three buttons, so Play takes a choice number from 1 to 3.
		view.choiceButtons = new ChoiceButton[3];
		for (int i = 0; i < view.choiceButtons.Length; i++) {
			view.choiceButtons[i] = Inactive("Choice" + i).AddComponent<ChoiceButton>();
			view.choiceButtons[i].text = new GameObject("ChoiceText" + i).AddComponent<TextMeshProUGUI>();
		}
		view.audioSourceEffect = new GameObject("Effect").AddComponent<AudioSource>();

		var fader = Inactive("ScreenFader");
		fader.AddComponent<ScreenFader>();
		var musicObject = Inactive("Music");
		scene.music = musicObject.AddComponent<MusicManager>();
		// Each track becomes a clip named as in tracks, with half-second fades in and out.
		scene.music.musicClips = tracks.Select(track => new MusicManager.MusicCombo { name = track, clip = AudioProvider.GetClip(track), fadeInTime = 0.5f, fadeOutTime = 0.5f }).ToArray();
		scene.clicker = new GameObject("ContinueClicker").AddComponent<ContinueClicker>();

		fader.SetActive(true);
		musicObject.SetActive(true);
		game.SetActive(true);
		return scene;
	}

	/// <summary>
	/// AddComponent runs Awake and OnEnable only on an active object, so components added here wait
	/// until SetActive(true).
	/// </summary>
	static GameObject Inactive (string name) {
		var gameObject = new GameObject(name);
		gameObject.SetActive(false);
		return gameObject;
	}

	/// <summary>
	/// Does the player's act (null for none), runs frames until no fade runs and the season title
	/// is gone, and returns what the screen showed.
	/// </summary>
	public string Play (string act) {
		int choice;
		// At the menu any non-null act starts the game, even an empty line or a number. The first
		// call passes null and only shows the screen.
		if (act != null && controller.menuCanvas.activeSelf) {
			controller.StartGame();
		} else if (act == string.Empty) {
			clicker.OnPointerDown(null);
		} else if (int.TryParse(act, out choice) && choice >= 1 && choice <= view.choiceButtons.Length && view.choiceButtons[choice - 1].gameObject.activeSelf) {
			view.choiceButtons[choice - 1].PickChoice();
		}
		var shown = new StringBuilder();
		var seconds = 0f;
		// The loop always runs at least one frame, so a pending Start runs even when nothing
		// fades. At 0.1 s a frame, the 30-second cap is about 300 frames.
		do {
			Engine.Frame(0.1f);
			seconds += 0.1f;
			// The title stays up for several frames, but its header is written only on the first,
			// while shown is still empty.
			if (view.seasonTitle.activeSelf && shown.Length == 0) {
				shown.AppendLine("=== " + view.seasonTitleText.text + " ===");
			}
		} while ((ScreenFader.isFading || view.seasonTitle.activeSelf) && seconds < 30);
		return shown + Describe();
	}

	string Describe () {
		var shown = new StringBuilder();
		if (controller.menuCanvas.activeSelf) {
			shown.AppendLine("[ MENU ]  Enter: Start  q: Quit");
		} else if (view.gameHolder.activeSelf) {
			shown.AppendLine("background: " + Shown(view.Background) + "  character: " + Shown(view.Character) + "  dog: " + Shown(view.Dog));
			shown.Append(view.output.text);
			for (int i = 0; i < view.choiceButtons.Length; i++) {
				if (view.choiceButtons[i].gameObject.activeSelf) {
					shown.AppendLine((i + 1) + ") " + view.choiceButtons[i].text.text);
				}
			}
		}
		var track = music.GetComponent<AudioSource>();
		var effect = view.audioSourceEffect;
		// The effect's clip name is listed only while the effect is playing.
		shown.AppendLine("music: " + (track.isPlaying ? track.clip.name : "none") + (effect.isPlaying ? "  sound: " + effect.clip.name : string.Empty));
		// Heard once: the stand-in's sources play until stopped.
		effect.Stop();
		return shown.ToString();
	}

	static string Shown (Image image) {
		// A hidden image or one without a sprite shows as "-".
		return image.gameObject.activeSelf && image.sprite != null ? image.sprite.name : "-";
	}
}
