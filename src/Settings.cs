/*
 * Tuning values shared by the client, server and form; all are static and mutable, and times are
 * in seconds.
 */
namespace InterpolationTest
{
    public class Settings
    {
        public static double physicsStepClient = 0.01;
        public static double physicsStepServer = 0.01;
        public static double renderStep = 0.01;
        public static double snapStoreTime = 1.0f;
        /// <summary>
        /// 30 snapshots per second, about 0.0333 s apart.
        /// </summary>
        public static double snapStep = 1.0f / 30.0f;
        /// <summary>
        /// Four snapshot intervals, about 0.133 s.
        /// </summary>
        public static double timeOffset = Settings.snapStep * 4.0f;
        public static int latencySampleAmmount = 20; // Number of times to sample
        public static double extrapoTime = 0.01; // Seconds
        public static double reactDifference = 0.06; // Offset when to react
        public static double lag = 0.1;

        public static Vector2D defaultVelocity = new Vector2D(0.0f, 0.5f);

        public Settings()
        {
        }
    }
}
