/*
 * Tracks each pawn's lap, next checkpoint, lap times and running position around a closed loop of
 * checkpoints. The constructor calls Reset, which subscribes to each checkpoint's entry event,
 * builds one progress record per pawn and scores the initial positions. Checkpoint entries advance
 * a pawn only when it enters the checkpoint it is due at, and entering the last one counts a lap
 * and may finish the pawn, adding it to Rankings. Update must be called every frame after
 * StartRace; it adds frame time to lap timers and, every half second, rescores and sorts the
 * progress array so that Position reflects rank.
 */
using System.Collections.Generic;
using UnityEngine;
using AlvoLor.World.Actors.Pawns;

namespace Derby.Gameplay.Racing
{
    public class RaceProgressTracker
    {
        public delegate void PawnEventHandler(Pawn pawn, RaceProgress progress);

        public event PawnEventHandler OnLapCompleted;
        public event PawnEventHandler OnFinished;

        public Pawn[] Pawns { get; private set; }
        public int Laps { get; private set; }
        public List<Pawn> Rankings { get; private set; }
        public bool RaceStarted { get; private set; }
        public CheckPoint[] CheckPoints { get; private set; }

        /// <summary>
        /// Entry i holds the straight-line distance from the previous checkpoint to checkpoint i,
        /// and is used to turn a pawn's distance to its next checkpoint into a fraction of that
        /// segment.
        /// </summary>
        private float[] checkpointDistances;

        /// <summary>
        /// Sorted in place by UpdatePositions, so after a rescore the index order is rank order,
        /// with entry i holding Position i + 1, rather than the order of Pawns.
        /// </summary>
        public RaceProgress[] RaceProgress;

        private Dictionary<Pawn, RaceProgress> raceProgressByCar;

        private float currentPositionUpdateInterval;

        private const float positionUpdateInterval = 0.5f;

        public RaceProgressTracker(Pawn[] pawns, CheckPoint[] checkPoints, int laps)
        {
            Pawns = pawns;
            CheckPoints = checkPoints;
            Laps = laps;
            Rankings = new List<Pawn>();

            Reset();
        }

        public void StartRace()
        {
            RaceStarted = true;
        }

        public void Reset()
        {
            CacheCheckPointDistances();

            // Fresh records on every Reset discard laps, lap times and finish state.
            raceProgressByCar = new Dictionary<Pawn, RaceProgress>();
            RaceProgress = new RaceProgress[Pawns.Length];

            for (var i = 0 ; i < Pawns.Length ; i++)
            {
                var pawn = Pawns[i];
                var progress = new RaceProgress(pawn);

                RaceProgress[i] = progress;
                raceProgressByCar[pawn] = progress;
            }

            // Starting the accumulator at the full interval makes the UpdatePositions call below
            // rescore at once instead of waiting half a second.
            currentPositionUpdateInterval = positionUpdateInterval;

            UpdatePositions();
        }

        private void CacheCheckPointDistances()
        {
            checkpointDistances = new float[CheckPoints.Length];

            for (var i = 0 ; i < CheckPoints.Length ; i++)
            {
                var checkpoint = CheckPoints[i];
                checkpoint.OnPawnEntered += OnCarEnteredCheckPoint;

                // The first checkpoint measures from the last one, which closes the loop; with 4
                // checkpoints, index 0 uses the distance from checkpoint 3.
                var prevCheckpoint = i == 0
                    ? CheckPoints[CheckPoints.Length - 1]
                    : CheckPoints[i - 1];

                checkpointDistances[i] = Vector3.Distance(
                    prevCheckpoint.transform.position,
                    checkpoint.transform.position);
            }
        }

        public RaceProgress GetRaceProgress(Pawn car)
        {
            RaceProgress progress;
            if (raceProgressByCar.TryGetValue(car, out progress))
            {
                return progress;
            }

            return null;
        }

        public RaceProgress[] GetRaceProgress()
        {
            return RaceProgress;
        }

        private void OnCarEnteredCheckPoint(Pawn car, CheckPoint checkPoint)
        {
            // The indexer throws for a pawn that was not in the array given to the constructor.
            var progress = raceProgressByCar[car];
            var checkPointIndex = progress.NextCheckPointIndex;
            var nextCheckpoint = CheckPoints[checkPointIndex];

            // Entering any checkpoint other than the one due is ignored, so skipping ahead or
            // driving backwards through checkpoints earns nothing.
            if (checkPoint == nextCheckpoint)
            {
                // A lap completes on the last checkpoint; with 5 checkpoints, entering index 4
                // wraps NextCheckPointIndex to 0 and increments Lap.
                var isFinalCheckpoint = checkPointIndex == CheckPoints.Length - 1;
                if (isFinalCheckpoint)
                {
                    progress.NextCheckPointIndex = 0;
                    progress.Lap++;

                    OnCarCompletedLap(car);
                }
                else
                {
                    progress.NextCheckPointIndex++;
                }
            }
        }

