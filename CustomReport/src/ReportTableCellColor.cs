/*
 * A colour for one table cell, addressed by data row and column with the column-name row excluded;
 * ReportView renumbers rows per page part and never applies these colours to the name row.
 */
using System;
using System.Drawing;

namespace CustomReport
{
	/// <summary>
	/// 表格儲存格顏色：第 Row 列 (資料列，由 0 起算) 第 Column 欄的顏色
	/// </summary>
	[Serializable]
	public class ReportTableCellColor
	{
		private int _row;
		private int _column;
		private Color _color;

		public ReportTableCellColor(int row, int column, Color color)
		{
			_row = row;
			_column = column;
			_color = color;
		}

		public int Row
		{
			get{ return _row; }
			set{ _row = value; }
		}

		public int Column
		{
			get{ return _column; }
			set{ _column = value; }
		}

		public Color Color
		{
			get{ return _color; }
			set{ _color = value; }
		}
	}
}
