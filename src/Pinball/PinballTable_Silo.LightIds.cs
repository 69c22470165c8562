/*
 * Gives each light of the partial class PinballTable_Silo its own integer id, and holds one random
 * number generator shared by all instances.
 */
using System;
using Microsoft.Xna.Framework;
using Pinball360.Base;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Audio;

namespace Pinball
{
    public partial class PinballTable_Silo : PinballTable
    {
        /// <summary>
        /// The ids run from 1 to 59, each value used once, and 0 is not assigned. They are public
        /// static fields rather than constants, so any code can reassign them and they cannot serve
        /// as switch case labels.
        /// </summary>
        public static int LightDrop1B = 1;
        public static int LightDrop1C = 2;

        public static int LightDrop2A = 3;
        public static int LightDrop2B = 4;
        public static int LightDrop2C = 5;
        public static int LightDrop2D = 6;

        public static int LightExtraBallLeft = 7;
        public static int LightExtraBallRight = 8;
        public static int LightExtraBallMiddle = 9;

        public static int LightHoleA = 10;
        public static int LightHoleB = 11;
        public static int LightHoleC = 12;
        public static int LightHoleD = 13;
        /// <summary>
        /// This id is out of sequence: it is 59, the highest value, while the other hole lights use
        /// 10 to 13 and 14 goes to LightDrop3A.
        /// </summary>
        public static int LightHoleE = 59;

        public static int LightDrop3A = 14;
        public static int LightDrop3B = 15;
        public static int LightDrop3C = 16;
        public static int LightDrop3D = 17;
        public static int LightBonus2 = 18;
        public static int LightBonus3 = 19;
        public static int LightBonus4 = 20;
        public static int LightBonus5 = 21;
        public static int LightBonus6 = 22;
        public static int LightBonus8 = 23;

        public static int LightSkyscraperA = 24;
        public static int LightSkyscraperB = 25;
        public static int LightSkyscraperC = 26;
        public static int LightSkyscraperD = 27;

        public static int LightSubway = 28;
        public static int LightSubwayA = 29;
        public static int LightSubwayB = 30;
        public static int LightSubwayC = 31;
        public static int LightSubwayD = 32;
        public static int LightSubwayE = 33;
        public static int LightSubwayF = 34;

        public static int LightSkillShotA = 35;
        public static int LightSkillShotB = 36;
        public static int LightSkillShotC = 37;

        public static int LightLeftRamp = 38;

        public static int LightRightRampA = 39;
        public static int LightRightRampB = 40;
        public static int LightRightRampC = 41;

        public static int LightSideLaneA = 42;
        public static int LightSideLaneB = 43;
        public static int LightSideLaneC = 44;
        public static int LightSideLaneD = 45;
        public static int LightSideLaneE = 46;

        /// <summary>
        /// These are ten consecutive ids, 47 to 56, so Hardboiled light n has id 46 + n.
        /// </summary>
        public static int LightHardboiled1 = 47;
        public static int LightHardboiled2 = 48;
        public static int LightHardboiled3 = 49;
        public static int LightHardboiled4 = 50;
        public static int LightHardboiled5 = 51;
        public static int LightHardboiled6 = 52;
        public static int LightHardboiled7 = 53;
        public static int LightHardboiled8 = 54;
        public static int LightHardboiled9 = 55;
        public static int LightHardboiled10 = 56;


        public static int LightSkyscraperHole = 57;
        public static int LightGunHole = 58;


        /// <summary>
        /// Created once when the type is first used and shared by every table instance.
        /// System.Random is not thread-safe, so calls to it must stay on one thread.
        /// </summary>
        private static Random random = new Random();
    }
}
