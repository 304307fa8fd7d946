/*
 * Exposes the registered InputManager as a DerbyInputManager and applies the player profile's
 * steering settings to its motion input processor. Steering mode and accelerometer sensitivity
 * live on DerbyPlayerProfile. AwakeManager reapplies both without saving, while the static setters
 * change the profile, optionally save it, and update the processor. A mode change also raises a
 * static event.
 */
using Derby.Progression;
using AlvoLor.Core;
using AlvoLor.Input;
using UnityEngine;

namespace Derby.Input
{
	public class DerbyInputManager : InputManager
	{
		private static DerbyInputManager instance;

		public static DerbyInputManager Instance
		{
			get
			{
				// ReSharper disable once ConvertIfStatementToNullCoalescingExpression
				if (instance == null)
					instance = (DerbyInputManager)AlvoLor.Core.Manager<InputManager>.Instance;

				return instance;
			}
		}

		public SteerInputMode SteerInputMode  { get { return DerbyPlayerProfile.Instance.SteerInputMode; } }

		/// <summary>
		/// x is the smallest tilt angle (10) and y is the largest (90), in degrees. Higher
		/// sensitivity maps toward the smaller angle.
		/// </summary>
		private static Vector2 accelerometerAngleRange = new Vector2(10f, 90f);
		public static float AccelerometerSensitivity { get { return DerbyPlayerProfile.Instance.AccelerometerSensitivity; } }


		protected override void AwakeManager()
		{
			base.AwakeManager();

			var playerProfile = DerbyPlayerProfile.Instance;
			SetSteerInputMode(playerProfile.SteerInputMode, false);
			SetAccelerometerSenstivity(playerProfile.AccelerometerSensitivity, false);
		}

		public delegate void SteerInputModeChangeHandler(SteerInputMode newSteerInputMode);
		public static event SteerInputModeChangeHandler OnSteerInputModeChanged;

		public static void SetSteerInputMode(SteerInputMode steerInputMode, bool saveToProfile)
		{
			DerbyPlayerProfile.Instance.SteerInputMode = steerInputMode;

			if (saveToProfile)
				DerbyPlayerProfile.Instance.Save();

			// Goes through Instance, so the input manager must already exist when this is called.
			var inputProcessor = Instance.MotionInputProcessor;
			// The accelerometer is enabled only in Accelerometer mode and is disabled for every
			// other mode.
			inputProcessor.IsAccelerometerEnabled = steerInputMode == SteerInputMode.Accelerometer;

			if (OnSteerInputModeChanged != null)
				OnSteerInputModeChanged(steerInputMode);
		}

		public static void SetAccelerometerSenstivity(float sensitivity, bool save)
		{
			var playerProfile = DerbyPlayerProfile.Instance;
			sensitivity = Mathf.Clamp01(sensitivity);
			// Lerps from 90 down to 10. A sensitivity of 0 gives 90°, 0.5 gives 50° and 1 gives
			// 10°, so less tilt reaches full steering as sensitivity rises. Values outside 0..1
			// are clamped first.
			var sensAngle = Mathf.Lerp(accelerometerAngleRange.y, accelerometerAngleRange.x, sensitivity);

			var inputProcessor = Instance.MotionInputProcessor;
			inputProcessor.AccelerometerMaxAngleX = sensAngle;
			playerProfile.AccelerometerSensitivity = sensitivity;

			if (save)
				playerProfile.Save();
		}

	}
}
