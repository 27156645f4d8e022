/*
 * Draws a full-screen overlay whose alpha moves toward a target in OnGUI. FadeIn lowers the alpha
 * and FadeOut raises it. On arrival, it clears the static isFading flag and raises OnFadeDone
 * once. The static *Main methods act on the instance last set in Awake, and callers remove their
 * OnFadeDone handlers themselves.
 */
using UnityEngine;
using System;

public class ScreenFader : MonoBehaviour {
	
	public float startAlpha = 1.0f;
	public float fadeDuration = 2.0f;
	
	public bool fadeIntoScene=true;
	
	private float currentAlpha = 1.0f;
	private float currentDuration = 0.0f;
	
	private float targetAlpha = 0.0f;
	
	private int fadeDirection=-1;
	private float alphaDifference = 0.0f;
	
	private Texture2D fadeTexture;
	
	public static bool isFading = false;

	private bool fadeDone = true;
	
	private Color alphaColor;
	
	private static ScreenFader Instance;

    public static event Action OnFadeDone;

	public void FadeIn (float duration, float to) {
		isFading = true;
		fadeDone = false;
		currentDuration = duration;
		targetAlpha = to;
		// Clamped to 0–1, so the speed is this difference divided by the duration. From alpha 1.5
		// to 0 the difference is 1, so the fade takes 1.5 times the duration.
		alphaDifference = Mathf.Clamp01(currentAlpha - targetAlpha);
		fadeDirection = -1;
    }

	public void FadeIn () {
		FadeIn(fadeDuration, 0.0f);
	}

	public void FadeIn (float duration) {
		FadeIn(duration, 0.0f);
	}

	public void FadeOut (float duration, float to) {
		isFading = true;
		fadeDone = false;
		currentDuration = duration;
		targetAlpha = to;
		alphaDifference = Mathf.Clamp01(targetAlpha - currentAlpha);
		fadeDirection = 1;
    }

	public void FadeOut () {
		// The target of 1.5 with a difference of at most 1 makes a default fade-out from 0 last 3
		// seconds rather than 2.
		FadeOut(fadeDuration, 1.5f);
    }

	public void FadeOut (float duration) {
		FadeOut(duration, 1.5f);
    }

	//STATIC!
	public static void FadeInMain (float duration, float to) {
		GetInstance().FadeIn(duration, to);
    }

	public static void FadeInMain () {
		GetInstance().FadeIn();
    }

	public static void FadeInMain (float duration) {
		GetInstance().FadeIn(duration);
    }

	public static void FadeOutMain (float duration, float to) {
		GetInstance().FadeOut(duration, to);
    }

	public static void FadeOutMain () {
		GetInstance().FadeOut();
    }

	public static void FadeOutMain (float duration) {
		GetInstance().FadeOut(duration);
    }

	public static ScreenFader GetInstance () {
		if (Instance == null) {
			// Logs an error but still returns null, so the caller's method call then fails.
			Debug.LogError("No ScreenFader initialized.");
        }
		return Instance;
    }
	
	public void Awake () {
		Debug.Log("Starting ScreenFader");
		Instance = this;
		
		fadeTexture=new Texture2D(1,1);
		fadeTexture.SetPixel(0,0,Color.white);
		fadeTexture.Apply();
		fadeTexture.filterMode = FilterMode.Point;
		
		currentAlpha = startAlpha;
		
		if(fadeIntoScene){
			FadeIn();
		}
	}
	
	public void OnGUI(){
		// OnGUI runs once for each GUI event; the alpha moves and is drawn on the repaint alone, once a frame.
		if (Event.current.type != EventType.Repaint) {
			return;
		}
		//Lerp Alpha
		if((fadeDirection==-1 && currentAlpha>targetAlpha) || (fadeDirection==1 && currentAlpha<targetAlpha)){
			// Moves by a share of the difference each frame. The last step can pass the target,
			// and the branch below snaps the alpha back.
			currentAlpha += fadeDirection * alphaDifference * (Time.deltaTime/currentDuration);
		} else if (!fadeDone) {
			fadeDone = true;
			isFading = false;
			currentAlpha = targetAlpha;
			if (OnFadeDone != null) {
				OnFadeDone();
            }
        }
		
		//Change GUI Alpha
		if (currentAlpha>0.0f) {
			// alphaColor starts as default black, so the white texture is tinted black. The -10
			// margins below overhang the screen edges.
			alphaColor.a = currentAlpha;
			GUI.color = alphaColor;
			//Draw our Fade Texture
			GUI.DrawTexture(new Rect(-10, -10, Screen.width+20, Screen.height+20), fadeTexture, ScaleMode.StretchToFill, false);
		}
	}
}
