/*
 * Pairs a handler with a new and an old argument. ExecuteCommand applies the new one and
 * UndoCommand reapplies the old one through the same handler; each returns the handler's success
 * flag, or false when no handler was given.
 */
namespace Common.Patterns
{
    public class Command<T>
    {
        public delegate bool CommandExecuteHandler(T para);

        private T _oldPara;
        private T _para;
        private CommandExecuteHandler _handler;

        public Command(CommandExecuteHandler handler, T oldpara, T para)
        {
            _oldPara = oldpara;
            _para = para;
            _handler = handler;
        }

        public bool ExecuteCommand()
        {
            return _handler != null && _handler(_para);
        }


        public bool UndoCommand()
        {
            return _handler != null && _handler(_oldPara);
        }
    }
}
