using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterpolationTest
{
    public class FormTests
    {
        /// <summary>
        /// The real form, with its events raised through the protected handlers Windows Forms
        /// calls, and one timer tick run on demand.
        /// </summary>
        class TestForm : InterpolationForm
        {
            public ServerSim server { get { return Field<ServerSim>(this, "serverSim"); } }
            public ClientSim client { get { return Field<ClientSim>(this, "clientSim"); } }

            public void tick()
            {
                typeof(InterpolationForm).GetMethod("update_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { this, EventArgs.Empty });
            }

            public void press(char c)
            {
                OnKeyPress(new KeyPressEventArgs(c));
            }

            public void wheel(int delta)
            {
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
            }

            public void mouseDown(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }

            public void mouseMove(int x, int y)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            }

            public void mouseUp()
            {
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            }
        }

        /// <summary>
        /// Reads a field that nothing public shows, declared on the object's type or a base type.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null)
                {
                    return (T)f.GetValue(o);
                }
            }
            throw new MissingFieldException(name);
        }

        [Fact]
        public void StartRunsBothSimulationsAndShowsLagInTitle()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                form.Show();
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal("Interpolation latency = 100 ms | Time smoothing: yes", form.Text);
            }
        }

        [Fact]
        public void PageDownLowersLagToZeroAndTitleShowsIt()
        {
            using (TestForm form = new TestForm())
            {
                SimTests.withKey(Keys.PageDown, () => form.server.update(0.3));
                Assert.Equal(0.0, form.server.currentLag);
                form.tick();
                Assert.StartsWith("Interpolation latency = 0 ms |", form.Text);
            }
        }

        [Fact]
        public void TickDeliversArrivedSnapshotsInTheOrderTheyWereMade()
        {
            using (TestForm form = new TestForm())
            {
                form.server.snapshots.Add(new Snapshot { m_time = 5.0, m_latencyTimer = 10.0 });
                form.server.snapshots.Add(new Snapshot { m_time = 6.0, m_latencyTimer = 0.0 });
                form.tick();
                Assert.Empty(form.client.snapshots);

                form.server.snapshots[0].m_latencyTimer = 0.0;
                form.tick();
                Assert.Equal(new[] { 5.0, 6.0 }, form.client.snapshots.ConvertAll(s => s.m_time));
                Assert.Equal(0, form.server.snapshots.Count);
            }
        }

        [Fact]
        public void KeyTTurnsTimeSmoothingOffInTitle()
        {
            using (TestForm form = new TestForm())
            {
                form.press('t');
                form.tick();
                Assert.False(form.client.smoothTimerState);
                Assert.EndsWith("| Time smoothing: no", form.Text);
            }
        }

        [Fact]
        public void KeysASetTheServerVelocityAnd1To4SetBoth()
        {
            using (TestForm form = new TestForm())
            {
                form.server.serverVel2 = new Vector2D(3, 3);
                form.press('a');
                Assert.Equal(form.client.localVel1, form.server.serverVel2);

                char[] keys = { '1', '2', '3', '4' };
                double[] speeds = { 0.0, 0.1, 0.5, 5.0 };
                for (int i = 0; i < keys.Length; i++)
                {
                    form.press(keys[i]);
                    Assert.Equal(new Vector2D(0, speeds[i]), form.client.localVel1);
                    Assert.Equal(new Vector2D(0, speeds[i]), form.server.serverVel2);
                }
            }
        }

        [Fact]
        public void WheelZoomsInAndOut()
        {
            using (TestForm form = new TestForm())
            {
                form.wheel(120);
                Assert.Equal(100.0 * (1.0 + 0.1 * SystemInformation.MouseWheelScrollLines), Field<double>(form, "cameraScale"), 9);
                form.wheel(-120);
                form.wheel(-120);
                Assert.True(Field<double>(form, "cameraScale") < 100.0);
            }
        }

        [Fact]
        public void DragPansOnlyWhileTheButtonIsDown()
        {
            using (TestForm form = new TestForm())
            {
                form.mouseDown(10, 10);
                form.mouseMove(30, 0);
                form.mouseMove(40, 0);
                form.mouseUp();
                form.mouseMove(80, 80);
                Vector2D offset = Field<Vector2D>(form, "cameraOffset");
                Assert.Equal(-0.3, offset.X, 9);
                Assert.Equal(-0.1, offset.Y, 9);
            }
        }
    }
}
