/*
 * Keeps a report as an ordered list of elements and defines four element kinds that share the
 * IDocumentElement shape. ReportDocument only stores, indexes, inserts and removes elements; it
 * does not read them back or act on them. Each element class answers every interface member, but
 * members that do not fit its kind return null, zero or black and drop any value set.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;

namespace CustomReport
{
	[Serializable]
	public class ReportDocument
	{
		/// <summary>
		/// Valid indexes for the indexer and RemoveAt run from 0 to Count-1; Insert also accepts
		/// Count, which appends.
		/// </summary>
		public int Count{
			get{ return _elements.Count; }
		}
		/// <summary>
		/// An index outside 0..Count-1 makes the ArrayList throw ArgumentOutOfRangeException; the
		/// set replaces an element in place and leaves Count unchanged.
		/// </summary>
		public IDocumentElement this[int index]{
			get{ return (IDocumentElement)_elements[index]; }
			set{ _elements[index] = value; }
		}
		/// <summary>
		/// Untyped list, so every public member takes or returns IDocumentElement to keep the
		/// stored items of that one type.
		/// </summary>
		private ArrayList _elements = new ArrayList();

		/// <summary>
		/// Appends to the end. Null and repeated elements are stored as separate entries, and
		/// Contains matches by Equals, which these element classes do not override, so it compares
		/// references.
		/// </summary>
		public void Add(IDocumentElement item){ _elements.Add( item ); }
		public void Clear(){ _elements.Clear(); }
		public bool Contains( IDocumentElement item ){ return _elements.Contains( item );}
		/// <summary>
		/// Later elements shift down one index, so removing while counting upward skips the element
		/// that follows.
		/// </summary>
		public void RemoveAt( int index ){ _elements.RemoveAt(index); }
		/// <summary>
		/// Elements from Index onward shift up by one; with Index equal to Count the item is
		/// appended.
		/// </summary>
		public void Insert(int Index,IDocumentElement item){
			_elements.Insert( Index, item );
		}
	}

	#region Element type define

	/// <summary>
	/// Text entry linked to an outline through OutlineID. Its colour is fixed at black and ignores
	/// sets, and its image and table setters throw, unlike OffsetYElement, which ignores them.
	/// </summary>
	[Serializable]
	public class OutlineTextElement:IDocumentElement
	{
		private string _text;
		private Font _font;
		private int _id;

		/// <summary>
		/// Table colours, image sizes and table sizes do not apply to text, so their gets return
		/// null or zero and their sets are dropped.
		/// </summary>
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
			get{ return DocElementType.OutlineText; } 
		}
		public string GetText(){ return _text;}
		public void SetText( string text ){ _text = text;}
		public Image GetImage(){ return null; }
		public DataTable GetTable(){ return null; }
		/// <summary>
		/// Throws instead of ignoring the value, so giving an image or table to a text element
		/// stops the caller.
		/// </summary>
		public void SetImage(Image image){ throw new Exception( "Can not set image in a text element.");}
		public void SetTable(DataTable table){ throw new Exception( "Can not set table in a text element.");}
		
		public Font Font{ 
			get{ return _font; }
			set{_font = value;}
		}
		public float ImageWidthPercent{
			get{ return 0; }
			set{}
		}
		public float ImageHeightPercent{
			get{ return 0; }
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

	#region Element type define

	/// <summary>
	/// Title text whose Color is stored and returned, unlike OutlineTextElement; its Type is
	/// ColorTitle.
	/// </summary>
	[Serializable]
	public class TitleElement2:IDocumentElement
	{
		private string _text;
		private Font _font;
		private Color _color;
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
		public int OutlineID
		{
			get{ return _id ; }
			set{ _id = value ; }
		}
		public DocElementType Type{ 
			get{ return DocElementType.ColorTitle; } 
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
		public Color Color{ 
			get{ return _color; }
			set{_color = value;}
		}
		public float ImageWidthPercent{
			get{ return 0; }
			set{}
		}
		public float ImageHeightPercent{
			get{ return 0; }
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

	#region Element type define

	/// <summary>
	/// Holds a single number, the offset, which lives in OutlineID. Every other member returns
	/// null, zero or black.
	/// </summary>
	[Serializable]
	public class OffsetYElement:IDocumentElement
	{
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
		private int _offset;
		public int OutlineID
		{
			get{ return _offset ; }
			set{ _offset = value ; }
		}
		public DocElementType Type{ 
			get{ return DocElementType.OffsetY; } 
		}
		public Font Font{ 
			get{ return null; }
			set{  }
		}
		public float ImageWidthPercent{
			get{ return 0; }
			set{}
		}
		public float ImageHeightPercent{
			get{ return 0; }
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

		public string GetText(){ return null;}
		public void SetText( string text ){ }
		public Image GetImage(){ return null; }
		public DataTable GetTable(){ return null; }
		/// <summary>
		/// Unlike the text elements, setting an image or table here is silently ignored instead of
		/// throwing.
		/// </summary>
		public void SetImage(Image image){}
		public void SetTable(DataTable table){}
		
	}
	#endregion

	#region Element type define
	/// <summary>
	/// Matches TitleElement2 member for member except that its Type is ColorText.
	/// </summary>
	[Serializable]
	public class TextElement2:IDocumentElement
	{
		private string _text;
		private Font _font;
		private Color _color;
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
		public int OutlineID
		{
			get{ return _id ; }
			set{ _id = value ; }
		}
		public DocElementType Type{ 
			get{ return DocElementType.ColorText; } 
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
		public Color Color{ 
			get{ return _color; }
			set{_color = value;}
		}
		public float ImageWidthPercent{
			get{ return 0; }
			set{}
		}
		public float ImageHeightPercent{
			get{ return 0; }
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
