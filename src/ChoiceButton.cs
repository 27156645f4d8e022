/*
 * Shows one story choice's text and reports its index through onChoicePicked when PickChoice is
 * called.
 */
using UnityEngine;
using Ink.Runtime;
using TMPro;
using System;

public class ChoiceButton : MonoBehaviour
{

	public TextMeshProUGUI text;
    public int choiceIndex;

    public event Action<int> onChoicePicked;
    
    
    public void ShowText (Choice choice, int index) {
        gameObject.SetActive(true);
        text.text = choice.text;
        // Stores the index that PickChoice later reports, so it must match the choice's position
        // in the story's list.
        choiceIndex = index;
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void PickChoice() {
        if (onChoicePicked != null) {
            onChoicePicked.Invoke(choiceIndex);
        }
    }
}
