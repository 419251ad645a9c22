/*
 * Drives the game through GameRun.Play, whose callback queues steps against a running Game1.
 * Press, Hold and Release feed pad buttons. Wait and Until let updates pass. Do, Get, Set, Call
 * and Screen read or change the game, or sample its drawn pixels, between updates. The first test
 * shows the game opening on the GetPlayerInput screen, which is why most tests press A once before
 * anything fires. Checks on the value Play returns (State, Finished, Output) run after the
 * callback's steps have played out. The static buyer and the LogicalGamer mapping are shared by
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static FirecrackerHD.Game1.GameState;

namespace FirecrackerHD.Tests
{
    /// <summary>
    /// One test for each thing the game does, in the order a player meets them, then the rules
    /// they rest on.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// A gamer on pad One who may buy content; tests put it in slot 0 of the signed-in list
        /// when start or a purchase needs a gamer.
        /// </summary>
        static readonly SignedInGamer buyer = new SignedInGamer { Gamertag = "Tester", PlayerIndex = PlayerIndex.One };

        static GameTests()
        {
            // Set once in the static constructor, so the privilege is in place before any test
            // reads buyer.
            buyer.Privileges.AllowPurchaseContent = true;
        }

        [Fact]
        public void StartLoadsEveryTextureAndPulsesThePressAToStartImage()
        {
            // One alpha sample per update, taken while the start screen is showing.
            var alphas = new List<int>();
            GameRun.Play(run =>
            {
                run.Do(() =>
                {
                    Assert.Equal(GetPlayerInput, run.State);
                    var strips = new[] { "SetAarray", "SetBarray", "SetCarray" }.SelectMany(run.Get<Texture2D[][]>);
                    // The three sets together must hold 804 loaded frames, counting only non-null
                    // entries of every strip.
                    Assert.Equal(804, strips.Sum(strip => strip.Count(frame => frame != null)));
                });
                run.Until(() =>
                {
                    alphas.Add(run.Get<GameObject>("startButtonObj").alpha);
                    return alphas.Count == 150;
                });
            });
            // Differences between neighbouring samples: alphas 10, 20, 15 give steps 10 and -5. A
            // zero step would mean the image stood still, and steps of both signs show it fades
            // both ways.
            var steps = alphas.Zip(alphas.Skip(1), (before, after) => after - before).ToList();
            Assert.DoesNotContain(0, steps);
            Assert.Contains(steps, step => step < 0);
            Assert.Contains(steps, step => step > 0);
        }

        [Fact]
        public void StartOnAPadMakesItTheControllingPlayerAndReadsTheGamertag()
        {
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, PlayerIndex.Three);
            GameRun.Play(run =>
            {
                Gamer.SignedInGamers.gamers[0] = buyer;
                run.Press("start");
                run.Do(() =>
                {
                    Assert.Equal(MainGame, run.State);
                    Assert.Equal(PlayerIndex.One, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                    Assert.Equal(PlayerIndex.One, run.Get<PlayerIndex>("controllingPlayer"));
                    Assert.Equal("Tester", run.Get<string>("playerName"));
                });
            });
        }

        [Fact]
        public void AFiresASetAExplosionOfAnyOfTheFiveStripsInTheTopLeftQuarter()
        {
            GameRun.Play(run =>
            {
                // The randomizer is fixed so the asserts below can expect strip 4 and soundA_4.
                run.Do(() => run.Set("explosionAnimationRandomizer", new Picks(4)));
                // The first A only leaves the start screen, so three presses fire two explosions.
                run.Press("a");
                run.Press("a");
                run.Press("a");
                run.Do(() =>
                {
                    Assert.Equal(2, run.Freds.Count);
                    foreach (var fred in run.Freds)
                    {
                        Assert.Same(run.Get<Texture2D[][]>("SetAarray")[4], fred.AnimationArray);
                        Assert.Equal("soundA_4", fred.ExplosionSound);
                        Assert.Equal(3000, fred.MaxAge);
                        // The top-left quarter of a 1280 by 720 screen is x 0 to 639 and y 0 to
                        // 359.
                        Assert.InRange(fred.FredRectangle.X, 0, 639);
                        Assert.InRange(fred.FredRectangle.Y, 0, 359);
                        Assert.Equal(fred.AnimationArray[0].Bounds.Size, fred.FredRectangle.Size);
                    }
                });
            });
        }

        [Fact]
        public void StartDropsTheControlsPanelOutOfViewAndTheNextStartBringsItBack()
        {
            GameRun.Play(run =>
            {
                Rectangle home = default;
                run.Press("a");
                // The panel's resting rectangle, read once the game is in MainGame.
                run.Do(() => home = run.Panel.rectangle);
                run.Press("start");
                run.Until(() => !run.Get<bool>("GUIisUp"));
                // Ten more updates let the panel finish moving after the flag changes, before its
                // position is checked.
                run.Wait(10);
                run.Do(() =>
                {
                    Assert.True(run.Get<bool>("GUIdismissed"));
                    // A top edge of 720 is the bottom edge of the 1280 by 720 screen, so the panel
                    // is fully below view.
                    Assert.Equal(720, run.Panel.rectangle.Top);
                });
                run.Press("start");
                run.Until(() => run.Get<bool>("GUIisUp"));
                run.Wait(10);
                run.Do(() =>
                {
                    Assert.False(run.Get<bool>("GUIdismissed"));
                    Assert.Equal(home, run.Panel.rectangle);
                });
            });
        }

        [Fact]
        public void BackOpensTheExitBoxWhereXTriesToBuyBGoesBackAndAEndsTheGame()
        {
            var ended = GameRun.Play(run =>
            {
                run.Press("a");
                run.Press("back");
                run.Do(() => Assert.Equal(ExitGame, run.State));
                // With no gamer signed in who may buy, X in the exit box leads to the
                // no-purchase-power screen.
                run.Press("x");
                run.Do(() => Assert.Equal(NoPurchasePowerInGame, run.State));
                // B leaves that screen for MainGame, back reopens the exit box and B closes it.
                run.Press("b");
                run.Press("back");
                run.Press("b");
                run.Do(() => Assert.Equal(MainGame, run.State));
                run.Press("back");
                run.Press("a");
            });
            // Checked on the run after its last A in the exit box.
            Assert.False(ended.Finished);
            Assert.Equal(ExitGame, ended.State);
        }

        [Fact]
        public void BOrYInTrialOpenTheUpsellScreenWhereXGoesBackAndABuys()
        {
            GameRun.Play(run =>
            {
                run.Press("a");
                // In trial mode B opens the upsell screen instead of firing an explosion.
                run.Press("b");
                run.Do(() => Assert.Equal(Upsell, run.State));
                run.Press("x");
                run.Do(() => Assert.Equal(MainGame, run.State));
                run.Press("y");
                run.Do(() => Assert.Equal(Upsell, run.State));
                // Buying with no gamer who may buy leads to the no-purchase-power screen.
                run.Press("a");
                run.Do(() => Assert.Equal(NoPurchasePowerInGame, run.State));
            });
        }

        [Fact]
        public void BuyingOpensTheMarketplaceForAGamerWhoMayBuyAndOtherwiseTheNoPurchasePowerScreen()
        {
            var run = GameRun.Play(run =>
            {
                run.Press("a");
                run.Press("x");
                run.Do(() => Assert.Equal(NoPurchasePowerInGame, run.State));
                // A here asks for sign-in, the first Guide.ShowSignIn line, and returns to
                // MainGame.
                run.Press("a");
                run.Do(() => Assert.Equal(MainGame, run.State));
                // A buyer signs in while the screen is open: A asks for sign-in, then the
                // marketplace opens. Then B opens the upsell screen, where A buys.
                run.Press("x");
                run.Do(() => Gamer.SignedInGamers.gamers[0] = buyer);
                run.Press("a");
                // Updates run until the sign-in and marketplace steps have handed control back to
                // MainGame.
                run.Until(() => run.State == MainGame);
                run.Press("b");
                run.Press("a");
                run.Do(() => Assert.Equal(MainGame, run.State));
            });
            // The two sign-in requests come from the two A presses on the no-purchase-power
            // screen. The marketplace lines come from the second of those and from the upsell
            // purchase, both for pad One.
            Assert.Equal(new[] { "Guide.ShowSignIn", "Guide.ShowSignIn", "Guide.ShowMarketplace One", "Guide.ShowMarketplace One" },
                run.Output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void FullVersionBFiresAFullScreenSetCExplosionAndYALongerSetBOne()
        {
            GameRun.Play(run =>
            {
                // Full version is set before any press, so B and Y fire rather than open the
                // upsell screen.
                Guide.IsTrialMode = false;
                run.Press("a");
                run.Press("b");
                run.Press("y");
                // X in the full version fires nothing and opens no screen, so two explosions
                // remain.
                run.Press("x");
                run.Do(() =>
                {
                    Assert.Equal(MainGame, run.State);
                    Assert.Equal(2, run.Freds.Count);
                    // Explosions are listed in firing order: B's first, then Y's.
                    var (c, b) = (run.Freds[0], run.Freds[1]);
                    Assert.Equal("soundC_" + Array.IndexOf(run.Get<Texture2D[][]>("SetCarray"), c.AnimationArray), c.ExplosionSound);
                    Assert.Equal("soundB_" + Array.IndexOf(run.Get<Texture2D[][]>("SetBarray"), b.AnimationArray), b.ExplosionSound);
                    Assert.Equal((3000, 10000), (c.MaxAge, b.MaxAge));
                    Assert.Equal(new Rectangle(0, 0, 1280, 720), c.FredRectangle);
                    Assert.Equal(new Rectangle(0, 0, 1280, 720), b.FredRectangle);
                });
            });
        }

        [Fact]
        public void OnlyConnectedPadsCountAndAHeldButtonFiresOnce()
        {
            GameRun.Play(run =>
            {
                run.Press("a");
                run.Do(() =>
                {
                    // Only pad 0 counts as an acceptable pad in this run.
                    Assert.True(run.Call<bool>("IsAcceptablePad", 0));
                    Assert.False(run.Call<bool>("IsAcceptablePad", 1));
                });
                // A held for ten updates fires on the press alone, so one explosion results.
                run.Hold("a");
                run.Wait(10);
                run.Release("a");
                run.Do(() => Assert.Single(run.Freds));
            });
        }

        [Fact]
        public void DrawShowsEachScreenWithItsDialogCentredOverThePanel()
        {
            GameRun.Play(run =>
            {
                // (640, 360) is the centre of every dialog; (200, 300) is on the panel beside them.
                void Shows(string centre, string panel)
                {
                    // Dialog colour at the screen centre, and beside it either the panel's colour
                    // or black when no panel is drawn.
                    run.Screen(pixel =>
                    {
                        Assert.Equal(run.Colour(centre), pixel(640, 360));
                        Assert.Equal(panel == null ? Color.Black : run.Colour(panel), pixel(200, 300));
                    });
                }

                run.Screen(pixel =>
                {
                    Assert.Equal(run.Colour("startBackground"), pixel(10, 10));
                    // The centre differs from the background because the press-A-to-start image
                    // sits there.
                    Assert.NotEqual(run.Colour("startBackground"), pixel(640, 360));
                });
                run.Press("a");
                run.Press("a");
                run.Screen(pixel =>
                {
                    var fred = run.Freds[0].FredRectangle;
                    var onPanel = run.Panel.rectangle.Contains(fred.Center);
                    // Where the panel covers the explosion's centre, the panel is drawn over it;
                    // otherwise the first frame shows.
                    Assert.Equal(onPanel ? run.Colour("mainGUITrial") : GameRun.Colour(run.Freds[0].AnimationArray[0]), pixel(fred.Center.X, fred.Center.Y));
                    Assert.Equal(run.Colour("mainGUITrial"), pixel(640, 360));
                    // The bottom-right corner lies outside both panel and explosion.
                    Assert.Equal(Color.Black, pixel(1270, 710));
                });
                run.Press("back");
                Shows("exitBoxTrial", "mainGUITrial");
                run.Press("b");
                run.Press("b");
                // The first B leaves the exit box and the second opens the upsell screen, drawn
                // with black beside it.
                Shows("upsellScreen", null);
                run.Press("a");
                Shows("noPuchasePowerSigninBox", "mainGUITrial");
                run.Press("b");
                // Leaving trial mode switches both the panel and the exit box to their full
                // images.
                run.Do(() => Guide.IsTrialMode = false);
                Shows("mainGUI", "mainGUI");
                run.Press("back");
                Shows("exitBox", "mainGUI");
            });
        }

        [Fact]
        public void ExplosionsAdvanceEveryThirdUpdateAndEndAfterTheirLastFrameOrMaxAge()
        {
            // Strip 2 of set A has 32 frames, strip 0 of set C 42 and strip 2 of set B 53.
            var frames = new[] { new List<int>(), new List<int>(), new List<int>() };
            GameRun.Play(run =>
            {
                Guide.IsTrialMode = false;
                Fred[] freds = null;
                // Fixes strips 2, 0 and 2 for the A, B and Y explosions, as given above.
                run.Do(() => run.Set("explosionAnimationRandomizer", new Picks(2, 0, 2)));
                run.Press("a");
                // Holding all three fires them on the same update, so their samples line up index
                // for index.
                run.Hold("a", "b", "y");
                run.Do(() => freds = run.Freds.ToArray());
                run.Until(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // -1 marks an update where the explosion is no longer in the list.
                        frames[i].Add(run.Freds.Contains(freds[i]) ? freds[i].TextureIndex : -1);
                    }
                    // 170 samples outlast the longest run, 3 * 53 - 2 = 157 updates.
                    return frames[0].Count == 170;
                });
                run.Release("a", "b", "y");
                // An explosion does not animate in the exit box, but its age still counts: 200
                // updates pass 3000 ms, so it is removed as soon as the game goes back.
                run.Press("a");
                run.Press("back");
                run.Wait(200);
                run.Press("b");
                run.Do(() => Assert.Empty(run.Freds));
            });
            void Plays(List<int> strip, int length, int end)
            {
                for (int k = 0; k < end; k++)
                {
                    // Frame at sample k is (k + 1) / 3, capped at the last frame. For 32 frames,
                    // samples 0 and 1 give 0, sample 2 gives 1, samples 92 and 93 give 31.
                    Assert.Equal(Math.Min((k + 1) / 3, length - 1), strip[k]);
                }
                // For 32 frames, end is 94, the first sample after frame 31 where the explosion is
                // gone.
                Assert.Equal(-1, strip[end]);
            }
            Plays(frames[0], 32, 3 * 32 - 2);
            Plays(frames[1], 42, 3 * 42 - 2);
            Plays(frames[2], 53, 3 * 53 - 2);
        }

        [Fact]
        public void LogicalGamerKeepsTheMappingItIsGiven()
        {
            // Changes the shared mapping, checks it and an untouched entry, then puts Two back on
            // pad Two for later tests.
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, PlayerIndex.Four);
            Assert.Equal(PlayerIndex.Four, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two));
            Assert.Equal(PlayerIndex.Three, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Three));
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, PlayerIndex.Two);
        }
    }
}
