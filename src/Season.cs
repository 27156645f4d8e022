/*
 * Season data: its episode stories, whether they play in order, and how many play.
 */
using UnityEngine;
using Sharklib.ScriptableObjectDatabase;

public class Season : BaseModel {
	public bool showInOrder;
	public TextAsset[] episodes;
    public int numEpisodes = 3;
}
