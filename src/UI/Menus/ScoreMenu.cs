/*
 * Score menu that holds a link back to the RoundEndMenu that opened it.
 */
using Derby.UI.Menus.RoundEnd;
using AlvoLor.UI.Menus;

namespace Derby.UI.Menus
{
    public class ScoreMenu : Menu
    {
        public RoundEndMenu RoundEndMenu { get; set; }
    }
}
