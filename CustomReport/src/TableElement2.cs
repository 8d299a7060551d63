/*
 * Represents a color table as a document element: Type reports ColorTable, so Report.Show passes
 * its table, font, per-cell fore and back colors, column width, row height and outline ID to
 * AddColorTable. The image and color members are fixed placeholders, and SetText and SetImage
 * throw.
 */
using System;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization.Formatters.Binary;
using RVControl;

using System.Windows.Forms;
namespace CustomReport
{
	#region ReportTable2

	/// <summary>
	/// 文件元素表格物件
	/// </summary>
	[Serializable()]
	public class TableElement2 : IDocumentElement
	{
		private DataTable _table;
		private Font _font;
		private int   _columnWidth;
		private int   _rowHeight;
		private int _id;
		private ReportTableCellColor[] _foreColors;
		private ReportTableCellColor[] _backColors;

		#region IDocumentElement Members

		public Color Color
		{
			get{return Color.Black;}
			set{}
		}

		public int OutlineID
		{
			get{return _id;}
			set{_id=value;}
		}

		public DocElementType Type
		{
			get{return DocElementType.ColorTable;}
		}

		public string GetText()
		{
			return null;
		}

		public void SetText(string text)
		{
			throw (new Exception("Can not set text in table element."));
		}

		public Image GetImage()
		{
			return null;
		}

		public DataTable GetTable()
		{
			return _table;
		}

		public void SetImage(Image image)
		{
			throw (new Exception("Can not set text in table element."));
		}

		public void SetTable(DataTable table)
		{
			// Stores DataTable.Copy, with structure and rows, so later edits to the caller's table
			// do not change the report; a null table throws NullReferenceException.
			_table = table.Copy();
		}

		public Font Font
		{
			get{return _font;}
			set{_font=value;}
		}

		public float ImageWidthPercent
		{
			get{return 0;}
			set{}
		}

		public float ImageHeightPercent
		{
			get{return 0;}
			set{}
		}

		public int TableColumnWidth
		{
			get{return _columnWidth;}
			set{_columnWidth=value;}
		}

		public int TableRowHeight
		{
			get{return _rowHeight;}
			set{_rowHeight=value;}
		}

		/// <summary>
		/// The color arrays, like the font, are stored by reference and not copied.
		/// </summary>
		public ReportTableCellColor[] TableForeColor
		{
			get{return _foreColors;}
			set{_foreColors = value;}
		}

		public ReportTableCellColor[] TableBackColor
		{
			get{return _backColors;}
			set{_backColors = value;}
		}
		#endregion
	}
	#endregion
}
