/*
 * Asks the matchmaker to create a match from ServerSettings and reports one outcome through its
 * events. Finish drops a reply that arrives after Stop. On success the caller gets the settings
 * with MatchInfo filled in.
 */
using System;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>
    /// Creates a match; private ones are unadvertised. On success the settings carry the MatchInfo.
    /// </summary>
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
            // Maps the settings onto the matchmaker request. The match is advertised only when
            // IsPrivate is false, a null password is sent as an empty string, and the addresses,
            // score and domain are left empty or zero.
            MatchMaker.CreateMatch(settings.Name, (uint)settings.MaxPlayers, !settings.IsPrivate, settings.Password ?? string.Empty,
                string.Empty, string.Empty, 0, 0, (success, info, match) =>
                {
                    // Once Stop has run, neither event fires for this reply.
                    if (!Finish())
                    {
                        return;
                    }
                    // The failure event receives the matchmaker's info text.
                    if (!success)
                    {
                        if (OnMatchCreationFailed != null)
                        {
                            OnMatchCreationFailed(info);
                        }
                        return;
                    }
                    // Only MatchInfo is added; every other setting goes back as the caller gave
                    // it.
                    ServerSettings created = settings;
                    created.MatchInfo = match;
                    if (OnMatchCreationSuccessful != null)
                    {
                        OnMatchCreationSuccessful(created);
                    }
                });
        }
    }
}
