/*
 * Tracks one pawn's race state: lap, lap times, position, finish and checkpoint progress.
 */
using System;
using System.Collections.Generic;
using AlvoLor.World.Actors.Pawns;

namespace Derby.Gameplay.Racing {
    public class RaceProgress : IComparable<RaceProgress> {
        public Pawn Pawn;
        public int Lap = 1;
        public List<float> LapTimes = new List<float>();
        public int Position;
        public float CurrentLapTime;
        public bool HasFinished;
        public int FinishPosition;

        public int NextCheckPointIndex;
        public float CheckpointProgress;

        public RaceProgress(Pawn pawn) {
            Pawn = pawn;
        }

        /// <summary>
        /// Orders by CheckpointProgress, highest first. For example, 3.5 against 2.0 returns -1, so
        /// List.Sort puts the leader at index 0. Equal progress returns 0.
        /// </summary>
        public int CompareTo(RaceProgress other) {
            if(CheckpointProgress > other.CheckpointProgress) {
                return -1;
            }
            if(CheckpointProgress < other.CheckpointProgress) {
                return 1;
            }
            return 0;
        }
    }
}
