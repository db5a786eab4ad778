using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;


namespace Plasmodium
{
    public enum SettlementType { City, Town, Village };
    
    /// <summary>
    /// One population centre; counts change only through UpdateInternalVars and the PercentInfected
    /// setter.
    /// </summary>
    public class Settlement
    {

        //All the base values for things are very far down, as they are global constants
        //Take them all into account while balancing

        //Keeps track of which day to do the next update and how much time has passed since the last one
        public int nextUpdate = 0;
        public int updateCounter = 0;

        //Basic settlement characteristics
        private SettlementType type;
        private Vector2 position;

        //How large a disc to draw as a display
        public float displayRadius = 10f;

        //Keeps track of all the populations - deceased + living + infectedLiving should = total population
        private int alivePopulation;
        private int deceasedPopulation;
        private int infectedPopulation;

        //Maximum target population
        public int maxPopulation = 250;

        //Resistance to malaria drugs
        private double drugResistance;

        //An overall check on how quickly Plasmodium can spread
        private const double spreadRate = 0.0018;

        //The rate at which the disease spreads within this settlement
        private double infectionRate;
        protected double deathPrevention;
        protected double cureRate;
        protected double cureMultiplier;
        protected double infectionResistance;

        //How far the disease can spread from this settlement towards its "neighbors"
        private List<Settlement> neighbors = new List<Settlement>();
        /// <summary>
        /// Spread weight falls linearly with distance; a neighbour beyond this radius gets a
        /// negative term and loses infection rate.
        /// </summary>
        private double infectionRadius = 120;

        //The maximum and start infection rate, should be below 100%
        private double maxInfectionRateBase = 0.14;

        //What can be used for speed up or down of malaria
        //Usually set with maxInfectionRate, which gives maxInfectionRateModifier
        //    the proper value : maxInfectionRate = maxInfectionRateBase*(1-maxInfectionRateModifier)
        private double maxInfectionRateModifier = 1;

        //How likely is a random outbreak?
        private double outbreakChance = .00001;

        //the constants that will affect how fast things go
        private const double infectionResistanceBase = .01;
        private const double speed = .2;
        private const double cureRateBase = 0.014;
        private const double deathRateBase = .002;
        private const double cureMultiplierBase = 1;

        //The win thresholds: total prevalence and number of cases to get below
        public const double thresholdIR_W = .5;
        public const int thresholdIP_W = 2000;





        //Keeps track of all outbreaks and stuff
        private const double minOutbreakInterval = 30;
        private const double maxOutbreakInterval = 10000;
        private int outbreakTicker = 0;
        private int nextOutbreak = 0;

        public List<SettlementEffect> effects = new List<SettlementEffect>();

        //Setup start values and such
        public Settlement(Vector2 pos, SettlementType t, int startingPopulation, double infectionRateIn) {

            position = pos;
            type = t;
            alivePopulation = startingPopulation;
            deceasedPopulation = 0;
            // The passed rate is scaled by speed, e.g. 0.5 becomes 0.1.
            infectionRate = infectionRateIn*speed;
            
            //display wise, just make cities big
            if (t == SettlementType.Town) {
                displayRadius = 20;
                maxPopulation = 1000;
            } else if (t == SettlementType.City) {
                displayRadius = 30;
                maxPopulation = 2500;
            }

            updateEffectStats();


        }
        
