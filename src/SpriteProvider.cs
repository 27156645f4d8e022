using System.Collections.Generic;
using UnityEngine;

public class SpriteProvider : MonoBehaviour {

	/// <summary>
	/// Keyed by sprite file name; filled once from every sprite under Resources/Sprites.
	/// </summary>
	private static Dictionary<string, Sprite> dict;

	public static void Init () {
		if (dict != null) {
			return;
		}
		Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/");
		dict = new Dictionary<string, Sprite>(sprites.Length);
		for (int i = 0; i < sprites.Length; i++) {
			dict.Add(sprites[i].name, sprites[i]);
		}
	}

	/// <summary>
	/// Returns null for an unknown name.
	/// </summary>
	public static Sprite GetSprite (string name) {
		Init();
		Sprite sprite;
		dict.TryGetValue(name, out sprite);
		return sprite;
	}
}
