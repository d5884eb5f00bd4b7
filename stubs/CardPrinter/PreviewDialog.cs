// Stand-in for the maker's CardPrinter library (CardPrinter.Preview): the preview tool window, which
// shows the card's front and back drawn with the current record's values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DesignerControls;

namespace CardPrinter.Preview
{
    public enum PreviewPanelMode
    {
        FrontAndBack,
        Front,
        Back,
    }

    public class PreviewDialog : Form
    {
        private const int Gap = 8;

        private readonly ToolStrip toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };

        private readonly ToolStripComboBox modeBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        private readonly ToolStripButton stackButton = new ToolStripButton("Stack sides") { CheckOnClick = true };

        private readonly ToolStripButton stripeButton = new ToolStripButton("Magnetic stripe") { CheckOnClick = true };

        private readonly PictureBox picture = new PictureBox { BackColor = SystemColors.AppWorkspace };

        private readonly CardDataLoader loader = new CardDataLoader(true);

        private WorkPanel front;

        private BackWorkPanel back;

        private Dictionary<string, object> data;

        private string imagesDir;

        /// <summary>How many DisableUpdateUI calls are not yet matched by EnableUpdateUI.</summary>
        private int updateLocks;

        private PreviewPanelMode mode;

        private double zoom = 1;

        private Orientation orientation;

        private bool magneticStripeVisible;

        public PreviewDialog()
        {
            Text = "Card Preview";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            modeBox.Items.AddRange(Enum.GetNames(typeof(PreviewPanelMode)));
            modeBox.SelectedIndex = 0;
            modeBox.SelectedIndexChanged += (s, e) => Mode = (PreviewPanelMode)modeBox.SelectedIndex;
            stackButton.Click += (s, e) => Orientation = stackButton.Checked ? Orientation.Vertical : Orientation.Horizontal;
            stripeButton.Click += (s, e) => SetMagneticStripeVisibility(stripeButton.Checked);
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                modeBox,
                new ToolStripButton("Zoom in", null, (s, e) => Zoom = Math.Min(1, zoom * 1.25)),
                new ToolStripButton("Zoom out", null, (s, e) => Zoom = Math.Max(0.1, zoom / 1.25)),
                stackButton,
                stripeButton,
            });
            Controls.Add(picture);
            Controls.Add(toolStrip);
            LastRenderedBitmaps = new Bitmap[2];
            Relayout();
        }

        /// <summary>Raised when the mode, zoom, orientation or magnetic stripe visibility changes.</summary>
        public event EventHandler Changed;

        /// <summary>The last drawn front and back (null for a missing side), one pixel per card unit.</summary>
        public Bitmap[] LastRenderedBitmaps { get; private set; }

        public PreviewPanelMode Mode
        {
            get => mode;
            set
            {
                if (mode == value) return;
                mode = value;
                modeBox.SelectedIndex = (int)value;
                OnChanged();
            }
        }

        public double Zoom
        {
            get => zoom;
            set
            {
                if (zoom == value) return;
                zoom = value;
                OnChanged();
            }
        }

        /// <summary>Horizontal shows the sides next to each other, Vertical one above the other.</summary>
        public Orientation Orientation
        {
            get => orientation;
            set
            {
                if (orientation == value) return;
                orientation = value;
                stackButton.Checked = value == Orientation.Vertical;
                OnChanged();
            }
        }

        public bool IsMagneticStripeVisible => magneticStripeVisible;

        public void SetMagneticStripeVisibility(bool visible)
        {
            if (magneticStripeVisible == visible) return;
            magneticStripeVisible = visible;
            stripeButton.Checked = visible;
            Render();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Holds back drawing until the matching EnableUpdateUI.</summary>
        public void DisableUpdateUI()
        {
            updateLocks++;
        }

        public void EnableUpdateUI(bool isCloud)
        {
            EnableUpdateUI(isCloud, null);
        }

        /// <param name="imagesDir">For a cloud project, the folder its image file names are under.</param>
        public void EnableUpdateUI(bool isCloud, string imagesDir)
        {
            this.imagesDir = isCloud ? imagesDir : null;
            if (updateLocks > 0) updateLocks--;
            Render();
        }

        /// <summary>Shows the sides (either may be null) with a record's values (column name to value).</summary>
        public void Set(WorkPanel front, BackWorkPanel back, Dictionary<string, object> data)
        {
            this.front = front;
            this.back = back;
            this.data = data;
            Render();
        }

        private void OnChanged()
        {
            Relayout();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void Render()
        {
            if (updateLocks > 0) return;
            Bitmap[] previous = LastRenderedBitmaps;
            LastRenderedBitmaps = new[] { RenderSide(front), RenderSide(back) };
            foreach (Bitmap bitmap in previous)
            {
                bitmap?.Dispose();
            }
            Relayout();
        }

        private Bitmap RenderSide(BaseWorkPanel panel)
        {
            if (panel == null) return null;
            if (data != null) loader.LoadCardData(panel, data, imagesDir);
            return panel.RenderCard(magneticStripeVisible);
        }

        /// <summary>Lays the shown sides out at the zoom, and sizes the window to them.</summary>
        private void Relayout()
        {
            IEnumerable<Bitmap> sides = mode == PreviewPanelMode.Front ? LastRenderedBitmaps.Take(1)
                : mode == PreviewPanelMode.Back ? LastRenderedBitmaps.Skip(1) : LastRenderedBitmaps;
            Size[] sizes = sides.Where(b => b != null).Select(b => new Size((int)(b.Width * zoom), (int)(b.Height * zoom))).ToArray();
            bool across = orientation == Orientation.Horizontal;
            int width = Gap + (across ? sizes.Sum(s => s.Width + Gap) : sizes.Select(s => s.Width + Gap).DefaultIfEmpty(0).Max());
            int height = Gap + (across ? sizes.Select(s => s.Height + Gap).DefaultIfEmpty(0).Max() : sizes.Sum(s => s.Height + Gap));
            var canvas = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                var at = new Point(Gap, Gap);
                int i = 0;
                foreach (Bitmap side in sides.Where(b => b != null))
                {
                    g.DrawImage(side, new Rectangle(at, sizes[i]));
                    at = across ? new Point(at.X + sizes[i].Width + Gap, Gap) : new Point(Gap, at.Y + sizes[i].Height + Gap);
                    i++;
                }
            }
            picture.Image?.Dispose();
            picture.Image = canvas;
            picture.Bounds = new Rectangle(0, toolStrip.Height, width, height);
            ClientSize = new Size(Math.Max(width, toolStrip.PreferredSize.Width), toolStrip.Height + height);
        }
    }
}
