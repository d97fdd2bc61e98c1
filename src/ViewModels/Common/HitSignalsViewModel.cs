/*
 * Provides the list of selectable test signals and the current choice for a signal panel. If the
 * signal list in the settings is empty, it is first seeded with four defaults. The list is then
 * passed through a filter and sorted by enum value, so Signals is a filtered, ordered view of the
 * settings list. The selected signal is pushed to the attached test signal. Sub-signal visibility
 * is recomputed whenever the selection, the test signal or that signal's SubSignals change. The
 * file and CD players are never offered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.RemHit;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitSignalsViewModel : PropertyChangeHelper, ISignalsViewModel
    {
        private readonly IObservableCollection<SignalType> m_signals;
        private readonly ISignalSettings m_signalSettings;
        private SignalType m_signalType;
        private ITestSignal m_testSignal;
        private TestId m_testId;

        private bool m_isActive;

        private readonly List<SignalType> m_fileSignals = new List<SignalType>();

        private readonly FilteredObservableCollection<SignalType> m_filteredSignals;
        private Func<SignalType, bool> m_signalFilter;

        public HitSignalsViewModel(TestId testId, ISignalSettings signalSettings, ICommand signalSetupCommand = null)
        {
            m_signalSettings = signalSettings;
            m_testId = testId;
            SignalsSetupCommand = signalSetupCommand;

            // The defaults are added to the settings' own list, not only to this view, so the
            // settings object holds them afterwards.
            if (signalSettings.Signals.Count == 0)
            {
                signalSettings.Signals.Add(SignalType.Speech);
                signalSettings.Signals.Add(SignalType.WhiteNoise);
                signalSettings.Signals.Add(SignalType.Aspire512);
                signalSettings.Signals.Add(SignalType.PinkNoise65);
            }

            // The lambda calls the instance method, so a later SignalFilter takes effect once the
            // collection is updated.
            m_filteredSignals = new FilteredObservableCollection<SignalType>(signalSettings.Signals, signal => Filter(signal));
            // The comparer subtracts the enum values, so signals are ordered by their underlying
            // number in ascending order.
            m_signals = new SortedObservableCollection<SignalType>(m_filteredSignals, (s1, s2) => s1 - s2);
            // If the default signal is filtered out, the first visible signal is used instead; if
            // nothing is visible, FirstOrDefault yields default(SignalType), which the setter
            // rejects unless Signals contains it.
            SignalType = m_signals.Contains(signalSettings.DefaultSignal) ? signalSettings.DefaultSignal : m_signals.FirstOrDefault();
        }

        /// <summary>
        /// After a new filter is applied the list is re-evaluated, and if the current selection no
        /// longer passes, the selection falls back to the default signal or to the first remaining
        /// one.
        /// </summary>
        public Func<SignalType, bool> SignalFilter
        {
            get { return m_signalFilter; }
            set
            {
                if (value == m_signalFilter) return;
                m_signalFilter = value;
                m_filteredSignals.Update();
                if (!m_signals.Contains(SignalType))
                    SignalType = m_signals.Contains(m_signalSettings.DefaultSignal) ? m_signalSettings.DefaultSignal : m_signals.FirstOrDefault();
            }
        }

        /// <summary>
        /// Speech is hidden for the HitFitting test regardless of any custom filter; for example,
        /// with HitFitting and no filter, Speech gives false and WhiteNoise gives true.
        /// </summary>
        private bool Filter(SignalType signalType)
        {
            return (signalType != SignalType.Speech || m_testId != TestId.HitFitting) && (SignalFilter == null || SignalFilter(signalType));
        }

        public SignalType SignalType
        {
            get
            {
                return m_signalType;
            }
            set
            {
                // A value outside the filtered list is silently ignored, so the selection cannot
                // be set to a hidden signal.
                if (value == m_signalType || !m_signals.Contains(value)) return;
                SetProperty(value, ref m_signalType);
                if (m_testSignal != null)
                    m_testSignal.SignalType = m_signalType;
                OnPropertyChanged(nameof(IsSubSignalVisible));
            }
        }

        public IObservableCollection<SignalType> Signals
        {
            get { return m_signals; }
        }

        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive == value) return;
                m_isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public ITestSignal TestSignal
        {
            get { return m_testSignal; }
            set
            {
                if (value == m_testSignal) return;
                // The handler is removed from the old signal before it is added to the new one, so
                // only the current signal's SubSignals changes reach this view model.
                if (m_testSignal != null)
                    m_testSignal.PropertyChanged -= OnTestSignalPropertyChanged;
                m_testSignal = value;
                if (m_testSignal != null)
                    m_testSignal.PropertyChanged += OnTestSignalPropertyChanged;
                OnPropertyChanged(nameof(TestSignal));
                OnPropertyChanged(nameof(IsSubSignalVisible));
            }
        }

        private void OnTestSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ITestSignal.SubSignals):
                    OnPropertyChanged(nameof(IsSubSignalVisible));
                    break;
            }
        }

        public bool IsFilePlayerVisible { get { return false; } }
        public bool IsCdPlayerVisible { get { return false; } }
        public MediaPlayerViewModel FilePlayerViewModel { get { return null; } }
        public MediaPlayerViewModel CdPlayerViewModel { get { return null; } }
        /// <summary>
        /// The sub-signal picker shows only for a signal other than Aspire512 that has more than
        /// two sub-signals; for example, WhiteNoise with 3 sub-signals gives true, and with 2 gives
        /// false.
        /// </summary>
        public bool IsSubSignalVisible { get { return TestSignal != null && TestSignal.SignalType != SignalType.Aspire512 && TestSignal.SubSignals.Count > 2; } }
        public ICommand SignalsSetupCommand { get; }
    }
}
