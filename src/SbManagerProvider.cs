using UnityEngine;

/// <summary>
/// Gives the scene's manager of a type, or null when the scene has none.
/// </summary>
public static class SbManagerProvider {

	public static T Get<T> () where T : SbAbstractManager {
		return Object.FindObjectOfType<T>();
	}
}