        //Combing over every effect to calculate internal measures every loop would be too intensive
        //Instead, let us have an update function, called when the effect list is changed
        public void updateEffectStats()
        {
            // Totals are rebuilt from zero, so removing an effect needs no undo of its old values.
            maxInfectionRateModifier = 0;
            cureRate = 0;
            cureMultiplier = 0;
            infectionResistance = 0;
            deathPrevention = 0;


            foreach (SettlementEffect effect in effects) {

                deathPrevention += effect.DeathPrevention;
                maxInfectionRateModifier += effect.MaxInfectionRateModifier;
                cureRate += effect.CureRate;
                cureMultiplier += effect.CureMultiplier;
                infectionResistance += effect.InfectionResistance;

            }

            
            //Clamp the combined values
            if (maxInfectionRateModifier > 1) { maxInfectionRateModifier = 1; }
            // Caps the product at 1 / cureRateBase (about 71.43); the cap drops cureMultiplier to
            // 1 / (cureRateBase * cureRate), e.g. cureRate 2 gives about 35.7.
            if (cureRate * cureMultiplier > 1 / cureRateBase) { cureMultiplier = 1 / (cureRateBase * cureRate); }
            if (infectionResistance > 1) { infectionResistance = 1; }
            if (deathPrevention > 1) { deathPrevention = 1; }


        }

        //Implement an effect---simply add it to the list, double checking non-existance
        public void implementEffect(SettlementEffect effect, GameTime gameTime) {

            // Re-buying an effect with the same ID only renews its timer; modifiers never stack
            // for one ID.
            bool alreadyExists = false;
            foreach (SettlementEffect temp in this.effects) {
                if (temp.ID.Equals(effect.ID)) {

                    //Reset the time to death
                    alreadyExists = true;
                    temp.KillTime = gameTime.TotalGameTime.TotalSeconds + temp.maxTime;
                    
                    break;

                }
            }

            //Otherwise add the effect
            if (!alreadyExists) {
                // A fresh copy is stored so the timer starts from now and the template passed in
                // is not shared.
                effects.Add(new SettlementEffect(effect.ID, effect.maxTime, effect.MaxInfectionRateModifier, effect.InfectionResistance, effect.CureRate, effect.CureMultiplier, effect.DeathPrevention, effect.PriceDollars, effect.PriceConfidence, gameTime));
            }

            //After add, update
            updateEffectStats();

        }


        //Kills effects after a certain amount of time so you don't forget to remove it.
        public void CheckEffects(GameTime gameTime) {

            double currentTime = gameTime.TotalGameTime.TotalSeconds;

            for (int i = 0; i < effects.Count; i++) {

                SettlementEffect s = effects[i];
                
                if (s.KillTime <= currentTime) {
                    
                    //This assures we don't skip the next effect
                    effects.Remove(s);
                    // Steps back after a removal so the element shifted into slot i is still
                    // checked.
                    i--;

                    //Once it's removed, update internal values
                    updateEffectStats();

                }


            }

        }

