/*
 * Each fact gets the shared Game fixture and, because xUnit builds a new class instance per fact,
 * its own practice match started in the constructor. Dispose leaves that match and puts back the
 * profile level and XP recorded before it began. Tests that move cars by hand call Park first,
 * then set positions and velocities with Place or Ram and advance game time with Run. Kill events
 * are counted through OnPlayerKilledEvent handlers that are added before any time passes.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoLor.Networking;
using Derby.Actors.Cars.Derby;
using Derby.Actors.Cars.Derby.Components;
using Derby.Gameplay;
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.Props;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    /// <summary>Cars in a practice match: bots ramming, impact damage, score, wrecks, contact timers, props.</summary>
    [Collection("Game")]
    public class CarTests : System.IDisposable
    {
        private readonly Game game;
        /// <summary>
        /// A field initializer runs before the constructor body, so this snapshot is taken before
        /// StartPractice and holds the level and XP from before this fact's match.
        /// </summary>
        private readonly (int, int) levelAndXp = (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp);
        private readonly DerbyGameState state;

        public CarTests(Game game)
        {
            this.game = game;
            state = game.StartPractice();
        }

        public void Dispose()
        {
            // Restoring after Leave means the saved level and XP overwrite anything the match's
            // end writes to the profile.
            game.Leave();
            (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp) = levelAndXp;
        }

        /// <summary>
        /// The cast throws if the pawn is another type; a null pawn gives null.
        /// </summary>
        private static DerbyCar Car(PlayerState p) => (DerbyCar) p.Controller.Pawn;

        /// <summary>Once the round runs nobody drives: the tests move the cars.</summary>
        private void Park()
        {
            // RunUntil asserts, so the fact fails here if the countdown has not ended within 5
            // seconds of game time.
            game.RunUntil(() => state.HasCountdownEnded, 5);
            // Input goes off for every player's controller, so nothing but the test moves a car
            // after Place.
            foreach (var p in state.Players) p.Controller.InputEnabled = false;
        }

        private static void Place(DerbyCar car, Vector3 at, float heading, float speed)
        {
            car.transform.position = at;
            car.transform.rotation = Quaternion.Euler(0f, heading, 0f);
            // Velocity follows the car's forward, so the rotation must be set first; heading 0
            // drives along +z and heading 90 along +x.
            car.Rigidbody.velocity = car.transform.forward * speed;
        }

        /// <summary>Straight into the side of the parked car, then a stop and a second for the hit to stop being recent.</summary>
        private void Ram(DerbyCar rammer, DerbyCar parked, float speed)
        {
            // The parked car sits at x 30 facing +x, and the rammer starts 3.5 units behind it on
            // z, facing +z, so the rammer hits its side square on.
            Place(parked, new Vector3(30f, 0.15f, 0f), 90f, 0f);
            Place(rammer, new Vector3(30f, 0.15f, -3.5f), 0f, speed);
            game.Run(0.5f);
            // Only the rammer is stopped; the parked car keeps whatever velocity the hit gave it.
            rammer.Rigidbody.velocity = Vector3.zero;
            game.Run(1f);
        }

        [Fact]
        public void BotsRamEachOtherSoScoreAndKillsGoUp()
        {
            var spawns = state.BotPlayers.Select(p => Car(p).transform.position).ToList();
            int wrecks = 0;
            // The handler is added before any time runs, so no wreck goes uncounted.
            state.OnPlayerKilledEvent += (receiver, instigator, flags) => wrecks++;
            game.Run(6);
            // Each bot is compared with its own spawn by index, so BotPlayers must list the bots
            // in the same order both times; each bot must be more than 3 units from its spawn
            // after 6 seconds.
            Assert.All(state.BotPlayers.Select((p, i) => Vector3.Distance(Car(p).transform.position, spawns[i])), d => Assert.True(d > 3f));
            var players = state.Players.Cast<DerbyPlayerState>().ToList();
            game.RunUntil(() => players.Any(p => p.Kills > 0), 100);
            // Score must exceed 100 per kill; with 2 kills it must be over 200, which fits a wreck
            // worth 100 plus the ram damage.
            Assert.True(players.Sum(p => p.Score) > players.Sum(p => p.Kills) * 100);
            // Deaths across all players must equal the kill events seen, so each wreck counts
            // exactly one death.
            Assert.Equal(players.Sum(p => p.Deaths), wrecks);
        }

        [Fact]
        public void RamDamageScalesWithSpeedAndMultiplierScoresAndRatesTheLocalHit()
        {
            Park();
            var local = (DerbyPlayerState) state.LocalPlayerState;
            DerbyCar car = Car(local), bot = Car(state.BotPlayers[0]);
            var hud = state.DerbyHudPart;
            // At 4 with multiplier 1 the hit earns no rating; at 20 with multiplier 2 the expected
            // damage is twice the per-speed damage above MinImpactSpeed, and the hit is rated.
            foreach (var (speed, multiplier, rating) in new[] { (4f, 1f, ""), (20f, 2f, "Ultra smash!") })
            {
                car.AttackDamageMultiplier = multiplier;
                // Full health on each pass, so MaxHealth minus Health is this hit's damage alone.
                bot.ResetHealth();
                // Cleared, so an empty text after the slow hit shows that no rating was set,
                // rather than one left over from an earlier hit.
                hud.HitRatingText.text = "";
                int score = local.Score;
                Ram(car, bot, speed);
                int damage = bot.MaxHealth - bot.Health;
                // The 1.5 tolerance allows for integer health and physics that do not hit at
                // exactly the set speed.
                Assert.InRange(damage - (speed - bot.MinImpactSpeed) * bot.DamagePerImpactSpeed * multiplier, -1.5f, 1.5f);
                Assert.Equal(car.MaxHealth, car.Health);
                // The local score rises by exactly the damage dealt, and the rammer takes none.
                Assert.Equal(score + damage, local.Score);
                Assert.Equal(rating, hud.HitRatingText.text);
            }
        }

        [Fact]
        public void AWreckCreditsTheRecentHitterElseIsSuicideAndContactTimersWreckCarsWithoutContact()
        {
            Park();
            var kills = new List<(PlayerState, PlayerState, DeathFlags)>();
            state.OnPlayerKilledEvent += (receiver, instigator, flags) => kills.Add((receiver, instigator, flags));
            var (local, hit) = ((DerbyPlayerState) state.LocalPlayerState, state.BotPlayers[0]);
            Ram(Car(local), Car(hit), 10f);
            int damage = Car(hit).MaxHealth - Car(hit).Health;
            // Die is called with no instigator, yet the kill goes to the local player as the
            // recent hitter and also carries the Suicide flag.
            Car(hit).Die();
            Assert.Equal((hit, local, DeathFlags.Impact | DeathFlags.Suicide), kills.Single());
            // The kill adds 100 on top of the ram damage already scored.
            Assert.Equal((1, damage + 100), (local.Kills, local.Score));
            Assert.StartsWith("You wrecked ", state.DerbyHudPart.NotificationText.text);

            // With every car parked there is no contact, so within 45 seconds a bot must be
            // wrecked by its contact timer, with no instigator.
            game.RunUntil(() => kills.Count > 1, 45);
            var (receiver, instigator, timerFlags) = kills[1];
            Assert.True(receiver.IsBot && instigator == null);
            Assert.Equal(DeathFlags.Impact | DeathFlags.Suicide | DeathFlags.ContactTimer, timerFlags);
            Assert.True(Car(local).IsAlive);
        }

        [Fact]
        public void TheLocalCarDrivesOnKeysWithNitroKnocksThePropAndExplodes()
        {
            Park();
            var car = Car(state.LocalPlayerState);
            // Input comes back only for the local controller; bots stay parked.
            state.LocalPlayerState.Controller.InputEnabled = true;
            Place(car, new Vector3(0f, 0.15f, -12f), 0f, 0f);
            var nitro = car.GetComponentInChildren<ParticleSystem>();
            var prop = Object.FindObjectOfType<Prop>();
            for (int i = 0; i < 30; i++)
            {
                EngineHost.PressKey(KeyCode.UpArrow);
                EngineHost.PressKey(KeyCode.Space);
                EngineHost.Step();
            }
            // Over 20 km/h after 30 frames, and more than 0.9 seconds of nitro used.
            Assert.True(car.SignedSpeedKmh > 20f && car.NitroTimeLeft < car.MaxNitroTime - 0.9f);
            Assert.True(car.GetComponent<DerbyCarVisuals>().IsNitroActive && nitro.isPlaying);
            EngineHost.Step();
            // Keys are pressed per frame, so one frame with no Space stops the nitro particles.
            Assert.False(nitro.isPlaying);
            game.Run(1);
            Assert.True(prop.transform.position.z > 3f);
            game.Run(Prop.PropDestroyDelay.Value);
            // Waiting PropDestroyDelay after the knock removes the prop, and Object's equality
            // reports a destroyed object as null.
            Assert.True(prop == null);

            car.Die();
            // An explosion particle system, not the nitro, plays where the car is; Vector3 ==
            // treats points less than 1e-5 apart as equal.
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying && p.transform.position == car.transform.position && p != nitro);
        }
    }
}
