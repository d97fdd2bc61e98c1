/*
 * Runs a three-step hit box verification (frequency response, tone sweep, level sweep) and shows
 * each result as a pass or fail curve. Start and the two phase commands go through StartTest,
 * which takes a test from HitControl, presets it and starts it. Live and finished data go through
 * ProcessData into the curve for the current m_phase. When HitControl reports that the test
 * stopped running, Validate grades that phase against c_deviation, and NextTest then advances or
 * stops. The curve colors are the shared state that UpdateFinalResult reads, and Activate must run
 * before Response data arrives because it builds m_thirdOctaveCalc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput;
using Cores.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitBoxVerificationViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Level assigned to both frequency response phases in PresetTest.
        /// </summary>
        private const int c_referenceLevel = 90;
        /// <summary>
        /// Largest absolute deviation, shown with the dB unit in curve comments, that a curve may
        /// reach and still pass; exactly 3 passes.
        /// </summary>
        private const double c_deviation = 3;
        /// <summary>
        /// The pass and fail colors double as result state: UpdateFinalResult compares curve colors
        /// against them, so m_measureColor marks a curve that is not yet graded.
        /// </summary>
        private readonly Color m_failColor = Colors.DarkRed;
        private readonly Color m_passColor = Colors.DarkGreen;
        private readonly Color m_measureColor = Colors.DarkBlue;
        private readonly HitControl m_hitControl;
        private readonly HitCurveViewModel m_couplerCurve;
        private readonly HitCurveViewModel m_speakerCurve;
        private readonly HitCurveViewModel m_toneSweepCurve;
        private readonly InputOutputCurveViewModel m_levelSweepCurve;
        /// <summary>
        /// Assigned only through the HitTest property, so the live-data subscription follows the
        /// current test.
        /// </summary>
        private IHitTest m_hitTest;
        private string m_finalResult;
        /// <summary>
        /// Current phase; decides which curve ProcessData fills, which check Validate runs and
        /// where NextTest goes next.
        /// </summary>
        private TestPhase m_phase;
        private FftRecalulations m_thirdOctaveCalc;
        private bool m_isRunning;

        public HitBoxVerificationViewModel(HitControl hitControl)
        {
            m_hitControl = hitControl;
            // Start and the two phase commands are enabled only while idle, and Stop only while
            // running; UpdateCommands refreshes them after each start and stop.
            StartCommand = new ManualCommand(Start, () => !IsRunning);
            StopCommand = new ManualCommand(() => StopCmd(), () => IsRunning);

            // Starting at a later phase still runs the phases after it, because a passing
            // validation calls NextTest.
            StartToneSweepCommand = new ManualCommand(() => StartTest(TestPhase.Sweep), () => !IsRunning);
            StartLevelSweepCommand = new ManualCommand(() => StartTest(TestPhase.LevelSweep), () => !IsRunning);

            m_couplerCurve = new HitCurveViewModel(new HitProbeCurveData(), HitCurveType.HitResponse, Earside.Left, InterpolationMethod.Cubic) { LineThickness = 3 };
            m_speakerCurve = new HitCurveViewModel(new HitProbeCurveData(), HitCurveType.HitSpectrum, Earside.Left, InterpolationMethod.None) { LineThickness = 3 };
            m_toneSweepCurve = new HitCurveViewModel(new HitProbeCurveData(), HitCurveType.HitSpectrum, Earside.Left, InterpolationMethod.Cubic) { LineThickness = 3 };
            m_levelSweepCurve = new InputOutputCurveViewModel(new InputOutputCurveData(), Earside.Left, InterpolationMethod.Cubic) { LineThickness = 3 };

            m_title = Resources.HitModuleViewModel_HitModuleViewModel_Hitbox_Verification;
            m_icon = new BoxCheckedIcon();
            // Replaces the base dialog's buttons with Start, Stop and Close.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
        }

        private HitControl HitControl => m_hitControl;

        private IHitTest HitTest
        {
            get => m_hitTest;
            set
            {
                // The same-instance check keeps the handler from being attached twice.
                if (value == m_hitTest) return;
                // Detach from the outgoing test so its live data no longer reaches ProcessData.
                if (m_hitTest is IHitTestLiveData hitTestLiveData)
                {
                    hitTestLiveData.LiveDataReady -= OnLiveDataReady;
                }
                m_hitTest = value;
                if (m_hitTest is IHitTestLiveData hitTest)
                {
                    hitTest.LiveDataReady += OnLiveDataReady;
                }
            }
        }

        public bool IsRunning
        {
            get => m_isRunning;
            set => SetProperty(value, ref m_isRunning);
        }

        public IHitCore HitCore => m_hitControl.HitCore;

        public HitCurveViewModel CouplerCurve => m_couplerCurve;

        public HitCurveViewModel SpeakerCurve => m_speakerCurve;

        public HitCurveViewModel ToneSweepCurve => m_toneSweepCurve;

        public InputOutputCurveViewModel LevelSweepCurve => m_levelSweepCurve;

        /// <summary>
        /// Starts a full run from Response after resetting every curve to the measuring color and
        /// clearing points, comments and the final result, so no earlier grade survives.
        /// </summary>
        private void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            m_phase = TestPhase.Response;
            HitTest = HitControl.GetTest<IFrequencyResponseTest>();
            CouplerCurve.OverrideColor = m_measureColor;
            SpeakerCurve.OverrideColor = m_measureColor;
            ToneSweepCurve.OverrideColor = m_measureColor;
            LevelSweepCurve.OverrideColor = m_measureColor;
            CouplerCurve.HitProbeCurveData.Points = null;
            CouplerCurve.Comment = null;
            SpeakerCurve.HitProbeCurveData.Points = null;
            SpeakerCurve.Comment = null;
            ToneSweepCurve.HitProbeCurveData.Points = null;
            ToneSweepCurve.Comment = null;
            LevelSweepCurve.InputOutputDataCurve.Points = null;
            LevelSweepCurve.Comment = null;
            FinalResult = null;
            StartTest(TestPhase.Response);
        }

        /// <summary>
        /// Clears the measured points but keeps comments and colors, so earlier grades stay visible
        /// after a manual stop.
        /// </summary>
        private void StopCmd()
        {
            CouplerCurve.HitProbeCurveData.Points = null;
            SpeakerCurve.HitProbeCurveData.Points = null;
            ToneSweepCurve.HitProbeCurveData.Points = null;
            LevelSweepCurve.InputOutputDataCurve.Points = null;
            Stop();
        }

        /// <summary>
        /// forceUpdate lets callers stop even when IsRunning is already false; the end of
        /// validation and the last phase use it.
        /// </summary>
        private void Stop(bool forceUpdate = false)
        {
            if (!IsRunning && !forceUpdate) return;
            IsRunning = false;
            HitTest.Stop();
            UpdateCommands();
        }

        /// <summary>
        /// Stops any active test, switches to the test type the phase needs, and clears only that
        /// phase's curve before presetting and starting it.
        /// </summary>
        private void StartTest(TestPhase phase)
        {
            // HitTest can be null here, because Deactivate clears it.
            HitTest?.Stop();
            IsRunning = true;
            m_phase = phase;
            switch (m_phase)
            {
                case TestPhase.Response:
                    HitTest = HitControl.GetTest<IFrequencyResponseTest>();
                    CouplerCurve.OverrideColor = m_measureColor;
                    SpeakerCurve.OverrideColor = m_measureColor;
                    CouplerCurve.HitProbeCurveData.Points = null;
                    SpeakerCurve.HitProbeCurveData.Points = null;
                    break;
                case TestPhase.Sweep:
                    HitTest = HitControl.GetTest<IFrequencyResponseTest>();
                    ToneSweepCurve.OverrideColor = m_measureColor;
                    ToneSweepCurve.HitProbeCurveData.Points = null;
                    break;
                case TestPhase.LevelSweep:
                    HitTest = HitControl.GetTest<IInputOutputTest>();
                    LevelSweepCurve.OverrideColor = m_measureColor;
                    LevelSweepCurve.InputOutputDataCurve.Points = null;
                    break;
                default:
                    /* nothing to do */
                    break;
            }
            // The preset must follow the HitTest assignment, because PresetTest checks the new
            // test's type.
            PresetTest();
            HitTest.Start();
            UpdateCommands();
        }

        /// <summary>
        /// After LevelSweep, the last phase, it stops and returns false. Otherwise it starts the
        /// phase after m_phase, which relies on the declaration order of TestPhase.
        /// </summary>
        private bool NextTest()
        {
            if (m_phase >= TestPhase.LevelSweep)
            {
                Stop(true);
                return false;
            }

            HitTest?.Stop();
            StartTest(m_phase + 1);
            return true;
        }

        /// <summary>
        /// Configures the newly chosen test for m_phase; a test of an unexpected type is left
        /// unchanged.
        /// </summary>
        private void PresetTest()
        {
            switch (m_phase)
            {
                default:
                    return;
                case TestPhase.Response:
                    if (HitTest is IFrequencyResponseTest responseTest)
                    {
                        responseTest.Level = c_referenceLevel;
                        responseTest.SignalType = HitSignalType.Noise;
                    }

                    break;
                case TestPhase.Sweep:
                    if (HitTest is IFrequencyResponseTest sweepTest)
                    {
                        sweepTest.Level = c_referenceLevel;
                        sweepTest.SignalType = HitSignalType.Sweep;
                    }

                    break;
                case TestPhase.LevelSweep:
                    if (HitTest is IInputOutputTest levelSweepTest)
                    {
                        // A single frequency, which is why OnTestFinished reads only
                        // ResultData[0].
                        levelSweepTest.Frequencies = new List<int>() { 1000 };
                        levelSweepTest.LevelStep = 5;
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the core's analysis settings for this dialog: 24 octave bands and an immediate
        /// averaging time of 3.0. The recalculation helper is built once and kept until Deactivate.
        /// </summary>
        protected override void Activate()
        {
            base.Activate();
            HitTest = HitControl.GetTest<IFrequencyResponseTest>();
            HitCore.OctaveBands = 24;
            HitCore.ImmediateAveragingTime = 3.0;
            if (m_thirdOctaveCalc == null)
            {
                m_thirdOctaveCalc = new FftRecalulations();
                m_thirdOctaveCalc.CalcBins(3);
            }
            // This subscription feeds OnTestPropertyChanged, which drives phase validation and
            // advancing.
            HitControl.TestPropertyChanged += OnTestPropertyChanged;
        }

        /// <summary>
        /// Undoes Activate: stops the test, clears core settings and curves, resets the core, and
        /// detaches from the test and from HitControl events.
        /// </summary>
        protected override void Deactivate()
        {
            Stop();
            HitCore.OctaveBands = null;
            HitCore.AveragingTime = null;
            HitCore.AveragingMode = null;
            m_thirdOctaveCalc = null;
            CouplerCurve.HitProbeCurveData.Points = null;
            SpeakerCurve.HitProbeCurveData.Points = null;
            ToneSweepCurve.HitProbeCurveData.Points = null;
            LevelSweepCurve.InputOutputDataCurve.Points = null;
            HitCore.ResetState();
            // Setting null through the property also removes the live-data handler.
            HitTest = null;
            HitControl.TestPropertyChanged -= OnTestPropertyChanged;
            base.Deactivate();
        }

        /// <summary>
        /// Gives Fail if any curve is graded fail, Pass only when all four pass, and null
        /// otherwise. For example, after a passing Response phase the coupler and speaker curves
        /// are green but the sweep curves still use the measuring color, so the result stays null.
        /// </summary>
        private void UpdateFinalResult()
        {
            var curves = new[] { CouplerCurve, SpeakerCurve, ToneSweepCurve, LevelSweepCurve };
            FinalResult = curves.Any(c => c.OverrideColor == m_failColor) ? Resources.Fail
                : curves.All(c => c.OverrideColor == m_passColor) ? Resources.Pass : null;
        }

        private void UpdateCommands()
        {
            StartCommand.Update();
            StopCommand.Update();
            StartToneSweepCommand.Update();
            StartLevelSweepCommand.Update();
        }

        public string FinalResult
        {
            get => m_finalResult;
            set => SetProperty(value, ref m_finalResult);
        }

        /// <summary>
        /// An "IsRunning" change while this dialog still counts as running but the test has stopped
        /// means a phase ended on its own: it is graded, then the run advances or stops.
        /// </summary>
        private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsRunning":
                    if (IsRunning && !HitTest.IsRunning)
                    {
                        if (Validate())
                            NextTest();
                        else
                            Stop(true);
                    }
                    break;

                // A finished test hands its final data to the curves through OnTestFinished.
                case "TestState":
                    if (HitTest.TestState == HitTestState.Finished)
                        OnTestFinished();
                    break;
            }
        }

        /// <summary>
        /// Writes pass or fail and the deviation, to one decimal, into the curve comment, colors
        /// the curve, and recomputes the final result.
        /// </summary>
        private void SetCurveResult(HitCurveViewModel curveVm, bool pass, double deviation)
        {
            curveVm.Comment = $"{(pass ? Resources.Pass : Resources.Fail)}, {Resources.Deviation}: {deviation:N1} {Resources.dB}";
            curveVm.OverrideColor = pass ? m_passColor : m_failColor;
            UpdateFinalResult();
        }

        /// <summary>
        /// Grades the current phase by the largest absolute value on its curve. Returns false
        /// without grading when that curve has no points yet.
        /// </summary>
        private bool Validate()
        {
            var success = true;
            switch (m_phase)
            {
                case TestPhase.Response:
                    if (CouplerCurve.HitProbeCurveData?.Points == null) return false;
                    // The coupler is graded on Gain; for example, gains of -2.1 and 1.4 give 2.1,
                    // which is within 3 and passes.
                    var extrema = CouplerCurve.HitProbeCurveData.Points.Max(p => Math.Abs(p.Gain));

                    success = extrema <= c_deviation;
                    SetCurveResult(CouplerCurve, success, extrema);

                    //maximum abs deviation
                    extrema = SpeakerCurve.HitProbeCurveData.Points.Max(p => Math.Abs(p.Input));

                    SetCurveResult(SpeakerCurve, extrema <= c_deviation, extrema);
                    // Response passes only if both the coupler and speaker curves pass, but both
                    // are graded either way.
                    success = success && extrema <= c_deviation;

                    break;
                case TestPhase.Sweep:
                    if (ToneSweepCurve.HitProbeCurveData?.Points == null) return false;
                    //maximum abs deviation
                    extrema = ToneSweepCurve.HitProbeCurveData.Points.Max(p => Math.Abs(p.Input));

                    success = extrema <= c_deviation;
                    SetCurveResult(ToneSweepCurve, success, extrema);
                    break;
                case TestPhase.LevelSweep:
                    if (LevelSweepCurve.InputOutputDataCurve?.Points == null) return false;
                    //maximum abs deviation
                    extrema = LevelSweepCurve.InputOutputDataCurve.Points.Max(p => Math.Abs(p.Gain));

                    success = extrema <= c_deviation;
                    SetCurveResult(LevelSweepCurve, success, extrema);
                    break;
            }
            return success;
        }

        /// <summary>
        /// Scales each point in place with Calc.Multiply and returns the same array.
        /// </summary>
        private ProbePoint[] ReduceGain(ProbePoint[] points, double gain = 0.7)
        {
            Calc.ForEach(points, (ref ProbePoint p) => Calc.Multiply(ref p, gain));
            return points;
        }

        /// <summary>
        /// Shifts Input in place so its mean is zero; for example, inputs 88, 90 and 92 average 90
        /// and become -2, 0 and 2, which Validate then reads as a deviation of 2.
        /// </summary>
        private ProbePoint[] NormalizeInput(ProbePoint[] points)
        {
            var avg = Calc.Sum(points, i => points[i].Input) / points.Length;
            for (var i = 0; i < points.Length; i++)
            {
                points[i].Input -= avg;
            }
            return points;
        }

        /// <summary>
        /// Turns test points into the curve for m_phase. It serves both live updates and finished
        /// results, so a curve shows the latest data until Validate grades it.
        /// </summary>
        private void ProcessData(ProbePoint[] points)
        {
            // Works on a new array, so the in-place edits below do not write into the array the
            // test handed over.
            points = points.ToArray();
            switch (m_phase)
            {
                default:
                    return;
                case TestPhase.Response:
                    // Falls back to the unsmoothed points if Calc.Smooth returns null. The speaker
                    // curve is the same data recomputed through m_thirdOctaveCalc and then
                    // normalized.
                    points = ReduceGain(Calc.Smooth(points, 5) ?? points, 0.70);
                    CouplerCurve.HitProbeCurveData.Points = points;
                    SpeakerCurve.HitProbeCurveData.Points = NormalizeInput(m_thirdOctaveCalc.Calc(points, true));
                    break;
                case TestPhase.Sweep:
                    points = ReduceGain(Calc.Smooth(points, 7) ?? points, 0.85);
                    ToneSweepCurve.HitProbeCurveData.Points = NormalizeInput(points);
                    break;
                case TestPhase.LevelSweep:
                    // Level sweep points are copied one by one, with no smoothing or scaling.
                    LevelSweepCurve.InputOutputDataCurve.Points = points.Select(p => new ProbePoint(ref p)).ToArray();
                    break;
            }
        }

        /// <summary>
        /// Probe-point results are checked first; an input/output test provides one result set per
        /// frequency.
        /// </summary>
        private void OnTestFinished()
        {
            if (HitTest is IHitTestProbePointsResult result)
            {
                ProcessData(result.ResultData);
            }
            else if (HitTest is IInputOutputTest testData)
            {
                ProcessData(testData.ResultData[0]);
            }
        }

        private void OnLiveDataReady(ProbePoint[] points)
        {
            ProcessData(points);
        }

        public ManualCommand StartCommand { get; }
        public ManualCommand StopCommand { get; }

        public ManualCommand StartToneSweepCommand { get; }
        public ManualCommand StartLevelSweepCommand { get; }

        /// <summary>
        /// Order matters: NextTest steps forward by adding one and stops after LevelSweep.
        /// </summary>
        private enum TestPhase
        {
            Response,
            Sweep,
            LevelSweep
        }

        protected override FrameworkElement GenerateView()
        {
            return new HitBoxVerificationView(this);
        }
    }
}
