// Stand-in for the maker's BLM library: the card model the badge printer reads from a project file
// (its <FrontPanel>/<Control type="..."> nodes, each built as its DesignerControls control).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Common;

namespace BLM
{
    public class ProjectReader
    {
        /// <summary>
        /// Reads a project file's design. A project file holds one design: it is card 0, whether or
        /// not the project is converted to a multi-design one.
        /// </summary>
        /// <param name="validate">Refuse a file whose front has no work panel.</param>
        public CardProject Read(string path, bool validate, bool convertToMultiDesign)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            var front = new CardPanel(doc.SelectNodes("//FrontPanel/Control").Cast<XmlNode>().Select(node => new CardControl(node)));
            if (validate && front.GetControl(CardControlType.Base) == null)
            {
                throw new InvalidDataException("The project's front has no work panel: " + path);
            }
            return new CardProject(new Card(front));
        }
    }

    public class CardProject
    {
        private readonly Card[] cards;

        public CardProject(params Card[] cards)
        {
            this.cards = cards;
        }

        public Card GetCard(int index) => cards[index];
    }

    public class Card
    {
        public Card(CardPanel frontPanel)
        {
            FrontPanel = frontPanel;
        }

        public CardPanel FrontPanel { get; }
    }

    /// <summary>A card side: its work panel and the controls on it, in the file's order.</summary>
    public class CardPanel
    {
        public CardPanel(IEnumerable<CardControl> controls)
        {
            Controls = controls.ToList();
        }

        public List<CardControl> Controls { get; }

        /// <summary>The first control of a type, or null.</summary>
        public CardControl GetControl(CardControlType type) => Controls.FirstOrDefault(c => c.Type == type);
    }

    public enum CardControlType
    {
        /// <summary>The side's work panel.</summary>
        Base,
        Label,
        Other,
    }

    /// <summary>A control of a card side, with its properties as the project file gives them.</summary>
    public class CardControl
    {
        private readonly Control control;

        public CardControl(XmlNode node)
        {
            control = Enums.LoadDesignTimeControl(node, null, false);
            Type = control is DesignerControls.WorkPanel ? CardControlType.Base
                : control.GetType() == typeof(DesignerControls.LabelControl) ? CardControlType.Label : CardControlType.Other;
        }

        public CardControlType Type { get; }

        public PointF Location => control.Location;

        public SizeF Size => control.Size;

        /// <summary>A property's value (a point or size as PointF or SizeF), or null when the control has none of that name.</summary>
        public object GetProperty(string name)
        {
            object value = TypeDescriptor.GetProperties(control)[name]?.GetValue(control);
            return value is Point point ? (PointF)point : value is Size size ? (SizeF)size : value;
        }

        public T GetProperty<T>(string name, T defaultValue) => GetProperty(name) is T value ? value : defaultValue;
    }

    public class PaddingF
    {
        public float Top { get; set; }

        public float Bottom { get; set; }

        public float Left { get; set; }

        public float Right { get; set; }
    }

    /// <summary>Restores a Graphics' transform when disposed.</summary>
    public sealed class MatrixScope : IDisposable
    {
        private readonly Graphics graphics;

        private readonly Matrix transform;

        public MatrixScope(Graphics graphics)
        {
            this.graphics = graphics;
            transform = graphics.Transform;
        }

        public void Dispose()
        {
            graphics.Transform = transform;
            transform.Dispose();
        }
    }
}
