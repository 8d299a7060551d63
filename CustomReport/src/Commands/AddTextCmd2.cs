/*
 * Carries the text, font and color for a text command; the font is disposed with the command's
 * managed resources, while the color is a value type and needs no release.
 */
using System.Drawing;

namespace CustomReport.Commands
{
	/// <summary>
	/// AddTextCmd2 的摘要描述。
	/// </summary>
	internal class AddTextCmd2 : CommandBase
	{
		private string _text;
		private Font _font;
		private Color _color;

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

		public Color Color
		{
			get { return _color; }
			set { _color = value; }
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
