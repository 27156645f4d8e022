using UnityEngine;
using Sharklib.ScriptableObjectDatabase;

public class SeasonDatabase : Database<Season> {
    /// <summary>
    /// Returns null past the end, which GameController treats as the end of the game.
    /// </summary>
    public Season GetDataByIndex (int index) {
        if (index >= data.Count) {
            return null;
        }
        return data[index];
	}
}
