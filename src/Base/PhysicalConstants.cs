namespace Pinball360.Base
{
    /// <summary>
    /// The physical constants of the tables: world units are table units (the table is 32 wide), y grows downward.
    /// </summary>
    public class PhysicalConstants
    {
        /// <summary>
        /// One shared instance; the flipper values have public setters, so a change reaches every
        /// table that reads it.
        /// </summary>
        public static readonly PhysicalConstants Instance = new PhysicalConstants();

        public float Gravity { get; private set; }
        public float TableElasticity { get; private set; }
        public float TimeScale { get; private set; }
        public float PlungerForce { get; private set; }

        /// <summary>How far a flipper swings up from rest, in degrees.</summary>
        public float FlipperMaxAngle { get; set; }

        /// <summary>Flipper swing speeds: 500 torque is 1 radian a second.</summary>
        public float LeftFlipperTorque { get; set; }
        public float RightFlipperTorque { get; set; }

        /// <summary>
        /// Gravity is 30 table units per second squared, pointing down the table because y grows
        /// downward.
        /// </summary>
        public PhysicalConstants()
        {
            Gravity = 30f;
            TableElasticity = 0.5f;
            TimeScale = 1f;
            PlungerForce = 7f;
            FlipperMaxAngle = 50f;
            LeftFlipperTorque = 7500f;
            RightFlipperTorque = 7500f;
        }
    }
}
