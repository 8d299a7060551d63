/*
 * Lets report code treat header, footer and body elements of any kind through one set of members.
 * Classes such as FooterImageElement and TextElement reuse a sibling class and only hide Type.
 */
using System.Data;
using System.Drawing;

namespace CustomReport
{
	/// <summary>
	/// 文件元素介面。Type 決定元素的內容是文字、影像或表格，其他成員不適用時傳回空值或 0。
	/// </summary>
	public interface IDocumentElement
	{
		DocElementType Type{ get; }
		int OutlineID{ get; set; }
		Font Font{ get; set; }
		Color Color{ get; set; }

		string GetText();
		void SetText(string text);
		Image GetImage();
		void SetImage(Image image);
		DataTable GetTable();
		void SetTable(DataTable table);

		float ImageWidthPercent{ get; set; }
		float ImageHeightPercent{ get; set; }
		int TableColumnWidth{ get; set; }
		int TableRowHeight{ get; set; }
		ReportTableCellColor[] TableForeColor{ get; set; }
		ReportTableCellColor[] TableBackColor{ get; set; }
	}
}
