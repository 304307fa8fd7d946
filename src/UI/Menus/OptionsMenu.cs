/*
 * Settings screen for steering input (arrows or tilt), tilt sensitivity, a 30/60 fps limiter and
 * restoring purchases. Each time the menu is enabled it refreshes from DerbyInputManager and
 * BillingManager, and it listens for restore results only while enabled. Turning the limiter off
 * needs a confirmed message box. Player prefs and the profile are saved when the menu is
 * unstacked.
 */
using Derby.Input;
using Derby.Progression;
using GameAnalyticsSDK;
using AlvoLor.Billing;
using AlvoLor.Graphics;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
	public class OptionsMenu : DerbyMenu
	{
		public Button ToggleInputMethodButton;

		public Image InputMethodImage;
		public Text InputMethodNameText;

		public Sprite ArrowsSprite;
		public Sprite AccelerometerSprite;

		public Checkbox FramerateLimiterCheckbox;
		/// <summary>
		/// The limiter counts as on only when MaxFps is exactly 30; any other value reads as off.
		/// </summary>
		protected bool IsFrameLimiterEnabled { get { return GraphicsManager.MaxFps == 30; } }

		public Slider AccelerometerSensitivitySlider;
		public Text AccelerometerSensitivityText;

		public Button RestorePurchasesButton;

		protected override void Awake()
		{
			base.Awake();
			RestorePurchasesButton.onClick.AddListener( OnRestorePurchasesClicked );
			ToggleInputMethodButton.onClick.AddListener( OnToggleInputMethodButtonClicked );
			FramerateLimiterCheckbox.OnValueChanged += OnLimitFramerateChanged;
			// If setting this raises OnValueChanged, the handler returns at once because the value
			// already matches the current setting.
			FramerateLimiterCheckbox.IsChecked = GraphicsManager.MaxFps == 30;
			AccelerometerSensitivitySlider.onValueChanged.AddListener( OnAccelerometerSensitivityChanged );
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateUi();
			BillingManager.OnPurchasesRestored += OnPurchasesRestored;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			BillingManager.OnPurchasesRestored -= OnPurchasesRestored;
		}

		public override void OnUnstacked()
		{
			base.OnUnstacked();
			PlayerPrefs.Save();
			DerbyPlayerProfile.Instance.Save();
		}

		protected virtual void UpdateUi()
		{
			UpdateAccelerometerSensitivityUi();
			UpdateInputMethodUi();

			// The button shows only when billing can restore and the profile has not yet recorded
			// a restore.
			bool showRestorePurchasesButton = BillingManager.CanRestorePurchases && !DerbyPlayerProfile.Instance.HavePurchasesBeenRestored;
			RestorePurchasesButton.gameObject.SetActive( showRestorePurchasesButton );
		}

		private void UpdateAccelerometerSensitivityUi()
		{
			float accelerometerSensitivity = DerbyInputManager.AccelerometerSensitivity;
			// For example, a sensitivity of 0.756 shows as "76%".
			AccelerometerSensitivityText.text = string.Format( "{0}%", Mathf.RoundToInt( accelerometerSensitivity * 100 ) );
			// Setting Slider.value raises onValueChanged, which calls back into this method. The
			// 0.01 threshold stops that from looping.
			if( Mathf.Abs( accelerometerSensitivity - AccelerometerSensitivitySlider.value ) > 0.01f )
			{
				AccelerometerSensitivitySlider.value = accelerometerSensitivity;
			}
		}

		private void UpdateInputMethodUi()
		{
			SteerInputMode inputMethod = DerbyInputManager.Instance.SteerInputMode;
			string name;
			Sprite sprite;
			switch( inputMethod )
			{
				case SteerInputMode.Accelerometer:
					name = "Tilt";
					sprite = AccelerometerSprite;
					break;

				// Any mode other than Accelerometer is shown as arrows.
				default:
					name = "Arrows";
					sprite = ArrowsSprite;
					break;
			}

			InputMethodNameText.text = name;
			InputMethodImage.sprite = sprite;
		}

		private void SetFrameLimiterEnabled( bool isEnabled )
		{
			// Returning early avoids redundant writes and repeated analytics events.
			if( isEnabled == IsFrameLimiterEnabled ) { return; }

			// On means a 30 fps cap; off means 60.
			GraphicsManager.MaxFps = isEnabled ? 30 : 60;
			FramerateLimiterCheckbox.IsChecked = isEnabled;
			if( isEnabled == false ) { GameAnalytics.NewDesignEvent( "options:framerateunlocked" ); }
		}

		private void OnToggleInputMethodButtonClicked()
		{
			// Accelerometer switches to Default, and any other mode switches to Accelerometer.
			SteerInputMode inputMethod = DerbyInputManager.Instance.SteerInputMode == SteerInputMode.Accelerometer ? SteerInputMode.Default : SteerInputMode.Accelerometer;
			DerbyInputManager.SetSteerInputMode( inputMethod, false );
			if( inputMethod == SteerInputMode.Accelerometer ) { GameAnalytics.NewDesignEvent( "options:accelerometeractivated" ); }
			UpdateInputMethodUi();
		}

		private void OnLimitFramerateChanged( bool isLimited )
		{
			// Frame limiter changed
			if( isLimited == IsFrameLimiterEnabled ) { return; }

			if( isLimited == false )
			{
				// Confirm that the player really wants to unlock their frame rate
				FramerateLimiterCheckbox.IsChecked = true;
				MessageBox messageBox = MenuManager.ActivateMessageBox( "Frame limiter", "Are you sure you want to disable the frame limiter? Graphics will look smoother but your battery may drain faster.", MessageBox.MessageBoxOptions.YesNo );
				messageBox.OnYesClicked += () => SetFrameLimiterEnabled( false );
				messageBox.OnNoClicked += () => SetFrameLimiterEnabled( true );
				return;
			}

			SetFrameLimiterEnabled( true );
		}

		private void OnAccelerometerSensitivityChanged( float t )
		{
			DerbyInputManager.SetAccelerometerSenstivity( t, false );
			UpdateAccelerometerSensitivityUi();
		}

		private static void OnRestorePurchasesClicked()
		{
			BillingManager.RestorePurchases();
		}

		private void OnPurchasesRestored( bool wasSuccessful )
		{
			// Refreshing first hides the restore button once the profile records the restore.
			UpdateUi();
			if( wasSuccessful == true )
			{
				MenuManager.ActivateMessageBox( "Purchases restored", "Your purchases have been restored." );
				return;
			}

			MenuManager.ActivateMessageBox( "Restore failed", "Failed to restore purchases." );
		}
	}
}
