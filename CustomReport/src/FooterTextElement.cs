/*
 * Represents footer text in a report document, storing only its text and font. Every other member
 * of the element interface returns a fixed default: null colour arrays, black, 0 for the outline
 * ID and for image and table sizes. Setters for those members discard their value. Assigning an
 * image or a table throws, so the footer can carry text only.
 */
using System;
using System.Data;
using System.Drawing;

namespace CustomReport
{
    /// <summary>
    /// footer text element in a report
    /// </summary>
    [Serializable]
    public class FooterTextElement : IDocumentElement
    {
        private string _text;
        private Font _font;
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

        /// <summary>
        /// Reports 0 whatever is assigned, unlike the -1 of the continue-line element and the
        /// stored ID of titles and images.
        /// </summary>
        public int OutlineID
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public DocElementType Type
        {
            get
            {
                return DocElementType.FooterText;
            }
        }

        /// <summary>
        /// Null until SetText stores a value; the text is kept by reference as given.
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
        /// Throws with the same message that the other text elements use; SetTable throws likewise.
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
        /// The font is stored by reference and not disposed here.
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
        /// The image and table size members report 0 and ignore writes.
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
