/*
 * Represents a title in a report document, holding its text, its font and an outline ID. Unlike
 * the footer and continue-line elements, it stores the outline ID as assigned. Image, table and
 * colour members return fixed defaults and ignore writes, while SetImage and SetTable throw.
 */
using System;
using System.Data;
using System.Drawing;

namespace CustomReport
{
    /// <summary>
    /// title element in a report
    /// </summary>
    [Serializable]
    public class TitleElement : IDocumentElement
    {
        private string _text;
        private Font _font;
        /// <summary>
        /// Backs OutlineID and starts at 0 until a value is assigned.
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
                return DocElementType.Title;
            }
        }

        /// <summary>
        /// Null until SetText is called; the value is kept as given.
        /// </summary>
        public string GetText()
        {
            return _text;
        }

        public void SetText(string text)
        {
            _text = text;
        }

        public Image GetImage()
        {
            return null;
        }

        public System.Data.DataTable GetTable()
        {
            return null;
        }

        /// <summary>
        /// Throws with the same message as the other text elements; SetTable throws likewise.
        /// </summary>
        public void SetImage(Image image)
        {
            throw new Exception("Can not set image in a text element.");
        }

        public void SetTable(System.Data.DataTable table)
        {
            throw new Exception("Can not set table in a text element.");
        }

        /// <summary>
        /// The assigned font is held by reference and not disposed by this element.
        /// </summary>
        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        #region IDocumentElement Members


        /// <summary>
        /// The image and table size members report 0 and drop writes.
        /// </summary>
        public float ImageWidthPercent
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        

        public float ImageHeightPercent
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        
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

        #endregion
    }
}
