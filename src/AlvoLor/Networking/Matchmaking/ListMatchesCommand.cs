/*
 * Requests the first page of matches from the matchmaker and then filters the reply on this side
 * before raising OnListingReceived. Private matches are filtered by the matchmaker when
 * includePrivate is false. Ignored ids, full matches and empty matches are removed locally. Finish
 * drops a reply that arrives after Stop.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace AlvoLor.Networking.Matchmaking
{
    /// <summary>
    /// Lists joinable public matches, leaving out the ignored ones.
    /// </summary>
    public class ListMatchesCommand : BasicMatchmakerCommand
    {
        /// <summary>
        /// Only page 0 is requested, so this caps how many matches come back, and it applies before
        /// the local filter.
        /// </summary>
        public int MaxMatchesPerPage = 10;

        /// <summary>
        /// Fixed when the command is built and read when the reply arrives.
        /// </summary>
        private readonly bool includePrivate, includeFull, includeStarted, includeEmpty;
        /// <summary>
        /// May be null, which means nothing is ignored.
        /// </summary>
        private readonly HashSet<NetworkID> ignoredMatches;
        private readonly string nameFilter;

        public event Action<List<MatchInfoSnapshot>> OnListingReceived;
        public event Action OnListingFailed;

        public ListMatchesCommand(bool includePrivate, bool includeFull, bool includeStarted, bool includeEmpty,
            HashSet<NetworkID> ignoredMatches, string nameFilter)
        {
            this.includePrivate = includePrivate;
            this.includeFull = includeFull;
            this.includeStarted = includeStarted;
            this.includeEmpty = includeEmpty;
            this.ignoredMatches = ignoredMatches;
            this.nameFilter = nameFilter;
        }

        protected override void Execute()
        {
            // The fourth argument asks the matchmaker to drop private matches unless they are
            // wanted, and a null name filter is sent as an empty string.
            MatchMaker.ListMatches(0, MaxMatchesPerPage, nameFilter ?? string.Empty, !includePrivate, 0, 0, (success, info, matches) =>
            {
                if (!Finish())
                {
                    return;
                }
                // A failure does not pass the matchmaker's info text on to the listener.
                if (!success)
                {
                    if (OnListingFailed != null)
                    {
                        OnListingFailed();
                    }
                    return;
                }
                if (OnListingReceived != null)
                {
                    // Example: with includeFull and includeEmpty both false, a 4/4 match fails
                    // currentSize < maxSize and a 0/4 match fails currentSize > 0, so only matches
                    // like 2/4 remain unless their id is in the ignored set.
                    OnListingReceived(matches.FindAll(m => (ignoredMatches == null || !ignoredMatches.Contains(m.networkId))
                        && (includeFull || m.currentSize < m.maxSize) && (includeEmpty || m.currentSize > 0)));
                }
            });
        }
    }
}
