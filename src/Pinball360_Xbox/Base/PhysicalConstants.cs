namespace Pinball360.Base
{
    /// <summary>
    /// The physical constants of the tables: world units are table units (the table is 32 wide), y grows downward.
    /// </summary>
    public class PhysicalConstants
    {
        public static readonly PhysicalConstants Instance = new PhysicalConstants();

        public float Gravity { get; } = 30f;
        public float TableElasticity { get; } = 0.5f;
        public float TimeScale { get; } = 1f;
        public float PlungerForce { get; } = 7f;

        /// <summary>How far a flipper swings up from rest, in degrees.</summary>
        public float FlipperMaxAngle { get; set; } = 50f;

        /// <summary>Flipper swing speeds: 500 torque is 1 radian a second.</summary>
        public float LeftFlipperTorque { get; set; } = 7500f;
        public float RightFlipperTorque { get; set; } = 7500f;
    }
}
