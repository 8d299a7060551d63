using System;

namespace CustomReport
{
	#region ReportTable
	/// <summary>
	/// 文件元素表格物件：與彩色表格相同，只有 Type 不同 (Report.Show 不使用其顏色)
	/// </summary>
	[Serializable()]
	public class TableElement : TableElement2, IDocumentElement
	{
		public new DocElementType Type
		{
			get{return DocElementType.Table;}
		}
	}
	#endregion
}
