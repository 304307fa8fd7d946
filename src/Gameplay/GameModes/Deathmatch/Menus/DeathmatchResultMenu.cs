/*
 * Builds the results screen when it wakes. It hides the row template, clones one row per player in
 * the order of DeathmatchGameState.Instance.Rankings, and sets a winner line from the first entry.
 */
namespace Derby.Gameplay.GameModes.Deathmatch.Menus
{
	using global::Derby.Gameplay.GameModes.Derby;
	using global::Derby.UI.Menus;
	using AlvoLor.UI;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class DeathmatchResultMenu: ScoreMenu
	{
		public RectTransform MainBox;
		public RectTransform RowsRoot;

		public DeathmatchResultRow RowTemplate;
		
		public Text WinnerText;
		
		/// <summary>
		/// Reads the live list rather than a copy, so DeathmatchGameState.Instance must exist and
		/// Rankings must already be sorted by score, highest first.
		/// </summary>
		private List<DerbyPlayerState> PlayersByScore { get { return DeathmatchGameState.Instance.Rankings; } }
		
		/// <summary>
		/// Index 0 holds the highest score, and the indexer throws if Rankings is empty.
		/// </summary>
		public DerbyPlayerState WinningPlayer { get { return PlayersByScore[0]; } }
		
		protected override void Awake()
		{
			base.Awake();
			
			DisableBackButton = true;

			// The template stays inactive so only clones appear, each one switched on in
			// CreateRow.
			RowTemplate.gameObject.SetActive(false);
			
			CreateRows();

			WinnerText.text = WinningPlayer.isLocalPlayer ? "You won!" : string.Format("{0} won the game!", WinningPlayer.Name.ToRichText());
		}
		
		protected void CreateRows()
		{
			for (int playerRankIndex = 0; playerRankIndex < PlayersByScore.Count; playerRankIndex++)
			{
				CreateRow(PlayersByScore[playerRankIndex], playerRankIndex);
			}
		}
		
		private void CreateRow(DerbyPlayerState player, int playerRankIndex)
		{
			DeathmatchResultRow row = Instantiate(RowTemplate);
			row.name = "Row_" + player.Name;
			
			RectTransform rectTransform = row.GetComponent<RectTransform>();
			// Passing false keeps the template's local layout under RowsRoot instead of its world
			// position.
			rectTransform.SetParent(RowsRoot, false);
			
			// Turns the zero-based index into the shown position: index 0 shows as 1.
			row.SetPlayer(player, playerRankIndex + 1);
			
			row.gameObject.SetActive(true);
		}
	}
}
