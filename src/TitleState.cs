/*
 * Shows the title screen; a click while no transition runs starts a white fade into a new
 * PlayingState: 30 frames up, 20 held, 60 down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    public class TitleState : GameState
    {

        public TitleState() { }

        public override void Update(GameTime gameTime)
        {
            if (Plasmodium.mouseClicked && !Plasmodium.stateChanging) { Plasmodium.changeState(new PlayingState(), Color.White, 30, 20, 60); }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Plasmodium.tTitleScreen, Vector2.Zero, Color.White);
        }

    }
}
