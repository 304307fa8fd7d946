/*
 * Pause overlay with resume, quit and options buttons. Its fade rects start at zero height and
 * ease toward DesiredFadeHeight every frame. The HUD is hidden while the menu is stacked and its
 * earlier state is put back on unstack. Quitting asks for confirmation during a tutorial, or when
 * hosting with other human players present.
 */
using Derby.Tutorial;
using GameAnalyticsSDK;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Hud;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
	public class PauseMenu : DerbyMenu
	{
		public Button ResumeButton;
		public Button QuitButton;
		public Button OptionsButton;
		public RectTransform ContentBox;
		public RectTransform[] Fades;
		public float DesiredFadeHeight = 150;
		public float FadeSpeed = 3;

		protected override void Awake()
		{
			base.Awake();
			ResumeButton.onClick.AddListener( OnResumeButtonClicked );
			QuitButton.onClick.AddListener( OnQuitButtonClicked );
			OptionsButton.onClick.AddListener( OnOptionsButtonClicked );
			for( int i=0; i<Fades.Length; i++ ) { SetFadeHeight( Fades[i], 0 ); }
		}

		protected override void Update()
		{
			base.Update();
			for( int i=0; i<Fades.Length; i++ )
			{
				RectTransform fade = Fades[i];
				// The t value of deltaTime × FadeSpeed closes a share of the remaining gap each
				// frame. At 60 fps with speed 3, t is 0.05, so height goes from 0 to 7.5 on the
				// first frame and then nears 150 ever more slowly.
				float height = Mathf.Lerp( fade.sizeDelta.y, DesiredFadeHeight, Time.deltaTime * FadeSpeed );
				SetFadeHeight( fade, height );
			}
		}

		private static void SetFadeHeight( RectTransform fade, float height )
		{
			Vector2 size = fade.sizeDelta;
			size.y = height;
			fade.sizeDelta = size;
		}

		private void Quit()
		{
			// Disabling the button stops repeated clicks from calling Disconnect again.
			QuitButton.interactable = false;
			NetplayManager.Disconnect();
		}

		public override void OnStacked()
		{
			base.OnStacked();
			// The state is remembered so OnUnstacked can restore it rather than force the HUD on.
			wasHudEnabled = HudManager.IsHudEnabled;
			HudManager.IsHudEnabled = false;
		}

		public override void OnUnstacked()
		{
			base.OnUnstacked();
			HudManager.IsHudEnabled = wasHudEnabled;
		}

		private bool wasHudEnabled;

		private void OnResumeButtonClicked() { Close(); }

		private void OnQuitButtonClicked()
		{
			// Confirm
			if( TutorialManager.IsTutorialInProgress == true )
			{
				MessageBox messageBox = MenuManager.ActivateMessageBox( "Tutorial", "Are you sure you want to quit?\n<color=orange>This will stop the tutorial!</color>", MessageBox.MessageBoxOptions.YesNo );
				messageBox.OnYesClicked += () =>
				{
					TutorialManager.StopTutorial();
					Quit();
				};
				return;
			}

			// A non-null Server.Instance means this player hosts. The warning appears only if at
			// least one other human is present.
			if( Server.Instance != null && GameState.Instance.HumanPlayers.Count > 1 )
			{
				MessageBox messageBox = MenuManager.ActivateMessageBox( "Quit", "Are you sure you want to quit?\n\n<size=60><color=red>All players will be disconnected!</color></size>\n(You are the <color=orange>host</color>)", MessageBox.MessageBoxOptions.YesNo );
				messageBox.OnYesClicked += () =>
				{
					GameAnalytics.NewDesignEvent( "player:leftmidgame" );
					Quit();
				};
				return;
			}

			Quit();
		}

		private void OnOptionsButtonClicked()
		{
			// The pause content is hidden while options are open and shown again when they close.
			ContentBox.gameObject.SetActive( false );
			OptionsMenu optionsMenu = MenuManager.ActivateMenu<OptionsMenu>();
			optionsMenu.OnClosed += () => ContentBox.gameObject.SetActive( true );
			RectTransform.SetAsLastSibling();
		}
	}
}
