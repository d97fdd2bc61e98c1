// Stand-in for the MVVM toolkit's dialog view models: buttons, closing and the dialog helper interface.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public enum ButtonType
    {
        Ok,
        Cancel,
        Close,
        Start,
        Stop,
        View
    }

    /// <summary>
    /// A dialog button. Made with a command it runs that command; otherwise Ok runs the dialog's OnOK() and
    /// closes with Ok when it agrees, and any other type closes the dialog with that type as result.
    /// </summary>
    public class DialogButton
    {
        private readonly Func<bool> m_canExecute;

        public DialogButton(ButtonType type, ICommand command = null)
        {
            Type = type;
            Command = command ?? new ManualCommand(() => Owner?.OnButton(Type), () => m_canExecute?.Invoke() ?? true);
        }

        public DialogButton(ButtonType type, Func<bool> canExecute)
            : this(type)
        {
            m_canExecute = canExecute;
        }

        public ButtonType Type { get; }

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;

        public ICommand Command { get; }

        internal Implementations.BaseDialogViewModel Owner { get; set; }
    }
}

namespace Seldavex.MvvmTools.Helpers.Commands
{
    public static class ButtonTypeExtensions
    {
        /// <summary>True for the buttons that dismiss a dialog without accepting it.</summary>
        public static bool IsCancel(this ButtonType type)
        {
            return type == ButtonType.Cancel || type == ButtonType.Close;
        }
    }
}

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public abstract class BaseDialogViewModel : PropertyChangeHelper
    {
        protected string m_title;
        protected FrameworkElement m_icon;
        protected IList<DialogButton> m_buttons =
            new List<DialogButton> { new DialogButton(ButtonType.Ok), new DialogButton(ButtonType.Cancel) };
        /// <summary>Asked before closing with the given result; false keeps the dialog open.</summary>
        protected Func<ButtonType, bool> m_canClose;
        private FrameworkElement m_view;
        private bool m_isShown;

        protected BaseDialogViewModel()
        {
            CloseCommand = new GenericManualCommand<object>(p => Close(p is ButtonType type ? type : ButtonType.Close));
        }

        public string Title
        {
            get { return m_title; }
            set { SetProperty(value, ref m_title); }
        }

        public FrameworkElement Icon => m_icon;

        public IList<DialogButton> Buttons
        {
            get
            {
                AttachButtons();
                return m_buttons;
            }
        }

        /// <summary>The view, generated once, with this view model as its DataContext.</summary>
        public FrameworkElement View
        {
            get
            {
                if (m_view == null)
                {
                    m_view = GenerateView();
                    m_view.DataContext = this;
                }
                return m_view;
            }
        }

        /// <summary>The button that closed the dialog (Cancel when it was closed otherwise).</summary>
        public ButtonType Result { get; private set; } = ButtonType.Cancel;

        /// <summary>Closes the dialog; the parameter may give the result (default Close). Works from any thread.</summary>
        public ICommand CloseCommand { get; }

        public virtual bool IsShown
        {
            get { return m_isShown; }
            set
            {
                if (m_isShown == value)
                {
                    return;
                }
                m_isShown = value;
                if (value)
                {
                    Result = ButtonType.Cancel;
                    AttachButtons();
                    Activate();
                }
                else
                {
                    Deactivate();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>Re-queries whether each button can execute.</summary>
        public void Update()
        {
            foreach (var button in m_buttons)
            {
                (button.Command as ManualCommand)?.Update();
            }
        }

        protected abstract FrameworkElement GenerateView();

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>Called by the Ok button; return false to keep the dialog open.</summary>
        protected virtual bool OnOK()
        {
            return true;
        }

        internal void OnButton(ButtonType type)
        {
            if (type != ButtonType.Ok || OnOK())
            {
                Close(type);
            }
        }

        private void Close(ButtonType result)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => Close(result));
                return;
            }
            if (m_canClose != null && !m_canClose(result))
            {
                return;
            }
            Result = result;
            IsShown = false;
        }

        private void AttachButtons()
        {
            foreach (var button in m_buttons)
            {
                button.Owner = this;
            }
        }
    }
}

namespace Seldavex.MvvmTools.Services.Interfaces
{
    public interface IDialogHelper
    {
        /// <summary>Shows the dialog modally and returns its Result.</summary>
        ButtonType ShowDialog(Helpers.Implementations.BaseDialogViewModel viewModel);
    }
}
