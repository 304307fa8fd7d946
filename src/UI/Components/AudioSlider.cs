/*
 * Binds a UI slider and percentage label to the volume of one audio category held by AudioManager.
 * Moving the slider writes the normalized volume back to AudioManager, and AudioManager's change
 * event refreshes the label and slider, so each side follows the other.
 */
namespace Derby.UI.Components
{
	using AlvoLor.Audio;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// A slider that fetches its own sound volume from the <see cref="AudioManager"/>.
	/// </summary>
	public class AudioSlider : MonoBehaviour
	{
		public Slider Slider;

		public Text VolumeText;

		public string VolumeTextFormat = "{0:0}%";

		/// <summary>
		/// The category that this slider is used for.
		/// </summary>
		public AudioCategory Category;

		public float Volume
		{
			get
			{
				return AudioManager.GetVolume(this.Category);
			}
			set
			{
				AudioManager.SetVolume(this.Category, value);
			}
		}
	
		protected virtual void Awake()
		{
			this.Slider.onValueChanged.AddListener(this.OnSliderChanged);

			AudioManager.OnVolumeChanged += this.OnVolumeChanged;
		}

		protected virtual void OnEnable()
		{
			this.UpdateUi();
		}

		protected virtual void OnDestroy()
		{
			AudioManager.OnVolumeChanged -= this.OnVolumeChanged;
		}

		private void OnVolumeChanged(AudioCategory category, float prevVolume, float newVolume)
		{
			if (category != this.Category)
			{
				return;
			}

			this.UpdateUi();
		}

		private void OnSliderChanged(float value)
		{
			// Converts any slider range to 0..1; with min 0 and max 10, a value of 5 gives 0.5.
			float normalizedValue = Mathf.InverseLerp(this.Slider.minValue, this.Slider.maxValue, value);

			AudioManager.SetVolume(this.Category, normalizedValue);
		}

		private void UpdateUi()
		{
			// Stored volume is 0..1, so 0.75 shows as "75%" with the default format.
			this.VolumeText.text = string.Format(this.VolumeTextFormat, this.Volume * 100);
			this.Slider.normalizedValue = this.Volume;
		}
	}
}
