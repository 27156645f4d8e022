// Stand-in for Sharklib's ScriptableObject database, which is not to be had here: a database is
// a ScriptableObject asset that Resources loads.
using System.Collections.Generic;
using UnityEngine;

namespace Sharklib.ScriptableObjectDatabase {

	public class BaseModel : ScriptableObject {
	}

	public class Database<T> : ScriptableObject where T : BaseModel {
		public List<T> data = new List<T>();

		public List<T> GetAll () {
			return data;
		}
	}

	public class DatabaseFactory {
		public static readonly DatabaseFactory Instance = new DatabaseFactory();

		/// <summary>
		/// Loads Resources/game/T, where the empty game name is the game's own folder.
		/// </summary>
		public T GetForGame<T> (string game) where T : ScriptableObject {
			return Resources.Load<T>(System.IO.Path.Combine(game, typeof(T).Name));
		}
	}
}
