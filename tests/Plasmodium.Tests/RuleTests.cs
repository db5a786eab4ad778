/*
 * Checks the rules the jobs depend on, mostly on objects built directly without the game loop. The
 * tests cover settlement effects and their combined totals, disease spread, button hit areas,
 * state transitions, particle timing and the limits of the two global factors. Tests that need the
 * running game, its statics or its graphics go through On. The others set the mouse statics
 * themselves and clear them again afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;
using static Plasmodium.Tests.TheGame;

namespace Plasmodium.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>Shows the combined effect values that Settlement keeps protected.</summary>
        class Totals : Settlement
        {
            /// <summary>
            /// A 250-person village without infection, so the totals start from the settlement's
            /// base values.
            /// </summary>
            public Totals() : base(Vector2.Zero, SettlementType.Village, 250, 0) { }
            /// <summary>
            /// The order here is the order of the expected array in Combined_effects_are_clamped.
            /// </summary>
            public double[] Values { get { return new[] { cureRate, cureMultiplier, infectionResistance, deathPrevention }; } }
        }

        static SettlementEffect Effect(string id, double duration, double maxRate, double resistance = 0, double cure = 0, double multiplier = 0, double prevention = 0)
        {
            // The last three arguments stay at zero, so each effect starts at second 0 unless it
            // is renewed.
            return new SettlementEffect(id, duration, maxRate, resistance, cure, multiplier, prevention, 0, 0, At(0));
        }

        [Fact]
        public void Settlement_renews_an_effect_of_the_same_id_instead_of_stacking_it()
        {
            var settlement = new Totals();
            var nets = Effect("Treated Bed Nets", 30, 0.6);
            settlement.implementEffect(nets, At(10));
            // Renewing at second 25 moves KillTime to 25 + 30 = 55 and keeps one entry. The base
            // rate 0.14 is cut by 0.6 to 0.14 × 0.4.
            settlement.implementEffect(nets, At(25));
            Assert.Single(settlement.effects);
            Assert.Equal(55, settlement.effects[0].KillTime);
            Assert.Equal(0.14 * 0.4, settlement.maxInfectionRate, 9);

            settlement.implementEffect(Effect("Environmental Work", 120, 0.15), At(25));
            Assert.Equal(2, settlement.effects.Count);
            // Cuts from different ids add up: 0.6 + 0.15 = 0.75 leaves 0.14 × 0.25, not 0.14 × 0.4
            // × 0.85.
            Assert.Equal(0.14 * 0.25, settlement.maxInfectionRate, 9);
        }

        [Fact]
        public void CheckEffects_removes_every_expired_effect_in_one_call_and_rebuilds_the_totals()
        {
            var settlement = new Totals();
            settlement.implementEffect(Effect("A", 5, 0.3), At(0));
            settlement.implementEffect(Effect("B", 5, 0.3), At(0));
            settlement.implementEffect(Effect("C", 50, 0.2), At(0));
            settlement.CheckEffects(At(4));
            Assert.Equal(3, settlement.effects.Count);
            // Both effects that end at second 5 go in the same call. Only C's cut of 0.2 remains,
            // giving 0.14 × 0.8.
            settlement.CheckEffects(At(5));
            Assert.Equal("C", Assert.Single(settlement.effects).ID);
            Assert.Equal(0.14 * 0.8, settlement.maxInfectionRate, 9);
        }

        [Fact]
        public void Combined_effects_are_clamped()
        {
            var settlement = new Totals();
            settlement.implementEffect(Effect("Insecticide Spraying", 120, 0.9, resistance: 0.9, cure: 50, prevention: 0.99), At(0));
            settlement.implementEffect(Effect("Environmental Work", 120, 0.15, resistance: 0.9, multiplier: 2, prevention: 0.5), At(0));
            // Cuts of 0.9 + 0.15 exceed 1, so the rate stops at 0 instead of going negative.
            Assert.Equal(0, settlement.maxInfectionRate);
            // The cure rate of 50 stays. The multiplier 2 is capped at 1 / (0.014 × 50) ≈ 1.43,
            // and resistance 1.8 and prevention 1.49 are capped at 1.
            Assert.Equal(new[] { 50, 1 / (0.014 * 50), 1, 1 }, settlement.Values);
        }

        [Fact]
        public void PercentInfected_is_zero_once_nobody_is_alive()
        {
            // With no population the result is 0 despite the 0.5 rate, rather than the result of a
            // division by zero.
            Assert.Equal(0, new Settlement(Vector2.Zero, SettlementType.Village, 0, 0.5).PercentInfected);
        }

        [Fact]
        public void Disease_spreads_to_neighbours_by_distance_and_slower_to_more_infected_ones()
        {
            var source = new Settlement(Vector2.Zero, SettlementType.Village, 250, 0.5);
            var clean = new Settlement(new Vector2(60, 0), SettlementType.Village, 250, 0);
            var worse = new Settlement(new Vector2(0, 120), SettlementType.Village, 250, 1);
            source.Neighbors.Add(clean);
            source.Neighbors.Add(worse);
            source.UpdateDiseaseSpread();
            // Expected for the clean neighbour 60 away: 0.1 × 0.0018 × 0.65 = 0.000117. The
            // neighbour 120 away, already at 0.2, gains only 0.1 × 0.0018 × 0.06 = 0.0000108.
            Assert.Equal(0.1 * 0.0018 * (0.3 + 0.7 * 0.5), clean.InfectionRate, 12);
            Assert.Equal(0.2 + 0.1 * 0.0018 * 0.2 * 0.3, worse.InfectionRate, 12);
            Assert.Equal(0.1, source.InfectionRate, 12);
        }

        [Fact]
        public void Buttons_hit_inside_their_shape_only_and_a_click_toggles_them()
        {
            var circle = new CircleButton(0, new Vector2(100, 100), 45, null, null, null, null);
            var rectangle = new RectangleButton(1, new Vector2(190, 110), 350, 190, null, null, null, null);
            var popUp = new PopUp("Pop", 2, new Vector2(190, 110), 350, 190, null, null, null, null);
            // MousedOver reads the global mouse position, so every probe sets it first.
            Func<Button, float, float, bool> over = (button, x, y) => { Plasmodium.mousePosition = new Vector2(x, y); return button.MousedOver(); };

            // Circle of radius 45 around (100, 100): (131, 131) lies about 43.8 away and hits. At
            // exactly 45, or at about 46.7, it misses.
            Assert.True(over(circle, 131, 131));
            Assert.False(over(circle, 145, 100));
            Assert.False(over(circle, 133, 133));
            // The rectangle is centred on its position: x runs from 15 to 365 and y from 15 to
            // 205, with the edges excluded.
            Assert.True(over(rectangle, 15.5f, 204.5f));
            Assert.False(over(rectangle, 15, 110));
            Assert.False(over(rectangle, 365, 110));
            Assert.False(over(rectangle, 190, 205));
            // The pop-up has the same size as the rectangle but a different origin, so its hit
            // area covers y = 16 and stops short of 205.
            Assert.Equal(new Vector2(175, 152), popUp.Origin);
            Assert.True(over(popUp, 190, 16));
            Assert.False(over(popUp, 190, 205));

            Plasmodium.mousePosition = new Vector2(100, 100);
            Plasmodium.mouseClicked = false;
            Assert.False(circle.Clicked());
            Assert.False(circle.Toggled);
            Plasmodium.mouseClicked = true;
            circle.IsVisible = false;
            // A hidden button ignores a click and keeps its toggle state.
            Assert.False(circle.Clicked());
            Assert.False(circle.Toggled);
            circle.IsVisible = true;
            Assert.True(circle.Clicked());
            Assert.True(circle.Toggled);
            // Reset because mouseClicked is a static that other tests read.
            Plasmodium.mouseClicked = false;
        }

        [Fact]
        public void A_transition_holds_at_least_a_frame_swaps_when_the_hold_ends_and_blocks_clicks_until_done()
        {
            On(() =>
            {
                AtRest(new TitleState());
                Running.RunOneFrame();
                var victory = new VictoryState();
                Plasmodium.changeState(victory, Color.Red, 2, 0, 2);
                // A hold of 0 is stored as 1, so the swap always gets its own frame.
                Assert.Equal(1, Plasmodium.transitionCountdownHold);
                Click(Plasmodium.gameState, 640, 360);
                // A click during the transition does not replace the pending state.
                Assert.Same(victory, Plasmodium.newState);

                var alphas = new List<float>();
                var states = new List<GameState>();
                for (int i = 0; i < 6; i++)
                {
                    Running.RunOneFrame();
                    alphas.Add(Plasmodium.stateTransitionAlpha);
                    states.Add(Plasmodium.gameState);
                }
                // Two frames fade in to 1, the hold frame still shows the title at full cover, the
                // swap comes on the next frame, and two frames fade out.
                Assert.Equal(new[] { 0, 0.5f, 1, 1, 0.5f, 0 }, alphas);
                Assert.IsType<TitleState>(states[2]);
                Assert.Same(victory, states[3]);
                Assert.False(Plasmodium.stateChanging);
            });
        }

        [Fact]
        public void A_particle_grows_shrinks_floats_for_six_seconds_grows_then_fades_below_zero()
        {
            var particle = new DiseaseParticle(Vector2.Zero, 0.5f);
            double time = 0;
            Func<Func<bool>, int> updatesUntil = done =>
            {
                int n = 0;
                // Time keeps running across calls; each wait stops after 1000 updates so a stuck
                // particle fails instead of looping.
                for (; n < 1000 && !done(); n++) particle.Update(At(time += 1 / 60.0));
                return n;
            };
            Assert.Equal(0, particle.Scale);
            // It grows from 0 past 0.6 in about 12 updates, a fifth of a second.
            Assert.InRange(updatesUntil(() => particle.Scale >= 0.6f - 1e-6), 11, 13);
            Assert.Equal(1, particle.Alpha);
            Assert.InRange(updatesUntil(() => particle.Scale <= 0.5f + 1e-6), 1, 3);
            // After shrinking to 0.5 it stays opaque for about six seconds, then fades below zero
            // within 30 to 45 updates.
            Assert.InRange(updatesUntil(() => particle.Alpha < 1), 6 * 60, 6 * 60 + 15);
            Assert.InRange(updatesUntil(() => particle.Alpha < 0), 30, 45);
            Assert.Equal(0, particle.Scale);
        }

        [Fact]
        public void Fundraising_and_drug_resistance_factors_stay_within_zero_and_one()
        {
            On(() =>
            {
                var game = NewGame(1000);
                PlayingState.fundraisingFactor = 0.05;
                Click(game, 320, 660);
                // The fundraiser cuts 0.1 from 0.05. The factor must stop at 0 and stay there
                // after a further Update, and at 1 an Update must not push it past 1.
                Click(game, 190, 510);
                game.Update(At(2));
                Assert.Equal(0, PlayingState.fundraisingFactor);
                PlayingState.fundraisingFactor = 1;
                game.Update(At(2));
                Assert.Equal(1, PlayingState.fundraisingFactor);

                PlayingState.globalDrugResistanceFactor = 0.9;
                Click(game, 190, 310);
                // 0.9 plus the research gain of 0.2 is capped at 1.
                Assert.Equal(1, PlayingState.globalDrugResistanceFactor);

                Click(game, 200, 660);
                Click(game, 190, 110);
                // A countermeasure from the second menu lowers the factor by 0.04. At 0.03 the
                // same cut stops at 0.
                Click(game, 922.5f, 412.5f);
                Assert.Equal(0.96, PlayingState.globalDrugResistanceFactor, 9);
                PlayingState.globalDrugResistanceFactor = 0.03;
                Click(game, 922.5f, 412.5f);
                Assert.Equal(0, PlayingState.globalDrugResistanceFactor);
            });
        }
    }
}
