/*
 * Runs the game loop over the seasons in SeasonDatabase. Each season shows a title, then a number
 * of episode stories. The "aggro" variable carries from one story to the next. When a story sets
 * "epilogue", the remaining seasons are skipped and the matching epilogue story plays. GameView's
 * onStoryDone event drives each step, and every step that needs a fade waits for
 * ScreenFader.OnFadeDone.
 */
using UnityEngine;
using Ink.Runtime;
using Sharklib.ScriptableObjectDatabase;

public class GameController : MonoBehaviour {

	private GameView gameView;
	private SeasonDatabase seasonDB;
	public GameObject menuCanvas;

	private Season currentSeason;
	private int currentSeasonIndex = 0;
	private Story currentStory;
	private int numEpisodesPicked = 0;
	private bool[] episodesPicked;

	public TextAsset epilogueDeathVet;
	public TextAsset epilogueDeathAnimalControl;
	public TextAsset epilogueDeathMike;
	public TextAsset epilogueEscapeAbandoned;
	public TextAsset epilogueEscapeFled;

	void Start () {
		AudioProvider.Init();
		SpriteProvider.Init();
		gameView = GetComponent<GameView>();
		seasonDB = DatabaseFactory.Instance.GetForGame<SeasonDatabase>(string.Empty);
		// The title fade-out and every finished story both raise this event, so it starts a
		// season's first episode as well as each later one.
		gameView.onStoryDone += HandleOnStoryDone;
		menuCanvas.gameObject.SetActive(true);

		MusicManager.Get().Switch(true);

		AudioProvider.PlayMusic("menu");

    }

	public void StartGame () {
		if (!ScreenFader.isFading) {
			AudioProvider.PlayMusic(null);
			ScreenFader.FadeOutMain();
			// Subscribed after the fade starts. The handler removes itself, so it runs only once.
			ScreenFader.OnFadeDone += StartGamePostFade;
		}
	}

	void StartGamePostFade () {
		ScreenFader.OnFadeDone -= StartGamePostFade;
		menuCanvas.gameObject.SetActive(false);

		currentStory = null;
		currentSeason = null;
		currentSeasonIndex = 0;
		
		NextSeason();
    }

	void NextSeason () {
		currentSeason = seasonDB.GetDataByIndex(currentSeasonIndex);
		// The index advances before the null check. Once it passes the last season, GetDataByIndex
		// returns null and the game ends.
		currentSeasonIndex ++;
		if (currentSeason == null) {
			EndGame();
			return;
		}
		ResetEpisodeSelection();
		gameView.StartSeason(currentSeason.name);
    }

	void NextStory () {
		NextStory(GetNextEpisode());
	}

	void NextStory (TextAsset storyJSON) {
		if (storyJSON == null) {
			NextSeason();
			return;
		}
		var aggro = 0;
		if (currentStory != null) {
			// The cast requires the finished story's "aggro" to hold an int. The value is written
			// into the new story so the score carries over.
			aggro = (int) currentStory.variablesState["aggro"];
        }
		currentStory = new Story(storyJSON.text);
		currentStory.variablesState["aggro"] = aggro;
		gameView.StartStory(currentStory);
    }

	void HandleOnStoryDone () {
		var epilogue = string.Empty;
		if (currentStory != null) {
			epilogue = (string) currentStory.variablesState["epilogue"];
        }
		if (epilogue == string.Empty || epilogue == null) {
			NextStory();
		} else {
			currentSeason = null;
			// With no season left and the index at the count, the epilogue's own finish reaches
			// NextSeason through GetNextEpisode returning null, and that ends the game, as long as
			// the epilogue story's "epilogue" variable is empty.
			currentSeasonIndex = seasonDB.GetAll().Count;
			Debug.Log("Show Epilogue " + epilogue);
			NextStory(GetEpilogueAsset(epilogue));
		}
    }

	TextAsset GetEpilogueAsset(string epilogue) {
		switch (epilogue) {
			case "death_vet": return epilogueDeathVet;
			case "death_animalcontrol": return epilogueDeathAnimalControl;
			case "death_mike": return epilogueDeathMike;
			case "escape_abandoned": return epilogueEscapeAbandoned;
			// Any unlisted epilogue name falls back to the fled ending.
			case "escape_fled": default: return epilogueEscapeFled;
        }
    }

	void EndGame () {
		ScreenFader.FadeOutMain();
		ScreenFader.OnFadeDone += EndGamePostFade;
	}

	void EndGamePostFade () {
		AudioProvider.PlayMusic("menu");
		ScreenFader.OnFadeDone -= EndGamePostFade;
		ScreenFader.FadeInMain();
		menuCanvas.gameObject.SetActive(true);
    }

	void ResetEpisodeSelection () {
		numEpisodesPicked = 0;
		episodesPicked = null;
    }

	TextAsset GetNextEpisode () {
		// numEpisodes caps how many episodes play. For example, with 5 episodes and numEpisodes 3,
		// only 3 play.
		if (currentSeason == null || numEpisodesPicked >= currentSeason.numEpisodes) {
			return null;
		}

		if (episodesPicked == null) {
			episodesPicked = InitEpisodesPicked(currentSeason.episodes);
		}
		var index = 0;
		if (currentSeason.showInOrder) {
			index = numEpisodesPicked;
		} else {
			var tries = 0;
			index = Random.Range(0, currentSeason.episodes.Length);
			// Starts at a random slot and steps forward past picked slots, wrapping to 0. With
			// slots [picked, free, picked] and a start at 2, it moves 2→0→1 and picks 1.
			while (tries <= currentSeason.episodes.Length && episodesPicked[index]) {
				index ++;
				tries ++;
				if (index >= currentSeason.episodes.Length) {
					index = 0;
				}
			}
        }

		Debug.Log("Index picked" + index);
		numEpisodesPicked ++;
		episodesPicked[index] = true;
		return currentSeason.episodes[index];
    }

	bool[] InitEpisodesPicked (TextAsset[] episodes) {
		return new bool[episodes.Length];
    }

}
