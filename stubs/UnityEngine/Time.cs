// Stands in for UnityEngine.Time: simulated frame time advanced by Engine.Frame, scaled by
// timeScale; inside FixedUpdate deltaTime and time report the fixed step.
namespace UnityEngine
{
    public static class Time
    {
        static double scaled, unscaled, fixedT, delta;
        static bool inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float deltaTime { get { return inFixed ? fixedDeltaTime : (float)delta; } }
        public static float time { get { return (float)timeAsDouble; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        /// <summary>Simulated like the rest: the sum of the unscaled frame times.</summary>
        public static float realtimeSinceStartup { get { return (float)unscaled; } }

        internal static double timeAsDouble { get { return inFixed ? fixedT : scaled; } }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            delta = dt * timeScale;
            scaled += delta;
            unscaled += dt;
        }

        internal static void BeginFixed() { inFixed = true; fixedT += fixedDeltaTime; }
        internal static void EndFixed() { inFixed = false; }

        internal static void Reset()
        {
            scaled = unscaled = fixedT = delta = 0;
            inFixed = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
