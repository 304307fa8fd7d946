/*
 * Asks the matchmaker to join one match, given either a listing entry or its network id, and
 * reports one outcome through its events. Finish drops a reply that arrives after Stop. The
 * MatchInfo from a successful join is what NetplayManager.StartClient connects with.
 */
using System;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>
    /// Joins a listed match or one given by its id.
    /// </summary>
    public class JoinMatchCommand : BasicMatchmakerCommand
    {
        private readonly NetworkID networkId;
        private readonly string password;

        public event Action<MatchInfo> OnJoinSuccessful;
        public event Action<NetworkID, string> OnJoinFailed;

        /// <summary>
        /// Uses only the listing entry's network id.
        /// </summary>
        public JoinMatchCommand(MatchInfoSnapshot match, string password) : this(match.networkId, password)
        {
        }

        public JoinMatchCommand(NetworkID networkId, string password)
        {
            this.networkId = networkId;
            this.password = password;
        }

        protected override void Execute()
        {
            // A null password is sent as an empty string, and the addresses, score and domain are
            // left empty or zero.
            MatchMaker.JoinMatch(networkId, password ?? string.Empty, string.Empty, string.Empty, 0, 0, (success, info, match) =>
            {
                // Once Stop has run, neither event fires for this reply.
                if (!Finish())
                {
                    return;
                }
                if (success)
                {
                    if (OnJoinSuccessful != null)
                    {
                        OnJoinSuccessful(match);
                    }
                }
                else
                {
                    if (OnJoinFailed != null)
                    {
                        // Passes the id as well, so the caller knows which match failed and can,
                        // for example, add it to a listing's ignored set.
                        OnJoinFailed(networkId, info);
                    }
                }
            });
        }
    }
}
