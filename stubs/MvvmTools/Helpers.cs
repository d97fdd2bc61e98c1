// Stand-in for the MVVM toolkit's helpers: property change notification, keyboard state and the wait cursor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class PropertyChangeHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and notifies; returns whether it changed.</summary>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class KeyboardHelper
    {
        public static bool IsCtrlDown => IsKeyDown(Key.LeftCtrl) || IsKeyDown(Key.RightCtrl);

        public static bool IsShiftDown => IsKeyDown(Key.LeftShift) || IsKeyDown(Key.RightShift);

        public static bool IsCtrlShiftDown => IsCtrlDown && IsShiftDown;

        public static bool IsCtrlShiftTabDown => IsCtrlShiftDown && IsKeyDown(Key.Tab);

        public static bool IsKeyDown(Key key)
        {
            return Keyboard.IsKeyDown(key);
        }
    }

    /// <summary>Shows the wait cursor until disposed, then restores the previous one.</summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor m_previous;
        private bool m_disposed;

        public WaitCursor()
        {
            m_previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            Mouse.OverrideCursor = m_previous;
        }
    }
}
