/*
 * Shows a car's name, a status label and one rating bar per car stat, with each bar comparing the
 * profile's selected car against the car on display. Awake clones a hidden bar template once for
 * each stat that CarManager lists, keeping the clones in a list and in a lookup keyed by stat
 * type. Setting Car stores the car and redraws the texts, the stamp and every bar from the two
 * cars' CarTuner components. Awake must run before Car is set, because the list and the lookup are
 * created there.
 */
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Garage.Tuning;
using AlvoLor.Core;
using Derby.Progression;
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Garage.UI
{
	public class CarStatsPanel : MonoBehaviour
	{
		public Text CarNameText;
		public Text CarPriceText;
		/// <summary>
		/// Hidden in Awake and used only as a prototype; each clone is parented under the
		/// template's own parent.
		/// </summary>
		public CarStatBar BarTemplate;
		public Image SelectedStamp;
		
		private DerbyCar car;

		public Transform Transform { get; private set; }
		public DerbyCar Car
		{
			get { return car; }
			set { SetCar(value); }
		}

		/// <summary>
		/// Bars keeps creation order for iterating, and BarsByStatType gives lookup by type;
		/// AddStatBar keeps the two in step.
		/// </summary>
		protected List<CarStatBar> Bars;
		protected Dictionary<CarStatType, CarStatBar> BarsByStatType;


		protected virtual void Awake()
		{
			Bars         = new List<CarStatBar>();
			BarsByStatType = new Dictionary<CarStatType, CarStatBar>();

			Transform = GetComponent<Transform>();
			BarTemplate.gameObject.SetActive(false);

			var carStats = CarManager.Instance.CarStats;
			for (int i = 0; i < carStats.Count; i++)
			{
				var stat = carStats[i];
				AddStatBar(stat);
			}
		}


		/// <summary>
		/// If a bar already exists for this stat type, it is removed from the list and destroyed,
		/// and the new bar overwrites its lookup entry, so duplicate stat types end with a single
		/// bar.
		/// </summary>
		private void AddStatBar(CarStat carStat)
		{
			var existingStatBar = GetStatBar(carStat.Type);
			if (existingStatBar != null)
			{
				Bars.Remove(existingStatBar);
				Destroy(existingStatBar.gameObject);
			}

			var newBar = Instantiate(BarTemplate);
			newBar.gameObject.SetActive(true);
			// Passing false keeps the template's local layout rather than its world position.
			newBar.transform.SetParent(BarTemplate.transform.parent, false);
			newBar.StatType = carStat.Type;
			// New bars start at a rating of zero until a car is assigned.
			newBar.SetRating(0, true);

			Bars.Add(newBar);
			BarsByStatType[carStat.Type] = newBar;
		}


		protected CarStatBar GetStatBar(CarStatType statType)
		{
			CarStatBar statBar;
			// Returns null when no bar exists for the type, and callers check for that.
			return BarsByStatType.TryGetValue(statType, out statBar) ? statBar : null;
		}


		private void SetCar(DerbyCar newCar)
		{
			car = newCar;
			RefreshStats();
		}


		/// <summary>
		/// Needs both the shown car and the profile's selected car set; a selected car without a
		/// CarTuner is compared as the shown car itself.
		/// </summary>
		private void RefreshStats()
		{
			var selectedCar   = DerbyPlayerProfile.Instance.SelectedCar;
			// This is a reference comparison, so the shown car counts as selected only when it is
			// the same object as the profile's car.
			var isCurrentCar  = car == selectedCar;
			var selectedTuner = selectedCar.GetComponent<CarTuner>();

			CarNameText.text  = car.name;
			CarPriceText.text = isCurrentCar ? "<color=yellow>SELECTED</color>" : string.Format("${0}", 0);
			SelectedStamp.gameObject.SetActive(isCurrentCar);

			UiEffects.Pulsate(CarNameText, 0.2f , 1f, Vector3.one * 1.15f);
			UiEffects.Pulsate(CarPriceText, 0.2f, 1f, Vector3.one * 1.15f);

			var carTuner = car.GetComponent<CarTuner>();
			// A shown car without a tuner logs a warning and zeroes every bar. Its name, label and
			// stamp have already been updated by this point.
			if (carTuner == null)
			{
				Debug.LogWarningFormat("Car \"{0}\" has no CarTuner. Can't show stats.", car.name);
				ClearStatRatings();
				return;
			}
			if (selectedTuner == null)
			{
				selectedTuner = carTuner;
			}

			foreach (var bar in Bars)
			{
				var selectedRating  = selectedTuner.GetStatRating(bar.StatType);
				var carRating       = carTuner.GetStatRating(bar.StatType);
				SetStatRating(bar.StatType, selectedRating, carRating);
			}
		}

		private void ClearStatRatings()
		{
			// Zeroes every bar without a comparison, which is the state used when no stats can be
			// read.
			for (int i = 0; i < Bars.Count; i++)
			{
				var bar = Bars[i];
				bar.SetRating(0);
			}
		}

		/// <summary>
		/// The first argument is the selected car's rating and becomes the bar's value, and the
		/// second is the shown car's rating used for comparison.
		/// </summary>
		private void SetStatRating(CarStatType statType, float selectedRating, float carRating)
		{
			var statBar = GetStatBar(statType);
			// Stat types with no bar are skipped silently.
			if (statBar == null)
				return;

			statBar.Rating = selectedRating;
			statBar.CompareRatings(carRating);
		}

	}
}
