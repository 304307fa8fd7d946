using System;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>One request to the matchmaker; Stop is harmless when it isn't running.</summary>
    public abstract class BasicMatchmakerCommand
    {
        public bool IsRunning { get; private set; }

        public event Action OnStarted;

        public void Start()
        {
            IsRunning = true;
            OnStarted?.Invoke();
            Execute();
        }

        public void Stop()
        {
            IsRunning = false;
        }

        protected abstract void Execute();
    }
}
