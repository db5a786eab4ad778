using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Plasmodium
{
    /// <summary>
    /// One timed countermeasure; its modifiers are summed into a settlement by updateEffectStats.
    /// </summary>
    public class SettlementEffect
    {

        //The ID of the effect
        public string ID;

        //When the effect will end, in seconds
        public double KillTime;

        //All the effects this has on the settlement
        public double MaxInfectionRateModifier;
        public double InfectionResistance;
        public double CureRate;
        public double CureMultiplier;
        public double DeathPrevention;

        //How much it costs
        public int PriceDollars;
        /// <summary>
        /// Price fields are copied along but not used by Settlement itself.
        /// </summary>
        public int PriceConfidence;
        
        //How long it lasts
        public double maxTime;


        //Constructor - sets time of death to now + duration, then sets all the stats
        public SettlementEffect(string id, double duration, double maxInfectionRateModifier, double infectionResistance, double cureRate, double cureMultiplier, double deathPrevention, int priceDollars, int priceConfidence, GameTime gameTime) {

            maxTime = duration;
            ID = id;
            // KillTime is absolute game time in seconds, e.g. started at 100 s with duration 30
            // gives 130.
            KillTime = (gameTime.TotalGameTime.TotalSeconds + duration);
            MaxInfectionRateModifier = maxInfectionRateModifier;
            InfectionResistance = infectionResistance;
            CureRate = cureRate;
            CureMultiplier = cureMultiplier;
            DeathPrevention = deathPrevention;
            PriceConfidence = priceConfidence;
            PriceDollars = priceDollars;

        }



    }
}
