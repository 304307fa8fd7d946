/*
 * Holds a derby player's networked match state (kills, score, deaths, level, car id and colour)
 * and replicates it with UNET SyncVars. Each Network* property writes its field through SetSyncVar
 * with its own dirty bit (1, 2, 4, 8, 16, 32), and OnSerialize and OnDeserialize carry the fields
 * in that bit order. The four counters also pass through Set* hooks that raise change events, both
 * when a host writes them and when a client receives an update. Level and car id come from the
 * owning player's profile, while bots get a random car.
 */
using AlvoLor.Networking;
using System;
using System.Runtime.InteropServices;
using Derby.Actors.Cars.Derby;
using Derby.Garage;
using Derby.Progression;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;


namespace Derby.Gameplay.GameModes.Derby
{
    public class DerbyPlayerState : PlayerState
    {
        /// <summary>
        /// The score, kill and death events pass the player plus the value before and after the
        /// change, so a listener can get a delta, such as 100 for a score going from 200 to 300.
        /// </summary>
        public delegate void ScoreChangeEventHandler(DerbyPlayerState player, int oldScore, int newScore);

        public delegate void KillsChangeEventHandler(DerbyPlayerState player, int oldKills, int newKills);

        public delegate void DeathsChangeEventHandler(DerbyPlayerState player, int oldDeaths, int newDeaths);

        /// <summary>
        /// Going through NetworkScore rather than Score makes the +100 run the hook on a host and
        /// mark the field dirty for sending.
        /// </summary>
        [ContextMenu("Test add score")]
        void TestAddScore()
        {
            NetworkScore = Score + 100;
        }

        /// <summary>
        /// The hook names tie each counter to its Set* method below; CarPrefabId and Color have no
        /// hook, so changing them raises no event.
        /// </summary>
        [SyncVar(hook = "SetKills")] public int Kills;

        [SyncVar(hook = "SetScore")] public int Score;

        [SyncVar(hook = "SetDeaths")] public int Deaths;

        // level synced across network instances
        [SyncVar(hook = "SetLevel")] public int Level;

        [SyncVar] public string CarPrefabId;
        [SyncVar] public Color Color;


        /// <summary>
        /// Only the id string is synced, and the car is looked up through CarManager on each read;
        /// assigning null stores an empty id.
        /// </summary>
        public DerbyCar CarPrefab
        {
            get { return CarManager.GetCar(CarPrefabId); }

            set { NetworkCarPrefabId = value != null ? value.Id : string.Empty; }
        }



        /// <summary>
        /// Each counter hook follows this order: capture the old value, write through the Network*
        /// setter so the value is stored and marked dirty, then raise the event with old and stored
        /// values.
        /// </summary>
        void SetScore(int newScore)
        {
            int oldScore = Score;

            // When this hook is called from the NetworkScore setter, the guard is already set, so
            // this write only stores the value and does not re-enter SetScore.
            NetworkScore = newScore;

            if (OnScoreChanged != null)
            {
                OnScoreChanged(this, oldScore, Score);
            }
        }

        void SetKills(int newKills)
        {
            int oldKills = Kills;

            NetworkKills = newKills;

            if (OnKillsChanged != null)
            {
                OnKillsChanged(this, oldKills, Kills);
            }
        }

        void SetDeaths(int newDeaths)
        {
            int oldDeaths = Deaths;

            NetworkDeaths = newDeaths;

            if (OnDeathsChanged != null)
            {
                OnDeathsChanged(this, oldDeaths, Deaths);
            }
        }

        /// <summary>
        /// Unlike the other hooks, the level event carries only the new value.
        /// </summary>
        void SetLevel(int newLevel)
        {
            NetworkLevel = newLevel;

            if (OnLevelChanged != null)
            {
                OnLevelChanged(Level);
            }
        }

        /// <summary>
        /// The write order must match DeserializePlayerProfile: base data, then the level as a
        /// packed uint, then the selected car id, or an empty string when no car is selected.
        /// </summary>
        public override void SerializePlayerProfile(NetworkWriter writer)
        {
            base.SerializePlayerProfile(writer);

            DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;
            writer.WritePackedUInt32((uint)profile.Level);
            string selectedCarPrefabId = profile.SelectedCar != null ? profile.SelectedCar.Id : string.Empty;
            writer.Write(selectedCarPrefabId);
        }

        public override void DeserializePlayerProfile(NetworkReader reader)
        {
            base.DeserializePlayerProfile(reader);

            // The setters are used so that the level hook fires on a host and both fields are
            // flagged for replication when they change.
            NetworkLevel = (int)reader.ReadPackedUInt32();
            NetworkCarPrefabId = reader.ReadString();
        }

