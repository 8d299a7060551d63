/*
 * Represents an image in a report document. It stores its own copy of the picture, with width and
 * height percentages and an outline ID. Text and table setters throw, while font and colour
 * members ignore writes and return null or black.
 */
using System;
using System.Data;
using System.Drawing;

namespace CustomReport
{
    /// <summary>
    /// image element in a report document
    /// </summary>
    [Serializable]
    public class ImageElement : IDocumentElement
    {
        private Image _image;
        private float _widthPercent;
        private float _heightPercent;
        /// <summary>
        /// Backs OutlineID, starts at 0 and, unlike the continue-line and footer elements, keeps
        /// whatever is assigned.
        /// </summary>
        private int _id;

        public ReportTableCellColor[] TableForeColor
        {
            get { return null; }
            set { }
        }
        public ReportTableCellColor[] TableBackColor
        {
            get { return null; }
            set { }
        }
        public Color Color
        {
            get { return Color.Black; }
            set { }
        }

        public int OutlineID
        {
            set
            {
                _id = value;
            }
            get
            {
                return _id;
            }
        }
        public DocElementType Type
        {
            get
            {
                return DocElementType.Image;
            }
        }

        public string GetText()
        {
            return null;
        }

        public void SetText(string text)
        {
            throw new Exception("Can not set text in image element.");
        }

        /// <summary>
        /// Returns the stored clone itself, not a new copy, so disposing the result also affects
        /// this element.
        /// </summary>
        public Image GetImage()
        {
            return _image;
        }

        public System.Data.DataTable GetTable()
        {
            return null;
        }

        /// <summary>
        /// Clone makes a separate copy, so the caller may dispose its own image afterwards. A null
        /// argument fails at the Clone call with a NullReferenceException.
        /// </summary>
        public void SetImage(Image image)
        {
            _image = (Image)image.Clone();
        }

        public void SetTable(System.Data.DataTable table)
        {
            throw new Exception("Can not set table in image element.");
        }

        /// <summary>
        /// Always returns null, and the setter drops the value, so an image element keeps no font.
        /// </summary>
        public Font Font
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// The percentages are stored unchanged, with no range check, and start at 0.
        /// </summary>
        public float ImageWidthPercent
        {
            set { _widthPercent = value; }
            get { return _widthPercent; }
        }

        public float ImageHeightPercent
        {
            set { _heightPercent = value; }
            get { return _heightPercent; }
        }

        /// <summary>
        /// Table sizes report 0 and ignore writes.
        /// </summary>
        public int TableColumnWidth
        {
            set
            {
            }
            get
            {
                return 0;
            }
        }
        public int TableRowHeight
        {
            set
            {
            }
            get
            {
                return 0;
            }
        }
    }
}
