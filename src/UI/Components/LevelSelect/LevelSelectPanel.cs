/*
 * Builds a list of level boxes for a game mode by cloning a hidden template into the template's
 * parent. ShowLevels replaces all boxes with one per scene the mode returns, and a click on any
 * box stores its scene as the selection and raises OnLevelSelected. Initialize must run, either
 * from Awake or from a caller, before boxes are added.
 */
namespace Derby.UI.Components.LevelSelect
{
	using System.Collections.Generic;
	using AlvoLor.Gameplay.GameType;
	using AlvoLor.World;
	using UnityEngine;

	/// <summary>
	/// A component that is used to display a list of levels for the specified <see cref="GameMode"/>.
	/// This can be used when the players are selecting which level to play on.
	/// </summary>
	public class LevelSelectPanel : MonoBehaviour
	{
		/// <summary>
		/// Gets invoked when a level scene has been selected.
		/// </summary>
		public delegate void LevelSelectionEventHandler(SceneInfo selectedScene);

		public event LevelSelectionEventHandler OnLevelSelected;

		public LevelBox LevelBoxTemplate;

		public Transform LevelBoxesRoot
		{
			get;
			private set;
		}

		public List<LevelBox> LevelBoxes
		{
			get;
			private set;
		}

		public SceneInfo SelectedSceneInfo
		{
			get;
			private set;
		}

		public GameMode GameMode
		{
			get;
			private set;
		}

		private bool hasInitialized;

		protected virtual void Awake()
		{
			if (!this.hasInitialized)
			{
				// Lets a caller run Initialize before Awake without the list being created a
				// second time.
				this.Initialize();
			}
		}

		public void Initialize()
		{
			this.LevelBoxes = new List<LevelBox>();

			this.LevelBoxesRoot = this.LevelBoxTemplate.transform.parent;
			// The template stays inactive so that only clones show.
			this.LevelBoxTemplate.gameObject.SetActive(false);

			this.hasInitialized = true;
		}

		protected virtual void AddLevelBox(SceneInfo sceneInfo)
		{
			LevelBox newBox = Object.Instantiate(this.LevelBoxTemplate);
			// A clone of the inactive template starts inactive; activating it runs its Awake,
			// which sets the RectTransform read next.
			newBox.gameObject.SetActive(true);

			RectTransform boxTransform = newBox.RectTransform;

			boxTransform.SetParent(this.LevelBoxesRoot);

			// SetParent keeps the world transform by default, so local values are reset to sit
			// cleanly under the root.
			boxTransform.localPosition = Vector3.zero;
			boxTransform.localRotation = Quaternion.identity;
			boxTransform.localScale = Vector3.one;

			newBox.SceneInfo = sceneInfo;

			newBox.OnSelectClicked += this.OnLevelSelectedInternal;

			this.LevelBoxes.Add(newBox);
		}
		
		public void ShowLevels(GameMode targetGameMode)
		{
			this.GameMode = targetGameMode;

			this.DestroyBoxes();

			List<SceneInfo> scenes = this.GameMode.GetScenes();

			for (int i = 0; i < scenes.Count; i++)
			{
				this.AddLevelBox(scenes[i]);
			}
		}

		protected void DestroyBoxes()
		{
			for (int i = 0; i < this.LevelBoxes.Count; i++)
			{
				Destroy(this.LevelBoxes[i].gameObject);
			}

			this.LevelBoxes.Clear();
		}

		protected virtual void OnLevelSelectedInternal(LevelBox box)
		{
			this.SelectedSceneInfo = box.SceneInfo;

			if (this.OnLevelSelected != null)
			{
				this.OnLevelSelected.Invoke(this.SelectedSceneInfo);
			}
		}
	}
}
