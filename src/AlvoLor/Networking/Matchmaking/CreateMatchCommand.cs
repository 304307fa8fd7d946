using System;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>Creates a match; private ones are unadvertised. On success the settings carry the MatchInfo.</summary>
    public class CreateMatchCommand : BasicMatchmakerCommand
    {
        private readonly ServerSettings settings;

        public event Action<ServerSettings> OnMatchCreationSuccessful;
        public event Action<string> OnMatchCreationFailed;

        public CreateMatchCommand(ServerSettings settings)
        {
            this.settings = settings;
        }

        protected override void Execute()
        {
            throw new NotImplementedException("online play");
        }
    }
}
