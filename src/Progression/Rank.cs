/*
 * Asset data for one rank: name, level, xp needed and badge prefab.
 */
using UnityEngine;

namespace Derby.Progression
{
	public class Rank : ScriptableObject
	{
		public string Name;
		public int Level;
		public int MaxXp;
		public RectTransform BadgePrefab;
	}
}
