// Stand-in for the MVVM toolkit's commands: delegate commands whose CanExecute is re-queried on Update().
using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    public class GenericManualCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Func<T, bool> m_canExecute;

        public GenericManualCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute(ToParameter(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                m_execute(ToParameter(parameter));
            }
        }

        /// <summary>Tells the bound controls to query CanExecute again.</summary>
        public void Update()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private static T ToParameter(object parameter)
        {
            return parameter is T value ? value : default;
        }
    }

    public class ManualCommand : GenericManualCommand<object>
    {
        public ManualCommand(Action execute, Func<bool> canExecute = null)
            : base(p => execute(), canExecute == null ? null : p => canExecute())
        {
        }
    }

    /// <summary>A command that can always execute.</summary>
    public class Command : ManualCommand
    {
        public Command(Action execute)
            : base(execute)
        {
        }
    }
}
