/*
 * Carries a DataTable, a font and per-cell foreground and background colour arrays as a
 * table-drawing command. Position and size come from DrawCommandBase. Disposing it releases the
 * font and the table but not the colour arrays.
 */
using System.Data;
using System.Drawing;

namespace CustomReport.Commands
{
   /// <summary>
   /// draw table command, containing all the information from a datatable
   /// </summary>
    internal class DrawTableCmd2 : DrawCommandBase
    {
        private DataTable _table;                                 //the datatable to draw
        private Font _font;                                       //the font color and size to be drawn
        /// <summary>
        /// The arrays are held by reference, so later changes a caller makes to the same array show
        /// through here; null is accepted.
        /// </summary>
        private ReportTableCellColor[] _foreColors;
        private ReportTableCellColor[] _backColors;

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

        public ReportTableCellColor[] ForeColors
        {
            set
            {
                _foreColors = value;
            }
            get
            {
                return _foreColors;
            }
        }

        public ReportTableCellColor[] BackColors
        {
            set
            {
                _backColors = value;
            }
            get
            {
                return _backColors;
            }
        }

        /// <summary>
        /// The font goes first, then the table, each skipped if null; the base class has already
        /// disposed the child commands before this runs.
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