        public override void DeserializeBotPlayerProfile()
        {
            base.DeserializeBotPlayerProfile();

            var cars = CarManager.GetCars();
            // Random.Range with int arguments excludes the upper bound, so with 5 cars the index
            // is 0 to 4; the list needs at least one car.
            CarPrefab = cars[Random.Range(0, cars.Count)];
        }



        public event ScoreChangeEventHandler OnScoreChanged;
        public event KillsChangeEventHandler OnKillsChanged;
        public event DeathsChangeEventHandler OnDeathsChanged;
        public event Action<int> OnLevelChanged;


        void UNetVersion()
        {
        }

        /// <summary>
        /// On a host, the setter runs the SetKills hook itself so the local client also gets the
        /// event. syncVarHookGuard stops the hook's write-back from calling the hook again, and
        /// then SetSyncVar stores the value under dirty bit 1.
        /// </summary>
        public int NetworkKills
        {          
            get { return Kills; }
            [param: In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetKills(value);
                    syncVarHookGuard = false;
                }
           
                SetSyncVar(value, ref Kills, 1u);
            }
        }

        public int NetworkScore
        {
            get { return Score; }
            [param: In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetScore(value);
                    syncVarHookGuard = false;
                }
            
                SetSyncVar(value, ref Score, 2u);
            }
        }

        public int NetworkDeaths
        {
            get { return Deaths; }
            [param: In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetDeaths(value);
                    syncVarHookGuard = false;
                }
            
                SetSyncVar(value, ref Deaths, 4u);

            }
        }

        public int NetworkLevel
        {
            get { return Level; }
            [param: In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    SetLevel(value);
                    syncVarHookGuard = false;
                }

                SetSyncVar(value, ref Level, 8u);
            }
        }

        public string NetworkCarPrefabId
        {
            get { return CarPrefabId; }
            [param: In]
            set { SetSyncVar(value, ref CarPrefabId, 16u); }
        }

        public Color NetworkColor
        {
            get { return Color; }
            [param: In]
            set { SetSyncVar(value, ref Color, 32u); }
        }


        /// <summary>
        /// With forceAll, all six fields are written with no mask. Otherwise, the mask is written
        /// once, just before the first dirty field, and then each dirty field follows in bit order.
        /// For example, if Score and Level changed, the output is mask 2|8 = 10, then Score, then
        /// Level. When none of the six is dirty, the mask is still written so that OnDeserialize
        /// always finds one.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result;
            bool baseResult = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.WritePackedUInt32((uint) Kills);
                writer.WritePackedUInt32((uint) Score);
                writer.WritePackedUInt32((uint) Deaths);
                writer.WritePackedUInt32((uint) Level);
                writer.Write(CarPrefabId);
                writer.Write(Color);
                return true;
            }
            result = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint) Kills);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint) Score);
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint) Deaths);
            }
            if ((base.syncVarDirtyBits & 8u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint) Level);
            }
            if ((base.syncVarDirtyBits & 16u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(CarPrefabId);
            }
            if ((base.syncVarDirtyBits & 32u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(Color);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            // The method reports a change if either this class or the base class wrote dirty data.
            return result || baseResult;
        }

        /// <summary>
        /// This must mirror OnSerialize exactly. The initial state reads all six fields in order
        /// and assigns them directly, without events. Updates read the mask and then only the
        /// flagged fields.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                Kills = (int) reader.ReadPackedUInt32();
                Score = (int) reader.ReadPackedUInt32();
                Deaths = (int) reader.ReadPackedUInt32();
                Level = (int) reader.ReadPackedUInt32();
                CarPrefabId = reader.ReadString();
                Color = reader.ReadColor();
                return;
            }
            // Counters go through their hooks so listeners see replicated changes; mask 10 reads a
            // score and then a level, raising OnScoreChanged and OnLevelChanged.
            int dirtyBits = (int) reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                SetKills((int) reader.ReadPackedUInt32());
            }
            if ((dirtyBits & 2) != 0)
            {
                SetScore((int) reader.ReadPackedUInt32());
            }
            if ((dirtyBits & 4) != 0)
            {
                SetDeaths((int)reader.ReadPackedUInt32());
            }
            if ((dirtyBits & 8) != 0)
            {
                SetLevel((int) reader.ReadPackedUInt32());
            }
            // The car id and colour are assigned directly, so no event fires for them.
            if ((dirtyBits & 16) != 0)
            {
                CarPrefabId = reader.ReadString();
            }
            if ((dirtyBits & 32) != 0)
            {
                Color = reader.ReadColor();
            }
        }

    }
}
