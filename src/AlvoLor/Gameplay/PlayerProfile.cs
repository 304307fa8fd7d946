/*
 * Holds one profile slot's player name and two key/value stores, and moves them in and out of an
 * NP node tree. SerializeInternal attaches both stores to the tree and writes the name into Meta;
 * the stores' bytes are produced later, when the tree is written. DeserializeInternal replaces
 * both stores with ones read from the tree and bound to it, creating any store the tree lacks.
 */
using System;
using AlvoLor.IO.Formats.NP;

namespace AlvoLor.Gameplay
{
    /// <summary>
    /// A player's saved data: an NP tree (RootDir) holding the META and PROPERTIES stores, which
    /// subclasses extend in SerializeInternal/DeserializeInternal.
    /// </summary>
    public class PlayerProfile
    {
        public const string DefaultPlayerName = "Player";
        private const string MetaName = "META";
        private const string PropertiesName = "PROPERTIES";
        private const string PlayerNameKey = "PLAYER_NAME";

        /// <summary>
        /// Stays "Player" until a profile is deserialised or the name is set.
        /// </summary>
        private string playerName = DefaultPlayerName;

        public PlayerProfile(int index)
        {
            Index = index;
            Meta = new NpPropertiesFile(MetaName);
            Properties = new NpPropertiesFile(PropertiesName);
        }

        public static PlayerProfile Main
        {
            // Slot 0 of the manager, or null when there is no manager or it has no slots.
            get { return PlayerProfileManager.PlayerProfile; }
        }

        public event Action<PlayerProfile> OnPlayerNameChanged;

        public int Index { get; private set; }
        public Node RootDir { get; set; }
        public NpPropertiesFile Meta { get; private set; }
        public NpPropertiesFile Properties { get; private set; }

        public string PlayerName
        {
            get { return playerName; }
            set
            {
                // Assigning the same name raises no event.
                if (value == playerName)
                    return;
                playerName = value;
                if (OnPlayerNameChanged != null)
                    OnPlayerNameChanged(this);
            }
        }

        public void Save()
        {
            PlayerProfileManager.Instance.SaveProfile(this);
        }

        public virtual void SerializeInternal(Node root)
        {
            // Node.AddFile returns the existing node when this store is already bound there, so
            // repeated saves don't duplicate nodes. Setting the name after attaching still works,
            // because the store's bytes are only taken when the tree is written.
            root.AddFile(Meta);
            root.AddFile(Properties);
            Meta.SetString(PlayerNameKey, playerName);
        }

        public virtual void DeserializeInternal(Node root)
        {
            Meta = ReadStore(root, MetaName);
            Properties = ReadStore(root, PropertiesName);
            // Assigned through the property, so a changed name raises OnPlayerNameChanged; a
            // missing or non-string entry gives "Player".
            PlayerName = Meta.GetString(PlayerNameKey, DefaultPlayerName);
        }

        private static NpPropertiesFile ReadStore(Node root, string name)
        {
            var store = new NpPropertiesFile(name);
            var node = root.FindNode(name);
            // A found node fills the store and binds it for later saves; otherwise an empty store
            // is attached, so the next save writes it.
            if (node != null)
                node.ReadFile(store);
            else
                root.AddFile(store);
            return store;
        }
    }
}
