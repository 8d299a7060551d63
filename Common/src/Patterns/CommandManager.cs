/*
 * Keeps an undo and redo history of Command objects. _cmdList holds executed commands, and
 * _currentIndex points at the last one in effect, or -1 when none is. Execute runs a command and
 * records it only if it succeeds, while Undo and Redo move the index back and forth and rerun the
 * stored commands. The CurrentIndex setter and the Enable and Disable helpers keep UndoEnable and
 * RedoEnable in step, raising the change events only when a flag actually flips.
 */
using System;
using System.Collections.Generic;

namespace Common.Patterns
{
    public class CommandManager<T>
    {
        public bool UndoEnable { get { return _canUndo; } }

        public bool RedoEnable { get { return _canRedo; } }

        public event EventHandler UndoEnableChanged;

        public event EventHandler RedoEnableChanged;

        private object _locker = new object();

        private List<Command<T>> _cmdList = new List<Command<T>>();

        private volatile int _currentIndex = -1;

        private bool _canRedo;

        private bool _canUndo;

        public void Execute(Command<T> cmd)
        {
            if (cmd.ExecuteCommand())
            {
                lock (_locker)
                {
                    // A new command drops every entry after the index. With [A, B, C] at index 0
                    // after two undos, executing D removes C and B and leaves [A, D] at index 1,
                    // and the setter disables redo.
                    while (_cmdList.Count > CurrentIndex + 1 && _cmdList.Count > 0)
                        _cmdList.RemoveAt(_cmdList.Count - 1);

                    _cmdList.Add(cmd);
                    CurrentIndex++;
                    if (_cmdList.Count > 0)
                        EnableUndo();
                }
            }
        }

        public void Undo()
        {
            if (_canUndo)
                lock (_locker)
                {
                    // The index moves only when the command's undo handler succeeds; reaching -1
                    // disables undo through the setter.
                    if (CurrentIndex >= 0 && CurrentIndex < _cmdList.Count && _cmdList[CurrentIndex].UndoCommand())
                    {
                        CurrentIndex--;
                        EnableRedo();
                    }
                }
        }

        public void Redo()
        {
            if (_canRedo)
                lock (_locker)
                {
                    // The index is advanced before re-executing. If execution fails, it steps back
                    // and redo stays enabled.
                    CurrentIndex++;
                    if (CurrentIndex >= 0 && CurrentIndex < _cmdList.Count)
                    {
                        if (_cmdList[CurrentIndex].ExecuteCommand())
                        {
                            EnableUndo();
                        }
                        else
                        {
                            CurrentIndex--;
                            EnableRedo();
                        }
                    }
                }
        }

        /// <summary>
        /// Sets the field directly, bypassing the setter, and then clears both flags, raising each
        /// event only if that flag was set.
        /// </summary>
        public void Reset()
        {
            lock (_locker)
            {
                _cmdList.Clear();
                _currentIndex = -1;
            }
            DisableRedo();
            DisableUndo();
        }

        private void EnableUndo()
        {
            if (!_canUndo)
            {
                _canUndo = true;
                // Events are raised with null arguments; when reached from Execute, Undo or Redo,
                // _locker is still held.
                if (UndoEnableChanged != null)
                    UndoEnableChanged(this, null);
            }
        }

        private void DisableUndo()
        {
            if (_canUndo)
            {
                _canUndo = false;
                if (UndoEnableChanged != null)
                    UndoEnableChanged(this, null);
            }
        }

        private void EnableRedo()
        {
            if (!_canRedo)
            {
                _canRedo = true;
                if (RedoEnableChanged != null)
                    RedoEnableChanged(this, null);
            }
        }

        private void DisableRedo()
        {
            if (_canRedo)
            {
                _canRedo = false;
                if (RedoEnableChanged != null)
                    RedoEnableChanged(this, null);
            }
        }

        /// <summary>
        /// The setter clears redo when the index reaches the last entry and clears undo at -1. It
        /// never sets either flag; the callers do that.
        /// </summary>
        private int CurrentIndex
        {
            get
            {
                return _currentIndex;
            }
            set
            {
                _currentIndex = value;
                if (_currentIndex == _cmdList.Count - 1)
                {
                    DisableRedo();
                    return;
                }
                if (_currentIndex == -1)
                {
                    DisableUndo();
                    return;
                }
            }
        }
    }
}
