/*
 * Runs the gameplay screen of a malaria-control game. Each Update recomputes the country-wide
 * infection totals, checks the win condition and Escape, fades the white and red flash overlays,
 * adds funds at random intervals, advances every settlement and its disease particles, and then
 * handles menu clicks and map clicks. The three circle buttons choose which of three menu lists is
 * shown and clickable. Menu buttons 4 to 9 only pick a SettlementEffect; a later click on the map
 * applies it to every settlement within playerActionRadius of the cursor. Buttons 10 to 12 spend
 * funds at once, and Draw renders the map, settlements, bars, menus and overlays from this same
 * mostly static state.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using static Plasmodium.Plasmodium;
#endregion

namespace Plasmodium
{
    /// <summary>
    /// This is the main game state for actual gameplay.
    /// </summary>
    public class PlayingState : GameState
    {
        /// <summary>
        /// The news ticker.
        /// </summary>
        public static NewsTicker newsTicker = new NewsTicker(tNewsTicker);

        /// <summary>
        /// The list of settlements in the game.
        /// </summary>
        public static List<Settlement> settlements = new List<Settlement>();

        /// <summary>
        /// The radius around the cursor in which the player's actions take effect.
        /// </summary>
        public static float playerActionRadius = 50;

        /// <summary>
        /// The initial popularity rating of the user's party in this level.
        /// </summary>
        public static int baseConfidence = 100;
        /// <summary>
        /// Player funds, which can be used towards treatment programs.
        /// </summary>
        public static int playerFunds = 300;
        /// <summary>
        /// Time until new funds come in.
        /// </summary>
        public static int framesToNextFunding = 120;
        /// <summary>
        /// The popularity rating of the user's party in this level.
        /// </summary>
        public static int confidence = 0;
        /// <summary>
        /// Tracks how many people across the country have died, for campaign.
        /// </summary>
        public static int totalDead = 0;
        /// <summary>
        /// How many times the player has wiped out a town.
        /// </summary>
        public static int settlementsWiped = 0;
        /// <summary>
        /// Modifier tracker
        /// </summary>
        public static int confidenceModifiers = 0;
        
        /// <summary>
        /// Holds the pop-up that popThisUp builds; nothing in this class draws or updates it.
        /// </summary>
        private PopUp popUp;

        /// <summary>
        /// Index 0 holds circleButtons and indexes 1 to 3 hold the three menu lists, so
        /// allButtons[selectedMenu + 1] is the menu chosen by the circle button whose Id equals
        /// selectedMenu.
        /// </summary>
        private List<List<Button>> allButtons = new List<List<Button>>();

        /// <summary>
        /// The three tab buttons with Ids 0, 1 and 2; a click on one sets selectedMenu to its Id.
        /// </summary>
        private List<Button> circleButtons = new List<Button>();
        /// <summary>
        /// Ranges over 0 to 2, the Ids of the circle buttons; it is offset by one when indexing
        /// allButtons.
        /// </summary>
        private int selectedMenu;

        /// <summary>
        /// All buttons that have menu-related functionality; tabs as well as
        /// the ones that appear when a menu is pulled up.
        /// </summary>
        private List<Button> menuButtons1 = new List<Button>();
        /// <summary>
        /// Menu shown for selectedMenu 1, holding button Ids 7 to 9.
        /// </summary>
        private List<Button> menuButtons2 = new List<Button>();
        /// <summary>
        /// Menu shown for selectedMenu 2, holding button Ids 10 to 12; buttonAction rewrites the
        /// header of its first entry after each infrastructure purchase.
        /// </summary>
        private List<Button> menuButtons3 = new List<Button>();

        /// <summary>
        /// Fills the whole 1280x720 screen at the start of Draw, beneath the map.
        /// </summary>
        private static Color clearColor = new Color(210, 251, 255);
        /// <summary>
        /// Set to 0.5 when a purchase or action succeeds and drawn as a full-screen white tint;
        /// Update fades it back to zero.
        /// </summary>
        public static float overlayWhiteAlpha;
        /// <summary>
        /// Set to 0.5 when the player cannot afford an action and drawn as a full-screen red tint,
        /// faded by Update in the same way as the white one.
        /// </summary>
        public static float overlayRedAlpha;

        /// <summary>
        /// The three slots where each menu's buttons are placed; every menu list reuses these
        /// positions, so only one menu can be drawn at a time.
        /// </summary>
        private Vector2 menuButton1Pos = new Vector2(190, 110);
        private Vector2 menuButton2Pos = new Vector2(190, 310);
        private Vector2 menuButton3Pos = new Vector2(190, 510);
        /// <summary>
        /// Screen position at which Draw renders the news ticker.
        /// </summary>
        private Vector2 newsPos = new Vector2(400, 600);

        /// <summary>
        /// Price of the next infrastructure upgrade; each purchase raises it by 15, so it runs 70,
        /// 85, 100 and so on.
        /// </summary>
        public static int upgradeInfrastructureCost = 70;
        /// <summary>
        /// Scales the payout of Fundraising. Update raises it by 1/7200 per frame and clamps it to
        /// 0..1, and each Fundraising purchase lowers it by 0.1.
        /// </summary>
        public static double fundraisingFactor = 0.5;

        /// <summary>
        /// The effect a map click will apply, or null when none is chosen. Buttons 4 to 9 set it,
        /// and a click on any circle button clears it.
        /// </summary>
        private SettlementEffect selectedEffect;

        /// <summary>
        /// Kept within 0..1. Each settlement hit by Antimalarial Drugs lowers it by 0.02, and
        /// Improved Drugs raises it by 0.2; it scales the drug effect built in buttonAction.
        /// </summary>
        public static double globalDrugResistanceFactor = 1;

        /// <summary>
        /// Sum of every settlement's InfectionRate, rebuilt from zero at the start of each Update
        /// and compared with Settlement.thresholdIR_W.
        /// </summary>
        public static double totalInfectionRate = 0;
        /// <summary>
        /// Sum of every settlement's InfectedPopulation, rebuilt each Update and compared with
        /// Settlement.thresholdIP_W.
        /// </summary>
        public static int totalInfectedPeople = 0;

        /// <summary>
        /// Particles spawned near infected settlements by UpdateSettlements; they are removed once
        /// their Alpha drops below zero.
        /// </summary>
        private List<DiseaseParticle> particles = new List<DiseaseParticle>();

        /// <summary>
        /// Constructor for PlayingState.
        /// </summary>
        public PlayingState()
        {
            // Circle buttons are added to allButtons first, so the index arithmetic in
            // UpdateButtons and Draw depends on this order of the four Add calls.
            selectedMenu = 0;
            allButtons.Add(circleButtons);
            allButtons.Add(menuButtons1);
            allButtons.Add(menuButtons2);
            allButtons.Add(menuButtons3);
            // The Ids 0, 1 and 2 given to these buttons become selectedMenu values, so they must
            // stay equal to each menu's index in allButtons minus one.
            circleButtons.Add(new CircleButton(0, new Vector2(80, 660), 45,
                tTestButtonNormal, tTestButtonMouseover, tTestButtonPressed, 
                tTestButtonToggled));
            circleButtons.Add(new CircleButton(1, new Vector2(200, 660), 45,
                tTestButtonNormal, tTestButtonMouseover, tTestButtonPressed,
                tTestButtonToggled));
            circleButtons.Add(new CircleButton(2, new Vector2(320, 660), 45,
                tTestButtonNormal, tTestButtonMouseover, tTestButtonPressed,
                tTestButtonToggled));

            #region First Set Menu Buttons --> Mosquito Life Cycle

            String menuButton1Cost = "Cost: $250\nLong term, reduces malaria drastically";
            String menuButton1Info = "Indoor Residual Spraying (IRS) involves spraying\ninsecticides inside a group of dwellings in order" +
                "\nto kill the mosquitoes in a region. It is an\nextremely effective and long-term strategy for" +
                "\nmalaria eradication, though it is far more\nexpensive than other, more targeted strategies.";
            // Menu button Ids 4 to 12 are the cases handled by buttonAction and by the Id-based
            // getEffectColor. The cost text shown here is display only; the real prices are set in
            // buttonAction.
            menuButtons1.Add(new MenuButton("Insecticide Spraying", 4, menuButton1Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton1Info, menuButton1Cost));

            String menuButton2Cost = "Cost: $40\nMedium term, reduces malaria greatly";
            String menuButton2Info = "Insecticide Treated Nets (ITN) offer protection" +
                "\nduring the night, when mosquitoes tend to be most" +
                "\nactive. They are one of the least expensive," +
                "\nmost effective, and most widely used strategies for" +
                "\nlimiting malaria, though they must be retreated" +
                "\nabout every six months.";
            menuButtons1.Add(new MenuButton("Treated Bed Nets", 5, menuButton2Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton2Info, menuButton2Cost));

            String menuButton3Cost = "Cost: $20\nLong term, reduces malaria somewhat";
            String menuButton3Info = "Environmental Management for Vector Control" +
                "\nrequires modifying the environment of" +
                "\nmalaria-endemic regions to prevent mosquitoes" +
                "\nfrom breeding. Mosquitoes lay their larvae in" +
                "\nstanding water such as ponds and puddles;" +
                "\nremoving these can protect the population.";
            menuButtons1.Add(new MenuButton("Environmental Work", 6, menuButton3Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton3Info, menuButton3Cost));

            #endregion

            #region Second Set Menu Buttons --> Symptoms of Malaria

            String menuButton4Cost = "Cost: $60\nShort term, helps cure population";
            String menuButton4Info = "Effective antimalarial medications exist in a variety" +
                "\nof forms, though modern treatments tend to center" +
                "\naround a few fast-acting drug therapies. Overuse," +
                "\nhowever, could end up breeding new strains of" +
                "\nmalaria that are resistant to current types of" +
                "\nmedication.";
            menuButtons2.Add(new MenuButton("Antimalarial Drugs", 7, menuButton1Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton4Info, menuButton4Cost));
            
            String menuButton5Cost = "Cost: $20\nLong term, improves other treatments" ;
            String menuButton5Info = "Home Management of Malaria (HMM) is a strategy" +
                "\nthat involves educating people in self-medication." +
                "\nSince it is critical to start treatment within a day" +
                "\nof the onset of malaria symptoms, this can" +
                "\ncompound the effectiveness of other malaria" +
                "\nmanagement efforts.";
            menuButtons2.Add(new MenuButton("Education / Training", 8, menuButton2Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton5Info, menuButton5Cost));

            String menuButton6Cost = "Cost: $80\nMedium term, helps prevent infections";
            String menuButton6Info = "Malaria prophylaxis involves temporary use of" +
                "\nmedications that prevent any initial infection. Use" +
                "\nof prophylaxis during epidemics, targeted at the" +
                "\nmost vulnerable populations (such as children" +
                "\nand pregnant women) can help reduce the impact" +
                "\nof the disease.";
            menuButtons2.Add(new MenuButton("Prophylaxis", 9, menuButton3Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton6Info, menuButton6Cost));

            #endregion

            #region Third Set Menu Buttons --> Life Cycle of Parasite in Person

            // The cost is read from upgradeInfrastructureCost when the button is built. Case 10 of
            // buttonAction later rebuilds this exact text to keep the shown price in step.
            String menuButton7Cost = "Cost: $" + upgradeInfrastructureCost +
                "\nImproves deployment range";
            String menuButton7Info = "The delivery of bed nets or other malaria" +
                "\neradication materials can be a major obstacle." +
                "\nImproving health care delivery infrastructure can" +
                "\nstart to reduce the logistical difficulties of" +
                "\ndelivering medications, insecticides, and other" +
                "\nequipment.";
            menuButtons3.Add(new MenuButton("New Infrastructure", 10, menuButton1Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton7Info, menuButton7Cost));

            String menuButton8Cost = "Cost: $75\nReduces malaria's drug resistance";
            String menuButton8Info = "One of the major fears of the modern malaria" +
                "\neradication effort is that a strain of malaria will" +
                "\ndevelop with resistances to the most effective" +
                "\ndrug therapies. Newer, more varied drug" +
                "\ntherapies are therefore developed to prevent" +
                "\nsuch resistances from ever taking hold.";
            menuButtons3.Add(new MenuButton("Improved Drugs", 11, menuButton2Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton8Info, menuButton8Cost));

            String menuButton9Cost = "Cost: $50\nAttempts to gather extra funds";
            String menuButton9Info = "None of the various malaria management methods" +
                "\ncan be effective if there is no money to fund them." +
                "\nFunds for anti-malaria efforts usually come from" +
                "\ninternational organizations, national governments," +
                "\nand from private organizations supported by" +
                "\npeople like you.";
            menuButtons3.Add(new MenuButton("Fundraising", 12, menuButton3Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled,
                menuButton9Info, menuButton9Cost));

            #endregion

            // Settlements go into the static list, so they persist across PlayingState instances,
            // and each new instance appends its own set to whatever the list already holds.
            initializeTestLevel();
        }

        /// <summary>
        /// Creates a pop-up.
        /// </summary>
        public void popThisUp(string title, string text, Texture2D texture)
        {
            popUp = new PopUp("Treatment-1", 10, menuButton1Pos, 350, 190,
                tRectButtonNormal, tRectButtonMouseover, tRectButtonPressed, tRectButtonToggled);
        }

        /// <summary>
        /// Initializes the test level for functionality and debugging.
        /// </summary>
        private void initializeTestLevel()
        {
            // Settlements are created with positions in map coordinates, a type, a population and
            // a starting value between 0.0 and 0.8. The nonzero values mark which villages start
            // the game seeded.
            settlements.Add(new Settlement(new Vector2(600, 275), SettlementType.City, 2500, 0.0));
            settlements.Add(new Settlement(new Vector2(255, 410), SettlementType.City, 2500, 0.0));

            settlements.Add(new Settlement(new Vector2(270, 245), SettlementType.Town, 1000, 0.0));
            settlements.Add(new Settlement(new Vector2(370, 130), SettlementType.Town, 1000, 0.0));
            
            settlements.Add(new Settlement(new Vector2(480, 375), SettlementType.Town, 1000, 0.0));
            settlements.Add(new Settlement(new Vector2(700, 530), SettlementType.Town, 1000, 0.0));
            
            settlements.Add(new Settlement(new Vector2(240, 585), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(180, 550), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(170, 480), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(200, 360), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(230, 515), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(300, 320), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(240, 180), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(280, 110), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(400, 240), SettlementType.Village, 250, 0.8));
            settlements.Add(new Settlement(new Vector2(380, 355), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(440, 460), SettlementType.Village, 250, 0.8));
            settlements.Add(new Settlement(new Vector2(505, 465), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(480, 535), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(550, 510), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(640, 590), SettlementType.Village, 250, 0.3));
            settlements.Add(new Settlement(new Vector2(720, 445), SettlementType.Village, 250, 0.3));
            settlements.Add(new Settlement(new Vector2(610, 415), SettlementType.Village, 250, 0.8));
            settlements.Add(new Settlement(new Vector2(670, 365), SettlementType.Village, 250, 0.3));
            settlements.Add(new Settlement(new Vector2(700, 270), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(735, 200), SettlementType.Village, 250, 0.5));
            settlements.Add(new Settlement(new Vector2(610, 190), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(620, 120), SettlementType.Village, 250, 0.0));
            settlements.Add(new Settlement(new Vector2(490, 205), SettlementType.Village, 250, 0.8));
            settlements.Add(new Settlement(new Vector2(480, 130), SettlementType.Village, 250, 0.8));

            // Neighbors are linked only after every settlement exists. Each pair is tested against
            // set1's InfectionRadius alone, so a settlement with a larger radius can list one that
            // does not list it back. The Equals check keeps a settlement out of its own list.
            foreach(Settlement set1 in settlements)
            {
                foreach(Settlement set2 in settlements)
                {
                    if (Vector2.Distance(set1.Position, set2.Position) < set1.InfectionRadius && 
                        !set1.Equals(set2))
                    {
                        set1.Neighbors.Add(set2);
                    }
                }
            }
        }

        /// <summary>
        /// Update function.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        public override void Update(GameTime gameTime)
        {
            // Totals are computed before settlements update this frame, so the victory test and
            // Draw both use the state left by the previous frame.
            totalInfectionRate = 0;
            foreach (Settlement s in settlements)
            {
                totalInfectionRate += s.InfectionRate;
            }

            totalInfectedPeople = 0;
            foreach (Settlement s in settlements)
            {
                totalInfectedPeople += s.InfectedPopulation;
            }

            // The victory and Escape checks are skipped while stateChanging is set, so changeState
            // is not requested again while a transition is under way.
            if (!stateChanging)
            {
                // To win, total prevalence must be under thresholdIR_W and there must be fewer
                // cases than thresholdIP_W.
                if (totalInfectionRate < Settlement.thresholdIR_W && totalInfectedPeople < Settlement.thresholdIP_W)
                {
                    // Victory needs both totals under their thresholds at once. A low prevalence
                    // with too many cases, or the reverse, keeps play going.
                    changeState(new VictoryState(), Color.White, 60, 20, 30);
                }

                // Escape sends the player to the defeat screen, using the same transition
                // arguments as victory.
                if (keyEscapePressed)
                {
                    changeState(new DefeatState(), Color.White, 60, 20, 30);
                }
            }

            // Multiplying, then subtracting a constant, makes the fade end in finite time.
            // Starting from 0.5, alpha + 1 shrinks by 0.99 each frame from 1.5, so it passes below
            // 1 and clamps to zero after about 41 frames.
            overlayWhiteAlpha *= 0.99f;
            overlayWhiteAlpha -= 0.01f;
            if (overlayWhiteAlpha < 0)
            {
                overlayWhiteAlpha = 0;
            }

            overlayRedAlpha *= 0.99f;
            overlayRedAlpha -= 0.01f;
            if (overlayRedAlpha < 0)
            {
                overlayRedAlpha = 0;
            }

            // When the countdown runs out, funds grow by a random 6 to 10 (the floor of 0..5 plus
            // 6). The next countdown is 40 to 159 frames.
            framesToNextFunding--;
            if (framesToNextFunding <= 0)
            {
                playerFunds += (int)(rando.NextDouble() * 5) + 6;
                framesToNextFunding = (int)(rando.NextDouble() * 120) + 40;
            }

            // Recovers from 0 to 1 in 7200 frames. The clamps also catch the negative value that a
            // Fundraising purchase can leave, before the next purchase reads it.
            fundraisingFactor += 1.0/7200;
            if (fundraisingFactor > 1)
            {
                fundraisingFactor = 1;
            }
            if (fundraisingFactor < 0)
            {
                fundraisingFactor = 0;
            }

            // Settlements update before buttons, so an effect selected this frame can only be
            // applied by DoPlayerAction in the same call, after UpdateButtons has set it.
            UpdateSettlements(gameTime);
            UpdateButtons(gameTime);
            // Clicks with X at or below 400 never reach the map action, which keeps clicks on the
            // left-hand menu area from also spending funds on the map.
            if (mousePosition.X > 400 && mouseClicked)
            {
                DoPlayerAction(gameTime);
            }
        }

        /// <summary>
        /// Does the player action, if possible, by examining surrounding
        /// settlements.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        private void DoPlayerAction(GameTime gameTime)
        {
            // Nothing happens on the map until an effect is chosen. The price check runs once,
            // before any settlement is touched, and on failure only the red flash is shown.
            if (selectedEffect != null)
            {
                if (playerFunds < selectedEffect.PriceDollars)
                {
                    overlayRedAlpha = 0.5f;
                    return;
                }
                foreach (Settlement settlement in settlements)
                {
                    // Settlement positions are in map coordinates, so they are shifted by
                    // gameToScreen before being compared with the screen-space mouse position.
                    // Every settlement inside the circle receives the effect.
                    if (Vector2.Distance(gameToScreen(settlement.Position), mousePosition) < playerActionRadius)
                    {
                        settlement.implementEffect(selectedEffect, gameTime);
                        overlayWhiteAlpha = 0.5f;

                        // Headlines are queued only when the ticker queue is empty, so rapid
                        // actions do not pile up messages. The Antimalarial Drugs case is left
                        // empty here so that its headline comes from the resistance block below.
                        if (newsTicker.newTexts.Count <= 0)
                        {
                            if (selectedEffect.ID.Equals("Insecticide Spraying"))
                            {
                                newsTicker.newTexts.Enqueue("Government begins deploying Indoor Residual Spraying strategies  ***  ");
                            }
                            else if (selectedEffect.ID.Equals("Treated Bed Nets"))
                            {
                                newsTicker.newTexts.Enqueue("Insecticide Treated Nets distributed to malaria affected regions  ***  ");
                            }
                            else if (selectedEffect.ID.Equals("Environmental Work"))
                            {
                                newsTicker.newTexts.Enqueue("Government begins new Environmental Management campaign in countryside  ***  ");
                            }
                            else if (selectedEffect.ID.Equals("Antimalarial Drugs"))
                            {//we're not putting anything here cause that block of code is for the IF below
                            }
                            else if (selectedEffect.ID.Equals("Education / Training"))
                            {
                                newsTicker.newTexts.Enqueue("Health care training clinics begin to teach Home Management of Malaria  ***  ");
                            }
                            else if (selectedEffect.ID.Equals("Prophylaxis"))
                            {
                                newsTicker.newTexts.Enqueue("Targeted malaria prophylaxis drug campaign begins  ***  ");
                            }
                        }

                        // This block runs once for each settlement hit. A click that covers three
                        // settlements lowers resistance by 0.06, and from 1.0 about fifteen
                        // settlement hits bring the factor to 0.7, where the headline switches to
                        // the resistance warning.
                        if (selectedEffect.ID == "Antimalarial Drugs")
                        {
                            const string criticalResistance = "Malaria drug resistance may be reaching critically high levels  ***  ";
                            globalDrugResistanceFactor -= 0.02;
                            if (globalDrugResistanceFactor < 0)
                            {
                                globalDrugResistanceFactor = 0;
                            }
                            // With an empty queue the factor picks one of two headlines. With a
                            // non-empty queue only the critical message can be added, once the
                            // factor is under 0.5, and the Contains check keeps it from being
                            // queued twice.
                            if (newsTicker.newTexts.Count <= 0)
                            {
                                if (globalDrugResistanceFactor < 0.7)
                                    newsTicker.newTexts.Enqueue("Officials fear disease may be developing resistance to current drugs  ***  ");
                                else
                                    newsTicker.newTexts.Enqueue("Shipment of antimalarial drugs dispensed to malaria-infected regions  ***  ");
                            }
                            // The critical warning may join a queue that is not empty, but only once.
                            else if (globalDrugResistanceFactor < 0.5 && !newsTicker.newTexts.Contains(criticalResistance))
                            {
                                newsTicker.newTexts.Enqueue(criticalResistance);
                            }
                        }
                    }
                }
                // Funds are charged once per click at the effect's price, however many settlements
                // were inside the circle.
                playerFunds -= selectedEffect.PriceDollars;
            }
        }

        /// <summary>
        /// Updates the settlements appropriately.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        private void UpdateSettlements(GameTime gameTime)
        {
            // The three passes must stay separate. Every effect is checked first. Then every
            // settlement that is due spreads disease before any of them updates its internal
            // variables. Counters are reset only in the third pass, so the second and third passes
            // agree on which settlements are due.
            foreach (Settlement settlement in settlements)
            {
                settlement.CheckEffects(gameTime);
            }
            foreach (Settlement settlement in settlements)
            {
                if (settlement.updateCounter >= settlement.nextUpdate)
                {
                    settlement.UpdateDiseaseSpread();
                }
            }
            foreach (Settlement settlement in settlements)
            {
                if (settlement.updateCounter >= settlement.nextUpdate)
                {
                    settlement.UpdateInternalVars();
                    settlement.updateCounter = 0;
                    // The wait is 10 to 39. Because the counter restarts at 0 and is compared with
                    // >=, the next update comes 11 to 40 frames later.
                    settlement.nextUpdate = 10 + (int)(30 * rando.NextDouble());
                }
                else
                {
                    settlement.updateCounter += 1;
                }
            }

            foreach (Settlement settlement in settlements)
            {
                // Spawn chance per frame grows with both infection rate and population. A rate of
                // 0.05 in a settlement of 2500 gives 0.05 × 10 × 0.5 = 0.25, so a particle appears
                // on roughly one frame in four.
                if (rando.NextDouble() < settlement.InfectionRate * 10 * (settlement.Population / 5000.0))
                {
                    // x and y each lie in [-InfectionRadius, InfectionRadius). dist is
                    // displayRadius plus |x + y| / 2, so particles land outside the settlement's
                    // drawn disc and at most about one InfectionRadius beyond it.
                    float x = (float)((rando.NextDouble() - 0.5) * settlement.InfectionRadius * 2);
                    float y = (float)((rando.NextDouble() - 0.5) * settlement.InfectionRadius * 2);
                    float dist = Math.Abs(0.5f * x + 0.5f * y) + settlement.displayRadius;
                    // The factor (dist − displayRadius) / InfectionRadius lies in [0, 1), so
                    // particles farther out are fainter. The + 0.2 gives every particle at least
                    // 0.2 alpha, and more infected settlements produce brighter ones.
                    float alpha = (float)(rando.NextDouble() * (1-((dist - settlement.displayRadius)/settlement.InfectionRadius)) * settlement.InfectionRate * 5 * 2 + 0.2);
                    double angle = 2.0 * Math.PI * rando.NextDouble();
                    // A random angle places the particle on a circle of radius dist around the
                    // settlement, in map coordinates; Draw converts it with gameToScreen.
                    particles.Add(new DiseaseParticle(new Vector2((float)Math.Sin(angle) * dist, (float)Math.Cos(angle) * dist) + settlement.Position, alpha));
                }
            }

            {
                for (int i = 0; i < particles.Count; i++)
                {
                    DiseaseParticle p = particles[i];
                    p.Update(gameTime);
                    if (p.Alpha < 0)
                    {
                        // Removing shifts later particles down one slot, so i is decremented to
                        // visit the element that moved into index i.
                        particles.Remove(p);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Updates button states appropriately.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        private void UpdateButtons(GameTime gameTime)
        {
            #region Changing Menus

            int clickedId = 0;
            bool hadClick = false;
            foreach (Button button in circleButtons)
            {
                // Every circle button is polled each frame. If more than one reports a click, the
                // last one in the list decides selectedMenu, and choosing a tab clears any chosen
                // effect.
                if (button.Clicked())
                {
                    selectedEffect = null;
                    selectedMenu = button.Id;
                    clickedId = button.Id;
                    hadClick = true;
                }
            }
            // Only the clicked tab keeps its toggled state; the other tabs are turned off.
            if (hadClick)
            {
                foreach (Button button in circleButtons)
                {
                    if (button.Id != clickedId)
                    {
                        button.Toggled = false;
                    }
                }
            }

            #endregion

            #region Certain Button Clicks

            // hadClick and clickedId carry over from the tab pass. After a tab click with no menu
            // click, the pass below untoggles every button in the new menu, because menu Ids 4 to
            // 12 never match a tab Id of 0 to 2.
            foreach (Button button in allButtons[selectedMenu + 1])
            {
                if (button.Clicked())
                {
                    clickedId = button.Id;
                    hadClick = true;
                    // The action runs for each clicked button as the list is walked, before the
                    // other buttons in the menu are untoggled.
                    buttonAction(clickedId, gameTime);
                }
            }
            if (hadClick)
            {
                foreach (Button button in allButtons[selectedMenu + 1])
                {
                    if (button.Id != clickedId)
                    {
                        button.Toggled = false;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Implements the effect a button click has, based on current selected menu.
        /// </summary>
        /// <param name="clickedId">The id of the button that was clicked.</param>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        private void buttonAction(int clickedId, GameTime gameTime)
        {
            // Ids 4 to 9 only choose the effect; the price is charged later, per map click, in
            // DoPlayerAction. Ids 10 to 12 check and spend funds right away, and show the red
            // flash instead when funds are short.
            switch (clickedId)
            {
                #region ButtonIDs

                case 4: //IRS
                    selectedEffect = new SettlementEffect("Insecticide Spraying",
                        120, 0.90, 0.00, 0.00, 0.00, 0.00,
                        250, 4, gameTime);
                    break;
                case 5: //ITN
                    selectedEffect = new SettlementEffect("Treated Bed Nets",
                        30, 0.60, 0.00, 0.00, 0.00, 0.00,
                        40, 0, gameTime);
                    break;
                case 6: //Environmental management
                    selectedEffect = new SettlementEffect("Environmental Work",
                        120, 0.15, 0.00, 0.00, 0.00, 0.00,
                        20, 0, gameTime);
                    break;
                case 7: //ACTs
                    // The resistance factor is read when the button is clicked. The stored effect
                    // keeps that strength while later map clicks lower the factor, until the
                    // button is clicked again.
                    selectedEffect = new SettlementEffect("Antimalarial Drugs",
                        5, 0.00, 0.00, 50*globalDrugResistanceFactor, 0.00, 0.99*globalDrugResistanceFactor,
                        60, 0, gameTime);
                    break;
                case 8: //HMM
                    selectedEffect = new SettlementEffect("Education / Training",
                        120, 0.00, 0.00, 0.00, 2.0, 0.00,
                        20, 0, gameTime);
                    break;
                case 9: //Prophylaxis
                    selectedEffect = new SettlementEffect("Prophylaxis",
                        30, 0.00, 0.90, 0.00, 0.00, 0.00,
                        80, 0, gameTime);
                    break;
                // Each purchase widens the action circle by 10 pixels, from 50 to 60 on the first,
                // and raises the next price by 15. The header text of the first button in
                // menuButtons3 is rebuilt to show the new price.
                case 10: //New Infrastructure
                    if (playerFunds < upgradeInfrastructureCost)
                    {
                        overlayRedAlpha = 0.5f;
                        break;
                    }
                    playerActionRadius += 10;
                    playerFunds -= upgradeInfrastructureCost;
                    upgradeInfrastructureCost += 15;
                    ((MenuButton)menuButtons3[0]).Header = "Cost: $" + upgradeInfrastructureCost +
                "\nImproves deployment range";
                    if (newsTicker.newTexts.Count <= 0)
                    {
                        newsTicker.newTexts.Enqueue("New health care infrastructure projects successfully completed  ***  ");
                    }
                    overlayWhiteAlpha = 0.5f;
                    break;
                // Costs a fixed 75 and restores 0.2 of drug effectiveness, capped at 1.
                case 11: //Drug improvements
                    if (playerFunds < 75)
                    {
                        overlayRedAlpha = 0.5f;
                        break;
                    }
                    playerFunds -= 75;
                    globalDrugResistanceFactor += 0.2;
                    if (globalDrugResistanceFactor > 1)
                    {
                        globalDrugResistanceFactor = 1;
                    }
                    if (newsTicker.newTexts.Count <= 0)
                    {
                        newsTicker.newTexts.Enqueue("New drugs ready for use against previously resistant disease  ***  ");
                    }
                    overlayWhiteAlpha = 0.5f;
                    break;
                // After the 50 fee, the payout is the floor of a random 0..200 scaled by
                // fundraisingFactor. At a factor of 1 it ranges 0 to 199, and at 0.5 it ranges 0
                // to 99. Each use lowers the factor by 0.1 for the next attempt.
                case 12: //Fundraising
                    if (playerFunds < 50)
                    {
                        overlayRedAlpha = 0.5f;
                        break;
                    }
                    playerFunds -= 50;
                    int fundsRaised = (int)(rando.NextDouble() * 200 * fundraisingFactor);
                    playerFunds += fundsRaised;
                    fundraisingFactor -= 0.1;

                    if (newsTicker.newTexts.Count <= 0)
                    {
                        // The headline compares the amount raised with 50, the fee just paid, so a
                        // good response means the attempt at least covered its cost.
                        if (fundsRaised > 50)
                        {
                            newsTicker.newTexts.Enqueue("Government successfully appeals for funds from overseas  ***  ");
                        }
                        else 
                        {
                            newsTicker.newTexts.Enqueue("Recent overseas fundraising attempts receive lukewarm response  ***  ");
                        }
                    }
                    overlayWhiteAlpha = 0.5f;

                    break;

                #endregion
            }
        }

        /// <summary>
        /// Converts a game position to a screen position.
        /// </summary>
        /// <param name="v">Position in game.</param>
        /// <returns>Position on the screen.</returns>
        private Vector2 gameToScreen(Vector2 v)
        {
            // The offset matches where Draw places tTestMap, so map coordinates line up with the
            // map image. A settlement at (600, 275) appears at screen (1050, 225).
            return v + new Vector2(450, -50);
        }

        /// <summary>
        /// Returns the color determined by selected effect
        /// </summary>
        private Color getEffectColor(SettlementEffect effect)
        {
            // Matches the effect's ID string to a color used for its timer bar and for the
            // selection circle. Null or an unknown ID gives black, which is the color of the
            // circle when no effect is chosen.
            if (effect == null)
            {
                return Color.Black;
            }
            else if (effect.ID.Equals("Insecticide Spraying"))
            {
                return Color.Pink;
            }
            else if (effect.ID.Equals("Treated Bed Nets"))
            {
                return Color.Magenta;
            }
            else if (effect.ID.Equals("Environmental Work"))
            {
                return Color.GreenYellow;
            }
            else if (effect.ID.Equals("Antimalarial Drugs"))
            {
                return Color.RoyalBlue;
            }
            else if (effect.ID.Equals("Education / Training"))
            {
                return Color.Yellow;
            }
            else if (effect.ID.Equals("Prophylaxis"))
            {
                return Color.LightSkyBlue;
            }
            else
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Returns the color determined by button id.
        /// </summary>
        private Color getEffectColor(int buttonId)
        {
            // Tints each menu button by Id. Ids 4 to 9 roughly follow the effect colors, Ids 10 to
            // 12 get pale tints, and any other Id gives white.
            switch (buttonId)
            {
                case 4:
                    return Color.Pink;
                case 5:
                    return new Color(255, 128, 255);
                case 6:
                    return Color.GreenYellow;
                case 7:
                    return Color.LightSteelBlue;
                case 8:
                    return Color.Yellow;
                case 9:
                    return Color.LightSkyBlue;
                case 10:
                    return new Color(200, 255, 255);
                case 11:
                    return new Color(255, 200, 255);
                case 12:
                    return new Color(200, 255, 200);
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Draw function.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        /// <param name="spriteBatch">Object responsible for rendering.</param>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Draw order sets layering: background fill, map, particles, then settlements with
            // their bars. After those come the ticker, the panel background, the buttons and text,
            // the cursor circle and finally the two flash overlays.
            spriteBatch.Draw(tPixel, new Rectangle(0, 0, 1280, 720), clearColor);
            
            spriteBatch.Draw(tTestMap, new Vector2(450, -50), Color.White);

            foreach (DiseaseParticle particle in particles)
            {
                spriteBatch.Draw(tTestParticle, gameToScreen(particle.Position), null, Color.White * particle.Alpha, 0.0f,
                    new Vector2(10.0f, 10.0f), particle.Scale, SpriteEffects.None, 0.0f);
            }
            
            foreach (Settlement settlement in settlements)
            {
                // Settlements inside the action circle are highlighted only while an effect is
                // chosen. The test matches the one in DoPlayerAction, so the highlight shows
                // exactly which settlements a click would hit.
                if (selectedEffect != null && 
                    Vector2.Distance(gameToScreen(settlement.Position), mousePosition) < playerActionRadius)
                {
                    spriteBatch.Draw(tHighlight, gameToScreen(settlement.Position),
                    null, Color.White, 0.0f, new Vector2(50.0f, 50.0f), settlement.displayRadius / 20.0f,
                    SpriteEffects.None, 0.0f);
                }
                #region City Drawing

                // Each type is drawn centred on its position, with an origin of 30, 20 or 10
                // pixels for city, town and village.
                if (settlement.Type == SettlementType.City)
                {
                    spriteBatch.Draw(tSettlementCity, gameToScreen(settlement.Position),
                        null, Color.White, 0.0f, new Vector2(30.0f, 30.0f), 1.0f,
                        SpriteEffects.None, 0.0f);
                }

                #endregion

                #region Town Drawing

                else if (settlement.Type == SettlementType.Town)
                {
                    spriteBatch.Draw(tSettlementTown, gameToScreen(settlement.Position),
                        null, Color.White, 0.0f, new Vector2(20.0f, 20.0f), 1.0f,
                        SpriteEffects.None, 0.0f);
                }

                #endregion

                #region Village Drawing

                else
                {
                    spriteBatch.Draw(tSettlementVillage, gameToScreen(settlement.Position),
                        null, Color.White, 0.0f, new Vector2(10.0f, 10.0f), 1.0f,
                        SpriteEffects.None, 0.0f);
                }

                #endregion

                #region Disease Effects Half

                #region Disease Display -- Black Bar

                // The black bar is two pixels wider and taller than the coloured bars drawn over
                // it, which leaves a one-pixel border around them.
                spriteBatch.Draw(tPixel, new Rectangle((int)gameToScreen(settlement.Position).X -
                    10 - (int)settlement.displayRadius - 1,
                    (int)gameToScreen(settlement.Position).Y + (int)settlement.displayRadius,
                    (int)(settlement.displayRadius * 2 + 20.0) + 2, 6), Color.Black);

                #endregion

                #region Disease Display -- Green Part

                // Green width is the inner bar width, displayRadius × 2 + 20, times Population /
                // maxPopulation. With a displayRadius of 10 that width is 40 pixels, so 2000 of
                // 2500 people draw 32 pixels.
                spriteBatch.Draw(tPixel, new Rectangle((int)gameToScreen(settlement.Position).X -
                    10 - (int)settlement.displayRadius,
                    (int)gameToScreen(settlement.Position).Y + (int)settlement.displayRadius + 1,
                    (int)(((double)settlement.Population / settlement.maxPopulation) * 
                    (settlement.displayRadius * 2 + 20.0)), 4), Color.Green);

                #endregion

                #region Disease Display -- Red Part

                // Red is drawn over the green from the same left edge and uses the same scale. In
                // that example 500 infected draw 16 red pixels, leaving 16 green ones visible.
                spriteBatch.Draw(tPixel, new Rectangle((int)gameToScreen(settlement.Position).X -
                    10 - (int)settlement.displayRadius,
                    (int)gameToScreen(settlement.Position).Y + (int)settlement.displayRadius + 1,
                    (int)(((double)settlement.InfectedPopulation / settlement.maxPopulation) * 
                    (settlement.displayRadius * 2 + 20.0)), 4), Color.Red);

                #endregion

                #region Settlement Effects

                // Effect timers stack upward above the settlement, starting 5 pixels beyond its
                // display radius and moving up 5 pixels for each further effect.
                int displacement = -(int)settlement.displayRadius - 5;
                foreach (SettlementEffect effect in settlement.effects)
                {
                    // progress is the remaining seconds divided by the effect's full duration, so
                    // the coloured part of the 20-pixel bar shrinks from full width towards zero
                    // as the effect runs out.
                    double progress = (effect.KillTime - gameTime.TotalGameTime.TotalSeconds) / effect.maxTime;
                    spriteBatch.Draw(tPixel, new Rectangle((int)gameToScreen(settlement.Position).X -
                        10 - 1, (int)gameToScreen(settlement.Position).Y + displacement, 21, 4), Color.DarkSlateGray);
                    spriteBatch.Draw(tPixel, new Rectangle((int)gameToScreen(settlement.Position).X -
                        10, (int)gameToScreen(settlement.Position).Y + displacement + 1, (int)(progress * 20), 2),
                        getEffectColor(effect));
                    displacement -= 5;
                }

                #endregion

                #endregion
            }

            newsTicker.draw(spriteBatch, newsPos);

            // The panel background is drawn after the map layer, followed by the tabs and their
            // labels.
            spriteBatch.Draw(tTestPlayingBackground, Vector2.Zero, Color.White);
            foreach (Button button in circleButtons)
            {
                spriteBatch.Draw(button.GetDisplayTexture(),
                    button.Position, null, Color.LightSkyBlue, 0.0f, button.Origin, 1.0f,
                    SpriteEffects.None, 0.0f);
            }
            spriteBatch.DrawString(fDebugFont, "Eradication", new Vector2(46, 652), Color.Black);
            spriteBatch.DrawString(fDebugFont, "Treatment", new Vector2(169, 652), Color.Black);
            spriteBatch.DrawString(fDebugFont, "Research", new Vector2(292, 652), Color.Black);

            // Only the selected menu is drawn. The foreach casts each entry to MenuButton, so
            // these lists may hold only MenuButton objects; title, header and body text are placed
            // at fixed offsets from each button's position.
            foreach (MenuButton button in allButtons[selectedMenu + 1])
            {
                spriteBatch.Draw(button.GetDisplayTexture(), button.Position,
                    null, getEffectColor(button.Id), 0.0f, button.Origin, 1.0f,
                    SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(fMenuButtonTitle, button.Title,
                    button.Position - new Vector2(138, 87), Color.Black);
                spriteBatch.DrawString(fMenuButtonHeader, button.Header,
                    button.Position - new Vector2(147, 55), Color.Black);
                spriteBatch.DrawString(fMenuButtonBody, button.Body,
                    button.Position - new Vector2(155, 15), Color.Black);
            }

            spriteBatch.DrawString(fMenuButtonTitle, "Funds:", new Vector2(480, 80), Color.Black);
            spriteBatch.DrawString(fCostDisplay, "$" + playerFunds, new Vector2(450, 100), Color.Black);

            spriteBatch.DrawString(fMenuButtonTitle, "Deaths: " + totalDead, new Vector2(450, 200), Color.Black);
            spriteBatch.DrawString(fMenuButtonHeader, "Cases: " + totalInfectedPeople, new Vector2(450, 260), Color.Black);
            // The win thresholds shown here are the same ones Update tests. Prevalence is a sum of
            // settlement rates, shown as a truncated whole-number percent.
            spriteBatch.DrawString(fMenuButtonBody, "Must get below " + Settlement.thresholdIP_W, new Vector2(450, 282), Color.Black);
            spriteBatch.DrawString(fMenuButtonHeader, "Prevalence: " + (int)(totalInfectionRate*100) + "%", new Vector2(450, 320), Color.Black);
            spriteBatch.DrawString(fMenuButtonBody, "Must get below " + (int)(Settlement.thresholdIR_W*100) + "%", new Vector2(450, 342), Color.Black);
            
            // The cursor circle is scaled by playerActionRadius / 256 around a 256-pixel origin,
            // so it grows with infrastructure upgrades. It is tinted by the chosen effect, or
            // black when none is chosen.
            spriteBatch.Draw(tSelectionCircle, mousePosition,
                null, getEffectColor(selectedEffect), 0.0f, new Vector2(256.0f, 256.0f), 
                playerActionRadius/256.0f, SpriteEffects.None, 0.0f);
            

            // The flash overlays are drawn last so they tint everything, with their strength taken
            // straight from the decaying alpha values.
            spriteBatch.Draw(tPixel, new Rectangle(0, 0, 1280, 720), Color.White * overlayWhiteAlpha);
            spriteBatch.Draw(tPixel, new Rectangle(0, 0, 1280, 720), Color.Red * overlayRedAlpha);
        }
    }
}
