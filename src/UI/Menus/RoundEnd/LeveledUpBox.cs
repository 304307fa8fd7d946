/*
 * Rank badge pop-up that plays a zoom-and-fade each time it is enabled, then deactivates itself
 * and raises OnClosed. The alpha and scale from each animation step go through UpdatePose onto the
 * CanvasGroup and RectTransform cached in Awake.
 */
using System;
using System.Collections;
using Derby.Progression;
using Derby.UI.Components;
using AlvoLor.UI;
using UnityEngine;

namespace Derby.UI.Menus.RoundEnd
{
	[RequireComponent( typeof( RectTransform ) )]
	[RequireComponent( typeof( CanvasGroup ) )]
	public class LeveledUpBox : MonoBehaviour
	{
		public RankBadgeDisplay RankBadgeDisplay;
		public Rank Rank { get { return RankBadgeDisplay.Rank; } set { RankBadgeDisplay.Rank = value; } }

		public event Action OnClosed;

		public RectTransform RectTransform { get; private set; }
		public CanvasGroup CanvasGroup { get; private set; }

		protected virtual void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
			CanvasGroup = GetComponent<CanvasGroup>();
		}

		protected virtual void OnEnable()
		{
			// Stopping this object's running UI coroutines makes re-enabling restart the animation
			// instead of stacking a second one.
			UiManager.StopUiCoroutines( gameObject );
			// The scale goes from 1.5 to 1, with a 0.15 s fade in, a 1.5 s hold and a 0.15 s fade
			// out.
			IEnumerator zoomCoroutine =
				UiEffects.FadeInOut(
					fadeInDuration: 0.15f,
					fadeOutDuration: 0.15f,
					displayDuration: 1.5f,
					
					startScale: Vector3.one * 1.5f,
					endScale: Vector3.one,
					
					updateCallback: UpdatePose,
					completionCallback: OnPoseCompleted
				);
			UiManager.StartUiCoroutine( zoomCoroutine, gameObject );
		}

		private void UpdatePose( float colorAlpha, Vector3 localScale )
		{
			CanvasGroup.alpha = colorAlpha;
			RectTransform.localScale = localScale;
		}

		private void OnPoseCompleted()
		{
			gameObject.SetActive( false );
			if( OnClosed != null ) { OnClosed(); }
		}
	}
}
