using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Sets GameView's continue flag on any pointer press, unless a screen fade is running.
/// </summary>
public class ContinueClicker : MonoBehaviour, IPointerDownHandler {

    public void OnPointerDown (PointerEventData eventData) {
        if (!ScreenFader.isFading) {
            GameView.doContinue = true;
        }
    }

}