        //Makes outbreaks happen
        private void tryOutbreak() {
            
            //Resets and picks a new time to wait
            if (nextOutbreak == 0) {
                // A nextOutbreak of 0 means unscheduled; the wait is 30 to 10000 update calls.
                nextOutbreak = (int)(minOutbreakInterval + Plasmodium.rando.NextDouble() * (maxOutbreakInterval-minOutbreakInterval));
                outbreakTicker = 0;

            //Do the outbreak
            } else if (outbreakTicker > nextOutbreak) {

                // An outbreak moves the rate halfway to the current cap and never lowers it.
                if (infectionRate < maxInfectionRate) { infectionRate = (infectionRate + maxInfectionRate) / 2; }
                nextOutbreak = (int)(minOutbreakInterval + Plasmodium.rando.NextDouble() * (maxOutbreakInterval - minOutbreakInterval));
                outbreakTicker = 0;

                //Just put in a default if there are no outbreak news items
                if (PlayingState.newsTicker.newTexts.Count <= 0) {
                    PlayingState.newsTicker.addNews("Heavy rainfall expected - Malaria outbreak imminent  ***  ");
                }

            }

            outbreakTicker += 1;

        }
        
        
        //Updates the internal things that don't affect its neighbors
        public void UpdateInternalVars() {

            //Try to start an outbreak, this looks over all as well
            tryOutbreak();

            //Limit the infection rate to a certain value
            //Also adds in a modded limiting constant that allows outbreaks
            if (this.InfectionRate > this.maxInfectionRate) { this.infectionRate = .6 * infectionRate + .4 * maxInfectionRate; }
           

            //Calculate coalesced rates, using temporary variables
            double newCureRate = (infectedPopulation * cureRateBase * (1 + (cureRate * (1 + cureMultiplier))) * (Plasmodium.rando.NextDouble() + Plasmodium.rando.NextDouble()) / 2);
            // Averaging two uniform draws gives a triangular factor from 0 to 1 centred on 0.5.
            double newInfectionRate = ((alivePopulation - infectedPopulation) * infectionRate * (1 - infectionResistance) * (Plasmodium.rando.NextDouble() + Plasmodium.rando.NextDouble()) / 2);

            //Change it to whole numbers
            int newCured = (int)newCureRate;
            int newInfected = (int)newInfectionRate;

            //Do the random bit on it
            if (Plasmodium.rando.NextDouble() < newCureRate - newCured) { newCured++; }
            if (Plasmodium.rando.NextDouble() < newInfectionRate - newInfected) { newInfected++; }

            //Only update internal values now
            infectedPopulation -= newCured;
            // Cures are applied before deaths, so deaths are drawn from the already cured-down
            // count.
            if (infectedPopulation <= 0) { infectedPopulation = 0; }

            //Death rate grows with number of infected people
            // Each cure factor stops at 0, so strong cures end deaths instead of reversing them.
            double newDeathRate = (infectedPopulation * deathRateBase * (1-deathPrevention) * Math.Max(0, 1-cureRate) * Math.Max(0, 1-cureMultiplier) * Plasmodium.rando.NextDouble());
            int newDeaths = (int)newDeathRate;
            // The global death tally is updated alongside the local one, including the random
            // extra death.
            PlayingState.totalDead += newDeaths;
            if (Plasmodium.rando.NextDouble() < newDeathRate - newDeaths) { newDeaths++; PlayingState.totalDead++; }

            //Move people around
            alivePopulation -= newDeaths;
            infectedPopulation -= newDeaths;
            deceasedPopulation += newDeaths;
            infectedPopulation += newInfected;

            //Check that there are not more infected people than normal people
            if (infectedPopulation > alivePopulation) { infectedPopulation = alivePopulation; }

        }


        //This updates the disease radius in its neighboring settlements, and infects them if they are close
        public void UpdateDiseaseSpread() {

            double dist, temp;

            //Look at all neighbors
            foreach (Settlement neighbor in neighbors) {


                //Calculate the distance to the neighbor
                dist = Vector2.Distance(this.position, neighbor.position);

                //We need to be within range
                temp = infectionRate * spreadRate;

                //Set their infection rate according to spread of disease equation
                if (neighbor.infectionRate > infectionRate) { temp *= speed; }
                // At distance 0 the factor is 1.0, at the full 120 radius it is 0.3.
                neighbor.infectionRate += temp * (.3 + .7 * (1 - dist / infectionRadius));


            }

        }





        //Some basic properties

        public SettlementType Type { get { return type; } }
        public Vector2 Position { get { return position; } }
        public int Population { get { return alivePopulation; } }
        public int DeceasedPopulation { get { return deceasedPopulation; } }
        public int InfectedPopulation { get { return infectedPopulation; } }
        public double DrugResistance { get { return drugResistance; } }
        public double InfectionRadius { get { return infectionRadius; } }
        public double InfectionRate { get { return infectionRate; } }

        public List<Settlement> Neighbors { get { return neighbors; } }

        //Numerical conversions from percent infected
        public double PercentInfected {
            
            get {

                // Avoids division by zero once everyone has died.
                if (alivePopulation < 1) { return 0; }
                return (double)infectedPopulation / alivePopulation;

            }

            set {

                infectedPopulation = (int)(value * alivePopulation);

            }
        }

        //These are alternate vars, so that it can be messed with easier
        public double maxInfectionRate {

            get { return maxInfectionRateBase * (1-maxInfectionRateModifier); }
            set { maxInfectionRateModifier = 1 - (value / maxInfectionRateBase); }

        }


    }
}
