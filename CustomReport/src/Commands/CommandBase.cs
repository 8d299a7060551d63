/*
 * Base of every report command. It holds an enabled flag, an outline level and a list of child
 * draw commands, and implements the dispose pattern. Dispose releases the children first, then
 * lets the subclass free managed objects, then unmanaged ones, and finally marks the object so
 * that later calls do nothing.
 */
using System;
using System.Collections.Generic;

namespace CustomReport.Commands
{
    internal abstract class CommandBase : IDisposable
    {
        private bool _disposed;                                //used to avoid duplicate calls to dispose
        /// <summary>
        /// Starts at -1 until a level is assigned.
        /// </summary>
        private int _outline = -1;                            //outline level
        /// <summary>
        /// Created once and exposed only through a getter, so callers add and remove children on
        /// this same list, which is never null.
        /// </summary>
        private List<DrawCommandBase> _children = new List<DrawCommandBase>();//container of child command
        private bool _enabled = true;                          //whether to enabled this command

        public List<DrawCommandBase> Children
        {
            get
            {
                return _children;
            }
        }

        public bool Enabled
        {
            set
            {
                _enabled = value;
            }
            get
            {
                return _enabled;
            }
        }
        public int Outline
        {
            set
            {
                _outline = value;
            }
            get
            {
                return _outline;
            }
        }
        /// <summary>
        /// Passes true so that children and managed members are released; SuppressFinalize tells
        /// the runtime not to finalize this object afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A second call returns at once. The flag is set only at the end, so if a child or
        /// DisposeManaged throws, the flag stays false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                // Children are disposed but not removed from the list.
                foreach (DrawCommandBase cmd in _children)
                {
                    cmd.Dispose();
                }
                DisposeManaged();
            }
            DisposeUnmanaged();
            _disposed = true;
        }

        protected virtual void DisposeManaged()
        {
        }

        protected virtual void DisposeUnmanaged()
        {
        }
    }
}
