/*
 * Carries header text and the font to draw it with as a report command, and disposes the font when
 * the command is disposed.
 */
using System.Drawing;

namespace CustomReport.Commands
{
    internal class AddHeaderTextCmd : CommandBase
    {
        private string _text;                                     //the text to be shown on header
        private Font _font;                                       //the font color and size to be shown
        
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

        /// <summary>
        /// The assigned font is owned from then on: disposing this command disposes it, so any
        /// other holder of the same Font instance loses it too. Text needs no release.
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
