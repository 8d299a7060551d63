/*
 * Each public Add method appends an Item to the header, footer or body list and calls UpdatePages.
 * When CanRedraw is true, UpdatePages rebuilds all of _pages from scratch through LayoutPages,
 * sizes the control to hold every page and invalidates it. OnPaint then replays the Children of
 * each page. During layout the helpers share _measure, _bodyTop, _bodyBottom, _y and
 * _continueLine, and these fields are meaningful only while LayoutPages runs. Place always appends
 * to the last page and advances _y, so any page break has to happen before it is called. Images
 * are not copied into draw commands; Draw fetches them from the Parent Add command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CustomReport;
using CustomReport.Commands;

namespace RVControl
{
	/// <summary>
	/// 報表檢視控制項。每個 Add 呼叫保存為一個命令 (Commands/)，命令再排版成頁面上的繪製命令並繪出：
	/// 頁面由上而下排列，每頁上方為頁首、下方為頁尾，本文依序排入，放不下時自動換頁。單位：1/100吋
	/// </summary>
	public class ReportView : Control
	{
		private const int PageGap    = 20;	//頁面之間與四周的間距
		/// <summary>
		/// This margin is also the X of every placed command, and ContentWidth subtracts it on both
		/// sides.
		/// </summary>
		private const int PageMargin = 25;	//頁面左右邊界

		/// <summary>
		/// One Add call: its command, its kind and, for a colour table, its cell colours.
		/// </summary>
		private class Item
		{
			public DocElementType Type;
			public CommandBase Command;
			/// <summary>
			/// Stays null for Add calls other than AddColorTable. Row numbers count data rows of
			/// the whole table, and ColorsOfRows renumbers them for each page part.
			/// </summary>
			public ReportTableCellColor[] ForeColors;
			public ReportTableCellColor[] BackColors;

			public Item(DocElementType type, CommandBase command)
			{
				Type = type;
				Command = command;
			}
		}

		private List<Item> _header = new List<Item>();
		private List<Item> _footer = new List<Item>();
		private List<Item> _body   = new List<Item>();
		/// <summary>
		/// Rebuilt by every LayoutPages call, and it holds both pages added by layout and NewPage
		/// commands taken from _body.
		/// </summary>
		private List<NewPageCmd> _pages = new List<NewPageCmd>();
		private bool _canRedraw = true;

		/// <summary>
		/// Default page is 8.5 by 11 inches in 1/100 inch, kept until SetPageSize changes it.
		/// </summary>
		private int _pageWidth  = 850;
		private int _pageHeight = 1100;
		/// <summary>
		/// Space reserved above the header items and below the footer items, zero until SetPageSize
		/// sets it.
		/// </summary>
		private int _headerHeight;
		private int _footerHeight;

		//排版狀態
		private Graphics _measure;
		/// <summary>
		/// First and last y open to body content on every page, after the header and footer items.
		/// _y is the next free y on the last page.
		/// </summary>
		private int _bodyTop;
		private int _bodyBottom;
		private int _y;
		/// <summary>
		/// Set when a ContinueLineText item is laid out, it applies to all later body text until
		/// another such item replaces it, and it is cleared when each layout starts.
		/// </summary>
		private AddContinueLineTextCmd _continueLine;

		public ReportView()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
			BackColor = SystemColors.AppWorkspace;
			// Even with nothing added, layout yields one page, so the control starts out sized for
			// one blank page.
			UpdatePages();
		}

		/// <summary>
		/// 為 false 時只保存命令；設回 true 時排版並重繪。
		/// </summary>
		public bool CanRedraw
		{
			get { return _canRedraw; }
			set
			{
				_canRedraw = value;
				// Setting it to true lays out everything saved while it was false; setting it to
				// false only stores the flag, because UpdatePages returns early.
				UpdatePages();
			}
		}

		/// <summary>
		/// 排好的頁面，每頁的 Children 為其上的繪製命令
		/// </summary>
		internal List<NewPageCmd> Pages
		{
			get { return _pages; }
		}

		internal void SetPageSize(int pageWidth, int pageHeight, int headerHeight, int footerHeight)
		{
			_pageWidth    = pageWidth;
			_pageHeight   = pageHeight;
			_headerHeight = headerHeight;
			_footerHeight = footerHeight;
			// Header and footer heights move _bodyTop and _bodyBottom, so the whole report is laid
			// out again.
			UpdatePages();
		}

		/// <summary>
		/// 清除所有命令與頁面
		/// </summary>
		public void Reset()
		{
			foreach (NewPageCmd page in _pages)
			{
				page.Dispose();
			}
			foreach (List<Item> list in new List<Item>[] { _header, _footer, _body })
			{
				foreach (Item item in list)
				{
					item.Command.Dispose();
				}
				list.Clear();
			}
			_pages.Clear();
			UpdatePages();
		}

		#region Add

		public void AddHeaderText(string text, Font font)
		{
			Add(_header, DocElementType.HeaderText, new AddHeaderTextCmd { Text = text, Font = CopyFont(font) });
		}

		public void AddHeaderGraph(Image image, float widthPercent, float heightPercent)
		{
			Add(_header, DocElementType.HeaderGraph, new AddGraphCmd { Image = CopyImage(image), WidthPercent = widthPercent, HeightPercent = heightPercent });
		}

		public void AddFooterText(string text, Font font)
		{
			// Footer text also uses AddHeaderTextCmd, which is how FixedHeight and PlaceFixed tell
			// text apart from graphs.
			Add(_footer, DocElementType.FooterText, new AddHeaderTextCmd { Text = text, Font = CopyFont(font) });
		}

		public void AddFooterGraph(Image image, float widthPercent, float heightPercent)
		{
			// Footer graphs use AddFooterGraphCmd while header graphs use AddGraphCmd, and
			// GetGraph accepts both.
			Add(_footer, DocElementType.FooterGraph, new AddFooterGraphCmd { Image = CopyImage(image), WidthPercent = widthPercent, HeightPercent = heightPercent });
		}

		public void AddText(string text, Font font, int outlineId)
		{
			// Plain text is stored as black ColorText, so LayoutItem needs no Text case; AddTitle
			// does the same with ColorTitle.
			AddColorText(text, font, Color.Black, outlineId);
		}

		public void AddColorText(string text, Font font, Color color, int outlineId)
		{
			AddBodyText(DocElementType.ColorText, text, font, color, outlineId);
		}

		public void AddTitle(string text, Font font, int outlineId)
		{
			AddColorTitle(text, font, Color.Black, outlineId);
		}

		public void AddColorTitle(string text, Font font, Color color, int outlineId)
		{
			AddBodyText(DocElementType.ColorTitle, text, font, color, outlineId);
		}

		public void AddOutlineText(string text, Font font, int outlineId)
		{
			AddBodyText(DocElementType.OutlineText, text, font, Color.Black, outlineId);
		}

		/// <summary>
		/// 設定此後本文跨頁時，接續部分之前顯示的文字
		/// </summary>
		public void AddContinueLineText(string text, Font font)
		{
			// Kept in _body, so it affects only the text laid out after it, in body order.
			Add(_body, DocElementType.ContinueLineText, new AddContinueLineTextCmd { Text = text, Font = CopyFont(font) });
		}

		public void AddGraph(Image image, float widthPercent, float heightPercent, int outlineId)
		{
			Add(_body, DocElementType.Image, new AddGraphCmd { Image = CopyImage(image), WidthPercent = widthPercent, HeightPercent = heightPercent, Outline = outlineId });
		}

		public void AddTable(DataTable table, Font font, int columnWidth, int rowHeight, int outlineId)
		{
			AddColorTable(table, font, null, null, columnWidth, rowHeight, outlineId);
		}

		public void AddColorTable(DataTable table, Font font, ReportTableCellColor[] foreColors, ReportTableCellColor[] backColors, int columnWidth, int rowHeight, int outlineId)
		{
			// DataTable.Copy copies structure and rows, so later changes to the caller's table do
			// not show. The colour arrays are kept as the caller passed them.
			Item item = new Item(DocElementType.ColorTable, new AddTableCmd { Table = table.Copy(), Font = CopyFont(font), ColumnWidth = columnWidth, RowHeight = rowHeight, Outline = outlineId });
			item.ForeColors = foreColors;
			item.BackColors = backColors;
			_body.Add(item);
			UpdatePages();
		}

		public void NewPage()
		{
			Add(_body, DocElementType.NewPage, new NewPageCmd());
		}

		/// <summary>
		/// 下一個本文元素往下移 offset (1/100吋)
		/// </summary>
		public void SetStartYOffset(int offset)
		{
			// The DrawCommandBase only carries the offset in Height; LayoutItem adds it to _y and
			// never places it on a page.
			Add(_body, DocElementType.OffsetY, new DrawCommandBase { Height = offset });
		}

		private void AddBodyText(DocElementType type, string text, Font font, Color color, int outlineId)
		{
			Add(_body, type, new AddTextCmd2 { Text = text, Font = CopyFont(font), Color = color, Outline = outlineId });
		}

		private void Add(List<Item> list, DocElementType type, CommandBase command)
		{
			list.Add(new Item(type, command));
			UpdatePages();
		}

		private Font CopyFont(Font font)
		{
			// A null font falls back to the control's Font. The clone gives the command its own
			// Font object, separate from the caller's.
			return (Font)(font ?? Font).Clone();
		}

		private static Image CopyImage(Image image)
		{
			return image == null ? null : (Image)image.Clone();
		}

		#endregion

		#region Layout

		private void UpdatePages()
		{
			// While CanRedraw is false, Add calls only collect items, with no layout, resize or
			// repaint.
			if (!_canRedraw)
			{
				return;
			}
			LayoutPages();
			float dpi;
			using (Graphics g = CreateGraphics())
			{
				dpi = g.DpiX;
			}
			// Page units are 1/100 inch, so they are scaled by dpi/100. For example, at 96 dpi
			// with two 850 by 1100 pages the width is (850 + 40) * 0.96 = 854 and the height is (2
			// * 1120 + 20) * 0.96 = 2169 pixels.
			Size = new Size((int)((_pageWidth + 2 * PageGap) * dpi / 100),
				(int)((_pages.Count * (_pageHeight + PageGap) + PageGap) * dpi / 100));
			Invalidate();
		}

		private void LayoutPages()
		{
			foreach (NewPageCmd page in _pages)
			{
				// A page that is also a NewPage item's command must outlive this rebuild, so
				// unless the page is flagged AutoAdd only its drawn children are disposed and
				// cleared.
				if (page.AutoAdd)
				{
					page.Dispose();
					continue;
				}
				foreach (DrawCommandBase cmd in page.Children)
				{
					cmd.Dispose();
				}
				page.Children.Clear();
			}
			_pages.Clear();
			_continueLine = null;

			using (Bitmap bitmap = new Bitmap(1, 1))
			{
				//100 dpi：一個像素為 1/100吋
				bitmap.SetResolution(100, 100);
				// On a 100 dpi bitmap, MeasureString widths come out in the same unit as
				// ContentWidth whatever the screen's dpi.
				_measure = Graphics.FromImage(bitmap);
				// For example, with _headerHeight 50 and one two-line header text whose font
				// height is 18, _bodyTop is 50 + 36 = 86; _bodyBottom is worked out the same way
				// upward from _pageHeight - _footerHeight.
				_bodyTop = _headerHeight;
				foreach (Item item in _header)
				{
					_bodyTop += FixedHeight(item);
				}
				_bodyBottom = _pageHeight - _footerHeight;
				foreach (Item item in _footer)
				{
					_bodyBottom -= FixedHeight(item);
				}

				// This first page is always added, so an empty body still yields one page.
				AddPage(new NewPageCmd(true));
				foreach (Item item in _body)
				{
					LayoutItem(item);
				}
				_measure.Dispose();
			}
			_measure = null;
		}

		/// <summary>
		/// 新增一頁並放上頁首與頁尾
		/// </summary>
		private void AddPage(NewPageCmd page)
		{
			page.Inserted = true;
			_pages.Add(page);
			// Header items stack down from _headerHeight and footer items from _bodyBottom, using
			// the heights LayoutPages summed, so the footer ends exactly at _pageHeight -
			// _footerHeight.
			_y = _headerHeight;
			foreach (Item item in _header)
			{
				PlaceFixed(item);
			}
			_y = _bodyBottom;
			foreach (Item item in _footer)
			{
				PlaceFixed(item);
			}
			_y = _bodyTop;
		}

		private int FixedHeight(Item item)
		{
			AddHeaderTextCmd text = item.Command as AddHeaderTextCmd;
			if (text != null)
			{
				// The height is the wrapped line count times the font height at 100 dpi, rounded
				// up by TextHeight.
				return TextHeight(WrapLines(text.Text, text.Font).Count, text.Font);
			}
			float widthPercent, heightPercent;
			GetGraph(item.Command, out widthPercent, out heightPercent);
			// Header and footer graphs take a percentage of the full page height, while body
			// images use the body height; for example, 10% of 1100 is 110.
			return (int)(_pageHeight * heightPercent / 100);
		}

		private void PlaceFixed(Item item)
		{
			AddHeaderTextCmd text = item.Command as AddHeaderTextCmd;
			if (text != null)
			{
				PlaceText(text, text.Text, text.Font);
				return;
			}
			float widthPercent, heightPercent;
			GetGraph(item.Command, out widthPercent, out heightPercent);
			// The width is a percentage of ContentWidth, and the new command's Parent keeps the
			// image for Draw.
			Place(item.Command, new DrawCommandBase(), (int)(ContentWidth * widthPercent / 100), (int)(_pageHeight * heightPercent / 100));
		}

		private void LayoutItem(Item item)
		{
			// Add methods store text, titles and tables under ColorText, ColorTitle and
			// ColorTable, and header and footer items never come here, so only these cases occur.
			switch (item.Type)
			{
				case DocElementType.ColorText:
				case DocElementType.ColorTitle:
				case DocElementType.OutlineText:
					AddTextCmd2 text = (AddTextCmd2)item.Command;
					LayoutText(item.Type, text, text.Text, text.Font);
					break;
				case DocElementType.ContinueLineText:
					_continueLine = (AddContinueLineTextCmd)item.Command;
					break;
				case DocElementType.Image:
					AddGraphCmd graph = (AddGraphCmd)item.Command;
					// For example, with a body 900 tall, a 50% image is 450 high.
					int height = (int)((_bodyBottom - _bodyTop) * graph.HeightPercent / 100);
					// A page is added only when the image overflows and something is already on
					// the page, so an image taller than the body is placed at the top of the page
					// anyway.
					if (_y + height > _bodyBottom && _y > _bodyTop)
					{
						AddPage(new NewPageCmd(true));
					}
					Place(graph, new DrawCommandBase(), (int)(ContentWidth * graph.WidthPercent / 100), height);
					break;
				case DocElementType.ColorTable:
					LayoutTable(item);
					break;
				case DocElementType.NewPage:
					AddPage((NewPageCmd)item.Command);
					break;
				case DocElementType.OffsetY:
					_y += ((DrawCommandBase)item.Command).Height;
					break;
			}
		}

		/// <summary>
		/// 文字依行排入；放不下的行移到新頁，前面加上接續文字並標為 IsContinue
		/// </summary>
		private void LayoutText(DocElementType type, CommandBase owner, string text, Font font)
		{
			List<string> lines = WrapLines(text, font);
			float lineHeight = font.GetHeight(100);
			int start = 0;
			while (start < lines.Count)
			{
				int fit = (int)((_bodyBottom - _y) / lineHeight);
				// The _y > _bodyTop test stops endless page adding when not even one line fits on
				// an empty page; Math.Max below then places one line regardless.
				if (fit <= 0 && _y > _bodyTop)
				{
					AddPage(new NewPageCmd(true));
					// Continuation text goes only before the rest of a text that was split, not
					// before a text that simply begins on a new page.
					if (start > 0 && _continueLine != null)
					{
						PlaceText(_continueLine, _continueLine.Text, _continueLine.Font);
					}
					// Loops back to compute fit again from the new _y, which may now lie below the
					// continuation text.
					continue;
				}
				int count = Math.Min(Math.Max(fit, 1), lines.Count - start);
				string part = string.Join("\n", lines.GetRange(start, count).ToArray());
				DrawCommandBase cmd;
				if (type == DocElementType.ColorTitle)
				{
					cmd = new DrawTitleCmd { Text = part, Font = CopyFont(font), IsContinue = start > 0 };
				}
				else if (type == DocElementType.OutlineText)
				{
					cmd = new DrawOutlineTextCmd { Text = part, Font = CopyFont(font) };
				}
				else
				{
					cmd = new DrawTextCmd { Text = part, Font = CopyFont(font), IsContinue = start > 0 };
				}
				// Every part keeps the Add command as Parent, so Draw can read its colour from it.
				Place(owner, cmd, ContentWidth, TextHeight(count, font));
				start += count;
			}
		}

		/// <summary>
		/// 表格依列排入，每頁的部分先有一列欄位名稱；儲存格顏色的列號改為該部分的列號
		/// </summary>
		private void LayoutTable(Item item)
		{
			AddTableCmd table = (AddTableCmd)item.Command;
			// A RowHeight of 0 or less falls back to one line of the table's font.
			int rowHeight = table.RowHeight > 0 ? table.RowHeight : TextHeight(1, table.Font);
			int start = 0;
			do
			{
				// One row is reserved for the column names. For example, 200 free with rows 20
				// high gives 10 - 1 = 9 data rows, placed 200 high.
				int fit = (_bodyBottom - _y) / rowHeight - 1;
				if (fit <= 0 && _y > _bodyTop)
				{
					AddPage(new NewPageCmd(true));
					continue;
				}
				// With no rows left, count is 0 and the part holds only the column-name row.
				int count = Math.Min(Math.Max(fit, 1), table.Table.Rows.Count - start);
				// Clone copies only the columns, and ImportRow then adds this part's rows.
				DrawTableCmd2 cmd = new DrawTableCmd2 { Table = table.Table.Clone(), Font = CopyFont(table.Font) };
				for (int row = start; row < start + count; row++)
				{
					cmd.Table.ImportRow(table.Table.Rows[row]);
				}
				cmd.ForeColors = ColorsOfRows(item.ForeColors, start, count);
				cmd.BackColors = ColorsOfRows(item.BackColors, start, count);
				// The width is ColumnWidth times the column count rather than ContentWidth, and
				// the height includes the column-name row.
				Place(table, cmd, table.ColumnWidth * table.Table.Columns.Count, (count + 1) * rowHeight);
				start += count;
			}
			while (start < table.Table.Rows.Count);
		}

		/// <summary>
		/// Keeps only the entries in this part and makes them relative to it. For example, with
		/// start 9 and count 9, an entry for row 12 becomes row 3 and one for row 20 is dropped.
		/// </summary>
		private static ReportTableCellColor[] ColorsOfRows(ReportTableCellColor[] colors, int start, int count)
		{
			if (colors == null)
			{
				return null;
			}
			List<ReportTableCellColor> result = new List<ReportTableCellColor>();
			foreach (ReportTableCellColor color in colors)
			{
				if (color.Row >= start && color.Row < start + count)
				{
					result.Add(new ReportTableCellColor(color.Row - start, color.Column, color.Color));
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// 放上一整段文字 (頁首、頁尾或接續文字)
		/// </summary>
		private void PlaceText(CommandBase owner, string text, Font font)
		{
			List<string> lines = WrapLines(text, font);
			// Unlike LayoutText, the whole text is placed as one block even if it runs past
			// _bodyBottom.
			Place(owner, new DrawTextCmd { Text = string.Join("\n", lines.ToArray()), Font = CopyFont(font) }, ContentWidth, TextHeight(lines.Count, font));
		}

		private void Place(CommandBase owner, DrawCommandBase cmd, int width, int height)
		{
			// The owner becomes Parent, which Draw uses for colour and images.
			cmd.Parent = owner;
			cmd.X = PageMargin;
			cmd.Y = _y;
			cmd.Width = width;
			cmd.Height = height;
			_pages[_pages.Count - 1].Children.Add(cmd);
			_y += height;
		}

		/// <summary>
		/// 依內容寬度斷行：先依換行字元，再依空白斷字
		/// </summary>
		private List<string> WrapLines(string text, Font font)
		{
			List<string> lines = new List<string>();
			// Turning \r\n into \n makes each Windows line end start a new paragraph, and null
			// text gives one empty line.
			foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
			{
				string line = string.Empty;
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					// A word moves to a new line only when the current line already has text, so a
					// single word wider than ContentWidth stays alone on an overlong line.
					if (line.Length > 0 && _measure.MeasureString(candidate, font).Width > ContentWidth)
					{
						lines.Add(line);
						line = word;
					}
					else
					{
						line = candidate;
					}
				}
				lines.Add(line);
			}
			return lines;
		}

		private static int TextHeight(int lines, Font font)
		{
			// For example, 3 lines of a font 18.4 high give ceil(55.2) = 56.
			return (int)Math.Ceiling(lines * font.GetHeight(100));
		}

		private static Image GetGraph(CommandBase cmd, out float widthPercent, out float heightPercent)
		{
			// Footer graphs are checked first; anything else must be an AddGraphCmd, or the cast
			// throws InvalidCastException.
			AddFooterGraphCmd footer = cmd as AddFooterGraphCmd;
			if (footer != null)
			{
				widthPercent = footer.WidthPercent;
				heightPercent = footer.HeightPercent;
				return footer.Image;
			}
			AddGraphCmd graph = (AddGraphCmd)cmd;
			widthPercent = graph.WidthPercent;
			heightPercent = graph.HeightPercent;
			return graph.Image;
		}

		private int ContentWidth
		{
			// With the default 850 width this is 800.
			get { return _pageWidth - 2 * PageMargin; }
		}

		#endregion

		#region Paint

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// Converts layout units of 1/100 inch to device pixels, by 0.96 at 96 dpi for example,
			// so pages draw at their real size.
			g.ScaleTransform(g.DpiX / 100, g.DpiY / 100);
			for (int i = 0; i < _pages.Count; i++)
			{
				System.Drawing.Drawing2D.GraphicsState state = g.Save();
				// Each page is shifted by PageGap plus the heights and gaps of the pages before
				// it, which matches the control height set in UpdatePages.
				g.TranslateTransform(PageGap, PageGap + i * (_pageHeight + PageGap));
				g.FillRectangle(Brushes.White, 0, 0, _pageWidth, _pageHeight);
				g.DrawRectangle(Pens.Gray, 0, 0, _pageWidth, _pageHeight);
				foreach (DrawCommandBase cmd in _pages[i].Children)
				{
					Draw(g, cmd);
				}
				g.Restore(state);
			}
		}

		private static void Draw(Graphics g, DrawCommandBase cmd)
		{
			// Only body text has an AddTextCmd2 parent holding a colour, so header, footer and
			// continuation text draw in black.
			AddTextCmd2 owner = cmd.Parent as AddTextCmd2;
			Color color = owner != null ? owner.Color : Color.Black;
			if (cmd is DrawTextCmd text)
			{
				DrawText(g, text.Text, text.Font, color, cmd.X, cmd.Y);
			}
			else if (cmd is DrawTitleCmd title)
			{
				DrawText(g, title.Text, title.Font, color, cmd.X, cmd.Y);
			}
			else if (cmd is DrawOutlineTextCmd outline)
			{
				DrawText(g, outline.Text, outline.Font, color, cmd.X, cmd.Y);
			}
			else if (cmd is DrawTableCmd2 table)
			{
				DrawTable(g, table);
			}
			else
			{
				float widthPercent, heightPercent;
				// What remains is an image placed by PlaceFixed or by the Image case, and the
				// image itself is read from the parent Add command.
				Image image = GetGraph(cmd.Parent, out widthPercent, out heightPercent);
				if (image != null)
				{
					g.DrawImage(image, cmd.X, cmd.Y, cmd.Width, cmd.Height);
				}
			}
		}

		private static void DrawText(Graphics g, string text, Font font, Color color, int x, int y)
		{
			//逐行繪製，行距與排版相同
			string[] lines = text.Split('\n');
			using (Brush brush = new SolidBrush(color))
			{
				for (int i = 0; i < lines.Length; i++)
				{
					g.DrawString(lines[i], font, brush, x, y + i * font.GetHeight(100));
				}
			}
		}

		private static void DrawTable(Graphics g, DrawTableCmd2 cmd)
		{
			DataTable table = cmd.Table;
			// Cells are sized from the placed width and height, so the column-name row (row -1) is
			// as tall as a data row, and Math.Max avoids dividing by zero for a table without
			// columns.
			float cellWidth = (float)cmd.Width / Math.Max(1, table.Columns.Count);
			float cellHeight = (float)cmd.Height / (table.Rows.Count + 1);
			for (int row = -1; row < table.Rows.Count; row++)
			{
				for (int column = 0; column < table.Columns.Count; column++)
				{
					RectangleF cell = new RectangleF(cmd.X + column * cellWidth, cmd.Y + (row + 1) * cellHeight, cellWidth, cellHeight);
					Color back = CellColor(cmd.BackColors, row, column, row < 0 ? Color.LightGray : Color.White);
					using (Brush brush = new SolidBrush(back))
					{
						g.FillRectangle(brush, cell);
					}
					g.DrawRectangle(Pens.Black, cell.X, cell.Y, cell.Width, cell.Height);
					string value = row < 0 ? table.Columns[column].ColumnName : table.Rows[row][column].ToString();
					using (Brush brush = new SolidBrush(CellColor(cmd.ForeColors, row, column, Color.Black)))
					{
						g.DrawString(value, cmd.Font, brush, cell);
					}
				}
			}
		}

		/// <summary>
		/// The column-name row (row &lt; 0) never takes custom colours, and when several entries
		/// match, the last one wins because the loop does not stop early.
		/// </summary>
		private static Color CellColor(ReportTableCellColor[] colors, int row, int column, Color color)
		{
			if (colors != null && row >= 0)
			{
				foreach (ReportTableCellColor cell in colors)
				{
					if (cell.Row == row && cell.Column == column)
					{
						color = cell.Color;
					}
				}
			}
			return color;
		}

		#endregion
	}
}
