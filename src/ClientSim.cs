/*
 * Simulates the receiving end of a networked object. Snapshots arrive late, and the class keeps a
 * rolling latency estimate and runs a render clock that trails client time. This lets the rendered
 * position be blended between two buffered snapshots, or projected from the newest one when no
 * pair brackets the render time. addSnapshot stores each arrival and calls setTargetTime, which
 * may move targetTime. update advances all clocks, eases renderTime toward targetTime, prunes old
 * snapshots and, at render steps, computes renderPos2. The Pos1 fields move only by local physics,
 * while localPos2 is seeded from the first snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace InterpolationTest
{
    public class ClientSim
    {
        /// <summary>
        /// Set at each render step: true when findSnapshot finds no pair around renderTime. The
        /// form fills its markers while this is set.
        /// </summary>
        public bool isExtrapolating = false;

        /// <summary>
        /// The time at which snapshots are sampled. It starts timeOffset behind the first snapshot
        /// time and is eased toward targetTime in update.
        /// </summary>
        public double renderTime = 0.0f;
        public double clientTime = 0.0f;
        /// <summary>
        /// Ring-buffer write position in measuredLatency, wrapping to 0 after latencySampleAmmount
        /// - 1.
        /// </summary>
        public int measuredLatencyIndex = 0;

        public bool firstSnapshot = true;
        public bool smoothTimerState = true;

        public double targetTime = 0.0f;

        public DateTime targetSetTime;

        private double physicsLastExecuted = 0.0f;
        private double renderLastExecuted = 0.0f;

        // Without interpolation
        public Vector2D localPos1 = new Vector2D(0, 0);
        public Vector2D localVel1 = Settings.defaultVelocity;

        public Vector2D renderPos1 = new Vector2D(0, 0);
        public Vector2D renderVel1 = Settings.defaultVelocity;

        public Vector2D localPos2 = new Vector2D(0, 0);
        public Vector2D localVel2 = Settings.defaultVelocity;

        public Vector2D renderPos2 = new Vector2D(0, 0);
        public Vector2D renderVel2 = Settings.defaultVelocity;

        public List<Snapshot> snapshots = new List<Snapshot>();
        /// <summary>
        /// Each slot holds clientTime - snapTime from one arrival. Until every slot is filled, the
        /// zero slots still count in the average and pull it toward zero.
        /// </summary>
        public double[] measuredLatency = new double[Settings.latencySampleAmmount];

        /// <summary>
        /// swex runs while extrapolating and is reset when interpolation resumes; setTargetTime
        /// reads its elapsed time.
        /// </summary>
        Stopwatch swex = new Stopwatch();
        Stopwatch swup = new Stopwatch();
        

        /// <summary>
        /// Scans adjacent pairs and returns the first index i with snapshots[i].m_time &lt;= t
        /// &lt;= snapshots[i+1].m_time. It returns -1 when there are fewer than two snapshots or t
        /// lies outside every pair, and it relies on the list being in ascending time order.
        /// Example: times 1.000, 1.033, 1.067 with t = 1.05 returns 1.
        /// </summary>
        private int findSnapshot(double t)
        {
            for (int i = 0; i < snapshots.Count - 1; i++)
            {
                Snapshot s1 = snapshots[i + 0];
                Snapshot s2 = snapshots[i + 1];
                if (t >= s1.m_time && t <= s2.m_time)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only the first snapshot sets renderTime and targetTime to snapTime - timeOffset (4
        /// snapshot steps, about 0.133 s) and seeds localPos2/localVel2.
        /// </summary>
        public void addSnapshot(double snapTime, Vector2D pos, Vector2D vel)
        {
            if (firstSnapshot == true)
            {
                firstSnapshot = false;
                renderTime = snapTime - Settings.timeOffset;
                targetTime = renderTime;
                localPos2 = pos;
                localVel2 = vel;
            }

            Snapshot s1 = new Snapshot();
            s1.m_time = snapTime;
            s1.m_pos = pos;
            s1.m_vel = vel;

            snapshots.Add(s1);
            setTargetTime(snapTime);
        }

        public void setTargetTime(double snapTime)
        {
            // Latency sample for this arrival; the slot it overwrites is the oldest once the
            // buffer has wrapped.
            measuredLatency[measuredLatencyIndex] = clientTime - snapTime;
            if (measuredLatencyIndex == Settings.latencySampleAmmount - 1)
            {
                measuredLatencyIndex = 0;
            }
            else
            {
                measuredLatencyIndex++;
            }
            double maxLatency = 0.0f;
            double averageLatency = 0.0f;
            for (int i = 0; i < Settings.latencySampleAmmount; i++)
            {
                maxLatency = Math.Max(maxLatency, Math.Abs(measuredLatency[i]));
                averageLatency += measuredLatency[i];
            }
            averageLatency /= Settings.latencySampleAmmount;
            // The time the render clock should sit at. Example: clientTime 5.0, average latency
            // 0.1, timeOffset 0.1333 gives 4.7667.
            double interpoTime = clientTime - averageLatency - Settings.timeOffset;

            double timeDiffToOffset = Math.Abs(renderTime - interpoTime);
            double timeDiffToCurrentTranlation = Math.Abs(renderTime - targetTime);

            // targetTime jumps only after extrapolating for at least extrapoTime seconds, or when
            // renderTime has drifted more than reactDifference from interpoTime. Otherwise
            // targetTime just keeps advancing by elapsed in update.
            if (swex.Elapsed.TotalMilliseconds / 1000.0f >= Settings.extrapoTime || timeDiffToOffset > Settings.reactDifference)
            {
                targetTime = interpoTime;
                System.Diagnostics.Debug.WriteLine("setTargetTime: SET at clientTIme: " + clientTime);
            }
        }

        /// <summary>
        /// Frame-rate independent blend with af = 1 - f^dt. Example: f = 0.5, dt = 0.01 gives af ≈
        /// 0.0069, so a moves 0.69% of the way to b. f = 1 leaves a unchanged, and f = 0 with dt
        /// &gt; 0 returns b.
        /// </summary>
        public double lerpDT(double a, double b, double f, double dt)
        {
            double af = 1.0f - Math.Pow(f, dt);
            return a * (1.0f - af) + b * af;
        }

        public void update(double elapsed)
        {
            // All three clocks advance together, so their gaps change only through the smoothing
            // step and target jumps.
            clientTime += elapsed;
            renderTime += elapsed;
            targetTime += elapsed;

            // Physics execution times
            if (clientTime >= physicsLastExecuted + Settings.physicsStepClient)
            {
                localPos1 += localVel1 * (clientTime - physicsLastExecuted);
                localPos2 += localVel2 * (clientTime - physicsLastExecuted);
                physicsLastExecuted = clientTime;
                System.Diagnostics.Debug.WriteLine("Client Physics Exececuted at clientTime: " + clientTime);
            }

            // Adjust render time speed by distance
            if (smoothTimerState == true)
            {
                // The clamped gap is used as f in lerpDT. Example with dt = 0.01: a gap of 0.05
                // moves renderTime about 3% of the way, a gap of 0.5 moves it about 0.7%, and a
                // gap of 1 or more leaves it unmoved.
                double k = Math.Abs(renderTime - targetTime) * 1.0f;
                k = Math.Max(k, 0.0f);
                k = Math.Min(k, 1.0f);
                renderTime = lerpDT(renderTime, targetTime, k, elapsed);
            }

            // Remove old snapshots
            while (snapshots.Count > 0)
            {
                Snapshot first = snapshots[0];
                // Drops snapshots more than snapStoreTime behind renderTime. Only the front is
                // checked because the list is time-ordered.
                if (first.m_time < renderTime - Settings.snapStoreTime)
                {
                    snapshots.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            // Render
            if (clientTime >= renderLastExecuted + Settings.renderStep)
            {
                // Not interpolated
                renderPos1 = localPos1;

                // Interpolated position
                int i = findSnapshot(renderTime);

                // Extrapolating
                if (i == -1)
                {
                    isExtrapolating = true;

                    // Start does nothing on a running stopwatch, so the extrapolation time builds
                    // up across consecutive render steps.
                    swex.Start();

                    if (snapshots.Count > 0)
                    {
                        Snapshot s = snapshots[snapshots.Count - 1];

                        // Linear projection from the newest snapshot by its velocity; renderVel2
                        // keeps its last interpolated value.
                        double tt = renderTime - s.m_time;
                        renderPos2 = s.m_pos + s.m_vel * tt;
                    }
                }
                else
                {
                    isExtrapolating = false;
                    swex.Reset();

                    Snapshot s1 = snapshots[i + 0];
                    Snapshot s2 = snapshots[i + 1];

                    double renderElapsed = renderTime - s1.m_time;
                    // Normalised by snapStep rather than the actual gap between s1 and s2, then
                    // clamped to [0,1]. Example: renderTime - s1 = 0.02 gives 0.02 / 0.0333 = 0.6.
                    double renderT = renderElapsed / Settings.snapStep;

                    renderT = Math.Max(renderT, 0.0f);
                    renderT = Math.Min(renderT, 1.0f);

                    renderPos2 = s1.m_pos + (s2.m_pos - s1.m_pos) * renderT;
                    renderVel2 = s1.m_vel + (s2.m_vel - s1.m_vel) * renderT;
                }
                // Render steps are spaced by renderStep on the client clock, independent of the
                // physics steps.
                renderLastExecuted = clientTime;
                System.Diagnostics.Debug.WriteLine("Client Render Exececuted at clientTime: " + clientTime);
            }
        }
    }
}
