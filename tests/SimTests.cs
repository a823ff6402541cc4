using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace InterpolationTest
{
    public class SimTests
    {
        /// <summary>
        /// Holds a key while the action runs: WM_KEYDOWN, then WM_KEYUP, through the message
        /// filters as the message loop sends them. The first update asks for the keyboard, which
        /// starts it listening, as on the program's first tick.
        /// </summary>
        public static void withKey(Keys key, Action action)
        {
            new ServerSim().update(0.0);
            Message down = Message.Create(IntPtr.Zero, 0x100, (IntPtr)(int)key, IntPtr.Zero);
            Message up = Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)key, IntPtr.Zero);
            Application.FilterMessage(ref down);
            try
            {
                action();
            }
            finally
            {
                Application.FilterMessage(ref up);
            }
        }

        [Theory]
        [InlineData(Keys.Up, 0.0, 0.75)]
        [InlineData(Keys.Down, 0.0, 0.25)]
        [InlineData(Keys.Left, -0.25, 0.5)]
        [InlineData(Keys.Right, 0.25, 0.5)]
        public void ArrowKeySteersServerVelocityWhileHeld(Keys key, double x, double y)
        {
            // Velocity starts at (0, 0.5) and steers 1 per second only while held: Up gives 0.75.
            ServerSim server = new ServerSim();
            withKey(key, () => server.update(0.25));
            server.update(0.25);
            Assert.Equal(new Vector2D(x, y), server.serverVel2);
        }

        [Fact]
        public void PageUpAndPageDownChangeLagUpTo1()
        {
            ServerSim server = new ServerSim();
            // From lag 0.1, 0.25 s raises it to 0.35; another 1.0 s would reach 1.35 but stops at
            // 1.
            withKey(Keys.PageUp, () =>
            {
                server.update(0.25);
                Assert.Equal(0.35, server.currentLag, 9);
                server.update(1.0);
            });
            Assert.Equal(1.0, server.currentLag);
            withKey(Keys.PageDown, () => server.update(0.25));
            Assert.Equal(0.75, server.currentLag, 9);
        }

        [Fact]
        public void ServerMakesSnapshotsEachSnapStepWithLagDelayCountingDown()
        {
            ServerSim server = new ServerSim();
            server.update(Settings.snapStep / 2);
            Assert.Empty(server.snapshots);
            server.update(Settings.snapStep / 2);
            server.update(Settings.snapStep);
            Assert.Equal(2, server.snapshots.Count);

            Snapshot s = server.snapshots[1];
            // The server clock starts at 1.0, so the second snapshot, after two steps, is stamped
            // 1.0 + 2 × snapStep.
            Assert.Equal(2 * Settings.snapStep + 1.0, s.m_time, 9);
            Assert.Equal(server.serverPos2, s.m_pos);
            Assert.InRange(s.m_latencyTimer + Settings.snapStep, 0.095, 0.1053);
            server.update(0.2);
            Assert.Equal(0.0, s.m_latencyTimer);
        }

        [Fact]
        public void ClientInterpolatesBetweenSnapshotsAndExtrapolatesPastThem()
        {
            ClientSim client = new ClientSim();
            client.addSnapshot(1.0, new Vector2D(0, 0), new Vector2D(0, 1));
            client.addSnapshot(1.0 + Settings.snapStep, new Vector2D(0, Settings.snapStep), new Vector2D(0, 1));
            // Starting 0.02 s before a quarter of the way from 1.0 to the next snapshot, the
            // update lands there: Y = snapStep / 4.
            client.renderTime = client.targetTime = 1.0 + Settings.snapStep / 4 - 0.02;
            client.update(0.02);
            Assert.False(client.isExtrapolating);
            Assert.Equal(Settings.snapStep / 4, client.renderPos2.Y, 9);

            client.update(0.1);
            Assert.True(client.isExtrapolating);
            // Past the last snapshot, position follows velocity 1 from Y 0 at time 1.0, so Y
            // equals renderTime - 1.0.
            Assert.Equal(client.renderTime - 1.0, client.renderPos2.Y, 9);
        }

        [Fact]
        public void RenderClockEasesTowardTargetOnlyWithSmoothing()
        {
            ClientSim client = new ClientSim();
            client.targetTime = 0.5;
            client.update(0.1);
            // Smoothing closes part of the 0.5 s gap; without it the gap stays.
            Assert.InRange(client.targetTime - client.renderTime, 0.0, 0.49);

            client.smoothTimerState = false;
            double gap = client.targetTime - client.renderTime;
            client.update(0.1);
            Assert.Equal(gap, client.targetTime - client.renderTime, 9);
        }

        [Fact]
        public void TargetMovesOnlyWhenFarFromLatencyTimeOrAfterExtrapolating()
        {
            ClientSim client = new ClientSim();
            // Latency time here is -timeOffset; within reactDifference of it the target keeps 7.0,
            // beyond it jumps there.
            double latencyTime = -Settings.timeOffset;
            client.targetTime = 7.0;
            client.renderTime = latencyTime + Settings.reactDifference - 0.01;
            client.setTargetTime(0.0);
            Assert.Equal(7.0, client.targetTime);

            client.renderTime = latencyTime + Settings.reactDifference + 0.01;
            client.setTargetTime(0.0);
            Assert.Equal(latencyTime, client.targetTime, 9);

            // With no snapshots this update extrapolates, after which even an exact render time
            // moves the target.
            client.update(0.02);
            Thread.Sleep(20);
            client.targetTime = 7.0;
            client.renderTime = latencyTime = client.clientTime - Settings.timeOffset;
            client.setTargetTime(client.clientTime);
            Assert.Equal(latencyTime, client.targetTime, 9);
        }

        [Fact]
        public void LatencySamplesWrapAroundTheRing()
        {
            ClientSim client = new ClientSim();
            // N + 1 calls wrap the ring: the last, at -N, stores N in slot 0, leaving the index at
            // 1.
            for (int i = 0; i <= Settings.latencySampleAmmount; i++)
            {
                client.setTargetTime(-i);
            }
            Assert.Equal(1, client.measuredLatencyIndex);
            Assert.Equal(Settings.latencySampleAmmount, client.measuredLatency[0]);
        }

        [Fact]
        public void ClientDropsSnapshotsMoreThanSnapStoreTimeBehindRenderTime()
        {
            ClientSim client = new ClientSim();
            client.addSnapshot(0.0, new Vector2D(0, 0), new Vector2D(0, 0));
            client.addSnapshot(1.0, new Vector2D(0, 0), new Vector2D(0, 0));
            client.smoothTimerState = false;
            // Render time becomes snapStoreTime + 0.51, so the snapshot at 0.0 is too old; 1.0
            // stays.
            client.renderTime = Settings.snapStoreTime + 0.5;
            client.update(0.01);
            Assert.Equal(new[] { 1.0 }, client.snapshots.ConvertAll(s => s.m_time));
        }

        [Fact]
        public void LerpDTReachesBAtZeroAndStaysAtAAtOne()
        {
            Assert.Equal(5.0, new ClientSim().lerpDT(2.0, 5.0, 0.0, 0.1));
            Assert.Equal(2.0, new ClientSim().lerpDT(2.0, 5.0, 1.0, 0.1));
        }
    }
}
