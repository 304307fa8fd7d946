/*
 * Garage panel for browsing the listed cars in a carousel and saving one as the player's car.
 * Browsing sets the main menu's car prefab at once through SelectedCar. SaveSelection writes that
 * car to the player profile, saves it, and reports its Id to GameAnalytics as custom dimension 01.
 * Refresh fades the select button according to whether the browsed car differs from the saved one.
 * Start sizes the carousel to the car list and jumps, without easing, to the car currently chosen.
 */
using System;
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Progression;
using Derby.UI;
using GameAnalyticsSDK;
using AlvoLor.Core;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Garage.UI
{
    public class CarSelectionPanel : MonoBehaviour
    {
        public Carousel Carousel;
        public Button BuyCarButton;
        public Button SelectCarButton;

        /// <summary>
        /// The selection lives on MainMenuManager rather than on the panel, so anything reading
        /// MainMenuManager.CarPrefab sees the browsed car before it is saved.
        /// </summary>
        public DerbyCar SelectedCar
        {
            get { return MainMenuManager.CarPrefab; }
            set { MainMenuManager.SetCarPrefab(value); }
        }

        public Transform CarSpawnPoint
        {
            get { return Manager<MainMenuManager>.Instance.CarSpawnPoint; }
        }

        private List<DerbyCar> selectableCars;

        public Action OnCarSelected;

        public Action OnCarSelectionSaved;

        protected virtual void Awake()
        {
            Carousel.OnSelectionChanged += SetSelectedCar;

            SelectCarButton.onClick.AddListener(SaveSelection);

            // Only list car prefabs that are explicitly flagged as listed.
            selectableCars = CarManager.GetCars();

            BuyCarButton.gameObject.SetActive(false);
            SelectCarButton.gameObject.SetActive(true);
        }

        protected virtual void Start()
        {
            Carousel.AutoSelectFirstNode = false;
            // One carousel node per listed car, so node indices match indices into selectableCars.
            Carousel.Capacity = selectableCars.Count;

            var selectedCarIndex = selectableCars.IndexOf(SelectedCar);
            // A current prefab that is not in the listed cars, such as a developer car or none at
            // all, starts the carousel at the first car.
            SetCarIndex(selectedCarIndex != -1 ? selectedCarIndex : 0);
            // Jumps straight to the chosen node instead of animating there on opening.
            Carousel.SkipLerping();
        }

        public void SetCarIndex(int index)
        {
            Carousel.SetSelectedNode(index);
        }

        private int GetCarIndex(DerbyCar car)
        {
            if (car == null)
            {
                return -1;
            }

            return selectableCars.IndexOf(car);
        }

        public void SetSelectedCar(DerbyCar carPrefab)
        {
            var carIndex = GetCarIndex(carPrefab);
            if (carIndex == -1)
            {
                return;
            }

            SetSelectedCar(carIndex);
        }

        public void SetSelectedCar(int carIndex)
        {
            // Indices outside the list, including the -1 returned for unknown cars, are ignored,
            // and no selection event fires.
            if (carIndex < 0 || carIndex > selectableCars.Count - 1)
            {
                return;
            }

            SelectedCar = selectableCars[carIndex];
            Refresh();

            if (OnCarSelected != null)
            {
                OnCarSelected();
            }
        }

        public void SaveSelection()
        {
            if (SelectedCar == null)
            {
                Debug.LogWarning("Can't save car selection because no car is selected.");
                return;
            }

            var profile = DerbyPlayerProfile.Instance;
            // The profile is saved only here; browsing alone never changes it.
            profile.SelectedCar = SelectedCar;
            profile.Save();

            Refresh();
            GameAnalytics.SetCustomDimension01(SelectedCar.Id);

            if (OnCarSelectionSaved != null)
            {
                OnCarSelectionSaved();
            }
        }

        private void Refresh()
        {
            // Passes true when the browsed car differs from the one saved in the profile.
            UiEffects.FadeButton(SelectCarButton, DerbyPlayerProfile.Instance.SelectedCar != SelectedCar);
        }
    }
}
