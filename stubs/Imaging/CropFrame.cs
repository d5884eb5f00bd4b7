// Stand-ins for the maker's UI.Common crop frame: CropLabel, the frame shown over the picture of
// the image windows, and PickBox, the sizing handles that let the user move and size it.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UI.Common
{
    /// <summary>A label drawn as a frame only: its inside shows what lies under it when its back colour is transparent.</summary>
    public class CropLabel : Label
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Color.White) { DashStyle = DashStyle.Dash })
            {
                e.Graphics.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }

    /// <summary>
    /// Eight handles on the edges of a control, in its parent: dragging the control moves it,
    /// dragging a handle sizes it, keeping <see cref="Ratio"/> when <see cref="LockProportion"/>.
    /// </summary>
    public class PickBox
    {
        private const int HandleSize = 8;
        private readonly Panel[] handles = new Panel[8];
        private Control control;
        private Point dragStart;
        private Rectangle boundsAtStart;

        /// <summary>Height per unit width of the control.</summary>
        public double Ratio { get; set; }

        public bool LockProportion { get; set; }

        public int HandleBoxHeight => HandleSize;

        /// <summary>Makes the control movable with the mouse and puts the handles around it.</summary>
        public void WireControl(Control ctl)
        {
            control = ctl;
            ctl.Cursor = Cursors.SizeAll;
            ctl.MouseDown += StartDrag;
            ctl.MouseMove += (s, e) => Drag(Point.Empty, (Control)s, e);
            int i = 0;
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (dx == 0 && dy == 0)
                    {
                        continue;
                    }
                    var handle = new Panel
                    {
                        Size = new Size(HandleSize, HandleSize),
                        BackColor = Color.White,
                        BorderStyle = BorderStyle.FixedSingle,
                        Tag = new Point(dx, dy),
                        Cursor = dx == 0 ? Cursors.SizeNS : dy == 0 ? Cursors.SizeWE : dx == dy ? Cursors.SizeNWSE : Cursors.SizeNESW,
                    };
                    handle.MouseDown += StartDrag;
                    handle.MouseMove += (s, e) => Drag((Point)((Control)s).Tag, (Control)s, e);
                    ctl.Parent.Controls.Add(handle);
                    handles[i++] = handle;
                }
            }
            ShowHandles();
        }

        /// <summary>Puts the handles around the control's current bounds.</summary>
        public void RebindControl(Control ctl)
        {
            control = ctl;
            ShowHandles();
        }

        public void ShowHandles()
        {
            if (handles[0] == null)
            {
                return;
            }
            Rectangle b = control.Bounds;
            foreach (Panel handle in handles)
            {
                var d = (Point)handle.Tag;
                handle.Location = new Point(b.Left + (d.X + 1) * b.Width / 2 - HandleSize / 2, b.Top + (d.Y + 1) * b.Height / 2 - HandleSize / 2);
                handle.BringToFront();
            }
        }

        private void StartDrag(object sender, MouseEventArgs e)
        {
            dragStart = ((Control)sender).PointToScreen(e.Location);
            boundsAtStart = control.Bounds;
        }

        /// <summary>
        /// Follows the mouse while the left button is down: direction (0, 0) moves the control,
        /// otherwise the edges on the handle's sides (-1 left/top, 1 right/bottom) follow and the
        /// opposite edges stay.
        /// </summary>
        private void Drag(Point direction, Control sender, MouseEventArgs e)
        {
            int dx = direction.X, dy = direction.Y;
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Point m = sender.PointToScreen(e.Location);
            Rectangle s = boundsAtStart;
            int moveX = m.X - dragStart.X, moveY = m.Y - dragStart.Y;
            if (dx == 0 && dy == 0)
            {
                control.Location = new Point(s.X + moveX, s.Y + moveY);
                ShowHandles();
                return;
            }
            int w = Math.Max(2 * HandleSize, s.Width + dx * moveX);
            int h = Math.Max(2 * HandleSize, s.Height + dy * moveY);
            if (LockProportion && Ratio > 0)
            {
                if (dx != 0)
                {
                    h = (int)Math.Round(w * Ratio);
                }
                else
                {
                    w = (int)Math.Round(h / Ratio);
                }
            }
            else
            {
                Ratio = (double)h / w;
            }
            int x = dx < 0 ? s.Right - w : dx > 0 ? s.Left : s.Left + (s.Width - w) / 2;
            int y = dy < 0 ? s.Bottom - h : dy > 0 ? s.Top : s.Top + (s.Height - h) / 2;
            control.Bounds = new Rectangle(x, y, w, h);
            ShowHandles();
        }
    }
}
