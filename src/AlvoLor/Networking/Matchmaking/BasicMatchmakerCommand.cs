using System;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>
    /// One request to the matchmaker; Stop is harmless when it isn't running.
    /// </summary>
    public abstract class BasicMatchmakerCommand
    {
        public bool IsRunning { get; private set; }

        public event Action OnStarted;

        public void Start()
        {
            IsRunning = true;
            if (OnStarted != null)
            {
                OnStarted();
            }
            Execute();
        }

        public void Stop()
        {
            IsRunning = false;
        }

        protected abstract void Execute();

        /// <summary>
        /// The matchmaker stand-in (started on first use).
        /// </summary>
        protected static UnityEngine.Networking.Match.NetworkMatch MatchMaker
        {
            get
            {
                UnityEngine.Networking.NetworkManager manager = UnityEngine.Networking.NetworkManager.singleton;
                if (manager.matchMaker == null)
                {
                    manager.StartMatchMaker();
                }
                return manager.matchMaker;
            }
        }

        /// <summary>
        /// Runs a reply only while the command still runs (Stop drops it), and ends the command.
        /// </summary>
        protected bool Finish()
        {
            bool running = IsRunning;
            IsRunning = false;
            return running;
        }
    }
}
