using Microsoft.Xna.Framework;
using System;

namespace Plasmodium
{
    //This is a stock simple particle, as there are only two used, this way I keep track of them individually

    public class DiseaseParticle
    {

        //My position, scale, and lifetimes
        private Vector2 position;
        private float scale;
        private float baseScale;
        private float alpha = 1;
        
        private int lifeCycle = 0;
        private double myLifetime = 0;

        //So that I bounce at different places
        private double myOffset = 0;



        //Sets the position and the base scale
        public DiseaseParticle(Vector2 pos, float baseScale) {
            
            position = pos;
            this.baseScale = baseScale;

        }


        //Goes through the lifecycle each time update is called
        public void Update(GameTime gameTime) {

            //The cycle is: lifecyle=0-1: grow, lifecycle=1-2: shrink, lifecycle=2-3: float, lifecycle=3-4: grow, lifecycle=4-5: fade
            if (lifeCycle <= 0) {
                
                // Grow and fade-in steps scale with baseScale, so larger particles finish in the
                // same number of updates.
                alpha += baseScale/10f;
                if (alpha > 1) { alpha = 1; }
                scale += baseScale/10f;
                if (scale >= (baseScale * 1.2)) {
                    lifeCycle += 1;
                    // The time of reaching the peak becomes the phase offset, so particles started
                    // at different times wobble out of step.
                    myOffset = gameTime.TotalGameTime.TotalSeconds;
                }
                return;

            } else if (lifeCycle <= 1) {

                scale -= baseScale/10f;
                if (scale <= baseScale) { lifeCycle += 1; }
                return;

            } else if (lifeCycle <= 2) {

                // Added sine steps make the scale drift rather than oscillate exactly around
                // baseScale.
                scale += (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10 + myOffset) * .01f;
                myLifetime += gameTime.ElapsedGameTime.TotalSeconds;
                // The floating phase lasts about six seconds of game time.
                if (myLifetime > 6) { lifeCycle += 1; }
                return;

            } else if (lifeCycle <= 3) {

                scale += baseScale/10f;
                if (scale >= (baseScale * 1.2f)) { lifeCycle += 1; }
                return;

            } else {
                // The last phase never ends; alpha keeps falling below zero.
                scale -= baseScale/10f;
                if (scale < 0) { scale = 0; }
                alpha -= baseScale / 20f;
            }

        }

        //Some basic properties
        public Vector2 Position { get { return position; } }
        public float Alpha { get { return alpha; } }
        public float Scale { get { return scale; } }


    }
}
