/*
 * Base for badge UI; caches its RectTransform in Awake for subclasses.
 */
using UnityEngine;

namespace Derby.Progression.RankBadges
{
	public class RankBadge : MonoBehaviour
	{
		public RectTransform RectTransform { get; private set; }

		protected virtual void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
		}
	}
}
