/*
 * Holds a ReportView in an auto-scrolling user control. The view resizes itself to fit every page,
 * so scroll bars appear once it outgrows the box. SetSize forwards page dimensions, which triggers
 * a new layout.
 */
using System.Drawing;
using System.Windows.Forms;
using RVControl;

namespace CustomReport
{
	/// <summary>
	/// 報表控制項：內含一個 ReportView 並可捲動
	/// </summary>
	public class ReportBox : UserControl
	{
		private ReportView _reportView = new ReportView();

		public ReportBox()
		{
			AutoScroll = true;
			BackColor = SystemColors.AppWorkspace;
			Controls.Add(_reportView);
		}

		public ReportView ReportView
		{
			get { return _reportView; }
		}

		/// <summary>
		/// 設定頁面規格。單位：1/100吋
		/// </summary>
		public void SetSize(int pageWidth, int pageHeight, int headerHeight, int footerHeight)
		{
			_reportView.SetPageSize(pageWidth, pageHeight, headerHeight, footerHeight);
		}
	}
}
