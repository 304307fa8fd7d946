/*
 * Base for per-stat tuners: assigning Rating stores the value and then calls the subclass's
 * SetRating, which writes the matching car settings. Subclasses reach the car through the owning
 * CarTuner, so they need that tuner to have its Car.
 */
using Derby.Actors.Cars.Derby;

namespace Derby.Garage.Tuning.Tuners
{
    /// <summary>
    /// Represents a tuner for a certain car stat.
    /// </summary>
    public abstract class CarStatTuner
    {
        private float rating;

        protected CarStatTuner(CarTuner tuner)
        {
            Tuner = tuner;
        }

        public float Rating
        {
            get { return rating; }
            set { SetRatingInternal(value); }
        }

        public abstract CarStatType GetStatType();

        protected CarTuner Tuner { get; private set; }

        protected DerbyCar Car
        {
            get { return Tuner.Car; }
        }

        private void SetRatingInternal(float newRating)
        {
            rating = newRating;
            SetRating(newRating);
        }

        protected abstract void SetRating(float newRating);
    }
}
