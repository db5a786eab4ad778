using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plasmodium.Tests
{
    /// <summary>
    /// The one running game of the test run. Its window and GL context belong to one thread,
    /// so every test body runs on that thread through On.
    /// </summary>
    public static class TheGame
    {
        public static Plasmodium Running;
        /// <summary>The transition alpha after each of the game's first 61 frames.</summary>
        public static readonly List<float> OpeningAlphas = new List<float>();
        public static GameState OpeningState;
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static readonly object started = new object();

        static void Start()
        {
            Exception failure = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    Running = new Plasmodium();
                    // One update a frame: a fixed time step would catch up on time the tests spent between frames.
                    Running.IsFixedTimeStep = false;
                    for (int i = 0; i < 61; i++)
                    {
                        Running.RunOneFrame();
                        OpeningAlphas.Add(Plasmodium.stateTransitionAlpha);
                    }
                    OpeningState = Plasmodium.gameState;
                }
                catch (Exception e) { failure = e; }
                ready.Set();
                foreach (Action action in work.GetConsumingEnumerable()) action();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            if (failure != null) ExceptionDispatchInfo.Throw(failure);
        }

        public static void On(Action test)
        {
            lock (started) { if (Running == null) Start(); }
            Exception failure = null;
            var done = new ManualResetEventSlim();
            work.Add(() => { try { test(); } catch (Exception e) { failure = e; } done.Set(); });
            done.Wait();
            if (failure != null) ExceptionDispatchInfo.Throw(failure);
        }

        public static GameTime At(double seconds)
        {
            return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0));
        }

        /// <summary>Runs real frames of the game until done holds; fails after max frames.</summary>
        public static void FramesUntil(Func<bool> done, int max = 200)
        {
            for (int i = 0; i < max && !done(); i++) Running.RunOneFrame();
            Assert.True(done());
        }

        /// <summary>How often the game has asked its platform to end the run loop.</summary>
        public static int ExitRequests()
        {
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Running);
            return (int)platform.GetType().GetField("_isExiting", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(platform);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>The title screen at rest, with no transition running and no input.</summary>
        public static void AtRest(GameState state)
        {
            Plasmodium.changeState(state, Color.White, 0, 1, 0);
            Plasmodium.gameState = state;
            Plasmodium.transitionCountdownHold = 0;
            Plasmodium.stateChanging = false;
            Plasmodium.mouseClicked = false;
            Plasmodium.keyEscapePressed = false;
        }

        /// <summary>A fresh PlayingState with the statics a new run of the game starts with.</summary>
        public static PlayingState NewGame(int funds = 300)
        {
            PlayingState.settlements.Clear();
            PlayingState.newsTicker.newTexts.Clear();
            PlayingState.playerFunds = funds;
            PlayingState.playerActionRadius = 50;
            PlayingState.upgradeInfrastructureCost = 70;
            PlayingState.fundraisingFactor = 0.5;
            PlayingState.globalDrugResistanceFactor = 1;
            PlayingState.totalDead = 0;
            PlayingState.framesToNextFunding = 120;
            PlayingState.overlayRedAlpha = PlayingState.overlayWhiteAlpha = 0;
            Plasmodium.rando = new Random(7);
            var state = new PlayingState();
            AtRest(state);
            return state;
        }

        /// <summary>From a closing screen at rest: a click there, then frames until the game exits.</summary>
        public static void ClickThroughToExit()
        {
            FramesUntil(() => !Plasmodium.stateChanging);
            int exits = ExitRequests();
            Click(Plasmodium.gameState, 640, 360);
            FramesUntil(() => ExitRequests() > exits);
            Assert.IsType<QuitState>(Plasmodium.gameState);
        }

        /// <summary>A player's click at (x, y): one Update with the button released there.</summary>
        public static void Click(GameState state, float x, float y, double seconds = 1)
        {
            Plasmodium.mousePosition = new Vector2(x, y);
            Plasmodium.mouseClicked = true;
            state.Update(At(seconds));
            Plasmodium.mouseClicked = false;
        }
    }
}
