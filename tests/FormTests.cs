using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterpolationTest
{
    /// <summary>
    /// Tests run one at a time: keys held through SimTests.withKey sit in one static set that every
    /// ServerSim reads.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Calls a private or protected method of the real form: its timer's tick handler, its
        /// world-to-screen mapping, or the On... methods through which Windows Forms raises the
        /// events the form handles.
        /// </summary>
        static object call(InterpolationForm form, string method, params object[] args)
        {
            // A renamed method gives null here, failing with NullReferenceException instead of a
            // clear message.
            return typeof(InterpolationForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        static T field<T>(InterpolationForm form, string name)
        {
            // Class-typed fields return the form's own objects, which tests then change; a struct
            // like cameraOffset returns a copy.
            return (T)typeof(InterpolationForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static MouseEventArgs mouse(int x, int y, int delta)
        {
            // Delta 120 is one wheel notch; 0 for button and move events.
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, delta);
        }

        [Fact]
        public void StartRunsBothSimulationsAndShowsLagInTitle()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                form.Show();
                // About 0.5 s of pumped messages, 50 × 10 ms, lets the shown form's timer tick and
                // set the title.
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
            using (InterpolationForm form = new InterpolationForm())
            {
                ServerSim server = field<ServerSim>(form, "serverSim");
                // Lag starts at 0.1 s and falls 1 per second while held: 0.1 - 0.3 would be -0.2,
                // so it stops at 0.
                SimTests.withKey(Keys.PageDown, () => server.update(0.3));
                Assert.Equal(0.0, server.currentLag);
                call(form, "update_Tick", form, EventArgs.Empty);
                Assert.StartsWith("Interpolation latency = 0 ms |", form.Text);
            }
        }

        [Fact]
        public void TickDeliversArrivedSnapshotsInTheOrderTheyWereMade()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                ServerSim server = field<ServerSim>(form, "serverSim");
                ClientSim client = field<ClientSim>(form, "clientSim");
                // Snapshot 6.0 is due at once but waits behind 5.0, which has 10 s left, so
                // nothing arrives yet.
                server.snapshots.Add(new Snapshot { m_time = 5.0, m_latencyTimer = 10.0 });
                server.snapshots.Add(new Snapshot { m_time = 6.0, m_latencyTimer = 0.0 });
                call(form, "update_Tick", form, EventArgs.Empty);
                Assert.Empty(client.snapshots);

                server.snapshots[0].m_latencyTimer = 0.0;
                call(form, "update_Tick", form, EventArgs.Empty);
                Assert.Equal(new[] { 5.0, 6.0 }, client.snapshots.ConvertAll(s => s.m_time));
            }
        }

        [Fact]
        public void PaintDrawsALoneClientAndServerSnapshot()
        {
            using (InterpolationForm form = new InterpolationForm())
            using (Bitmap bitmap = new Bitmap(form.Width, form.Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                field<ClientSim>(form, "clientSim").snapshots.Add(new Snapshot { m_pos = new Vector2D(0.5, 0.5) });
                field<ServerSim>(form, "serverSim").snapshots.Add(new Snapshot { m_pos = new Vector2D(-0.5, 0.5) });
                call(form, "OnPaint", new PaintEventArgs(g, form.ClientRectangle));
                Vector2D client = (Vector2D)call(form, "worldToScreen", new Vector2D(0.5, 0.5));
                Vector2D server = (Vector2D)call(form, "worldToScreen", new Vector2D(-0.5, 0.5));
                // Samples 2 px left of each mapped point: gray marks the client, black the server.
                Assert.Equal(Color.Gray.ToArgb(), bitmap.GetPixel((int)client.X - 2, (int)client.Y).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel((int)server.X - 2, (int)server.Y).ToArgb());
            }
        }

        [Fact]
        public void KeyTTurnsTimeSmoothingOffInTitle()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                call(form, "OnKeyPress", new KeyPressEventArgs('t'));
                call(form, "update_Tick", form, EventArgs.Empty);
                Assert.False(field<ClientSim>(form, "clientSim").smoothTimerState);
                Assert.EndsWith("| Time smoothing: no", form.Text);
            }
        }

        [Fact]
        public void KeysASetTheServerVelocityAnd1To4SetBoth()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                ServerSim server = field<ServerSim>(form, "serverSim");
                ClientSim client = field<ClientSim>(form, "clientSim");
                server.serverVel2 = new Vector2D(3, 3);
                call(form, "OnKeyPress", new KeyPressEventArgs('a'));
                Assert.Equal(client.localVel1, server.serverVel2);

                double[] speeds = { 0.0, 0.1, 0.5, 5.0 };
                for (int i = 0; i < 4; i++)
                {
                    call(form, "OnKeyPress", new KeyPressEventArgs((char)('1' + i)));
                    Assert.Equal(new Vector2D(0, speeds[i]), client.localVel1);
                    Assert.Equal(new Vector2D(0, speeds[i]), server.serverVel2);
                }
            }
        }

        [Fact]
        public void WheelZoomsInAndOut()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                call(form, "OnMouseWheel", mouse(0, 0, 120));
                // One notch in multiplies the default scale 100 by 1 + 0.1 × scroll lines; with 3
                // lines that is 130.
                Assert.Equal(100.0 * (1.0 + 0.1 * SystemInformation.MouseWheelScrollLines), field<double>(form, "cameraScale"), 9);
                call(form, "OnMouseWheel", mouse(0, 0, -120));
                call(form, "OnMouseWheel", mouse(0, 0, -120));
                Assert.True(field<double>(form, "cameraScale") < 100.0);
            }
        }

        [Fact]
        public void DragPansOnlyWhileTheButtonIsDown()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                // Press at (10,10), last move (40,0): a (+30, -10) px drag, which at scale 100
                // moves the offset by (-0.3, -0.1); the move after release is ignored.
                call(form, "OnMouseDown", mouse(10, 10, 0));
                call(form, "OnMouseMove", mouse(30, 0, 0));
                call(form, "OnMouseMove", mouse(40, 0, 0));
                call(form, "OnMouseUp", mouse(0, 0, 0));
                call(form, "OnMouseMove", mouse(80, 80, 0));
                Vector2D offset = field<Vector2D>(form, "cameraOffset");
                Assert.Equal(-0.3, offset.X, 9);
                Assert.Equal(-0.1, offset.Y, 9);
            }
        }
    }
}
