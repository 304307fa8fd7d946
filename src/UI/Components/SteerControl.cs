/*
 * Turns touches on a steering wheel graphic into vehicle input. Pointer down and drag turn the
 * touch into a signed angle from the control's up direction and rotate the wheel image to match;
 * UpdateSteerInput measures the same touch against the car's heading and scales it by the car's
 * maximum steer angle. The button queries report pressed and released until UpdateInput clears
 * them.
 */
namespace Derby.UI.Components
{
	using AlvoLor.Core;
	using AlvoLor.Input.UI;
	using AlvoLor.UI;
	using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	public class SteerControl : UIBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler, IInputComponent
	{
		private RectTransform rectTransform;
		
		public Image SteeringWheelImage;

		private float angle;
		private float steerAngle;
		private float steerInput;
		
		private Vector2 localInputPosition;
		
		private bool isDownFrame;
		private bool isUpFrame;

		public bool IsDown
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			this.rectTransform = this.TryAddComponent<RectTransform>();
		}

		public void OnDrag(PointerEventData eventData)
		{
			UpdateAngle(eventData);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			UpdateAngle(eventData);
			IsDown = true;
			isDownFrame = true;
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			IsDown = false;
			isUpFrame = true;
		}

		public void UpdateSteerInput(Car car)
		{
			this.steerInput = GetSteerInput(car.transform, car.MaxSteerAngle);
		}

		private void UpdateAngle(PointerEventData eventData)
		{
			UiManager uiManager = Manager<UiManager>.Instance;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, eventData.position, uiManager.UiCamera, out localInputPosition);

			// A touch straight right of center gives +90, and straight left gives -90.
			angle = CalculateAngle(Vector2.up, localInputPosition);

			this.SteeringWheelImage.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -angle);
		}

		public float GetInputAngle(float maxSteeringAngle)
		{
			return GetInputAngle(maxSteeringAngle, angle);
		}

		public float GetInputAngle(float maxSteeringAngle, float angle)
		{
			// Example: angle 15 with max 30 gives 0.5; angle 45 gives 1 after clamping.
			return Mathf.Clamp(angle / maxSteeringAngle, -1.0f, 1.0f);
		}

		public float GetSteerInput(Transform vehicleTransform, float maxSteeringAngle)
		{
			var eulerAngles = vehicleTransform.rotation.eulerAngles;

			// Rotates screen up by the car's yaw and mirrors x, so a yaw of 90 gives forward (1,
			// 0), pointing right.
			Vector3 forwardResultant = Quaternion.Euler(0.0f, 0.0f, eulerAngles.y) * Vector3.up;
			Vector2 forward = new Vector2(-forwardResultant.x, forwardResultant.y);

			steerAngle = CalculateAngle(forward, this.localInputPosition);

			return GetInputAngle(maxSteeringAngle, steerAngle);
		}
		
		private float CalculateAngle(Vector2 up, Vector2 localInputPosition)
		{
			// Vector2.Angle is unsigned, 0 to 180; the sign of the cross product's z makes
			// right-side touches positive.
			return Vector2.Angle(up, localInputPosition) * -Mathf.Sign(Vector3.Cross(up, localInputPosition).z);
		}
		
		// Buttons
		public bool GetPressed()
		{
			return this.isDownFrame;
		}

		public bool GetReleased()
		{
			return this.isUpFrame;
		}

		public bool GetRepeat()
		{
			return this.IsDown;
		}

		// Axes
		public float GetHorizontal()
		{
			if (!this.IsDown)
			{
				return 0f;
			}
			
			return steerInput;

		}

		public float GetVertical()
		{
			if (!this.IsDown)
			{
				return 0f;
			}
			
			// Touches more than 135 degrees from the car's heading drive backward.
			return Mathf.Abs(steerAngle) > 135f ? -1f : 1f;
		}

		// Update Loop
		public void UpdateInput()
		{
			// Clears the one-update flags; calling this before GetPressed or GetReleased are read
			// would hide the press or release.
			this.isDownFrame = false;
			this.isUpFrame = false;
		}
	}
}
