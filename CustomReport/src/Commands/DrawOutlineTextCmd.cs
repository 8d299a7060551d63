/*
 * Carries the text and font for an outline-text drawing command, and disposes that font when the
 * command releases its managed resources.
 */
using System.Drawing;

namespace CustomReport.Commands
{
	/// <summary>
	/// DrawOutlineTextCmd 的摘要描述。
	/// </summary>
	internal class DrawOutlineTextCmd : DrawCommandBase
	{
		private string _text;
		private Font _font;

		public Font Font
		{
			get { return _font; }
			set { _font = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		protected override void DisposeManaged()
		{
			if (_font != null)
			{
				_font.Dispose();
			}
		}
	}
}
