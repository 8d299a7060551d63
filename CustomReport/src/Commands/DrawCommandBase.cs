/*
 * Adds a position, a size, a checkbox flag and a reference to a parent command to the command
 * base, giving the common data of commands that draw on a page. It adds no disposal of its own, so
 * only the base class releases this command's children.
 */
namespace CustomReport.Commands
{
    internal class DrawCommandBase : CommandBase
    {
        private int _x;                                    //the current drawing point x
        private int _y;                                    //the current drawing point y
        private int _width;                                //the width draw to render
        private int _height;                               //the height draw to render
        /// <summary>
        /// Defaults to true, while the position and size fields start at 0.
        /// </summary>
        private bool _checkEnabled = true;                    //whether to show rectangle flag
        /// <summary>
        /// Plain reference: disposing this command never touches its parent. A parent disposes this
        /// command only if it was added to that parent's Children list.
        /// </summary>
        private CommandBase _parent;                             //the parent command which this command belongs to.

        public CommandBase Parent
        {
            set
            {
                _parent = value;
            }
            get
            {
                return _parent;
            }
        }
        public bool CheckBoxEnabled
        {
            set
            {
                _checkEnabled = value;
            }
            get
            {
                return _checkEnabled;
            }
        }
        /// <summary>
        /// Coordinates and size are plain ints with no bounds check.
        /// </summary>
        public int Y
        {
            set
            {
                _y = value;
            }
            get
            {
                return _y;
            }
        }
        public int X
        {
            set
            {
                _x = value;
            }
            get
            {
                return _x;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }
    }
}
