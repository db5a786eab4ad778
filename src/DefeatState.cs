/*
 * Shows the defeat screen until a click arrives outside a running transition, then starts a
 * 60-frame white fade whose target, the quit state, makes the main loop exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    public class DefeatState : GameState
    {

        public DefeatState() { }

        /// <summary>
        /// Checking stateChanging stops repeated clicks from restarting the fade.
        /// </summary>
        public override void Update(GameTime gameTime) {

            //Return to either QUIT
            if (Plasmodium.mouseClicked && !Plasmodium.stateChanging) { Plasmodium.changeState(new QuitState(), Color.White, 60, 1, 1); }

        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch) {

            //Draw the background
            spriteBatch.Draw(Plasmodium.tDefeatScreen, Vector2.Zero, Color.White);

        }

    }
}
