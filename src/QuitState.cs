using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    /// <summary>
    /// Once swapped in, the game's Update exits on the following frame.
    /// </summary>
    public class QuitState : GameState
    {
        //This state kills the program on the next evaluation...  because errors are so overrated
        public QuitState() { }

        public override void Update(GameTime gameTime) {

            //I forgot a boolean...
            Plasmodium.keyEscapePressed = true;

        }
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch) {}
    }
}
