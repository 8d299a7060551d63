/*
 * Carries the text and font for a continue-line text command; releasing the command's managed
 * resources disposes that font, so the command owns whatever font it is given.
 */
using System.Drawing;

namespace CustomReport.Commands
{
	/// <summary>
	/// AddContinueLineTextCmd 的摘要描述。
	/// </summary>
	internal class AddContinueLineTextCmd : CommandBase
	{
		private string _text;
		private Font   _font;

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
