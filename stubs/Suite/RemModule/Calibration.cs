// Stand-in for the REM module's calibration dialogs: they run the core's calibration measurement and store the result.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Cores.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>What a response calibration measures and stores: its kind, signal level, resolution and range.</summary>
    public class ResponseCalibrator
    {
        public RemHitCalibrationType CalibrationType { get; set; } = RemHitCalibrationType.CouplerResponse;

        /// <summary>Level (dB SPL) of the calibration signal.</summary>
        public double TargetLevel { get; set; } = 70;

        /// <summary>Bands per octave.</summary>
        public int OctaveBands { get; set; } = 3;

        public int MaxFrequency { get; set; } = 8000;
    }

    /// <summary>
    /// A calibration dialog (Start, Stop, Close): Start runs the core's calibration measurement; when the run ends,
    /// what it measured is stored in the calibration under m_earside (the caller saves the calibration to the box).
    /// </summary>
    public abstract class BaseRemCalibrationViewModel : BaseDialogViewModel
    {
        protected readonly IRemHitCore m_remCore;
        protected readonly IRemHitCalibration m_calibration;
        protected Earside m_earside = Earside.Left;
        private bool m_hasNewData;

        protected BaseRemCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
        {
            m_remCore = remCore;
            m_calibration = calibration;
            m_icon = new CalibrationIcon();
            StartCommand = new ManualCommand(Start, () => m_remCore.CanStart && !m_remCore.IsRunning);
            StopCommand = new ManualCommand(() => m_remCore.Stop(Earside.Both), () => m_remCore.IsRunning);
            m_buttons = new List<DialogButton>
            {
                new DialogButton(ButtonType.Start, StartCommand),
                new DialogButton(ButtonType.Stop, StopCommand),
                new DialogButton(ButtonType.Close)
            };
        }

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        public bool IsRunning => m_remCore.IsRunning;

        protected abstract void StartMeasurement();

        protected abstract void OnMeasured(ProbePoint[] points);

        protected abstract void Store();

        protected virtual void UpdateCommands()
        {
            StartCommand.Update();
            StopCommand.Update();
        }

        protected override void Activate()
        {
            m_remCore.PropertyChanged += OnCorePropertyChanged;
            m_remCore.OnStableData += OnStableData;
            UpdateCommands();
        }

        protected override void Deactivate()
        {
            m_remCore.PropertyChanged -= OnCorePropertyChanged;
            m_remCore.OnStableData -= OnStableData;
            if (m_remCore.IsRunning)
            {
                m_remCore.Stop(Earside.Both);
            }
        }

        private void Start()
        {
            m_hasNewData = false;
            StartMeasurement();
            UpdateCommands();
        }

        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            if (points != null && points.Length > 0)
            {
                m_hasNewData = true;
                OnMeasured(points);
            }
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRemHitCore.IsRunning))
            {
                OnPropertyChanged(nameof(IsRunning));
                if (!m_remCore.IsRunning && m_hasNewData)
                {
                    m_hasNewData = false;
                    Store();
                }
            }
            UpdateCommands();
        }
    }

    /// <summary>Calibrates a response (Calibrator.CalibrationType, default the coupler response) of the box.</summary>
    public abstract class BaseProbeResponseCalibrationViewModel : BaseRemCalibrationViewModel
    {
        private ProbePoint[] m_response;

        protected BaseProbeResponseCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
            : base(remCore, calibration)
        {
        }

        public ResponseCalibrator Calibrator { get; } = new ResponseCalibrator();

        /// <summary>The stored response, replaced by each measurement (Gain = measuring minus reference mic).</summary>
        public ProbePoint[] Response
        {
            get { return m_response; }
            private set { SetProperty(value, ref m_response); }
        }

        protected override void Activate()
        {
            Response = m_calibration.GetResponse(m_earside, Calibrator.CalibrationType);
            base.Activate();
        }

        protected override void StartMeasurement()
        {
            m_remCore.StartCalibration(Calibrator.CalibrationType, Calibrator.TargetLevel, Calibrator.OctaveBands, Calibrator.MaxFrequency);
        }

        protected override void OnMeasured(ProbePoint[] points)
        {
            Response = points;
        }

        protected override void Store()
        {
            m_calibration.SetResponse(m_earside, Calibrator.CalibrationType, Response);
        }
    }

    /// <summary>Measures the reference response of one ear's channel (both-ear values mean the box's channel, left).</summary>
    public class ReferenceResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
    {
        public ReferenceResponseCalibrationViewModel(IRemHitCore remCore, Earside earside)
            : base(remCore, ((IHitCore)remCore).HitCalibration)
        {
            Calibrator.CalibrationType = RemHitCalibrationType.ReferenceResponse;
            m_earside = earside == Earside.Right ? Earside.Right : Earside.Left;
            Title = "Reference response calibration";
        }

        protected override FrameworkElement GenerateView()
        {
            return PlainViews.Table(nameof(Response), "Frequency", "Gain");
        }
    }

    /// <summary>
    /// Calibrates the box microphones with a signal of TargetLevel: stores HitRef and Hit40CB corrected by the
    /// difference between TargetLevel and the mean level each microphone measured.
    /// </summary>
    public abstract class BaseMicCalibrationViewModel : BaseRemCalibrationViewModel
    {
        protected RemHitMics m_activeMicrophones;
        private double m_targetLevel = 70;
        private double m_referenceLevel = double.NaN;
        private double m_couplerLevel = double.NaN;

        protected BaseMicCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
            : base(remCore, calibration)
        {
        }

        public virtual double TargetLevel
        {
            get { return m_targetLevel; }
            set { SetProperty(value, ref m_targetLevel); }
        }

        public virtual List<RemHitMics> AvailableMicrophones => Enum.GetValues(typeof(RemHitMics)).Cast<RemHitMics>().ToList();

        public RemHitMics ActiveMicrophone
        {
            get { return m_activeMicrophones; }
            set { SetProperty(value, ref m_activeMicrophones); }
        }

        /// <summary>Mean level (dB SPL) the reference microphone measured; NaN before a measurement.</summary>
        public double ReferenceLevel
        {
            get { return m_referenceLevel; }
            private set { SetProperty(value, ref m_referenceLevel); }
        }

        /// <summary>Mean level (dB SPL) the coupler microphone measured; NaN before a measurement.</summary>
        public double CouplerLevel
        {
            get { return m_couplerLevel; }
            private set { SetProperty(value, ref m_couplerLevel); }
        }

        protected override void StartMeasurement()
        {
            m_remCore.StartCalibration(RemHitCalibrationType.Microphone, TargetLevel, 1, 4000);
        }

        protected override void OnMeasured(ProbePoint[] points)
        {
            ReferenceLevel = points.Average(p => p.Input);
            CouplerLevel = points.Average(p => p.Output);
        }

        protected override void Store()
        {
            Correct(RemHitCalibrationType.HitRef, ReferenceLevel);
            Correct(RemHitCalibrationType.Hit40CB, CouplerLevel);
        }

        private void Correct(RemHitCalibrationType type, double measured)
        {
            double value = m_calibration.GetCalValue(m_earside, type);
            m_calibration.SetCalValue(m_earside, type, (double.IsNaN(value) ? 0 : value) + TargetLevel - measured);
        }
    }

    /// <summary>Code-only plain views of the REM dialogs, side panel and tests.</summary>
    internal static class PlainViews
    {
        /// <summary>A "Measuring…" line while IsRunning, above a table of the items at itemsPath.</summary>
        public static FrameworkElement Table(string itemsPath, params string[] columns)
        {
            var grid = new GridView();
            foreach (var column in columns)
            {
                grid.Columns.Add(new GridViewColumn { Header = column, DisplayMemberBinding = new Binding(column) { StringFormat = "0.#" } });
            }
            var list = Bound(new ListView { View = grid, Height = 240 }, ItemsControl.ItemsSourceProperty, itemsPath);
            var status = Bound(new TextBlock { Text = "Measuring…" }, UIElement.VisibilityProperty,
                new Binding("IsRunning") { Converter = new BooleanToVisibilityConverter() });
            return Panel(Orientation.Vertical, status, list);
        }

        public static T Bound<T>(T element, DependencyProperty property, object binding) where T : FrameworkElement
        {
            element.SetBinding(property, binding as BindingBase ?? new Binding((string)binding));
            return element;
        }

        public static Button Button(string text, string commandPath)
        {
            return Bound(new Button { Content = text, Margin = new Thickness(4, 0, 0, 0) }, ButtonBase.CommandProperty, commandPath);
        }

        public static StackPanel Panel(Orientation orientation, params UIElement[] children)
        {
            var panel = new StackPanel { Orientation = orientation, Margin = new Thickness(4) };
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
            return panel;
        }
    }
}
