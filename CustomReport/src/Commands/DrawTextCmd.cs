/*
 * Holds text, its font and a continuation flag as a positioned text-drawing command; only the font
 * is released on dispose.
 */
using System.Drawing;

namespace CustomReport.Commands
{
    internal class DrawTextCmd : DrawCommandBase
    {
        private bool _isContinue;                               //whether this text is continued from last page
        private string _text;                                     //the text to be drawn
        private Font _font;                                       //the font color and size to be drawn

        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        public string Text
        {
            set
            {
                _text = value;
            }
            get
            {
                return _text;
            }
        }

        public bool IsContinue
        {
            set
            {
                _isContinue = value;
            }
            get
            {
                return _isContinue;
            }
        }

        /// <summary>
        /// Disposes the assigned font, so the same Font instance must not be shared with a command
        /// or element still in use.
        /// </summary>
        protected override void DisposeManaged()
        {
            if (_font != null)
            {
                _font.Dispose();
            }
        }
    }
}
