/*
 * Builds a round button whose position is its center and whose size holds the diameter, so the
 * mouse-over test measures the cursor's distance from that center.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    public class CircleButton : Button {

        public CircleButton(int id, Vector2 positionCenter, float radius, Texture2D normal, Texture2D mouseover, Texture2D pressed, Texture2D toggled)
        {

            this.id = id;
            position = positionCenter;
            size = new Vector2(radius * 2, radius * 2);
            normalTexture = normal;
            mouseoverTexture = mouseover;
            toggledTexture = toggled;
            pressedTexture = pressed;
            
            isVisible = true;

        }

        /// <summary>
        /// Strict less-than: a cursor exactly on the rim counts as outside the button.
        /// </summary>
        public override bool MousedOver() { return (Vector2.Distance(Plasmodium.mousePosition, position) < size.X / 2); }

    }
}
