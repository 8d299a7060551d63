/*
 * Drawing command that holds title text, a font and an IsContinue flag; it owns the font and
 * disposes it when its managed resources are released.
 */
using System.Drawing;
namespace CustomReport.Commands
{
	internal class DrawTitleCmd : DrawCommandBase
	{
		private bool _isContinue;
		private string _text;
		private Font _font;


		public Font Font{
			get{ return _font; }
			set{ _font = value; }
		}
		public string Text{
			get{ return _text; }
			set{ _text = value; }
		}
		public bool IsContinue{
			get{ return _isContinue; }
			set{ _isContinue = value; }
		}
		protected override void DisposeManaged()
		{
			if( _font != null )
				_font.Dispose();
		}
	}
}
