/*
 * Keeps a fixed array of profile slots, sized once on wake, and maps each slot index to a file
 * under the persistent data folder. LoadProfile reads that file into the slot's profile, creating
 * the profile the first time, and reports the outcome through virtual hooks. SaveProfile and
 * DeleteProfile write or remove the file. The profile's RootDir tree links the steps: loading
 * replaces it and binds the stores to it, and saving serialises into it and writes it out.
 */
using System;
using System.IO;
using AlvoLor.Core;
using AlvoLor.IO.Formats.NP;
using UnityEngine;

namespace AlvoLor.Gameplay
{
    /// <summary>
    /// Owns the profile slots; each is saved as an NP file at
    /// &lt;persistentDataPath&gt;/Profiles/profile&lt;index&gt;.np.
    /// </summary>
    public class PlayerProfileManager : Manager<PlayerProfileManager>
    {
        public int MaxSlots = 1;

        private PlayerProfile[] profiles = new PlayerProfile[0];

        public static PlayerProfile PlayerProfile
        {
            get { return Instance != null && Instance.profiles.Length > 0 ? Instance.profiles[0] : null; }
        }

        protected override void AwakeManager()
        {
            base.AwakeManager();
            // There is at least one slot even when MaxSlots is 0 or negative; an index outside the
            // array throws in LoadProfile.
            profiles = new PlayerProfile[Mathf.Max(1, MaxSlots)];
        }

        public static string GetProfilePath(int index)
        {
            // Example: index 2 gives <persistentDataPath>/Profiles/profile2.np.
            return Path.Combine(Application.persistentDataPath, "Profiles", "profile" + index + ".np");
        }

        /// <summary>
        /// Reads the slot's file into its profile (created on first load). A missing file gives a
        /// fresh profile, or with createIfMissing false leaves the profile as it is.
        /// </summary>
        public PlayerProfile LoadProfile(int index, bool createIfMissing = true)
        {
            var path = GetProfilePath(index);
            Node root = null;
            var failed = false;
            if (File.Exists(path))
            {
                try
                {
                    root = Node.Read(path);
                }
                catch (Exception e)
                {
                    // An unreadable file leaves root null, so the profile is reset to defaults and
                    // OnProfileLoadFailed runs instead of OnProfileLoaded.
                    failed = true;
                    Debug.LogWarningFormat("Could not read profile \"{0}\": {1}", path, e.Message);
                }
            }
            else if (!createIfMissing)
            {
                Debug.LogWarningFormat("Profile \"{0}\" does not exist.", path);
                OnProfileLoadFailed(index);
                // Returns the slot unchanged, which is null if the slot was never loaded.
                return profiles[index];
            }

            var profile = profiles[index];
            var isNew = profile == null;
            if (isNew)
                profile = CreatePlayerProfile(index);

            // A missing file with createIfMissing set gives an empty tree and default values, and
            // neither the loaded hook nor the failed hook runs.
            profile.RootDir = root ?? new Node("ROOT", true);
            profile.DeserializeInternal(profile.RootDir);

            if (failed)
                OnProfileLoadFailed(index);
            else if (root != null)
                OnProfileLoaded(profile);

            // The slot is filled only after the load hooks, so during OnProfileLoaded for a new
            // profile the slot is still empty; OnProfileAdded runs last.
            if (isNew)
            {
                profiles[index] = profile;
                OnProfileAdded(profile);
            }

            return profile;
        }

        public void SaveProfile(PlayerProfile profile)
        {
            if (profile.RootDir == null)
                profile.RootDir = new Node("ROOT", true);
            profile.SerializeInternal(profile.RootDir);

            var path = GetProfilePath(profile.Index);
            // Creates the Profiles folder on the first save; File.Create in Node.Write replaces
            // any earlier file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            profile.RootDir.Write(path);
        }

        /// <summary>
        /// Deletes the slot's file and resets the profile to a fresh one in place.
        /// </summary>
        public void DeleteProfile(PlayerProfile profile)
        {
            var path = GetProfilePath(profile.Index);
            if (File.Exists(path))
                File.Delete(path);

            profile.RootDir = new Node("ROOT", true);
            // The reset isn't saved here; the next SaveProfile writes the default values.
            profile.DeserializeInternal(profile.RootDir);
        }

        protected virtual PlayerProfile CreatePlayerProfile(int index)
        {
            return new PlayerProfile(index);
        }

        protected virtual void OnProfileAdded(PlayerProfile profile)
        {
        }

        protected virtual void OnProfileLoaded(PlayerProfile profile)
        {
        }

        protected virtual void OnProfileLoadFailed(int profileIndex)
        {
        }
    }
}
