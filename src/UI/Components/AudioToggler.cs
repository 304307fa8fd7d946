/*
 * Mutes or restores one audio category from a button click, and swaps the button image by whether
 * that category's volume is above zero.
 */
namespace Derby.UI.Components
{
	using AlvoLor.Audio;
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Button))]
	public class AudioToggler : MonoBehaviour
	{
		public Image Image;

		public Sprite OnSprite;

		public Sprite OffSprite;

		public AudioCategory Category;

		public Button Button
		{
			get;
			private set;
		}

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
			this.Button = this.GetComponent<Button>();
			this.Button.onClick.AddListener(this.Toggle);
		}

		protected virtual void OnEnable()
		{
			this.UpdateUi();
		}

		public void Toggle()
		{
			// Any volume above zero becomes 0 and zero becomes full volume 1, so an earlier level
			// such as 0.4 is not kept.
			AudioManager.SetVolume(this.Category, this.Volume > 0.0f ? 0.0f : 1.0f);

			this.UpdateUi();
		}

		private void UpdateUi()
		{
			float volume = AudioManager.GetVolume(this.Category);

			this.Image.sprite = volume > 0.0f ? this.OffSprite : this.OnSprite;
		}
	}
}
