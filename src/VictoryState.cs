/*
 * Shows the victory screen until a click arrives outside a running transition, then fades to white
 * over 60 frames into the quit state, on which the main loop exits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    public class VictoryState : GameState
    {

        public VictoryState()
        {
        }

        /// <summary>
        /// Checking stateChanging keeps later clicks from restarting the fade.
        /// </summary>
        public override void Update(GameTime gameTime) {

            //Quit on click
            if (Plasmodium.mouseClicked && !Plasmodium.stateChanging) { Plasmodium.changeState(new QuitState(), Color.White, 60, 1, 1); }

        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch) {

            //Draw the background
            spriteBatch.Draw(Plasmodium.tVictoryScreen, Vector2.Zero, Color.White);

        }

    }
}
