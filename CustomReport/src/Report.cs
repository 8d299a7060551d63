/*
 * Holds one report: a thumbnail, an info string, an accessory list, page metrics in hundredths of
 * an inch, and three ReportDocument element lists for header, footer and body. Write serializes
 * these with BinaryFormatter as eleven consecutive objects, and Read and the static Get helpers
 * deserialize them in that same order, so this order is the file format. Show replays the three
 * documents into a ReportBox, calling the ReportView add method that matches each element type.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;

namespace CustomReport
{
	#region Report

	/// <summary>
	/// 報表格式類別
	/// </summary>
	public class Report
	{
		//縮圖
		private System.Drawing.Image _thumbnail   	 = new Bitmap(1, 1);

		//設定檔資訊
		private string _fileInfo                    = string.Empty;
		/// <summary>
		/// Starts empty; Read replaces it with the deserialized list, and the setter keeps the
		/// caller's list reference without copying it.
		/// </summary>
		private ArrayList      _accessory            = new ArrayList();   

		//頁面規格
		private int _pageWidth;
		private int _pageHeight;
		private int _headerHeight;
		private int _footerHeight;

		//儲存文件元素
		private ReportDocument _headerDocument = new ReportDocument();
		/// <summary>
		/// The three documents start empty so Show, Write and ClearAllDocuments work on a new
		/// report without any Set call.
		/// </summary>
		private ReportDocument _document       = new ReportDocument();
		private ReportDocument _footerDocument = new ReportDocument();

		/// <summary>
		/// 縮圖影像(大小1, 1)
		/// </summary>
		public System.Drawing.Image ThumbnailImage
		{
			get { return _thumbnail; }
			set 
			{
				// The old image is disposed before the new one is stored, so the report owns any
				// image handed to this setter; Read goes through it and releases the previous
				// thumbnail.
				if (_thumbnail != null)
				{
					_thumbnail.Dispose();
				}
				_thumbnail = value; 
			}
		}

		/// <summary>
		/// 檔案訊息
		/// </summary>
		public string FileInfo
		{
			get { return _fileInfo; }
			set {_fileInfo = value;}
		}

		/// <summary>
		/// 附屬裝置
		/// </summary>
		public ArrayList Accessory
		{
			get { return _accessory; }
			set {_accessory = value;}
		}

		/// <summary>
        /// 紙張寬度。單位：1/100吋
		/// </summary>
		public int PageWidth
		{
			get{return _pageWidth;}
			set{_pageWidth=value;}
		}

		/// <summary>
        /// 紙張高度。單位：1/100吋
		/// </summary>
		public int PageHeight
		{
			get{return _pageHeight;}
			set{_pageHeight=value;}
		}

		/// <summary>
        /// 頁首校正高度。單位：1/100吋，預設0吋(0mm)
		/// </summary>
		public int HeaderHeight
		{
			get{return _headerHeight;}
			set{_headerHeight=value;}
		}
		
		/// <summary>
        /// 頁尾校正高度。單位：1/100吋，預設0吋(0mm)
		/// </summary>
		public int FooterHeight
		{
			get{return _footerHeight;}
			set{_footerHeight=value;}
		}

		/// <summary>
		/// 讀檔
		/// </summary>
		/// <param name="fileName">檔案名稱</param>
		public void Read(string fileName)
		{

			// Objects are read in exactly the order Write emits them; a mismatch in count or type
			// makes Deserialize or a cast throw, and fields assigned before that point keep their
			// new values.
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter serializer = new BinaryFormatter();
				// ReportSerializationBinder is attached before any object is read, so type
				// resolution during reading goes through it.
				serializer.Binder = new ReportSerializationBinder();
				//讀取縮圖
				ThumbnailImage = (System.Drawing.Image)serializer.Deserialize(fs);
				//讀取檔案讀取
				_fileInfo = (string)serializer.Deserialize(fs);
				//讀取附屬裝置
				_accessory = (ArrayList)serializer.Deserialize(fs);

				//讀取頁面規格設定
				_pageWidth    = (int)serializer.Deserialize(fs);
				_pageHeight   = (int)serializer.Deserialize(fs);
				_headerHeight = (int)serializer.Deserialize(fs);
				_footerHeight = (int)serializer.Deserialize(fs);

				// The file stores header and footer before the body, unlike the field declaration
				// order; Write uses the same sequence.
				_headerDocument = (ReportDocument)serializer.Deserialize(fs);
				_footerDocument = (ReportDocument)serializer.Deserialize(fs);
				_document       = (ReportDocument)serializer.Deserialize(fs);
			}
		}

		/// <summary>
		/// 輸出-> 儲存檔案
		/// </summary>
		/// <param name="fileName">檔案名稱</param>
		public void Write(string fileName)
		{

			using(FileStream fs = new FileStream(fileName, FileMode.Create))
			{
				BinaryFormatter serializer = new BinaryFormatter();
				// The thumbnail must come first: GetThumbnailImage reads only this object, and
				// GetFileInfo and GetAccessory skip a fixed number of leading objects.
				serializer.Serialize(fs, _thumbnail);
				serializer.Serialize(fs, _fileInfo);
				serializer.Serialize(fs, _accessory);

				serializer.Serialize(fs, _pageWidth);
				serializer.Serialize(fs, _pageHeight);
				serializer.Serialize(fs, _headerHeight);
				serializer.Serialize(fs, _footerHeight);

				serializer.Serialize(fs, _headerDocument);
				serializer.Serialize(fs, _footerDocument);
				serializer.Serialize(fs, _document);
			}
		}

		/// <summary>
		/// 將報告文件元素進行繪製
		/// </summary>
		/// <param name="reportBox">報告控制項</param>
		public void Show(ReportBox reportBox)
		{
			// Redraw is suppressed while elements are added one by one and re-enabled only after
			// the last body element, so the view is not repainted at every step.
			reportBox.ReportView.CanRedraw = false;

			reportBox.ReportView.Reset();			
			// Page metrics reach the box before any element is added; all four are in hundredths
			// of an inch.
			reportBox.SetSize(_pageWidth, _pageHeight, _headerHeight, _footerHeight);

			//首頁
			for (int count = 0; count < _headerDocument.Count; count++)
			{
				// Only HeaderText and HeaderGraph are handled here; an element of any other type
				// in the header document is skipped without error.
				switch (_headerDocument[count].Type)
				{
					case DocElementType.HeaderText:
						reportBox.ReportView.AddHeaderText(
							_headerDocument[count].GetText(),   
							_headerDocument[count].Font
							);
						break;

					case DocElementType.HeaderGraph:
						reportBox.ReportView.AddHeaderGraph(
							_headerDocument[count].GetImage(),
							_headerDocument[count].ImageWidthPercent,
							_headerDocument[count].ImageHeightPercent);
						break;
				}
				
				// DoEvents after each element lets the window process pending messages while a
				// long document is laid out.
				Application.DoEvents();
			}

			
			//尾頁
			for (int count = 0; count < _footerDocument.Count; count++)
			{
				// Only FooterText and FooterGraph are used; other types in the footer document are
				// ignored.
				switch (_footerDocument[count].Type)
				{
					case DocElementType.FooterText:
						reportBox.ReportView.AddFooterText(
							_footerDocument[count].GetText(),   
							_footerDocument[count].Font
							);
						break;

					case DocElementType.FooterGraph:
						reportBox.ReportView.AddFooterGraph(
							_footerDocument[count].GetImage(),
							_footerDocument[count].ImageWidthPercent,
							_footerDocument[count].ImageHeightPercent);
						break;
				}
				
				Application.DoEvents();
			}

			for (int count = 0; count < _document.Count; count++)
			{
				// Body elements are added in list order, so page breaks and offsets take effect at
				// their position in the sequence; header or footer types found here fall through
				// the switch.
				switch (_document[count].Type)
				{
					case DocElementType.Text:
						reportBox.ReportView.AddText(
							_document[count].GetText(),   
							_document[count].Font,
							_document[count].OutlineID);
						break;
					case DocElementType.ColorText:
						reportBox.ReportView.AddColorText(				
							_document[count].GetText(),   
							_document[count].Font,
							_document[count].Color,
							_document[count].OutlineID);
						break;
					case DocElementType.Title:		
						reportBox.ReportView.AddTitle(   				
							_document[count].GetText(),   
							_document[count].Font,
							_document[count].OutlineID);
						break;
					case DocElementType.ColorTitle:		
						reportBox.ReportView.AddColorTitle(		
							_document[count].GetText(),   
							_document[count].Font,
							_document[count].Color,
							_document[count].OutlineID);
						break;
					case DocElementType.ContinueLineText:				
						reportBox.ReportView.AddContinueLineText(			
							_document[count].GetText(),   
							_document[count].Font);
						break;
					case DocElementType.OutlineText:			
						reportBox.ReportView.AddOutlineText(			
							_document[count].GetText(),   
							_document[count].Font,
							_document[count].OutlineID);
						break;
					case DocElementType.Image:
						reportBox.ReportView.AddGraph(
							_document[count].GetImage(),
							_document[count].ImageWidthPercent,
							_document[count].ImageHeightPercent,
							_document[count].OutlineID);						
						break;
					case DocElementType.Table:
						reportBox.ReportView.AddTable(
							_document[count].GetTable(),
							_document[count].Font,
							_document[count].TableColumnWidth,
							_document[count].TableRowHeight,
							_document[count].OutlineID);	
						break;
					// ColorTable also passes per-cell fore and back color arrays; TableElement2
					// reports this type.
					case DocElementType.ColorTable:				
						reportBox.ReportView.AddColorTable(				
							_document[count].GetTable(),
							_document[count].Font,							
							_document[count].TableForeColor,
							_document[count].TableBackColor,
							_document[count].TableColumnWidth,
							_document[count].TableRowHeight,
							_document[count].OutlineID);	
						break;
					case DocElementType.NewPage:
						reportBox.ReportView.NewPage();
						break;
					case DocElementType.OffsetY:
						// OffsetY carries its offset in OutlineID rather than in a member of its
						// own; the value goes straight to SetStartYOffset.
						reportBox.ReportView.SetStartYOffset(_document[count].OutlineID);
						break;
				}
				
				Application.DoEvents();
			}

			reportBox.ReportView.CanRedraw = true;
		}

		/// <summary>
		/// 設置報告文件元素
		/// </summary>
		/// <param name="document">文件元素</param>
		public void SetDocument(ReportDocument document)
		{
			// The Set methods store the caller's ReportDocument reference, so later changes to it
			// show up in Show and Write.
			_document = document;
		}

		/// <summary>
		/// 設置報告首頁文件元素
		/// </summary>
		/// <param name="document">文件元素</param>
		public void SetHeaderDocument(ReportDocument document)
		{
			_headerDocument = document;
		}

		/// <summary>
		/// 設置報告尾頁文件元素
		/// </summary>
		/// <param name="document">文件元素</param>
		public void SetFooterDocument(ReportDocument document)
		{
			_footerDocument = document;
		}

		/// <summary>
		/// 取得報告文件元素
		/// </summary>
		public ReportDocument GetDocument()
		{
			// The Get methods return the live documents, not copies; edits made through them
			// change this report.
			return _document;
		}

		/// <summary>
		/// 取得報告首頁文件元素
		/// </summary>
		public ReportDocument GetHeaderDocument()
		{
			return _headerDocument;
		}
		/// <summary>
		/// 取得報告尾頁文件元素
		/// </summary>
		public ReportDocument GetFooterDocument()
		{
			return _footerDocument;
		}

		#region public static method

		/// <summary>
		/// 取得報告縮圖
		/// </summary>
		/// <param name="fileName">報告名稱</param>
		public static System.Drawing.Image GetThumbnailImage(string fileName)
		{
			using(FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter serializer = new BinaryFormatter();
				serializer.Binder = new ReportSerializationBinder();
				// Deserializes only the first object, the thumbnail, and leaves the rest of the
				// file unread.
				return (System.Drawing.Image)serializer.Deserialize(fs);
			}
		}

		/// <summary>
		/// 取得報告檔案設定
		/// </summary>
		/// <param name="fileName">報告名稱</param>
		public static string GetFileInfo(string fileName)
		{
			using(FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter serializer = new BinaryFormatter();
				serializer.Binder = new ReportSerializationBinder();
				// The thumbnail is read and discarded to reach the info string, the second object
				// in the file.
				serializer.Deserialize(fs);
				return (string)serializer.Deserialize(fs);
			}
		}

		/// <summary>
		/// 取得報告附屬裝置
		/// </summary>
		/// <param name="fileName">報告名稱</param>
		public static ArrayList GetAccessory(string fileName)
		{
			using(FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				BinaryFormatter serializer = new BinaryFormatter();
				serializer.Binder = new ReportSerializationBinder();
				serializer.Deserialize(fs);
				serializer.Deserialize(fs);
				return (ArrayList)serializer.Deserialize(fs);
			}
		}

		#endregion

		/// <summary>
		/// Empties the three documents in place, so a reference obtained from a Get method is
		/// emptied too; page metrics, thumbnail, info and accessory stay as they are.
		/// </summary>
		public void ClearAllDocuments()
		{
			_document.Clear();
			_headerDocument.Clear();
			_footerDocument.Clear();
		}
	}

	#endregion	
}
