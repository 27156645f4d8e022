/*
 * Shows an Ink story in the UI. StartStory clears the view, binds observers so that the
 * background, character and dog images follow story variables, and runs OnAdvanceStory. The
 * coroutine shows one line at a time and waits for the static doContinue flag between lines. It
 * shows choice buttons when the story branches, and PickOption resumes the story. When the story
 * runs out, one more click fades the screen out and raises onStoryDone. StartSeason shows a season
 * title instead and raises the same event after its fade.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Ink.Runtime;
using System;
using System.Collections.Generic;
using System.Collections;

public class GameView : MonoBehaviour {

	/// <summary>
	/// Set true by ContinueClicker. The coroutine resets it before each wait, so only a click made
	/// during that wait counts.
	/// </summary>
	public static bool doContinue;

	private Story story;

	public Image Background;
	public Image Character;
	public Image Dog;
	public GameObject gameHolder;

	public TextMeshProUGUI output;
	public ChoiceButton[] choiceButtons;
	
	public GameObject seasonTitle;
	public TextMeshProUGUI seasonTitleText;

	public AudioSource audioSourceEffect;

	public event Action onStoryDone;
	
	public void StartSeason (string name) {
		ScreenFader.FadeInMain();
		gameHolder.gameObject.SetActive(false);
		seasonTitle.gameObject.SetActive(true);
		seasonTitleText.text = name;
		// After 5 seconds, fades out the title, unless the title was hidden or a fade is running
		// by then.
		Invoke("StartSeasonDone", 5);
	}

	public void StartSeasonDone () {
		if (seasonTitle.gameObject.activeSelf && !ScreenFader.isFading) {
			ScreenFader.FadeOutMain();
			ScreenFader.OnFadeDone += OnFadeOutDone;
		}
    }


	public void StartStory (Story story) {
		ScreenFader.FadeInMain();
		ClearView();
		HideChoices();
		this.story = story;
		SetupStoryLinks(story);
		StartCoroutine(OnAdvanceStory());
    }

	void SetupStoryLinks (Story story) {
		// Lets the Ink story call TestFunc as an external function.
		story.BindExternalFunction("TestFunc", () => {
			TestFunc();
		});
        story.ObserveVariable("aggro", (string varName, object newValue) => 
        {
            Debug.Log("aggro changed: " + (int) newValue);
        });

		// These observers run when the story sets the variable, which swaps the image. A
		// background change also switches the music.
		story.ObserveVariable("backgroundGfx", (string varName, object newValue) => 
        {
            Debug.Log("backgroundGfx changed: " + newValue);
			ShowBackground((string)newValue);
        });

		story.ObserveVariable("dogGfx", (string varName, object newValue) => 
        {
            Debug.Log("dogGfx changed: " + newValue);
			ShowDog((string) newValue);
        });

		story.ObserveVariable("characterGfx", (string varName, object newValue) => 
        {
            Debug.Log("characterGfx changed: " + newValue);
			ShowCharacter((string) newValue);
        });
    }


	void ClearView () {
		gameHolder.gameObject.SetActive(true);
		seasonTitle.gameObject.SetActive(false);
		// An empty name hides each image, so a new story starts from a blank screen.
		ShowBackground(string.Empty);
		ShowCharacter(string.Empty);
		ShowDog(string.Empty);
		output.text = string.Empty;
    }

	public void ShowBackground (string imageName) {
		if (imageName != string.Empty) {
			Sprite bg = SpriteProvider.GetSprite(imageName);
			if (bg != null) {
				Background.sprite = bg;
				Background.gameObject.SetActive(true);
			} else {
				Background.gameObject.SetActive(false);
            }
			// The background name doubles as the music key, and names without a track stop the
			// music.
			AudioProvider.PlayMusic(imageName);
        } else {
			Background.gameObject.SetActive(false);
        }
	}

	public void ShowCharacter (string imageName) {
		Character.gameObject.SetActive(imageName != string.Empty);
		if (imageName != string.Empty) {
			Character.sprite = SpriteProvider.GetSprite(imageName);
        }
    }

	public void ShowDog (string imageName) {
		Dog.gameObject.SetActive(imageName != string.Empty);
		if (imageName != string.Empty) {
			Dog.sprite = SpriteProvider.GetSprite(imageName);
			// GetEffect can return null for poses without a sound.
			audioSourceEffect.clip = AudioProvider.GetEffect(imageName);
			audioSourceEffect.Play();
        }
    }
	
	void OnEnable () {
		for (int i = 0; i < choiceButtons.Length; i++) {
			// Subscribed in OnEnable and removed in OnDisable, so a disable and enable cycle does
			// not add the handler twice.
			choiceButtons[i].onChoicePicked += PickOption;
		}
    }

	void OnDisable () {
		for (int i = 0; i < choiceButtons.Length; i++) {
			choiceButtons[i].onChoicePicked -= PickOption;
		}
    }

	IEnumerator OnAdvanceStory () {
		if (story.canContinue) {
			while (story.canContinue) {
				string content = story.Continue().Trim();

				// Display it in the UI
				output.text = content + "\n";

				// Waits only when more text follows. After the last line, the code falls through
				// to show the choices at once.
				if (story.canContinue) {
					doContinue = false;
					while (!doContinue)
						yield return null;
				}
				// If there are some options, print them in the UI
				if (story.currentChoices.Count > 0) {
					ShowChoices(story.currentChoices);
				}
				
			}
		} 
		// No text and no choices means the story has ended. One more click starts the fade-out
		// that raises onStoryDone.
		if (!story.canContinue && story.currentChoices.Count == 0) {
			doContinue = false;
			while (!doContinue)
				yield return null;
			EndStory();
		}
		yield return null;
    }

	// Shows a button with the text of each choice
	void ShowChoices (List<Choice> list) {
		if (list == null) {
			return;
		}
		for (int i = 0; i < choiceButtons.Length; i++) {
			if (i < list.Count) {
				choiceButtons[i].ShowText(list[i], i);
            } else {
				choiceButtons[i].Hide();
            }
        }
    }

	// Hides all buttons
	void HideChoices () {
		for (int i = 0; i < choiceButtons.Length; i++) {
			choiceButtons[i].Hide();
        }
    }

	// When we click the choice button, tell the story to choose that choice!
	void PickOption (int choiceIndex) {
		// Clicks during a fade are ignored.
		if (story != null && choiceIndex > story.currentChoices.Count || choiceIndex < 0 || ScreenFader.isFading) {
			return;
		}
		// Tell the story which choice was selected
		story.ChooseChoiceIndex(choiceIndex);
		// Hidden before the story goes on, so that the choices the branch offers stay shown.
		HideChoices();
		// Aaand loop
		StartCoroutine(OnAdvanceStory());
	}

	//SCRIPTED FUNCTIONS
	void TestFunc () {
		Debug.Log("TestFunc triggered.");
    }

	void EndStory () {
		ScreenFader.FadeOutMain();
		ScreenFader.OnFadeDone += OnFadeOutDone;
    }

	void OnFadeOutDone () {
		// Removed first, so the handler runs once for each fade it was added for.
		ScreenFader.OnFadeDone -= OnFadeOutDone;
		if (onStoryDone != null) {
			onStoryDone.Invoke();
		}
    }

}
