// Stand-in for the maker's DesignerControls library: the image control of the card and of the
// form view. A constant image shows its own Image (embedded, or loaded from ImagePath); a bound one
// shows the record's picture, from the column the project's image properties name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Common;
using static Common.Enums;

namespace DesignerControls
{
    public class ImageControl : Control, ICardElement
    {
        private static Image defaultImage;

        private Image image;

        /// <summary>The image this control loaded itself, disposed when it is replaced.</summary>
        private Image ownedImage;

        private int loadCount;

        public ImageControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>The "no picture" placeholder.</summary>
        public static Image DefaultImage => defaultImage ?? (defaultImage = CreateDefaultImage());

        public DataSources DataSource { get; set; }

        /// <summary>The id of the project's image properties row (TBL_ImageProperties) the control shows; negative when unbound.</summary>
        public int DataSourceFilter2 { get; set; } = -1;

        /// <summary>The project's data source properties, which hold the image properties rows.</summary>
        public DataSourceProperties DataSourceProperties { get; set; }

        /// <summary>The bound column's name, or null.</summary>
        public object DataSourcePropertyWrapper => ImageProperties?.DS_COLUMN_NAME.Trim();

        /// <summary>Whether the image is being loaded.</summary>
        public bool IsLoading { get; set; }

        /// <summary>Whether the constant image is stored in the project (else it is read from ImagePath).</summary>
        public bool EmbeddedResource { get; set; }

        public string ImagePath { get; set; }

        public bool IsExportable { get; set; } = true;

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                Invalidate();
            }
        }

        private DataSourceProperties.TBL_ImagePropertiesRow ImageProperties =>
            DataSourceFilter2 < 0 ? null : DataSourceProperties?.TBL_ImageProperties.Select(string.Format("id='{0}'", DataSourceFilter2)).FirstOrDefault();

        /// <summary>Loads the image file in the background, then shows it (the placeholder when it cannot be read).</summary>
        public void LoadParallelyFromFile(string path)
        {
            IsLoading = true;
            int load = ++loadCount;
            TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            Task.Run(() => LoadFile(path)).ContinueWith(task =>
            {
                // A later load has replaced this one.
                if (load != loadCount)
                {
                    if (task.Status == TaskStatus.RanToCompletion) task.Result.Dispose();
                    return;
                }
                ShowOwnedImage(task.Status == TaskStatus.RanToCompletion ? task.Result : null);
                if (task.IsFaulted) Image = DefaultImage;
                IsLoading = false;
            }, scheduler);
        }

        public void LoadData(Dictionary<string, object> record, string imagesDir)
        {
            var column = (string)DataSourcePropertyWrapper;
            if (DataSource != DataSources.DataSource || column == null) return;
            switch (DataSourceMethods.ValueOf(record, column))
            {
                case Image picture:
                    ShowOwnedImage(new Bitmap(picture));
                    break;
                case byte[] bytes when bytes.Length > 0:
                    ShowOwnedImage(FromBytes(bytes));
                    break;
                case string name when name.Trim().Length > 0:
                    string path = ResolvePath(name.Trim(), imagesDir);
                    ShowOwnedImage(File.Exists(path) ? LoadFile(path) : null);
                    break;
                default:
                    ShowOwnedImage(null);
                    break;
            }
        }

        public void Draw(Graphics g)
        {
            DrawImage(g, Bounds);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawImage(e.Graphics, ClientRectangle);
        }

        /// <summary>Draws the image as large as it fits in the bounds, centred, keeping its proportions.</summary>
        private void DrawImage(Graphics g, Rectangle bounds)
        {
            if (image == null || image.Width == 0 || image.Height == 0) return;
            float scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
            var size = new SizeF(image.Width * scale, image.Height * scale);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height);
        }

        /// <summary>
        /// The file a column's file name means: under the cloud project's image folder, else as the
        /// image properties say (a full path, or a name under DS_INIT_PATH).
        /// </summary>
        private string ResolvePath(string name, string imagesDir)
        {
            if (imagesDir != null) return Path.Combine(imagesDir, name);
            DataSourceProperties.TBL_ImagePropertiesRow properties = ImageProperties;
            return properties.ED_SAVE_FULL_PATH ? Path.GetFullPath(name) : Path.Combine(properties.DS_INIT_PATH, name);
        }

        private void ShowOwnedImage(Image loaded)
        {
            Image previous = ownedImage;
            ownedImage = loaded;
            Image = loaded;
            previous?.Dispose();
        }

        private static Image LoadFile(string path) => FromBytes(File.ReadAllBytes(path));

        /// <summary>A bitmap copied out of the bytes, so it needs no open stream.</summary>
        private static Image FromBytes(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            using (Image picture = Image.FromStream(stream))
            {
                return new Bitmap(picture);
            }
        }

        private static Image CreateDefaultImage()
        {
            var bitmap = new Bitmap(150, 180);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Gainsboro);
                g.FillEllipse(Brushes.DarkGray, 45, 25, 60, 70);
                g.FillEllipse(Brushes.DarkGray, 15, 105, 120, 130);
            }
            return bitmap;
        }
    }
}
