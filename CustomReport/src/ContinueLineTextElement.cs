/*
 * Represents continuation-line text in a report document and holds only text and a font. It
 * implements the whole element interface and answers every image, table and colour member with
 * fixed defaults: zero sizes, null arrays and black. Its outline ID is fixed at -1. Setting an
 * image or table throws, while the other unused setters silently drop the value.
 */
using System;
using System.Data;
using System.Drawing;


namespace CustomReport
{
    /// <summary>
    /// continue line text element in a report
    /// </summary>
    [Serializable]
    public class ContinueLineTextElement : IDocumentElement
    {
        private string _text;
        private Font _font;
        /// <summary>
        /// Always reports -1 and ignores assignments, whereas the footer and new-page elements
        /// report 0.
        /// </summary>
        public int OutlineID
        {
            get
            {
                return -1;
            }
            set
            {
            }
        }
        public DocElementType Type
        {
            get
            {
                return DocElementType.ContinueLineText;
            }
        }

        /// <summary>
        /// Returns the text as stored, which is null until SetText is called.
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
        /// Throws instead of ignoring the call, so a caller learns that this element only carries
        /// text; SetTable behaves the same way.
        /// </summary>
        public void SetImage(Image image)
        {
            throw new Exception("Can not set image in a text element.");
        }

        public void SetTable(System.Data.DataTable table)
        {
            throw new Exception("Can not set table in a text element.");
        }

        public Font Font
        {
            get
            {
                return _font;
            }
            // The font is held by reference and never disposed by this element.
            set
            {
                _font = value;
            }
        }

        #region IDocumentElement Members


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
        /// <summary>
        /// Fixed at black, and assignments are dropped, so the text colour cannot be changed
        /// through this element.
        /// </summary>
        public Color Color
        {
            get{ return Color.Black;}
            set{}
        }

        public ReportTableCellColor[] TableForeColor
        {
            get{ return null;}
            set{}
        }

        public ReportTableCellColor[] TableBackColor
        {
            get{ return null;}
            set{}
        }
        #endregion
    }
}
