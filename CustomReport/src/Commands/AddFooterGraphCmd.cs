/*
 * Carries an image and width and height percentages for a footer graphic. The command owns the
 * image and disposes it when its managed resources are released.
 */
using System.Drawing;

namespace CustomReport.Commands
{
	internal class AddFooterGraphCmd : CommandBase
	{
		private Image _image;
		private float _widthPercent;
		private float _heightPercent;

		public float HeightPercent{
			get{ return _heightPercent; }
			set{ _heightPercent = value; }
		}
		public float WidthPercent{
			get{ return _widthPercent; }
			set{ _widthPercent = value; }
		}
		public Image Image{
			get{ return _image; }
			set{ _image = value; }
		}

		protected override void DisposeManaged()
		{
			if( _image != null )
				_image.Dispose();
		}
	}
}
