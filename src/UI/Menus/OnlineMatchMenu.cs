/*
 * Finds or makes an online match on its own: it first lists public matches, leaving out any it has
 * stored as ignored. If none are found it hosts a new deathmatch behind a lobby match; if some are
 * found it joins one at random. A failed join ignores that match and lists again. A client that
 * stops after joining also ignores the match and, after one second, hosts instead. Every command
 * goes through StartCommand so that Close can stop the latest one before dropping any active
 * network client or server.
 */
using System.Collections;
using System.Collections.Generic;
using Derby.Gameplay.GameModes.Lobby;
using Derby.Gameplay.GameModes.Deathmatch;
using GameAnalyticsSDK;
using AlvoLor.Core;
using AlvoLor.Gameplay;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.Networking.Matchmaking;
using AlvoLor.World;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
	public class OnlineMatchMenu : DerbyMenu
	{
		private const string InternetHelpText = "Please make sure you're connected to the internet.";

		public Button RetryButton;
		public RectTransform StatusBox;
		public RectTransform ErrorBox;
		public Text StatusText;
		public Text ErrorText;

		private ServerSettings pendingServerSettings;
		private BasicMatchmakerCommand currentMatchmakerCommand;
		private MatchInfo lastJoinedMatch;

		/// <summary>
		/// Filled by failed joins and stopped clients and passed to every listing that FindMatches
		/// builds. Entries are only ever added, so the set grows for the life of the menu.
		/// </summary>
		private readonly HashSet<NetworkID> ignoredMatches = new HashSet<NetworkID>();

		protected override void Awake()
		{
			base.Awake();
			// Retry runs the whole flow again from listing, not just the step that failed.
			RetryButton.onClick.AddListener(FindMatches);
		}

		protected override void Start()
		{
			base.Start();
			FindMatches();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The handler is removed only when the core is not shutting down and a client instance
			// still exists.
			if( AlvoLorCore.IsShuttingDown == true || Client.Instance == null ) { return; }
			
			Client.Instance.OnStopping -= OnClientStopped;
		}

		public override void Close()
		{
			base.Close();
			// Only the most recently started command is tracked, so this stops that one alone.
			if( currentMatchmakerCommand != null )
			{
				Debug.LogFormat( "Stopping matchmaking command \"{0}\"...", currentMatchmakerCommand.GetType().Name );
				currentMatchmakerCommand.Stop();
			}

			if( NetworkClient.active == true || NetworkServer.active == true ) { NetplayManager.Disconnect(); }
		}
		
		private void FindMatches()
		{
			SetStatus( "Finding matches..." );
			// Each retry builds a fresh command, and it gets the current ignore set.
			ListMatchesCommand command = new ListMatchesCommand( false, false, false, false, ignoredMatches, string.Empty );
			command.MaxMatchesPerPage = 30;
			command.OnListingReceived += OnReceivedMatches;
			command.OnListingFailed += OnMatchListingFailed;
			command.OnStarted += () => SetRetryButtonEnabled( false );
			StartCommand( command );
		}

		private void OnReceivedMatches( List<MatchInfoSnapshot> matches )
		{
			Debug.LogFormat( "Found {0} match(es).", matches.Count );
			// An empty listing makes this player the host rather than waiting for matches to
			// appear.
			if( matches.Count == 0 )
			{
				CreateMatch();
				return;
			}

			JoinMatch( matches );
		}
		
		private void OnMatchListingFailed()
		{
			ShowError( "There was a problem trying to find matches.\nPlease make sure you're connected to the internet." );
		}

		private void CreateMatch()
		{
			SetStatus( "Creating new match..." );
			DeathmatchGameMode deathmatch = GameTypeManager.GetGameMode<DeathmatchGameMode>();
			List<SceneInfo> scenes = deathmatch.GetScenes();
			// The int overload of Random.Range excludes the upper bound, so three scenes give an
			// index of 0, 1 or 2.
			SceneInfo scene = scenes[Random.Range( 0, scenes.Count )];
			ServerSettings serverSettings = ServerSettings.GetDefault();
			serverSettings.Name = PlayerProfile.Main.PlayerName;
			serverSettings.GameMode = deathmatch;
			serverSettings.Scene = scene.FileName;
			// These deathmatch settings are held back, and what gets advertised is a lobby match.
			CreateMatch( serverSettings );
		}

		private void CreateMatch( ServerSettings serverSettings )
		{
			// Stored before the command starts so that OnMatchCreationSuccessful can attach the
			// created MatchInfo to it.
			pendingServerSettings = serverSettings;

			ServerSettings matchSettings = ServerSettings.GetDefault();
			// The advertised match uses the lobby mode and the current scene. Only MaxPlayers and
			// Password are carried over from the requested settings.
			matchSettings.GameMode = GameTypeManager.GetGameMode<DerbyLobbyGameMode>();
			matchSettings.MaxPlayers = serverSettings.MaxPlayers;
			matchSettings.Name = PlayerProfile.Main.PlayerName;
			matchSettings.Password = serverSettings.Password;
			matchSettings.Scene = SceneManager.ActiveScene.name;

			CreateMatchCommand command = new CreateMatchCommand( matchSettings );
			command.OnMatchCreationSuccessful += OnMatchCreationSuccessful;
			command.OnMatchCreationFailed += OnMatchCreationFailed;
			StartCommand( command );
		}

		private void OnMatchCreationFailed( string reason )
		{
			Debug.LogWarningFormat( "Failed to create match: {0}", reason );
			ShowError( "Failed to create match.\nPlease make sure you're connected to the internet." );
		}

		private void OnMatchCreationSuccessful( ServerSettings serverSettings )
		{
			Debug.Log( "Match created successfully. Starting host..." );
			GameAnalytics.NewDesignEvent( "match:created:public" );
			// The pending deathmatch settings get the new match's MatchInfo and are handed to
			// LobbyGameMode. The host itself is started with the lobby settings.
			pendingServerSettings.MatchInfo = serverSettings.MatchInfo;
			LobbyGameMode.PendingServerSettings = pendingServerSettings;
			NetplayManager.StartHost( serverSettings );
		}

		private void JoinMatch( List<MatchInfoSnapshot> matches )
		{
			// The list holds at least one entry here because OnReceivedMatches handles the empty
			// case.
			MatchInfoSnapshot match = matches[Random.Range( 0, matches.Count )];
			JoinMatch( match );
		}

		private void JoinMatch( MatchInfoSnapshot matchInfoSnapshot )
		{
			SetStatus( "Joining match..." );
			JoinMatchCommand command = new JoinMatchCommand( matchInfoSnapshot, string.Empty );
			command.OnJoinSuccessful += OnJoinSuccessful;
			command.OnJoinFailed += OnJoinFailed;
			StartCommand( command );
		}

		private void OnJoinSuccessful( MatchInfo matchInfo )
		{
			GameAnalytics.NewDesignEvent( "match:joined:public" );
			// Kept so that OnClientStopped knows which match to ignore.
			lastJoinedMatch = matchInfo;
			NetplayManager.StartClient( matchInfo );
			// Subscribed only after the client starts, and any stop reason is routed here.
			Client.Instance.OnStopping += OnClientStopped;
		}

		private void OnClientStopped( DisconnectReason reason )
		{
			Debug.LogErrorFormat( "Client failed to join server. Reason: {0}", reason );
			AddToIgnoredMatches( lastJoinedMatch.networkId );
			// After this one-second wait the menu hosts a match instead of listing again.
			StartCoroutine( PostClientStopped() );
		}

		private IEnumerator PostClientStopped()
		{
			yield return new WaitForSeconds( 1f );
			CreateMatch();
		}

		private void OnJoinFailed( NetworkID matchNetworkId, string reason )
		{
			Debug.LogWarningFormat( "Unable to join server: {0}", reason );
			// The following listing is built with the enlarged ignore set.
			AddToIgnoredMatches( matchNetworkId );
			FindMatches();
		}

		private void AddToIgnoredMatches( NetworkID matchId )
		{
			ignoredMatches.Add( matchId );
		}

		private void SetRetryButtonEnabled( bool isEnabled )
		{
			RetryButton.gameObject.SetActive( isEnabled );
		}

		private void ShowError( string errorText )
		{
			SetRetryButtonEnabled( true );
			StatusBox.gameObject.SetActive( false );
			ErrorBox.gameObject.SetActive( true );
			ErrorText.text = errorText;
		}

		private void SetStatus( string statusText )
		{
			SetRetryButtonEnabled( false );
			StatusBox.gameObject.SetActive( true );
			ErrorBox.gameObject.SetActive( false );
			StatusText.text = statusText;
		}

		private void StartCommand( BasicMatchmakerCommand command )
		{
			// The previous reference is overwritten without being stopped.
			currentMatchmakerCommand = command;
			command.Start();
		}
	}
}
