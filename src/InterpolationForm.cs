/*
 * A Windows Forms window drives both simulations from a timer and hands each server snapshot to
 * the client once its simulated delay runs out. It also draws every position over a world grid.
 * Each tick repaints, measures the real elapsed seconds, updates the server and then the client,
 * delivers due snapshots and recentres the camera on renderPos1. Dragging pans through
 * cameraOffset, the wheel zooms cameraScale, and keys toggle time smoothing or set matching client
 * and server velocities. Gray squares are client-held snapshots and black squares are snapshots
 * still in flight. Green and cyan mark the snapshot-driven positions, filled while extrapolating.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace InterpolationTest
{

    public class InterpolationForm : Form
    {

        /// <summary>
        /// Measures real time between ticks; it is restarted every tick so each reading is one
        /// tick's duration.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        Random rnd = new Random();
        System.Windows.Forms.Timer timer1;

        /// <summary>
        /// World point drawn at the screen centre, recomputed every tick.
        /// </summary>
        Vector2D cameraPos = new Vector2D(0f, 0f);

        /// <summary>
        /// Pixels per world unit; worldToScreen multiplies by it and the drag handler divides by
        /// it.
        /// </summary>
        double cameraScale = 100f;
        bool mouseMove = false;
        /// <summary>
        /// Pan in world units, added to renderPos1 to get cameraPos.
        /// </summary>
        Vector2D cameraOffset = new Vector2D(0, 0);
        Vector2D clickPos = new Vector2D(0f, 0f);


        private ServerSim serverSim = new ServerSim();
        private ClientSim clientSim = new ClientSim();

        private System.ComponentModel.IContainer components = null;

        public InterpolationForm()
        {
            InitializeComponent();
            this.DoubleBuffered = true;

            // The timer is added to this container, so Dispose releases it.
            components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);

            timer1.Enabled = true;
            // Real tick spacing is set by the system timer rather than this interval, so
            // update_Tick measures elapsed time with sw instead of assuming it.
            timer1.Interval = 1;
            timer1.Tick += update_Tick;

            sw.Start();
        }

        private void update_Tick(object sender, EventArgs e)
        {
            // Paints the state left by the previous tick before this tick's updates.
            Refresh();

            double elapsed = sw.Elapsed.TotalMilliseconds / 1000.0f;
            sw.Restart();

            serverSim.update(elapsed);
            clientSim.update(elapsed);

            // Delivers only from the front and stops at the first snapshot still in flight. A
            // later snapshot with a shorter random delay therefore waits, and the client list
            // stays in time order.
            while (serverSim.snapshots.Count > 0)
            {
                Snapshot first = serverSim.snapshots[0];
                if (first.m_latencyTimer > 0.0f)
                {
                    break;
                }

                serverSim.snapshots.RemoveAt(0);
                clientSim.addSnapshot(first.m_time, first.m_pos, first.m_vel);
            }

            // The camera follows the local render position, not the snapshot-driven one.
            cameraPos = clientSim.renderPos1 + cameraOffset;

            this.Text = "Interpolation latency = " + (int)(serverSim.currentLag * 1000.0f) + " ms | Time smoothing: " + (clientSim.smoothTimerState == true ? "yes" : "no");
        }

        /// <summary>
        /// Centres on the window size minus 16 pixels and flips Y so that world up is screen up.
        /// Example: width 512 gives a centre at 248, and a point 1 unit right of cameraPos at scale
        /// 100 lands at x = 348.
        /// </summary>
        private Vector2D worldToScreen(Vector2D pos)
        {
            double pg_width = (this.Width - 16);
            double pg_height = (this.Height - 16);
            double center_x = pg_width * 0.5f;
            double center_y = pg_height * 0.5f;
            double screen_x = (pos.X - cameraPos.X) * cameraScale + center_x;
            double screen_y = -(pos.Y - cameraPos.Y) * cameraScale + center_y;
            return new Vector2D(screen_x, screen_y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.Clear(this.BackColor);

            // Draw grid
            double grid_size = 100.0f;
            // Lines run from -100 to 100 at 1-unit spacing. The 0.001 margin keeps the last line
            // despite floating-point build-up in i.
            for (double i = -grid_size; i <= grid_size + 0.001; i += 1.0f)
            {
                Vector2D grid_st = worldToScreen(new Vector2D(i, -grid_size));
                Vector2D grid_en = worldToScreen(new Vector2D(i, +grid_size));
                g.DrawLine(Pens.Blue, (float)grid_st.X, (float)grid_st.Y, (float)grid_en.X, (float)grid_en.Y);

                grid_st = worldToScreen(new Vector2D(-grid_size, i));
                grid_en = worldToScreen(new Vector2D(+grid_size, i));
                g.DrawLine(Pens.Blue, (float)grid_st.X, (float)grid_st.Y, (float)grid_en.X, (float)grid_en.Y);
            }

            // Draw origo
            {
                Vector2D pos = worldToScreen(new Vector2D(0.0f, 0.0f));
                // A 16-pixel circle marks the world origin.
                Rectangle rect = new Rectangle((int)pos.X - 8, (int)pos.Y - 8, 16, 16);
                g.DrawEllipse(Pens.Blue, rect);
            }

            // Draw client snapshots
            for (int i = 0; i < clientSim.snapshots.Count; i++)
            {
                Snapshot s = clientSim.snapshots[i];
                Vector2D pos = worldToScreen(s.m_pos);
                Rectangle rect = new Rectangle((int)pos.X - 2, (int)pos.Y - 2, 4, 4);
                g.DrawRectangle(Pens.Gray, rect);
            }

            // Draw server snapshots
            for (int i = 0; i < serverSim.snapshots.Count; i++)
            {
                Snapshot s = serverSim.snapshots[i];
                Vector2D pos = worldToScreen(s.m_pos);
                Rectangle rect = new Rectangle((int)pos.X - 2, (int)pos.Y - 2, 4, 4);
                g.DrawRectangle(Pens.Black, rect);
            }

            // Draw local
            {
                Vector2D pos = worldToScreen(clientSim.localPos1);
                Rectangle rect = new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8);
                g.DrawEllipse(Pens.Red, rect);
            }

            // Draw render
            {
                Vector2D pos = worldToScreen(clientSim.renderPos1);
                Rectangle rect = new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8);
                g.DrawEllipse(Pens.Pink, rect);
            }

            // Draw server
            {
                Vector2D pos = worldToScreen(serverSim.serverPos2);
                Rectangle rect = new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8);
                g.DrawEllipse(Pens.Purple, rect);
            }

            // Draw interpolated local
            {
                Vector2D pos = worldToScreen(clientSim.localPos2);
                Rectangle rect = new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8);
                if (clientSim.isExtrapolating)
                {
                    g.FillEllipse(Brushes.Green, rect);
                }
                else
                {
                    g.DrawEllipse(Pens.Green, rect);
                }
            }

            // Draw render interpolated
            {
                Vector2D pos = worldToScreen(clientSim.renderPos2);
                Rectangle rect = new Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8);
                if (clientSim.isExtrapolating)
                {
                    g.FillEllipse(Brushes.Cyan, rect);
                }
                else
                {
                    g.DrawEllipse(Pens.Cyan, rect);
                }
            }
        }

        private void InterpolationForm_MouseWheel(object sender, MouseEventArgs e)
        {
            // Delta is 120 per wheel notch. Example: one notch forward with 3 scroll lines gives
            // 3, so the scale is multiplied by 1.3; one notch back multiplies it by 0.7.
            double numberOfTextLinesToMove = ((double)e.Delta * SystemInformation.MouseWheelScrollLines / 120.0);
            cameraScale *= (1.0 + numberOfTextLinesToMove * 0.1);
        }

        private void InterpolationForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // T switches the renderTime smoothing in ClientSim.update on or off.
            if (e.KeyChar == 'T' || e.KeyChar == 't')
            {
                clientSim.smoothTimerState = !clientSim.smoothTimerState;
            }
            if (e.KeyChar == 'A' || e.KeyChar == 'a')
            {
                Console.WriteLine("Resetting server velocity");
                serverSim.serverVel2 = clientSim.localVel1;
            }
            if (e.KeyChar == '1')
            {
                // Keys 1 to 4 set the same velocity on the client's local object and the server,
                // so their markers move in step.
                clientSim.localVel1 = new Vector2D(0.0f, 0.0f);
                serverSim.serverVel2 = new Vector2D(0.0f, 0.0f);
            }
            if (e.KeyChar == '2')
            {
                clientSim.localVel1 = new Vector2D(0.0f, 0.1);
                serverSim.serverVel2 = new Vector2D(0.0f, 0.1);
            }
            if (e.KeyChar == '3')
            {
                clientSim.localVel1 = new Vector2D(0.0f, 0.5f);
                serverSim.serverVel2 = new Vector2D(0.0f, 0.5f);
            }
            if (e.KeyChar == '4')
            {
                clientSim.localVel1 = new Vector2D(0.0f, 5.0f);
                serverSim.serverVel2 = new Vector2D(0.0f, 5.0f);
            }
        }

        private void InterpolationForm_MouseDown(object sender, MouseEventArgs e)
        {
            mouseMove = true;
            // Screen pixels; each move measures its drag delta from here.
            clickPos = new Vector2D(e.X, e.Y);
        }

        private void InterpolationForm_MouseUp(object sender, MouseEventArgs e)
        {
            mouseMove = false;
        }

        private void InterpolationForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseMove)
            {
                // The drag delta is converted to world units. X is subtracted so the view follows
                // the cursor, and Y is added because screen Y is flipped. Example: dragging 50 px
                // right at scale 100 subtracts 0.5.
                cameraOffset.X -= (e.X - clickPos.X) / cameraScale;
                cameraOffset.Y += (e.Y - clickPos.Y) / cameraScale;
                clickPos = new Vector2D(e.X, e.Y);
            }
        }

        /// <summary>
        /// Disposes the container holding the timer before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixes the window at 512x512 and wires the key and mouse handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // InterpolationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 473);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(512, 512);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(512, 512);
            this.Name = "InterpolationForm";
            this.Text = "Interpolation Test App";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InterpolationForm_KeyPress);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseUp);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.InterpolationForm_MouseWheel);
            this.ResumeLayout(false);

        }

    }
}
