using System;
using System.Data;
using System.Drawing;

namespace CustomReport
{
	#region Element type define
	/// <summary>
	/// Body text with its own font; the colour is fixed to black, see TextElement2 for colour text.
	/// </summary>
	[Serializable]
	public class TextElement:IDocumentElement
	{
		private string _text;
		private Font _font;
		private int _id;
		public ReportTableCellColor[] TableForeColor
		{
			get{ return null ;} 
			set{}
		}
		public ReportTableCellColor[] TableBackColor
		{
			get{ return null ; } 
			set{ }
		}
		public Color Color
		{
			get{ return Color.Black ; }
			set{ }
		}
		public int OutlineID
		{
			get{ return _id ; }
			set{ _id = value ; }
		}
		public DocElementType Type{ 
			get{ return DocElementType.Text; } 
		}
		public string GetText(){ return _text;}
		public void SetText( string text ){ _text = text;}
		public Image GetImage(){ return null; }
		public DataTable GetTable(){ return null; }
		public void SetImage(Image image){ throw new Exception( "Can not set image in a text element.");}
		public void SetTable(DataTable table){ throw new Exception( "Can not set table in a text element.");}
		
		public Font Font{ 
			get{ return _font; }
			set{_font = value;}
		}
		public float ImageWidthPercent{
			get{ return (float)0; }
			set{}
		}
		public float ImageHeightPercent{
			get{ return (float)0; }
			set{}
		}
		public int TableColumnWidth{
			get{ return 0; }
			set{}
		}
		public int TableRowHeight{
			get{ return 0; }
			set{}
		}
	}
	#endregion
}
