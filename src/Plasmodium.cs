using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Plasmodium
{
    /// <summary>
    /// Game root; static fields here are shared input, assets and transition state read by every
    /// screen.
    /// </summary>
    public class Plasmodium : Microsoft.Xna.Framework.Game
    {

        //Pretty much uncontested
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        //Main measures of randomness
        public static Random rando = new Random();
        
        //These are basic global controls, available to everyone
        public static KeyboardState keyboardState;
        public static bool keyEscapePressed = false;
        public static bool keySpacePressed = false;
        public static MouseState mouseState;
        public static bool mouseClicked = false;
        public static Vector2 mousePosition = new Vector2();
        /// <summary>
        /// Starts true so the opening fade blocks clicks until it has run.
        /// </summary>
        public static bool stateChanging = true;

        //"gameState" current, "newState" new, and "changing gamestate" bool
        public static GameState newState = new TitleState();

        //Transition stuff
        public static Color stateTransitionColor = Color.White;
        public static float stateTransitionAlpha = 0;
        public static int transitionUp = 1, transitionDown = 50, transitionHold = 10;
        /// <summary>
        /// Countdowns start at 0 up, 10 hold, 50 down, so the game opens by fading in from full
        /// white.
        /// </summary>
        public static int transitionCountdownUp = 0, transitionCountdownDown = 50, transitionCountdownHold = 10;

        /// <summary>
        /// The title state is created twice; newState replaces this one once the first hold ends.
        /// </summary>
        public static GameState gameState = new TitleState();


        //Eww, horrid graphics graphics graphics
        public static Texture2D tTestPlayingBackground, tTestMap, tTestButtonNormal, tTestButtonMouseover, tTestButtonPressed, tPixel, tSettlementCity, tSettlementTown, tSettlementVillage, tTestParticle, tPopUpNormal, tTestButtonToggled, tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled, tSelectionCircle, tNewsTicker, tHighlight, tTitleScreen, tVictoryScreen, tDefeatScreen;

        //Sounds, only one atm
        public static SoundEffect sTestBeep;

        //Fonts, several to decide font style
        public static SpriteFont fTestFont, fDebugFont, fTickerFont, fMenuButtonTitle, fMenuButtonHeader, fMenuButtonBody, fCostDisplay;

        public Plasmodium()
        {
            
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            //These settings remain set for the entire game, so I just stick them in here!
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = false;
            // Applied in the constructor so the 1280x720 window exists before content loads.
            graphics.ApplyChanges();

            IsMouseVisible = true;


        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            
            //Initialize the spritebatch thingy
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //All the textures
            tTestPlayingBackground = Content.Load<Texture2D>("TestPlayingBackground");
            tTestMap = Content.Load<Texture2D>("TestMap");
            tTestButtonNormal = Content.Load<Texture2D>("TestButtonNormal");
            tTestButtonMouseover = Content.Load<Texture2D>("TestButtonMouseover");
            tTestButtonPressed = Content.Load<Texture2D>("TestButtonPressed");
            tPixel = Content.Load<Texture2D>("pixel");
            tSettlementCity = Content.Load<Texture2D>("City");
            tSettlementTown = Content.Load<Texture2D>("Town");
            tSettlementVillage = Content.Load<Texture2D>("Village");
            tTestParticle = Content.Load<Texture2D>("TestParticle");
            tTestButtonToggled = Content.Load<Texture2D>("TestButtonToggled");
            tRectButtonNormal = Content.Load<Texture2D>("RectButtonNormal");
            tRectButtonMouseover = Content.Load<Texture2D>("RectButtonMouseover");
            tRectButtonPressed = Content.Load<Texture2D>("RectButtonPressed");
            tRectButtonToggled = Content.Load<Texture2D>("RectButtonToggled");
            tPopUpNormal = Content.Load<Texture2D>("PopUp");
            tSelectionCircle = Content.Load<Texture2D>("SelectionCircle");
            tNewsTicker = Content.Load<Texture2D>("newsTicker");
            tHighlight = Content.Load<Texture2D>("highlight");
            tTitleScreen = Content.Load<Texture2D>("TitleScreen");
            tVictoryScreen = Content.Load<Texture2D>("VictoryScreen");
            tDefeatScreen = Content.Load<Texture2D>("DefeatScreen");

            //Test sounds
            sTestBeep = Content.Load<SoundEffect>("TestBeep");

            //Fonts
            fTestFont = Content.Load<SpriteFont>("TestFont");
            fDebugFont = Content.Load<SpriteFont>("DebugFont");
            fTickerFont = Content.Load<SpriteFont>("TickerFont");
            fMenuButtonTitle = Content.Load<SpriteFont>("MenuButtonTitle");
            fMenuButtonHeader = Content.Load<SpriteFont>("MenuButtonHeader");
            fMenuButtonBody = Content.Load<SpriteFont>("MenuButtonBody");
            fCostDisplay = Content.Load<SpriteFont>("CostDisplay");
            
        }

        protected override void UnloadContent()
        {
            //No unload controller

        }
        
        //Updates button input and does the state simulation things + input.draw things
        protected override void Update(GameTime gameTime) {

            //Update buttonpressed stuff
            UpdateInput();

            //If it is the Quitstate, exit
            if (gameState is QuitState) { Exit(); }

            //Only change gamestate when you can see it happen (when the transition is elapsed)
            if (transitionCountdownHold <= 0) { gameState = newState; }

            //Do all the transitioniness things
            if (transitionCountdownUp > 0) {

                // Fade-in from 0 to nearly 1, e.g. up 30 gives alpha 0 then 1/30 and so on.
                stateTransitionAlpha = 1 - ((float)transitionCountdownUp / transitionUp);
                transitionCountdownUp -= 1;

            } else if (transitionCountdownHold > 0) {

                stateTransitionAlpha = 1;
                transitionCountdownHold -= 1;

            } else if (transitionCountdownDown > 0) {

                stateTransitionAlpha = (float)transitionCountdownDown / transitionDown;
                transitionCountdownDown -= 1;

            } else {

                stateTransitionAlpha = 0;
                // Input may start a new transition only after all three phases finish.
                stateChanging = false;

            }
            //Update the gameState
            gameState.Update(gameTime);

            //Internal simulation call
            base.Update(gameTime);
        }


        //Does general input, things from the engine people use every frame
        private void UpdateInput()
        {

            //Obtain both new mouse and keyboard states
            KeyboardState keyboardStateTemp = Keyboard.GetState();
            MouseState mouseStateTemp = Mouse.GetState();

            //Detect if the left mouse button was clicked
            mouseClicked = (mouseStateTemp.LeftButton == ButtonState.Released && mouseState.LeftButton == ButtonState.Pressed);

            //Take care of the keyboard stuff
            keyEscapePressed = (keyboardStateTemp.IsKeyDown(Keys.Escape) && keyboardState.IsKeyUp(Keys.Escape));
            keySpacePressed = (keyboardStateTemp.IsKeyDown(Keys.Space) && keyboardState.IsKeyUp(Keys.Space));

            //Replaces those states with the old states
            keyboardState = keyboardStateTemp;
            mouseState = mouseStateTemp;

            //Just update the mouse position
            mousePosition.X = mouseState.X;
            mousePosition.Y = mouseState.Y;


        }

        //A method to make the game state transition
        public static void changeState(GameState myState, Color myColor, int up, int hold, int down) {

            // Hold is at least 1 so the state swap, which happens only when hold reaches 0, still
            // fires.
            if (hold < 1) { hold = 1; }
            newState = myState;
            stateTransitionColor = myColor;
            stateTransitionAlpha = 0f;
            transitionCountdownUp = up;
            transitionCountdownHold = hold;
            transitionCountdownDown = down;
            transitionUp = up;
            transitionHold = hold;
            transitionDown = down;
            stateChanging = true;

        }

        //All drawing
        protected override void Draw(GameTime gameTime) {

            GraphicsDevice.Clear(Color.White);

            //First fix SpriteBatch stuff
            spriteBatch.Begin();

            //Draw the gamestate
            gameState.Draw(gameTime, spriteBatch);
            // Full-screen overlay tinted by the transition colour; alpha 0 makes it invisible.
            spriteBatch.Draw(tPixel, new Rectangle(0, 0, 1280, 720), stateTransitionColor * stateTransitionAlpha);
            //Finally, do all the sprite batch stuff
            spriteBatch.End();

            //Internal drawing
            base.Draw(gameTime);

        }

    }
}
