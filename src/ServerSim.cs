/*
 * Simulates the sending end. It integrates serverPos2 from serverVel2 at physics steps and copies
 * that state into the valid fields. Every snapStep it packages the valid fields into a Snapshot
 * with a randomised delivery delay. Arrow keys polled through the WPF Keyboard class change the
 * velocity, and PageUp/PageDown adjust currentLag within 0 to 1 second. The form removes snapshots
 * from the list once their timers reach zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;

namespace InterpolationTest
{
    public class ServerSim
    {
        public Vector2D serverPos2 = new Vector2D(0.5f, 0.0f);
        public Vector2D serverVel2 = Settings.defaultVelocity;

        /// <summary>
        /// The state captured at the last physics step; snapshots carry these values rather than
        /// the live ones.
        /// </summary>
        public Vector2D validPos2 = new Vector2D(0.5f, 0.0f);
        public Vector2D validVel2 = Settings.defaultVelocity;

        Random rnd = new Random();

        double physicsLastExecuted = 0.0f;
        double snapLastExecuted = 0.0f;
        double snapAcc = 0.0f;
        uint physTickID = 0;
        uint snapTickID = 0;

        double serverTime = 0.0f;
        double validTime = 0.0f;

        public double currentLag = Settings.lag;

        public List<Snapshot> snapshots = new List<Snapshot>();

        public void update(double elapsed)
        {
            serverTime += elapsed;

            // Velocity change and position change
            if (Keyboard.IsKeyDown(Key.Up))
            {
                // Holding a key changes the velocity by 1 unit per second for each second held.
                serverVel2.Y += elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Down))
            {
                serverVel2.Y -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Left))
            {
                serverVel2.X -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Right))
            {
                serverVel2.X += elapsed;
            }

            if (serverTime >= physicsLastExecuted + Settings.physicsStepServer)
            {
                // Integrates over the real time since the last step, so a late step still covers
                // the whole gap.
                serverPos2 += serverVel2 * (serverTime - physicsLastExecuted);
                validPos2 = serverPos2;
                validVel2 = serverVel2;
                validTime = serverTime + 1.0f;

                physTickID++;
                physicsLastExecuted = serverTime;
                System.Diagnostics.Debug.WriteLine("Server Physics Exececuted at serverTime: " + serverTime);
            }

            // Snapshots
            if (serverTime >= snapLastExecuted + Settings.snapStep)
            {
                Snapshot s = new Snapshot();
                s.m_time = validTime;
                s.m_pos = validPos2;
                s.m_vel = validVel2;
                // Delay is currentLag times a random factor in [0.95, 1.0526). Example: a lag of
                // 0.1 gives 0.095 to about 0.105 s.
                s.m_latencyTimer = currentLag * (0.95 + 0.1026 * rnd.NextDouble());

                snapshots.Add(s);

                snapTickID++;
                snapLastExecuted = serverTime;
                System.Diagnostics.Debug.WriteLine("Server Snap Exececuted at serverTime: " + serverTime);
            }
            for (int i = 0; i < snapshots.Count; i++)
            {
                // Counts every pending delay down and clamps it at zero; zero marks a snapshot as
                // ready to deliver.
                snapshots[i].m_latencyTimer = Math.Max(snapshots[i].m_latencyTimer - elapsed, 0.0f);
            }

            if (Keyboard.IsKeyDown(Key.PageUp))
            {
                // Lag is kept within 0 to 1 second.
                currentLag = Math.Min(currentLag + elapsed, 1.0f);
            }
            if (Keyboard.IsKeyDown(Key.PageDown))
            {
                currentLag = Math.Max(currentLag - elapsed, 0.0f);
            }
        }
    }
}
