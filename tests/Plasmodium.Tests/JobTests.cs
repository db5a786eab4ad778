/*
 * Checks each job of the game end to end against the one running instance from TheGame. Every body
 * runs on the game thread through On. It resets the shared statics with NewGame or AtRest, then
 * clicks by setting the mouse statics around a single Update, drives time through At. Private
 * fields are read back by reflection with Field. The statics of PlayingState and Plasmodium carry
 * over from test to test, so each test sets up the state it needs before it asserts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static Plasmodium.Tests.TheGame;

namespace Plasmodium.Tests
{
    /// <summary>One test for each job of the game, through the running game.</summary>
    public class JobTests
    {
        /// <summary>
        /// The test treats a settlement's screen point as its Position plus this offset, so it can
        /// measure click distances in screen coordinates.
        /// </summary>
        static readonly Vector2 mapOffset = new Vector2(450, -50);

        [Fact]
        public void Start_opens_1280x720_loads_all_30_assets_and_fades_the_title_in_from_white()
        {
            On(() =>
            {
                Assert.Equal(1280, Running.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, Running.GraphicsDevice.PresentationParameters.BackBufferHeight);
                // Counts the assets as the public static fields of Plasmodium that hold a texture,
                // sound or font; a non-null value means it was loaded.
                var assets = typeof(Plasmodium).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f =>
                    f.FieldType == typeof(Texture2D) || f.FieldType == typeof(SoundEffect) || f.FieldType == typeof(SpriteFont)).ToList();
                Assert.Equal(30, assets.Count);
                Assert.All(assets, f => Assert.NotNull(f.GetValue(null)));

                Assert.IsType<TitleState>(OpeningState);
                // OpeningAlphas was filled by TheGame.Start over the first 61 frames: fully white
                // at the first frame, clear by index 60, and never rising in between.
                Assert.Equal(1f, OpeningAlphas[0]);
                Assert.Equal(0f, OpeningAlphas[60]);
                for (int i = 1; i < OpeningAlphas.Count; i++) Assert.True(OpeningAlphas[i] <= OpeningAlphas[i - 1]);
            });
        }

        [Fact]
        public void A_click_on_the_title_fades_through_white_to_a_new_game()
        {
            On(() =>
            {
                // Emptied first so the count of 30 below shows settlements made by the new game,
                // not ones left over from an earlier test.
                PlayingState.settlements.Clear();
                AtRest(new TitleState());
                // The click only schedules the change: newState is set now, while gameState stays
                // the title until the fade reaches its hold.
                Click(Plasmodium.gameState, 640, 360);
                Assert.IsType<PlayingState>(Plasmodium.newState);
                Assert.Equal(Color.White, Plasmodium.stateTransitionColor);

                // At the frame of the swap the white cover is at full alpha.
                FramesUntil(() => Plasmodium.gameState is PlayingState);
                Assert.Equal(1f, Plasmodium.stateTransitionAlpha);
                Assert.Equal(30, PlayingState.settlements.Count);
                Assert.Equal(3, Field<List<Button>>(Plasmodium.gameState, "circleButtons").Count);
                Assert.Equal(0, Field<int>(Plasmodium.gameState, "selectedMenu"));
            });
        }

        [Fact]
        public void The_epidemic_spreads_kills_pays_and_makes_news_on_its_own()
        {
            On(() =>
            {
                var game = NewGame();
                // Snapshot of the settlements that start without infection, to show later that the
                // spread reached every one of them.
                var clean = PlayingState.settlements.Where(s => s.InfectionRate == 0).ToList();
                int frame = 0;
                // Up to 60000 frames, which is 1000 seconds of game time at 60 frames a second,
                // stopping at the first news text.
                for (; frame < 60000 && PlayingState.newsTicker.newTexts.Count == 0; frame++) game.Update(At(frame / 60.0));

                Assert.Contains(PlayingState.newsTicker.newTexts, t => t.Contains("Malaria outbreak imminent"));
                Assert.All(clean, s => Assert.True(s.InfectionRate > 0));
                Assert.True(PlayingState.totalInfectedPeople > 0);
                Assert.True(PlayingState.totalDead > 0);
                // Funds are expected to grow by at least 6 for every full 160 frames; after 800
                // frames that is 300 + 5 × 6 = 330.
                Assert.True(PlayingState.playerFunds >= 300 + frame / 160 * 6);
                var particles = Field<List<DiseaseParticle>>(game, "particles");
                Assert.NotEmpty(particles);
                Assert.All(particles, p => Assert.True(p.Alpha >= 0));
            });
        }

        [Fact]
        public void A_tab_switches_the_menu_stays_toggled_alone_and_clears_the_tool()
        {
            On(() =>
            {
                var game = NewGame();
                var tabs = Field<List<Button>>(game, "circleButtons");
                // Picks the first tool of the default menu, so the tab click can be seen to clear
                // it.
                Click(game, 190, 110);
                Assert.NotNull(Field<SettlementEffect>(game, "selectedEffect"));

                Click(game, 200, 660);
                Assert.Equal(1, Field<int>(game, "selectedMenu"));
                Assert.True(tabs[1].Toggled);
                Assert.Null(Field<SettlementEffect>(game, "selectedEffect"));

                Click(game, 320, 660);
                Assert.Equal(2, Field<int>(game, "selectedMenu"));
                // Only the third tab stays toggled; the second one, toggled just before, is
                // released.
                Assert.Equal(new[] { false, false, true }, tabs.Select(t => t.Toggled));
            });
        }

        [Fact]
        public void A_countermeasure_is_charged_once_and_reaches_exactly_the_settlements_in_the_radius()
        {
            On(() =>
            {
                var game = NewGame(1000);
                // Picks a tool from the first menu; the news text below names it.
                Click(game, 190, 510);
                var at = new Vector2(922.5f, 412.5f);
                // Applied at second 10: KillTime 130 means the effect lasts 120 seconds, and funds
                // going from 1000 to 980 mean it costs 20.
                Click(game, at.X, at.Y, 10);

                var inRadius = PlayingState.settlements.Where(s => Vector2.Distance(s.Position + mapOffset, at) < 50).ToList();
                // At least two settlements in range, so the radius check cannot pass by chance on
                // a single hit.
                Assert.True(inRadius.Count >= 2);
                Assert.Equal(980, PlayingState.playerFunds);
                // A settlement gets exactly one effect if it lies under 50 pixels from the click
                // and none otherwise.
                Assert.All(PlayingState.settlements, s => Assert.Equal(inRadius.Contains(s) ? 1 : 0, s.effects.Count));
                Assert.All(inRadius, s => Assert.Equal(130, s.effects[0].KillTime));
                Assert.Equal(0.5f, PlayingState.overlayWhiteAlpha);
                Assert.Contains("Environmental Management", PlayingState.newsTicker.newTexts.Peek());

                // With 10 in funds against a cost of 20, the second use at second 20 must charge
                // nothing and flash red. The effects keep KillTime 130 instead of being renewed to
                // 140.
                PlayingState.playerFunds = 10;
                Click(game, at.X, at.Y, 20);
                Assert.Equal(10, PlayingState.playerFunds);
                Assert.Equal(0.5f, PlayingState.overlayRedAlpha);
                Assert.All(inRadius, s => Assert.Equal(130, s.effects[0].KillTime));

                // Education cures: while it acts, nobody in its radius comes back to life.
                PlayingState.playerFunds = 1000;
                // Second tab, then a tool from it. The click at second 30 lands on settlement 0,
                // which is set to 80% infected.
                Click(game, 200, 660);
                Click(game, 190, 310);
                var city = PlayingState.settlements[0];
                city.PercentInfected = 0.8;
                Click(game, 1050, 225, 30);
                int dead = city.DeceasedPopulation;
                // Five seconds of frames from second 30. The tool must be the settlement's only
                // effect, and the dead count must not drop while it acts.
                for (int frame = 0; frame < 300; frame++) game.Update(At(30 + frame / 60.0));
                Assert.Equal("Education / Training", Assert.Single(city.effects).ID);
                Assert.True(city.DeceasedPopulation >= dead);
            });
        }

        [Fact]
        public void Research_buys_range_drugs_and_funds()
        {
            On(() =>
            {
                var game = NewGame(1000);
                // Research menu. Its first button raises the action radius from 50 to 60 for 70.
                // The next price, 85, is written into the button's header.
                Click(game, 320, 660);
                Click(game, 190, 110);
                Assert.Equal(60, PlayingState.playerActionRadius);
                Assert.Equal(85, PlayingState.upgradeInfrastructureCost);
                Assert.Equal(930, PlayingState.playerFunds);
                Assert.StartsWith("Cost: $85\n", ((MenuButton)Field<List<Button>>(game, "menuButtons3")[0]).Header);

                PlayingState.globalDrugResistanceFactor = 0.5;
                // Drug research adds 0.2 to the resistance factor and costs 75 (930 − 855).
                Click(game, 190, 310);
                Assert.Equal(0.7, PlayingState.globalDrugResistanceFactor, 9);
                Assert.Equal(855, PlayingState.playerFunds);

                // The expected factor includes the 1/7200 that the click's own Update is expected
                // to add before the purchase takes 0.1 off.
                double factor = PlayingState.fundraisingFactor + 1.0 / 7200;
                Click(game, 190, 510);
                // Fundraising costs 50 (855 − 805) and pays back at most 200 times the factor.
                Assert.InRange(PlayingState.playerFunds, 805, 805 + 200 * factor);
                Assert.Equal(factor - 0.1, PlayingState.fundraisingFactor, 9);

                PlayingState.playerFunds = 40;
                // At 40 in funds the fundraiser is refused: no charge and a red flash.
                Click(game, 190, 510);
                Assert.Equal(40, PlayingState.playerFunds);
                Assert.Equal(0.5f, PlayingState.overlayRedAlpha);
            });
        }

        [Fact]
        public void The_ticker_scrolls_breaking_news_before_the_stock_headlines()
        {
            On(() =>
            {
                // A fresh ticker outside the game, drawn until its displayed text has changed
                // three times or 5000 frames have passed.
                var ticker = new NewsTicker(Plasmodium.tNewsTicker);
                ticker.addNews("First");
                ticker.addNews("Second");
                var batch = new SpriteBatch(Running.GraphicsDevice);
                var next = new List<string> { Field<string>(ticker, "displayedString2") };
                for (int i = 0; i < 5000 && next.Count < 4; i++)
                {
                    batch.Begin();
                    ticker.draw(batch, new Vector2(400, 600));
                    batch.End();
                    string shown = Field<string>(ticker, "displayedString2");
                    // Only changes are recorded, so next holds the sequence of distinct texts in
                    // the order the ticker scrolled them.
                    if (shown != next[next.Count - 1]) next.Add(shown);
                }
                Assert.Equal(4, next.Count);
                Assert.Equal("***BREAKING NEWS****  First", next[1]);
                Assert.Equal("***BREAKING NEWS****  Second", next[2]);
                Assert.StartsWith("Citizens demand more active response", next[3]);
            });
        }

        [Fact]
        public void Bringing_the_infection_down_wins_and_a_click_on_victory_exits()
        {
            On(() =>
            {
                var game = NewGame(20000);
                Click(game, 320, 660);
                // Thirty-three range upgrades from the research menu, so the radius grows far
                // enough for one click at (902, 300) to reach every settlement. The 20000 in funds
                // covers the rising prices.
                for (int i = 0; i < 33; i++) Click(game, 190, 110);
                // Two tools from the first menu, each clicked at the same point; every settlement
                // then carries both effects.
                Click(game, 80, 660);
                Click(game, 190, 110);
                Click(game, 902, 300);
                Click(game, 190, 510);
                Click(game, 902, 300);
                Assert.All(PlayingState.settlements, s => Assert.Equal(2, s.effects.Count));

                bool won = false;
                for (int frame = 60; frame < 100 * 60 && !won; frame++)
                {
                    // The win condition is evaluated before each Update, and that Update must
                    // schedule victory exactly when it held: not earlier and not later.
                    won = PlayingState.settlements.Sum(s => s.InfectionRate) < Settlement.thresholdIR_W &&
                        PlayingState.settlements.Sum(s => s.InfectedPopulation) < Settlement.thresholdIP_W;
                    game.Update(At(frame / 60.0));
                    Assert.Equal(won, Plasmodium.newState is VictoryState);
                }
                Assert.True(won);

                FramesUntil(() => Plasmodium.gameState is VictoryState);
                ClickThroughToExit();
            });
        }

        [Fact]
        public void Escape_loses_and_a_click_on_defeat_exits()
        {
            On(() =>
            {
                var game = NewGame();
                // Escape on its own ends the run in defeat on the next Update.
                Plasmodium.keyEscapePressed = true;
                game.Update(At(1));
                Assert.IsType<DefeatState>(Plasmodium.newState);

                FramesUntil(() => Plasmodium.gameState is DefeatState);
                ClickThroughToExit();
            });
        }
    }
}
