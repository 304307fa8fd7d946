/*
 * Checks the first-run name flow, and that what it saves survives into a second start, using
 * separate Host.Run calls over a temporary data directory. It also checks the name entry rules and
 * the rank badge on the profile bar in-process. The host-run tests make a fresh directory each
 * time, so a second run sees only what an earlier run saved under Profiles. The in-process tests
 * share the Game fixture and put back the name and level they change, because later tests read
 * them.
 */
using System.IO;
using AlvoLor.Gameplay;
using AlvoLor.UI.Menus;
using Derby.Progression;
using Derby.Progression.RankBadges;
using Derby.UI.Components;
using Derby.UI.Menus;
using Xunit;

namespace Derby.Tests
{
    /// <summary>
    /// Classes in the "Game" collection share one Game fixture, and xUnit runs them one after
    /// another, not in parallel against the same game.
    /// </summary>
    [Collection("Game")]
    public class MainMenuTests
    {
        private readonly Game game;

        public MainMenuTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void FirstLaunchAsksForANameAndTheNextStartKeepsNameAndLevel()
        {
            // A new temp directory means the first run starts with no saved profile, so the name
            // prompt must appear.
            var data = Directory.CreateTempSubdirectory("derby-host").FullName;

            // "Al" is refused, OK dismisses the box, and "Alice" is accepted. profile_levelup and
            // profile_save then raise the level and write it to disk, which is why the second run
            // expects "Rank 2".
            var first = Host.Run(data, "click StartButton", "type NameInputField Al", "click ConfirmButton",
                "click OK", "type NameInputField Alice", "click ConfirmButton", "click No", "profile_levelup", "profile_save");
            Assert.Contains("== ChangeNameMenu ==", first);
            Assert.Contains("Name too short", first);
            Assert.Contains("== MainMenu ==", first);
            // The profile is saved as Profiles/profile0.np inside the data directory passed to
            // Host.Run.
            Assert.True(File.Exists(Path.Combine(data, "Profiles", "profile0.np")));

            var second = Host.Run(data, "click StartButton", "wait 1", "profile_hierarchy");
            // Only the text after the main-menu heading is searched, so the name and rank must be
            // on the main menu itself. If the heading is missing, IndexOf gives -1 and Substring
            // throws, which fails the test.
            var mainMenu = second.Substring(second.IndexOf("== MainMenu =="));
            // No name prompt on the second start shows that the saved profile was loaded.
            Assert.DoesNotContain("ChangeNameMenu", second);
            Assert.Contains("Alice", mainMenu);
            Assert.Contains("Rank 2", mainMenu);
            Assert.Contains("CHALLENGES", mainMenu);
        }

        [Fact]
        public void ACorruptProfileStartsAFreshOne()
        {
            var data = Directory.CreateTempSubdirectory("derby-host").FullName;
            Directory.CreateDirectory(Path.Combine(data, "Profiles"));
            // The expected profile file holds text that is not a profile, so the start must fall
            // back to a fresh profile, which shows up as the name prompt.
            File.WriteAllText(Path.Combine(data, "Profiles", "profile0.np"), "not a profile");

            var output = Host.Run(data, "click StartButton");
            Assert.Contains("== ChangeNameMenu ==", output);
        }

        [Fact]
        public void NameEntryRefusesShortAndFilteredNamesAndSavesAGoodOne()
        {
            game.Show<ChangeNameMenu>();
            game.Type("NameInputField", "Al");
            game.Click("ConfirmButton");
            // A two-letter name is refused with a box titled "Name too short".
            Assert.Equal("Name too short", ((MessageBox) game.ActiveMenu).Title);
            game.Click("OK");

            game.Type("NameInputField", "BigSHITter");
            game.Click("ConfirmButton");
            // The refusal text quotes the filtered word it found inside the name.
            Assert.Contains("\"shit\"", ((MessageBox) game.ActiveMenu).Text);
            game.Click("OK");
            // Refused names leave the fixture's existing name "Tester" unchanged.
            Assert.Equal("Tester", PlayerProfile.Main.PlayerName);

            game.Type("NameInputField", "Bobby");
            game.Click("ConfirmButton");
            Assert.Equal("Bobby", PlayerProfile.Main.PlayerName);
            // The profile bar updates at once, not only after a reload.
            Assert.Equal("Bobby", PlayerProfileBar.Instance.NameText.text);
            // Reloading from disk still gives "Bobby", so confirming the name also saved it.
            game.Console("profile_load");
            Assert.Equal("Bobby", PlayerProfile.Main.PlayerName);

            // Puts back "Tester", which later tests, such as the practice-host check, expect as
            // the local player's name.
            game.Show<ChangeNameMenu>();
            game.Type("NameInputField", "Tester");
            game.Click("ConfirmButton");
        }

        [Fact]
        public void ProfileBarShowsTheGearBadgeOfTheRank()
        {
            var profile = DerbyPlayerProfile.Instance;
            var badgeRoot = PlayerProfileBar.Instance.RankBadgeDisplay.BadgeRoot;

            profile.Level = 16;
            // The badge is read from the last child of BadgeRoot after each level change.
            var badge = badgeRoot.GetChild(badgeRoot.childCount - 1).GetComponentInChildren<GearBadgeBase>();
            // Level 16 is expected to show gear level 4 with two stars and no background image.
            Assert.Equal((4, 2, false), (badge.Level, badge.Stars.Length, badge.BackgroundImage.enabled));

            profile.Level = 30;
            badge = badgeRoot.GetChild(badgeRoot.childCount - 1).GetComponentInChildren<GearBadgeBase>();
            // Level 30 is expected to show gear level 6 with three stars, and the background
            // enabled with sprite BadgeBackground6.
            Assert.Equal((6, 3, true), (badge.Level, badge.Stars.Length, badge.BackgroundImage.enabled));
            Assert.Equal("BadgeBackground6", badge.BackgroundImage.sprite.name);
            // Level 1 is restored for the other tests that share the fixture.
            profile.Level = 1;
        }
    }
}
