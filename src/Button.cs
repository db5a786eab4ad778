/*
 * Defines clickable on-screen buttons that read the static mouse fields on Plasmodium
 * (mousePosition, mouseState, mouseClicked). Each subclass supplies the hit test in MousedOver.
 * Clicked and GetDisplayTexture build on that test to report clicks and to pick one of four
 * textures. Clicking sets a toggled flag that stays set until a caller clears it through Toggled.
 * MenuButton adds title, header and body text, and PopUp reuses its title for all three.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion
namespace Plasmodium
{
    public abstract class Button
    {
        protected Texture2D normalTexture, mouseoverTexture, pressedTexture, toggledTexture;
        protected int id;
        protected bool isVisible;
        protected bool toggled;
        protected Vector2 position, size;

        public abstract bool MousedOver();

        /// <summary>
        /// Returns true only when the button is visible, the cursor is over it and mouseClicked is
        /// set. It also latches toggled in that case and never clears it.
        /// </summary>
        public bool Clicked()
        {
            if (MousedOver() && Plasmodium.mouseClicked && isVisible)
                toggled = true;
            return (MousedOver() && Plasmodium.mouseClicked && isVisible);
        }
        /// <summary>
        /// Half the size, so the position marks the button's centre; a 100 by 40 button gives (50,
        /// 20).
        /// </summary>
        public virtual Vector2 Origin
        {
            get { return size / 2; }
        }
        /// <summary>
        /// The toggled texture wins unless the left button is held over the button. Otherwise the
        /// texture is pressed while held over it, mouseover while hovering, and normal in all other
        /// cases.
        /// </summary>
        public Texture2D GetDisplayTexture()
        {
            if (toggled && (!(Plasmodium.mouseState.LeftButton == ButtonState.Pressed) || !MousedOver()))
                return toggledTexture;
            if (MousedOver())
            {
                if (Plasmodium.mouseState.LeftButton == ButtonState.Pressed)
                    return pressedTexture;
                else
                    return mouseoverTexture;
            }
            else
                return normalTexture;
        }
        public int Id
        {
            get { return id; }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
        public bool Toggled
        {
            get { return toggled; }
            set { toggled = value; }
        }
        public Vector2 Position
        {
            get { return position; }
        }
        public Vector2 Size
        {
            get { return size; }
        }
    }
    public class RectangleButton : Button
    {
        public RectangleButton() : base() { }
        public RectangleButton(int id, Vector2 center, float width, float height, Texture2D normal, Texture2D mouseover, Texture2D pressed, Texture2D toggled)
        {
            this.id = id;
            this.position = center;
            this.size = new Vector2(width, height);
            normalTexture = normal;
            mouseoverTexture = mouseover;
            pressedTexture = pressed;
            toggledTexture = toggled;
            isVisible = true;
        }

        /// <summary>
        /// Uses strict comparisons, so the edges do not count as hits. With centre (200, 100) and
        /// size 100 by 40, X must lie in (150, 250) and Y in (80, 120).
        /// </summary>
        public override bool MousedOver()
        {
            return (Plasmodium.mousePosition.X > position.X - size.X / 2 && Plasmodium.mousePosition.X < position.X + size.X / 2 &&
                                 Plasmodium.mousePosition.Y > position.Y - size.Y / 2 && Plasmodium.mousePosition.Y < position.Y + size.Y / 2);

        }
    }
    public class MenuButton : RectangleButton
    {
        String title, header, body;
        public MenuButton(String title, int id, Vector2 center, float width, float height, Texture2D normal, Texture2D mouseover, Texture2D pressed, Texture2D toggled, String body, String header)
            : base(id, center, width, height, normal, mouseover, pressed, toggled)
        {
            this.title = title;
            this.body = body;
            this.header = header;
        }
        public string Header
        {
            get { return header; }
            set { header = value; }
        }
        public string Body
        {
            get { return body; }
        }
        public string Title
        {
            get { return title; }
        }
    }
    class PopUp : MenuButton
    {
        /// <summary>
        /// Passes the title as both body and header.
        /// </summary>
        public PopUp(String title, int id, Vector2 center, float width, float height, Texture2D normal, Texture2D mouseover, Texture2D pressed, Texture2D toggled) : base(title, id, center, width, height, normal, mouseover, pressed, toggled, title, title) { }
        public override Vector2 Origin
        {
            // Puts the origin four fifths of the way down, so a 100 by 50 popup gives (50, 40).
            // MousedOver still tests a box centred on position.
            get { return new Vector2(size.X / 2, size.Y * 4 / 5); }
        }
        public override bool MousedOver()
        {
            return (Plasmodium.mousePosition.X > position.X - size.X / 2 && Plasmodium.mousePosition.X < position.X + size.X / 2 &&
                                 Plasmodium.mousePosition.Y > position.Y - size.Y / 2 && Plasmodium.mousePosition.Y < position.Y + size.Y / 2);
        }
    }
}
