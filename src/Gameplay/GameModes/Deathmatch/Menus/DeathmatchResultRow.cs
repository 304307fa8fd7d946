/*
 * Fills one results row with a player's position, name, kills, deaths, score and level. It uses a
 * separate bar sprite for the local player and rebuilds the rank badge for the player's level.
 */
namespace Derby.Gameplay.GameModes.Deathmatch.Menus
{
	using global::Derby.Gameplay.GameModes.Derby;
	using global::Derby.Progression;
	using AlvoLor.UI;
	using UnityEngine;
	using UnityEngine.UI;

	public class DeathmatchResultRow: MonoBehaviour
    {
		public DerbyPlayerState Player { get; private set; }
		
		public Text PositionText;
		public Text LevelText;
		public Text NameText;
		public Text KillsText;
		public Text DeathsText;
		public Text TotalScoreText;

		public Image BarImage;
		public Sprite PlayerBarSprite;
		public Sprite LocalPlayerBarSprite;

		public RectTransform RankBadgeBox;

		public void SetPlayer(DerbyPlayerState newPlayer, int position)
		{
			Player = newPlayer;

			BarImage.sprite = newPlayer.isLocalPlayer ? LocalPlayerBarSprite : PlayerBarSprite;
			
			// The caller passes a one-based position, so 3 is shown as "3.".
			PositionText.text = position + ".";
			NameText.text = Player.Name.ToRichText();
			KillsText.text = Player.Kills.ToString();
			DeathsText.text = Player.Deaths.ToString();
			TotalScoreText.text = Player.Score.ToString();
			
			UpdateRank();
		}

		private void UpdateRank()
		{
			// Cleared first so a reused row does not keep an earlier player's badge.
			RankBadgeBox.DestroyChildren();

			int playerLevel = Player.Level;

			// A level of 0 or below leaves the level text blank.
			LevelText.text = playerLevel > 0 ? playerLevel.ToString() : string.Empty;

			Rank rank = DerbyPlayerProfileManager.GetRank(Player.Level);
			// With no matching rank there is no badge, but the level text has already been set.
			if (rank == null) return;
			
			RectTransform badge = Instantiate(rank.BadgePrefab);
			badge.SetParent(RankBadgeBox);
			// SetParent without false keeps the world scale, so the local scale is reset to one
			// before stretching.
			badge.localScale = Vector3.one;
			badge.FullStretch();
		}
	}
}