        private void OnCarCompletedLap(Pawn pawn)
        {
            var progress = raceProgressByCar[pawn];

            // Once finished, Lap still counts up on later laps, but no lap time is recorded and no
            // event fires.
            if (progress.HasFinished)
            {
                return;
            }

            var lapTime = progress.CurrentLapTime;
            progress.LapTimes.Add(lapTime);
            progress.CurrentLapTime = 0f;

            if (OnLapCompleted != null)
            {
                OnLapCompleted(pawn, progress);
            }

            // The equality test fires once, when Lap steps to Laps + 1; with Laps = 3 that is the
            // step from 4 to... rather, the step that makes Lap 4.
            if (progress.Lap == Laps + 1)
            {
                OnCarFinished(pawn);
            }
        }

        private void OnCarFinished(Pawn pawn)
        {
            var progress = raceProgressByCar[pawn];

            if (progress.HasFinished)
            {
                return;
            }

            Rankings.Add(pawn);
            progress.HasFinished = true;
            // Taken after the Add, so the first finisher gets 1, the second 2.
            progress.FinishPosition = Rankings.Count;

            if (OnFinished != null)
            {
                OnFinished(pawn, progress);
            }
        }

        public void Update()
        {
            // Before StartRace neither lap timers nor positions move.
            if (!RaceStarted)
            {
                return;
            }

            UpdateLapTimes();
            UpdatePositions();
        }

        private void UpdateLapTimes()
        {
            for (var i = 0 ; i < RaceProgress.Length ; i++)
            {
                var progress = RaceProgress[i];
                if (progress.HasFinished)
                {
                    continue;
                }

                // Only unfinished pawns accumulate time, so a finished pawn's timer stays where it
                // was when its last lap was recorded.
                progress.CurrentLapTime += Time.deltaTime;
            }
        }

        private void UpdatePositions()
        {
            // Wait until it's time to updates positions.
            currentPositionUpdateInterval += Time.deltaTime;
            // Positions are rescored at most every 0.5 seconds; the accumulator drops back to 0,
            // discarding any overshoot.
            if (currentPositionUpdateInterval < positionUpdateInterval)
            {
                return;
            }
            currentPositionUpdateInterval = 0f;

            // Calculate checkpoint progress.
            for (var i = 0 ; i < RaceProgress.Length ; i++)
            {
                var progress = RaceProgress[i];
                // Finished pawns rank ahead of every unfinished pawn, in their finishing order.
                if (progress.HasFinished)
                {
                    // With 3 laps, 5 checkpoints and 4 pawns, the first finisher scores 15 + 1 + 4
                    // - 1 = 19 and the second 18, both above any score an unfinished pawn can
                    // reach on the normal course.
                    progress.CheckpointProgress =
                        Laps * CheckPoints.Length + 1 + RaceProgress.Length - progress.FinishPosition;
                    continue;
                }

                var checkPointIndex = progress.NextCheckPointIndex;
                var checkpoint = CheckPoints[checkPointIndex];
                var checkpointDistance = checkpointDistances[checkPointIndex];

                var carPosition = progress.Pawn.transform.position;
                var checkpointPosition = checkpoint.transform.position;

                var distanceToCheckpoint = Vector3.Distance(
                    carPosition,
                    checkpointPosition);

                // Fraction of the current segment covered: with a 40 m segment and the pawn 10 m
                // from its next checkpoint, this is 0.75; it drops below 0 when the pawn is
                // farther away than the segment length.
                var checkpointProgress = 1f - (distanceToCheckpoint / checkpointDistance);

                // Combine checkpoint index and progress.
                var checkpointsPassed = (progress.Lap - 1) * CheckPoints.Length + progress.NextCheckPointIndex;
                // On Lap 2 with 5 checkpoints, next checkpoint 3 and fraction 0.75, the score is 5
                // + 3 + 0.75 = 8.75.
                progress.CheckpointProgress = checkpointsPassed + checkpointProgress;
            }

            // Sort by progress.
            System.Array.Sort(RaceProgress);

            // Set positions.
            for (var i = 0 ; i < RaceProgress.Length ; i++)
            {
                var progress = RaceProgress[i];
                // Positions are 1-based.
                progress.Position = i + 1;
            }
        }
    }
}
