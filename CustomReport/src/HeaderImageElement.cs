/*
 * Represents an image placed in a report header as a document element: Type reports HeaderGraph,
 * so Report.Show passes the image and its two size percentages to AddHeaderGraph. The text, table,
 * font, color and outline members are fixed placeholders whose setters discard the value, and
 * SetText and SetTable throw.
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
	#region HeaderImage
	/// <summary>
	/// 文件元素影像物件
	/// </summary>
	[Serializable()]
	public class HeaderImageElement : IDocumentElement
	{
		private Image _image;
		private float _widthPercent;
		private float _heightPercent;

		#region IDocumentElement Members
		public ReportTableCellColor[] TableForeColor
		{
			get{return null;}
			set{}
		}

		public ReportTableCellColor[] TableBackColor
		{
			get{return null;}
			set{}
		}

		public Color Color
		{
			get{return Color.Black;}
			set{}
		}

		public int OutlineID
		{
			get{return 0;}
			set{}
		}

		public DocElementType Type
		{
			get{return DocElementType.HeaderGraph;}
		}

		public string GetText()
		{
			return null;
		}

		public void SetText(string text)
		{
			throw (new Exception("Can not set text in image element."));
		}

		public Image GetImage()
		{
			// Returns the stored clone itself, not a further copy.
			return _image;
		}

		public DataTable GetTable()
		{
			return null;
		}

		public void SetImage(Image image)
		{
			// Stores a clone, so the caller may dispose its own image afterwards; a null argument
			// fails with NullReferenceException.
			_image = (Image)image.Clone();
		}

		public void SetTable(DataTable table)
		{
			throw (new Exception("Can not set table in image element."));
		}

		public Font Font
		{
			get{return null;}
			set{}
		}

		public float ImageWidthPercent
		{
			get{return _widthPercent;}
			set{_widthPercent = value;}
		}

		public float ImageHeightPercent
		{
			get{return _heightPercent;}
			set{_heightPercent = value;}
		}

		public int TableColumnWidth
		{
			get{return 0;}
			set{}
		}

		public int TableRowHeight
		{
			get{return 0;}
			set{}
		}

		#endregion
	}
	#endregion
}
