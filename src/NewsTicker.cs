/*
 * Scrolls headlines leftward in a ticker: each draw call moves two back-to-back strings 3 pixels,
 * and once the first has left the band the second replaces it and the next comes from the
 * breaking-news queue, else from the cycling classic list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Plasmodium
{
    public class NewsTicker
    {
        
        string displayedString;
        string displayedString2;

        public Queue<string> newTexts = new Queue<string>();
        Queue<string> classicTexts = new Queue<string>();

        Texture2D display;
        long displayStringLength;
        /// <summary>
        /// Scroll offset in pixels; starting at 600 puts the first headline 280 pixels right of
        /// newsPos.X.
        /// </summary>
        long counter = 600;
    
        public NewsTicker(Texture2D display)
        {
            
            this.display = display;
            classicTexts.Enqueue("Citizens demand more active response to recent malaria epidemic  ***  ");
            classicTexts.Enqueue("Malaria continues to ravage countryside - officials promise aid  ***  ");
            classicTexts.Enqueue("Death toll due to malaria continues to rise despite recent efforts  ***  ");
            
            displayedString = "New government office created exlusively to manage spread of malaria  ***  ";
            displayedString2 = "Citizens welcome new measures against epidemic, but demand further action  ***  ";

            displayStringLength = (long)Plasmodium.fTickerFont.MeasureString(displayedString).X;
        }

        public void addNews(string text)
        {
            // It appears only at a later swap, after the string already waiting behind the current
            // one.
            newTexts.Enqueue("***BREAKING NEWS****  " + text);

        }

        public void draw(SpriteBatch spriteBatch, Vector2 newsPos) {
            
            spriteBatch.Draw(display, newsPos, Color.White);
            counter+=3;

            // True once the first string's right end, at 880 - counter + width, is left of
            // newsPos.X; width 500 swaps when counter passes 1380.
            if ((long)Plasmodium.fTickerFont.MeasureString(displayedString).X - counter + 880 < 0)
            {
                // Subtracting the old width keeps the promoted string where it was drawn, so the
                // text does not jump.
                counter -= (long)Plasmodium.fTickerFont.MeasureString(displayedString).X;
                
                displayedString = displayedString2;
                // Classic headlines are dequeued and re-enqueued, so they repeat in order.
                if (newTexts.Count != 0) { displayedString2 = newTexts.Dequeue(); }
                else { displayedString2 = classicTexts.Dequeue(); classicTexts.Enqueue(displayedString2); }
                // Only two strings are drawn, so one narrower than 880 pixels is reported.
                if (Plasmodium.fTickerFont.MeasureString(displayedString2).X < 880)
                {
                    Console.WriteLine("error: too small a news string: \"" + displayedString2 + "\" is only length " + (Plasmodium.fTickerFont.MeasureString(displayedString2).X));
                    
                }
            }

            Vector2 pos1 = new Vector2(newsPos.X + 880 - counter, newsPos.Y + 20);
            spriteBatch.DrawString(Plasmodium.fTickerFont, displayedString, pos1, Color.White);
            long length1 = (long)Plasmodium.fTickerFont.MeasureString(displayedString).X;
            Vector2 pos2 = new Vector2(newsPos.X + 880 - counter + length1, newsPos.Y + 20);
            spriteBatch.DrawString(Plasmodium.fTickerFont, displayedString2, pos2, Color.White);

        }

        public Texture2D DisplayTexture { get { return display; } }

    }
}
