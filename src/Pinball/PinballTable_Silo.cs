/*
 * Sets up the Silo pinball table on top of the shared PinballTable base. LoadContent places the
 * two flippers, loads the table's textures and shader, and hooks two score-display events. It then
 * calls CreateActions, which builds reusable lambdas for light chains, drop-target rewards, hole
 * ejects and jackpot recovery. Those lambdas read the shared lights dictionary, player, pinball
 * and scoreDisplay only when they run. The remaining overrides supply table-specific data:
 * sensor-to-layer rules, light placement and screen correction, shape elasticity, and numbered
 * preset vectors returned by Cheat.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Pinball360;
using Pinball360.Base;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Pinball
{
    public partial class PinballTable_Silo : PinballTable
    {
        private bool allowSubway;
        /// <summary>
        /// Set by subway6Action once the subway light chain reaches its end, just before
        /// PossiblyEnableScoreBonus is called.
        /// </summary>
        private bool subwayCompleted;
        /// <summary>
        /// The three drop flags are set by drop1Action, drop2Action and drop3Action when all lights
        /// of that bank are On.
        /// </summary>
        private bool drop1Completed;
        private bool drop2Completed;
        private bool drop3Completed;
        private bool rightRampCompleted;
        private bool sideLaneCompleted;
        private bool rightRightComboCompleted;
        private bool rightLeftComboCompleted;
        private bool leftSidelaneComboCompleted;
        private bool leftSubwayComboCompleted;
        private float mushroomTimer;
        private long crimeSpreeScore;

        private bool crimeSpree;
        private bool extraBall;
        private bool holdBonus;
        private bool scoreBonus;
        /// <summary>
        /// Starts at -1 rather than at 0.
        /// </summary>
        private int skillShot = -1;
        private int skillShotBallTracker;
        private int sideLane;
        private int skyscraper;
        private int rightRamp;
        private long jackpot;
        private Pinball360.Timer shootAgainTimer;
        private bool canShootAgain;
        private float rightRightCombo;
        private float rightLeftCombo;
        private float leftSideCombo;
        private bool isFromShootAgain;
        private float leftSubwayCombo;

        private bool ballInPlungerLane;
        private bool enteredRamp;
        private Texture2D foregroundElementsTexture;
        private Texture2D mushroomTexture;
        private Texture2D bounceBoxTexture;
        private Texture2D whiteTexture;
        private Effect pinballEffect;
        /// <summary>
        /// Three entries, allocated and zeroed in LoadContent; null until LoadContent has run.
        /// </summary>
        private float[] mushroomLights;
        /// <summary>
        /// Two entries, allocated and zeroed in LoadContent.
        /// </summary>
        private float[] bounceBoxLights;
        /// <summary>
        /// Ten flags, allocated in LoadContent; the actions built in CreateActions enable indices 0
        /// to 4 through EnableHardboiledCollect.
        /// </summary>
        private bool[] collectHardboiled;
        /// <summary>
        /// Created empty in LoadContent, like lightsSave below.
        /// </summary>
        private List<Pinball360.Timer> timersToStop;
        /// <summary>
        /// The Action fields are filled once by CreateActions and then reused, so each chain step
        /// is a single stored delegate.
        /// </summary>
        private Action skyscraperHoleFlickerAction;
        private Action skyscraperHoleEjectAction;
        private Action gunHoleEjectAction;
        private Action gunHoleFlickerAction;
        private Action recoverFromJackpotAction;
        private Action drop1Action;
        private Action drop2Action;
        private Action drop3Action;
        private Action subway1Action;
        private Action subway2Action;
        private Action subway3Action;
        private Action subway4Action;
        private Action subway5Action;
        private Action subway6Action;
        private Action skyscraper1Action;
        private Action skyscraper2Action;
        private Action skyscraper3Action;
        private Action skyscraper4Action;
        private Action rightRamp1Action;
        private Action rightRamp2Action;
        private Action rightRamp3Action;
        private Action sideLane1Action;
        private Action sideLane2Action;
        private Action sideLane3Action;
        private Action showJackpotLitAction;
        private int subway;
        /// <summary>
        /// Keyed by int, holding LightState values; created empty in LoadContent.
        /// </summary>
        private Dictionary<int, LightState> lightsSave;
        private float interpolation;

        /// <summary>
        /// Prefixed to table asset names in LoadContent, for example "Silo\\ForegroundElements_s".
        /// </summary>
        protected override string ContentFolder
        {
            get
            {
                return "Silo";
            }
        }

        /// <summary>
        /// Table-specific width handed to the base class.
        /// </summary>
        protected override int TableWidth
        {
            get
            {
                return 1920;
            }
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // The offsets move the two flippers toward each other and down by the same amount: the
            // left pivot ends at x 9.8 + 0.2 = 10.0, the right at 19.65 - 0.2 = 19.45, and both at
            // y 43.6 + 0.06 = 43.66.
            float flipperOffsetX = 0.2f;
            float flipperOffsetY = 0.06f;

            // Both flippers are added before base.LoadContent runs, so they are already in the
            // list when the base loads its content.
            flippers.Add(new Flipper(world, new Vector2(9.8f + flipperOffsetX, 43.6f + flipperOffsetY), physics, 3.7f, 0.65f, 0.4f));
            flippers.Add(new Flipper(world, new Vector2(19.65f - flipperOffsetX, 43.6f + flipperOffsetY), physics, 3.7f, 0.65f, 0.4f));

            base.LoadContent(content);

            foregroundElementsTexture = content.Load<Texture2D>(ContentFolder + "\\ForegroundElements_s");
            mushroomTexture = content.Load<Texture2D>(ContentFolder + "\\MushroomBumperTex");
            bounceBoxTexture = content.Load<Texture2D>(ContentFolder + "\\BounceBoxLights");
            pinballEffect = content.Load<Effect>("PinballEffect");
            // Selects the effect's SpriteBatch technique and sets a fixed 1280x720 viewport size
            // once, here at load time.
            pinballEffect.CurrentTechnique = pinballEffect.Techniques["SpriteBatch"];
            pinballEffect.Parameters["ViewportSize"].SetValue(new Vector2(1280f, 720f));

            whiteTexture = content.Load<Texture2D>("White");

            sidebarTexture = content.Load<Texture2D>("Sidebar");

            // Removing the handler before adding it keeps exactly one subscription per event, even
            // if LoadContent runs more than once on the same instance.
            scoreDisplay.BonusCounted -= OnBonusCounted;
            scoreDisplay.BonusCounted += OnBonusCounted;
            scoreDisplay.CrimeSpreeEnded -= OnCrimeSpreeEnded;
            scoreDisplay.CrimeSpreeEnded += OnCrimeSpreeEnded;

            mushroomLights = new float[3];
            mushroomLights[0] = mushroomLights[1] = mushroomLights[2] = 0f;

            bounceBoxLights = new float[2];
            bounceBoxLights[0] = bounceBoxLights[1] = 0f;

            // One flag per hardboiled slot, matching the ten LightHardboiled lights that
            // recoverFromJackpotAction turns off.
            collectHardboiled = new bool[10];

            timersToStop = new List<Pinball360.Timer>();
            lightsSave = new Dictionary<int, LightState>();

            // CreateActions runs last, after the collections above exist; its lambdas only read
            // lights and pinball when they are invoked, not when they are built.
            CreateActions();

            // Forces a full garbage collection once loading is finished.
            GC.Collect();
        }

        /// <summary>
        /// Each light chain follows one pattern: a step turns the current light On and sets the
        /// next one flickering at 0.5. The last step sets the first light flickering at 0.6 or 0.5
        /// and switches the rest Off, so the chain starts over from its first light.
        /// </summary>
        private void CreateActions()
        {
            // The side lane chain runs C, then B, then A.
            sideLane1Action = new Action(() =>
            {
                lights[LightSideLaneC].Set(TableLightState.On);
                lights[LightSideLaneB].Set(TableLightState.Flicker, 0.5f);
            });

            sideLane2Action = new Action(() =>
            {
                lights[LightSideLaneB].Set(TableLightState.On);
                lights[LightSideLaneA].Set(TableLightState.Flicker, 0.5f);
            });

            // Third side lane step: enables hardboiled slot 1 and resets the chain, leaving C
            // flickering and B and A off.
            sideLane3Action = new Action(() =>
            {
                EnableHardboiledCollect(1);

                lights[LightSideLaneC].Set(TableLightState.Flicker, 0.6f);
                lights[LightSideLaneB].Set(TableLightState.Off);
                lights[LightSideLaneA].Set(TableLightState.Off);
            });

            rightRamp1Action = new Action(() =>
            {
                lights[LightRightRampC].Set(TableLightState.On);
                lights[LightRightRampB].Set(TableLightState.Flicker, 0.5f);
            });

            rightRamp2Action = new Action(() =>
            {
                lights[LightRightRampB].Set(TableLightState.On);
                lights[LightRightRampA].Set(TableLightState.Flicker, 0.5f);
            });

            // Third right ramp step: enables hardboiled slot 3 and resets the ramp chain the same
            // way the side lane does.
            rightRamp3Action = new Action(() =>
            {
                EnableHardboiledCollect(3);

                lights[LightRightRampC].Set(TableLightState.Flicker, 0.6f);
                lights[LightRightRampB].Set(TableLightState.Off);
                lights[LightRightRampA].Set(TableLightState.Off);
            });

            showJackpotLitAction = new Action(() =>
            {
                // Shows the message for 3 seconds.
                scoreDisplay.ShowMessage("JACKPOT IS LIT", 3f, 0.08f);
            });

            // Skyscraper hole
            skyscraperHoleFlickerAction = new Action(() =>
            {
                lights[LightSkyscraperHole].Set(TableLightState.Flicker, 0.1f);
            });

            // Releases a ball held in the skyscraper hole: it clears Frozen1, stops the ball,
            // plays the eject sound and applies a fixed impulse of (0.57, 0.79) scaled by 1.
            skyscraperHoleEjectAction = new Action(() =>
            {
                GC.Collect();

                pinball.Frozen1 = false;
                // The ball is stopped before the impulse, so the eject uses only the fixed impulse
                // and not any leftover motion.
                pinball.Stop();
                AudioService.PlaySound("HoleEject");
                pinball.ApplyImpulse(new Vector2(0.57f, 0.79f) * 1f);
                lights[LightSkyscraperHole].Set(TableLightState.Off, 0.2f);
            });
            // END Skyscraper hole

            // Skyscraper lights
            skyscraper1Action = new Action(() =>
            {
                lights[LightSkyscraperD].Set(TableLightState.On);
                lights[LightSkyscraperC].Set(TableLightState.Flicker, 0.5f);
            });

            skyscraper2Action = new Action(() =>
            {
                lights[LightSkyscraperC].Set(TableLightState.On);
                lights[LightSkyscraperB].Set(TableLightState.Flicker, 0.5f);
            });

            skyscraper3Action = new Action(() =>
            {
                lights[LightSkyscraperB].Set(TableLightState.On);
                lights[LightSkyscraperA].Set(TableLightState.Flicker, 0.5f);
            });

            skyscraper4Action = new Action(() =>
            {
                lights[LightSkyscraperD].Set(TableLightState.Flicker, 0.6f);
                lights[LightSkyscraperC].Set(TableLightState.Off);
                lights[LightSkyscraperB].Set(TableLightState.Off);
                lights[LightSkyscraperA].Set(TableLightState.Off);
            });
            // END Skyscraper lights

            // Subway lights
            subway1Action = new Action(() =>
            {
                lights[LightSubwayA].Set(TableLightState.On);
                lights[LightSubwayB].Set(TableLightState.Flicker, 0.5f);
            });

            subway2Action = new Action(() =>
            {
                lights[LightSubwayB].Set(TableLightState.On);
                lights[LightSubwayC].Set(TableLightState.Flicker, 0.5f);
            });

            subway3Action = new Action(() =>
            {
                lights[LightSubwayC].Set(TableLightState.On);
                lights[LightSubwayD].Set(TableLightState.Flicker, 0.5f);
            });

            subway4Action = new Action(() =>
            {
                lights[LightSubwayD].Set(TableLightState.On);
                lights[LightSubwayE].Set(TableLightState.Flicker, 0.5f);
            });

            subway5Action = new Action(() =>
            {
                lights[LightSubwayE].Set(TableLightState.On);
                lights[LightSubwayF].Set(TableLightState.Flicker, 0.5f);
            });

            // Final subway step: resets the chain to A flickering and B to F off, records
            // subwayCompleted, and only then checks the score bonus, so the check already sees the
            // new flag.
            subway6Action = new Action(() =>
            {
                lights[LightSubwayA].Set(TableLightState.Flicker, 0.5f);
                lights[LightSubwayB].Set(TableLightState.Off);
                lights[LightSubwayC].Set(TableLightState.Off);
                lights[LightSubwayD].Set(TableLightState.Off);
                lights[LightSubwayE].Set(TableLightState.Off);
                lights[LightSubwayF].Set(TableLightState.Off);
                subwayCompleted = true;
                PossiblyEnableScoreBonus();
            });
            // END Subway lights

            drop1Action = new Action(() =>
            {
                if (lights[LightDrop1B].State == TableLightState.On &&
                    lights[LightDrop1C].State == TableLightState.On)
                {
                    // On completion the bank plays its sound, enables hardboiled slot 0, adds
                    // 10000 to the score and 3000 to the bonus, and raises the jackpot by 50000.
                    // The lights then flicker to off with a no-op completion callback.
                    AudioService.PlaySound("DropTargetComplete");
                    EnableHardboiledCollect(0);
                    drop1Completed = true;
                    player.Score += 10000;
                    player.Bonus += 3000;
                    RaiseJackpot(50000, false);
                    Light2FlickerToOff(LightDrop1B, LightDrop1C,
                        () =>
                        {
                        });
                }
            });
            // Four-light bank: all of A to D must be On. It pays 40000 score and 5000 bonus,
            // raises the jackpot by 50000 and enables hardboiled slot 4.
            drop2Action = new Action(() =>
            {
                if (lights[LightDrop2A].State == TableLightState.On &&
                    lights[LightDrop2B].State == TableLightState.On &&
                    lights[LightDrop2C].State == TableLightState.On &&
                    lights[LightDrop2D].State == TableLightState.On)
                {
                    AudioService.PlaySound("DropTargetComplete");
                    drop2Completed = true;
                    EnableHardboiledCollect(4);
                    player.Score += 40000;
                    player.Bonus += 5000;
                    RaiseJackpot(50000, false);
                    Light4FlickerToOff(LightDrop2A, LightDrop2B, LightDrop2C, LightDrop2D,
                        () =>
                        {
                        });
                }
            });
            // Same four-light check as drop2Action, but it pays 25000 score and 4000 bonus and
            // enables hardboiled slot 2.
            drop3Action = new Action(() =>
            {
                if (lights[LightDrop3A].State == TableLightState.On &&
                    lights[LightDrop3B].State == TableLightState.On &&
                    lights[LightDrop3C].State == TableLightState.On &&
                    lights[LightDrop3D].State == TableLightState.On)
                {
                    AudioService.PlaySound("DropTargetComplete");
                    drop3Completed = true;
                    EnableHardboiledCollect(2);
                    player.Score += 25000;
                    player.Bonus += 4000;
                    RaiseJackpot(50000, false);
                    Light4FlickerToOff(LightDrop3A, LightDrop3B, LightDrop3C, LightDrop3D,
                        () =>
                        {
                        });
                }
            });

            // Restores the light states the player saved, then forces HoleE and all ten hardboiled
            // lights off and resets the display's hardboiled counter. PopLights has to come first;
            // if it ran later, the restored states would overwrite these Off settings.
            recoverFromJackpotAction = new Action(() =>
            {
                player.PopLights(ref lights, scoreDisplay);
                lights[LightHoleE].Set(TableLightState.Off);
                lights[LightHardboiled1].Set(TableLightState.Off);
                lights[LightHardboiled2].Set(TableLightState.Off);
                lights[LightHardboiled3].Set(TableLightState.Off);
                lights[LightHardboiled4].Set(TableLightState.Off);
                lights[LightHardboiled5].Set(TableLightState.Off);
                lights[LightHardboiled6].Set(TableLightState.Off);
                lights[LightHardboiled7].Set(TableLightState.Off);
                lights[LightHardboiled8].Set(TableLightState.Off);
                lights[LightHardboiled9].Set(TableLightState.Off);
                lights[LightHardboiled10].Set(TableLightState.Off);
                scoreDisplay.ResetHardboiled();
            });

            // Gun hole
            gunHoleFlickerAction = new Action(() =>
            {
                lights[LightGunHole].Set(TableLightState.Flicker, 0.1f);
            });

            // Gun hole release: unlike the skyscraper eject, it turns its light off before freeing
            // the ball and clears Frozen2 instead of Frozen1. It applies an impulse of (1, 0) * 3,
            // that is (3, 0).
            gunHoleEjectAction = new Action(() =>
            {
                GC.Collect();

                lights[LightGunHole].Set(TableLightState.Off);
                pinball.Frozen2 = false;
                pinball.Stop();
                AudioService.PlaySound("HoleEject");
                pinball.ApplyImpulse(new Vector2(1f, 0) * 3);
            });
            // END Gun hole
        }

        /// <summary>
        /// Runs when the score display finishes counting the bonus. It copies the display's counted
        /// score back to the player, then serves another ball to the same player if extraBall is
        /// set. Otherwise it asks NextPlayer: a true result serves a new ball, and a false result
        /// ends the game.
        /// </summary>
        private void OnBonusCounted(object sender, EventArgs e)
        {
            player.Score = scoreDisplay.Score;
            if (extraBall)
            {
                NewBall();
            }
            else if (NextPlayer())
            {
                NewBall();
            }
            else
            {
                GameOver();
            }
        }

        /// <summary>
        /// Returns a preset four-component vector for indices 1 to 22. The out layer is 0 except
        /// for index 22, which sets it to 3; any other index returns Vector4.Zero with layer 0.
        /// </summary>
        protected override Vector4 Cheat(int index, out int layer)
        {
            float flipperCorrectionFactor = 0.95f;
            float correction1 = -1.5f;
            float correction2 = -4.5f;
            // Both corrections are scaled by 0.95: -1.5 becomes -1.425 and -4.5 becomes -4.275.
            correction1 *= flipperCorrectionFactor;
            correction2 *= flipperCorrectionFactor;
            
            layer = 0;
            switch (index)
            {
                case 1: return new Vector4(288, 2200, 0, -1f);
                case 2: return new Vector4(1489, 2200, 0, -1f);
                case 3: return new Vector4(600, 1340, -12, -40);
                case 4: return new Vector4(288, 1340, -5, -20);
                case 5: return new Vector4(369, 1703, -5, -3);
                case 6: return new Vector4(439, 1659, -5, -3);
                case 7: return new Vector4(768, 1442, 4, -9);
                case 8: return new Vector4(826, 1480, 7, -9);
                case 9: return new Vector4(915, 1551, 4, -9);
                case 10: return new Vector4(1415, 1629, 5, 0);
                case 11: return new Vector4(1415, 1715, 5, 0);
                case 12: return new Vector4(1415, 1791, 5, 0);
                case 13: return new Vector4(1415, 1885, 5, 0);
                case 14: return new Vector4(306, 1854, -5, 0);
                case 15: return new Vector4(1216, 1365, 6, -15);
                case 16: return new Vector4(1352, 1580, 14, -20);
                case 17: return new Vector4(921, 179, 0, 0);
                case 18: return new Vector4(410, 1234, -8, -40);
                case 19: return new Vector4(158, 2097, 0, 0);
                // Same first two components as index 3 (600, 1340), with the scaled corrections in
                // place of -12 and -40.
                case 20: return new Vector4(600, 1340, correction1, correction2);
                case 21: return new Vector4(886, 2330, 0.1f, 15);
                case 22: layer = 3; return new Vector4(1349, 631, 0.1f, 0);
            }
            return Vector4.Zero;
        }

        /// <summary>
        /// Maps a sensor id to the ball's new layer. Sensors not listed keep currentLayer; listed
        /// ones return a fixed layer.
        /// </summary>
        protected override int HandleLayerTransitions(int sensorId, int currentLayer)
        {
            switch (sensorId)
            {
                case 41: return 1;
                case 40:
                    // Sensor 40 always returns layer 0, and it also starts play when it fires
                    // while ballInPlungerLane is set.
                    if (ballInPlungerLane)
                    {
                        StartPlay();
                    }
                    return 0;
                case 42: return 0;
                case 67: return 1;
                case 76: return 0;
                case 85: return 4;
                case 80: return 0;
                case 79: return 0;
                case 78: return 0;
                // Sensors 149, 353 and 150 clear enteredRamp before switching layers; 149 and 353
                // go to layer 2, while 150 goes to layer 3.
                case 149:
                    enteredRamp = false;
                    return 2;
                case 151: return 0;
                case 353:
                    enteredRamp = false;
                    return 2;
                case 150:
                    enteredRamp = false;
                    return 3;
                case 152: return 0;
                // Sensors 198 and 258 stop the ball as well as returning layer 0.
                case 198:
                    pinball.Stop();
                    return 0;
                case 258:
                    pinball.Stop();
                    return 0;
                case 323: return 0;
            }

            return currentLayer;
        }

        /// <summary>
        /// Registers every table light with its table-specific numbers, all using the Sine3
        /// oscillator with 0.6 as the last argument. When the game is not running in full HD, it
        /// then shifts the lights' correction offsets.
        /// </summary>
        protected override void CreateLights()
        {
            Light(LightBonus2, 723, 110, 827, 95, 67, 78, TableLightOscillator.Sine3, 0.6f);
            Light(LightBonus3, 792, 108, 716, 537, 57, 69, TableLightOscillator.Sine3, 0.6f);
            Light(LightBonus4, 852, 106, 827, 245, 58, 71, TableLightOscillator.Sine3, 0.6f);
            Light(LightBonus5, 911, 107, 827, 174, 60, 70, TableLightOscillator.Sine3, 0.6f);
            Light(LightBonus6, 973, 109, 826, 317, 58, 70, TableLightOscillator.Sine3, 0.6f);
            Light(LightBonus8, 1032, 110, 470, 512, 70, 77, TableLightOscillator.Sine3, 0.6f);

            Light(LightDrop1B, 311, 1646, 665, 145, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop1C, 344, 1567, 493, 352, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop2A, 1424, 1593, 665, 226, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop2B, 1424, 1678, 746, 145, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop2C, 1424, 1762, 574, 352, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop2D, 1424, 1844, 746, 226, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop3A, 678, 1309, 79, 501, 78, 77, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop3B, 747, 1360, 237, 482, 77, 76, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop3C, 814, 1408, 393, 512, 76, 76, TableLightOscillator.Sine3, 0.6f);
            Light(LightDrop3D, 879, 1457, 315, 482, 77, 76, TableLightOscillator.Sine3, 0.6f);

            Light(LightExtraBallLeft, 118, 2153, 499, 171, 83, 83, TableLightOscillator.Sine3, 0.6f);
            Light(LightExtraBallMiddle, 838, 2580, 309, 233, 97, 97, TableLightOscillator.Sine3, 0.6f);
            Light(LightExtraBallRight, 1574, 2153, 713, 0, 83, 83, TableLightOscillator.Sine3, 0.6f);
            Light(LightGunHole, 134, 1827, 158, 557, 53, 51, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled1, 509, 1990, 0, 0, 117, 156, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled10, 1138, 1993, 342, 0, 103, 149, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled2, 617, 1979, 0, 460, 78, 147, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled3, 671, 1966, 211, 225, 97, 146, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled4, 752, 1958, 628, 0, 84, 143, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled5, 834, 1955, 564, 433, 76, 143, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled6, 912, 1957, 641, 469, 74, 143, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled7, 978, 1961, 807, 388, 57, 144, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled8, 1018, 1967, 736, 388, 70, 148, TableLightOscillator.Sine3, 0.6f);
            Light(LightHardboiled9, 1078, 1977, 309, 331, 92, 150, TableLightOscillator.Sine3, 0.6f);
            Light(LightHoleA, 234, 1814, 118, 0, 116, 100, TableLightOscillator.Sine3, 0.6f);
            Light(LightHoleB, 360, 1800, 330, 150, 103, 82, TableLightOscillator.Sine3, 0.6f);
            Light(LightHoleC, 480, 1771, 101, 311, 98, 77, TableLightOscillator.Sine3, 0.6f);
            Light(LightHoleD, 591, 1708, 0, 367, 99, 92, TableLightOscillator.Sine3, 0.6f);
            Light(LightHoleE, 682, 1619, 100, 389, 97, 111, TableLightOscillator.Sine3, 0.6f);
            Light(LightLeftRamp, 1189, 1242, 235, 0, 106, 118, TableLightOscillator.Sine3, 0.6f);
            Light(LightRightRampA, 1379, 1409, 402, 331, 90, 99, TableLightOscillator.Sine3, 0.6f);
            Light(LightRightRampB, 1325, 1502, 446, 0, 90, 99, TableLightOscillator.Sine3, 0.6f);
            Light(LightRightRampC, 1268, 1604, 537, 0, 90, 99, TableLightOscillator.Sine3, 0.6f);
            Light(LightSideLaneA, 411, 269, 200, 372, 95, 91, TableLightOscillator.Sine3, 0.6f);
            Light(LightSideLaneB, 342, 350, 407, 233, 91, 94, TableLightOscillator.Sine3, 0.6f);
            Light(LightSideLaneC, 292, 440, 499, 255, 81, 96, TableLightOscillator.Sine3, 0.6f);
            Light(LightSideLaneD, 258, 544, 797, 0, 80, 94, TableLightOscillator.Sine3, 0.6f);
            Light(LightSideLaneE, 244, 658, 583, 251, 80, 92, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkillShotA, 752, 499, 664, 307, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkillShotB, 881, 499, 655, 388, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkillShotC, 1010, 499, 745, 307, 80, 80, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkyscraperA, 218, 1202, 110, 193, 100, 117, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkyscraperB, 276, 1306, 226, 119, 103, 105, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkyscraperC, 368, 1384, 0, 157, 109, 88, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkyscraperD, 474, 1394, 118, 101, 107, 91, TableLightOscillator.Sine3, 0.6f);
            Light(LightSkyscraperHole, 137, 1047, 434, 168, 38, 45, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubway, 551, 1070, 0, 246, 100, 120, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayA, 462, 921, 446, 100, 86, 67, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayB, 436, 810, 713, 84, 81, 60, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayC, 426, 692, 158, 501, 78, 55, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayD, 443, 572, 483, 433, 80, 68, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayE, 481, 471, 533, 100, 84, 70, TableLightOscillator.Sine3, 0.6f);
            Light(LightSubwayF, 549, 374, 583, 171, 81, 79, TableLightOscillator.Sine3, 0.6f);

            // The blanket correction of (-0.7, 0) has to be applied before the per-light calls,
            // because CorrectLight replaces a light's correction. For example, LightSubwayE ends
            // at (-0.6, 0.1) rather than (-0.7, 0), and the Bonus lights keep x at -0.6 or -0.7
            // but gain y -0.2.
            if (!PinballGame.FullHD)
            {
                foreach (var l in lights)
                {
                    l.Value.Correction = new Vector2(-0.7f, 0);
                }
                CorrectLight(LightExtraBallLeft, -0.6f, 0.1f);
                CorrectLight(LightExtraBallRight, -0.7f, 0.3f);
                CorrectLight(LightExtraBallMiddle, -0.6f, 0.6f);

                CorrectLight(LightBonus2, -0.6f, -0.2f);
                CorrectLight(LightBonus3, -0.7f, -0.2f);
                CorrectLight(LightBonus4, -0.7f, -0.2f);
                CorrectLight(LightBonus5, -0.6f, -0.2f);
                CorrectLight(LightBonus6, -0.7f, -0.2f);
                CorrectLight(LightBonus8, -0.7f, -0.2f);
                CorrectLight(LightSkyscraperA, -0.7f, -0.2f);

                CorrectLight(LightSubwayE, -0.6f, 0.1f);
                CorrectLight(LightSubwayF, -0.6f, 0.1f);
            }
        }

        /// <summary>
        /// Replaces the light's whole Correction vector rather than adding to the current one.
        /// </summary>
        private void CorrectLight(int light, float x, float y)
        {
            lights[light].Correction = new Vector2(x, y);
        }

        /// <summary>
        /// Overrides elasticity for specific shape ids by indexer assignment, which adds the entry
        /// or replaces the existing value. The values set here range from 0 to 1: most are 0, two
        /// are 0.5, two are 0.1, and shape 343 gets 1.
        /// </summary>
        protected override void ModifyShapeElasticity(Dictionary<int, float> elasticityValues)
        {
            elasticityValues[21] = 0f;
            elasticityValues[97] = 0f;
            elasticityValues[93] = 0f;
            elasticityValues[98] = 0f;
            elasticityValues[271] = 0.5f;
            elasticityValues[270] = 0.5f;
            elasticityValues[138] = 0f;
            elasticityValues[139] = 0f;
            elasticityValues[184] = 0f;
            elasticityValues[132] = 0.1f;
            elasticityValues[134] = 0.1f;
            elasticityValues[343] = 1f;
        }
    }
}
