/*
 * One level entry in a level list: assigning SceneInfo fills the header text and image, and
 * clicking the select button reports this box to whatever is assigned to OnSelectClicked.
 */
namespace Derby.UI.Components.LevelSelect
{
	using System;
	using AlvoLor.World;
	using UnityEngine;
	using UnityEngine.UI;

	public class LevelBox : MonoBehaviour
	{
		public Image Image;

		public Text HeaderText;

		/// <summary>
		/// Clicking this will proceed with the scene.
		/// </summary>
		public Button SelectButton;

		private SceneInfo sceneInfo;

		public RectTransform RectTransform
		{
			get;
			private set;
		}

		public SceneInfo SceneInfo
		{
			get
			{
				return this.sceneInfo;
			}
			set
			{
				this.SetScene(value);
			}
		}

		/// <summary>
		/// Invoked when the <see cref="SelectButton"/> is clicked.
		/// </summary>
		public Action<LevelBox> OnSelectClicked;

		protected virtual void Awake()
		{
			// RectTransform is only set once Awake runs, so callers must activate the box before
			// reading it.
			this.RectTransform = this.GetComponent<RectTransform>();

			this.SelectButton.onClick.AddListener(this.OnSelectButtonClicked);
		}

		private void SetScene(SceneInfo newSceneInfo)
		{
			this.sceneInfo = newSceneInfo;

			this.HeaderText.text = this.sceneInfo.DisplayName;
			this.Image.sprite = this.sceneInfo.Image;
		}

		private void OnSelectButtonClicked()
		{
			// With no subscribers the delegate is null, so the click is ignored.
			if (this.OnSelectClicked != null)
			{
				this.OnSelectClicked.Invoke(this);
			}
		}
	}
}
