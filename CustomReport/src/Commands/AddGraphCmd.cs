/*
 * Holds an image and its width and height percentages as a report command. The command owns the
 * image and disposes it when the command is disposed, after the base class has disposed any child
 * commands.
 */
using System.Drawing;

namespace CustomReport.Commands
{
    /// <summary>
    /// the command to add a image on report
    /// </summary>
    internal class AddGraphCmd : CommandBase
    {
        /// <summary>
        /// Whatever is assigned through Image is disposed by DisposeManaged, so a caller must not
        /// keep using the same instance once this command is disposed.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Both percentages are stored exactly as assigned, with no range check, and start at 0.
        /// </summary>
        private float _widthPercent;
        private float _heightPercent;

        public float HeightPercent
        {
            set
            {
                _heightPercent = value;
            }
            get
            {
                return _heightPercent;
            }
        }

        public float WidthPercent
        {
            set
            {
                _widthPercent = value;
            }
            get
            {
                return _widthPercent;
            }
        }

        public Image Image
        {
            set
            {
                _image = value;
            }
            get
            {
                return _image; 
            }
        }

        /// <summary>
        /// Runs only from Dispose in CommandBase, after the children are released; a null image is
        /// skipped.
        /// </summary>
        protected override void DisposeManaged()
        {
            if (_image != null)
            {
                _image.Dispose();
            }
        }
    }

}
