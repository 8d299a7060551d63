/*
 * Marks a page break in a report document and carries no data of its own. Every member returns a
 * fixed default, such as 0, null or black. Every setter, including SetText, SetImage and SetTable,
 * silently discards its argument, where the text and image elements throw.
 */
using System;
using System.Data;
using System.Drawing;

namespace CustomReport
{
    /// <summary>
    /// new page element in a report document
    /// </summary>
    [Serializable]
    public class NewPageElement : IDocumentElement
    {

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
        public Color Color
        {
            get { return Color.Black; }
            set { }
        }

        /// <summary>
        /// Always 0 and never stored.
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
                return DocElementType.NewPage;
            }
        }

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
        /// Returns null; SetText below drops any value, so setting text and reading it back gives
        /// null.
        /// </summary>
        public string GetText()
        {
            return null;
        }

        public void SetText(string text)
        {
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
        /// Does not throw, unlike the other element types, so setting content on a page break has
        /// no visible effect.
        /// </summary>
        public void SetImage(Image image)
        {
        }

        public void SetTable(System.Data.DataTable table)
        {
        }
    }
}
