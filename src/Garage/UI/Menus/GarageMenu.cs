/*
 * Garage menu that links the car selection panel to the stats panel and switches the menu camera
 * while the menu is on the stack. Awake subscribes to the panel's selected and saved events: both
 * refresh the stats from MainMenuManager.CarPrefab, and a save also fades in a confirmation text.
 * Stacking the menu switches to the garage camera animator, and unstacking restores the main menu
 * animator.
 */
using Derby.Actors.Cars.Derby;
using Derby.UI;
using Derby.UI.Menus;
using AlvoLor.Core;
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Garage.UI.Menus
{
	public class GarageMenu : DerbyMenu
	{
		public CarStatsPanel CarStatsPanel;
		public CarSelectionPanel CarSelectionPanel;
		public Text SelectedText;

		/// <summary>
		/// Reads the current prefab on each access, so the stats show whatever car MainMenuManager
		/// holds at that moment.
		/// </summary>
		public DerbyCar SelectedCar { get { return MainMenuManager.CarPrefab; } }


		protected override void Awake()
		{
			base.Awake();

			CarSelectionPanel.OnCarSelected += UpdateStatsPanel;
			CarSelectionPanel.OnCarSelectionSaved += OnCarSelectionSaved;

			// Alpha starts at zero so the text stays invisible until the first FadeInOut.
			var color = SelectedText.color;
			color.a = 0f;
			SelectedText.color = color;
		}


		public override void OnStacked()
		{
			base.OnStacked();
			var mainMenuManager = MainMenuManager.Instance;
			mainMenuManager.SetMenuCameraAnimator(mainMenuManager.GarageMenuCameraAnimator);
		}


		public override void OnUnstacked()
		{
			base.OnUnstacked();
			var mainMenuManager = MainMenuManager.Instance;
			mainMenuManager.SetMenuCameraAnimator(mainMenuManager.MainMenuCameraAnimator);
		}


		private void OnCarSelectionSaved()
		{
			UpdateStatsPanel();

			SelectedText.text = string.Format("{0} SELECTED!", SelectedCar.name);
			UiEffects.FadeInOut(SelectedText, 0.2f, 0.5f, 0.5f, Vector3.one * 3f, Vector3.one);
		}

		/// <summary>
		/// Waits one second and then closes through the base class.
		/// </summary>
		private System.Collections.IEnumerator DelayedClose()
		{
			yield return new WaitForSeconds(1f);
			base.Close();
		}

		private void UpdateStatsPanel()
		{
			CarStatsPanel.Car = SelectedCar;
		}

	}
}
