/*
 * Wraps a DataTable, a font, and an integer column width and row height as a table-adding report
 * command. Disposing the command releases both the font and the table, so the command takes
 * ownership of the objects assigned to it. Child commands from the base class are released before
 * either of them.
 */
using System.Data;
using System.Drawing;

namespace CustomReport.Commands
{
    /// <summary>
    /// add table command, containing all the information from a datatable
    /// </summary>
    internal class AddTableCmd : CommandBase
    {
        private int _columnWidth;                             //table column width
        private int _rowHeight;                               //table row height
        private DataTable _table;                                 //the datatable to draw
        private Font _font;                                       //the font color and size to be drawn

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

        public DataTable Table
        {
            set
            {
                _table = value;
            }
            get
            {
                return _table;
            }
        }

        /// <summary>
        /// Column width and row height are stored as given, with no check for zero or negative
        /// values, and start at 0.
        /// </summary>
        public int ColumnWidth
        {
            set
            {
                _columnWidth = value;
            }
            get
            {
                return _columnWidth;
            }
        }

        public int RowHeight
        {
            set
            {
                _rowHeight = value;
            }
            get
            {
                return _rowHeight;
            }
        }

        /// <summary>
        /// The font is disposed before the table, and each is skipped when null. The table is
        /// disposed together with the command even if other code still references it.
        /// </summary>
        protected override void DisposeManaged()
        {
            if (_font != null)
            {
                _font.Dispose();
            }
            if (_table != null)
            {
                _table.Dispose();
            }
        }
    }
}
