/*
 * Drives a view for frequency-based Hit tests. It resolves a test object from HitControl by TestId
 * and builds curve view models for stored and live probe data. Handlers wired up in the
 * constructor keep those curves in step with module, general and measurement settings. A run goes
 * through PrepareStart, which sets the level, shows the live curves and presets the test, then
 * Start, then Stop, which clears the live curves and reports failure states. SaveTestResult wraps
 * the test's result as curve data in the DataSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.HitModule.ViewModels.Common;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class FrequencyTestViewModel : BaseHitTestViewModel, IHitDataViewModel
	{
		/// <summary>
		/// Shared by every instance of this class and its subclasses. The CurveType setter writes
		/// it when UseGlobalCurveType holds, and InitCurveType and Activate read it back, so a type
		/// picked in one test carries over to another test whose list contains it.
		/// </summary>
		protected static HitCurveType m_globalCurveType = HitCurveType.OutputCalculated;

		private readonly BaseHitGraphViewModel m_graphViewModel;
		private IHitCurveViewModel m_liveInputCurve;
		protected readonly IHitTest m_test;
		protected HitCurveType m_curveType;
		protected IList<HitCurveType> m_curveTypes;
		protected bool m_showReference;
		/// <summary>
		/// This field is replaced wholesale from SelectedHearingAid and may become null. Curve view
		/// models get the reference at creation, so a later replacement does not reach them.
		/// </summary>
		protected IObservableCollection<int> m_hfaFrequencies = new ObservableCollection<int>();

		public FrequencyTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel,
			TestId testId) :
			base(hitModuleViewModel, hitTestViewModel, testId)
		{
			m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;

			// With no TestId passed in, the view model falls back to FrequencyResponse and builds
			// its curve types here. Otherwise this constructor does not call InitCurveType itself.
			if (m_testId == TestId.None)
			{
				TestId = TestId.FrequencyResponse;
				InitCurveType();
			}

			// Caches whatever HitTest resolves now. Once this is non-null, HitTest returns it even
			// if TestId changes later.
			m_test = HitTest;

			m_graphViewModel = CreateGraphViewModel();
			// MaxFrequency is set again here so that overrides of CreateGraphViewModel that skip
			// it still get the current value.
			m_graphViewModel.MaxFrequency = MeasurementSettings.MaxFrequency;

			UpdateDataSet();

			GeneralHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
			MeasurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;
		}

		protected virtual MeasurementSettings MeasurementSettings => m_hitModuleViewModel.MeasurementSettings;

		protected virtual BaseHitGraphViewModel CreateGraphViewModel()
		{
			return new HitGraphViewModel(Earside, this, m_hitTestViewModel)
			{
				MaxFrequency = MeasurementSettings.MaxFrequency
			};
		}

		/// <summary>
		/// For an empty list this yields the enum's default value.
		/// </summary>
		protected override HitCurveType DefaultCurveType => m_curveTypes.FirstOrDefault();

		protected virtual bool UseGlobalCurveType => true;

		protected override void InitCurveType()
		{
			if (m_curveTypes == null)
			{
				m_curveTypes = CreateCurveTypes();
			}

			if (m_curveTypes is not null)
			{
				// Example: FullOnGain's list is [Output], so a global OutputCalculated is not in
				// it and the default Output is used.
				m_curveType = UseGlobalCurveType && m_curveTypes.Contains(m_globalCurveType) ? m_globalCurveType : DefaultCurveType;

				ShowReference = (m_curveType == HitCurveType.Calculated) && GeneralHitSettings.ShowReferenceCurve;
			}
		}

		/// <summary>
		/// The HFA frequencies are refreshed before the base call, so any curve view models created
		/// during that call get the current list.
		/// </summary>
		protected override void UpdateDataSet( TestId? testId = null )
		{
			m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
			base.UpdateDataSet(testId);
		}

		/// <summary>
		/// Also sets m_level as a side effect for most tests. InductionCoil and BatteryCurrent keep
		/// the previous level. Test ids not listed (e.g. HitFitting) return null, and InitCurveType
		/// then leaves m_curveType unchanged.
		/// </summary>
		protected virtual IList<HitCurveType> CreateCurveTypes()
		{
			IList<HitCurveType> curveTypes = null;

			switch (TestId)
			{
				case TestId.BasicFrequencyResponse:
					m_level = 70;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Calculated,
							HitCurveType.OutputCalculated
						};
					break;
				case TestId.Ospl90Level:
				case TestId.Ospl90Frequency:
				case TestId.ReferenceGain:
					m_level = 90;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Calculated,
							HitCurveType.OutputCalculated
						};
					break;
				case TestId.FullOnGain:
					m_level = 50;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Output
						};
					break;
				case TestId.FrequencyResponse:
					m_level = 60;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Calculated,
							HitCurveType.OutputCalculated
						};
					break;
				case TestId.InductionCoil:
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Calculated
						};
					break;
				case TestId.BatteryCurrent:
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.BatteryCurrent
						};
					break;
				case TestId.CouplerGain:
					m_level = 65;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Output,
							HitCurveType.OutputCalculated
						};
					break;
				case TestId.CouplerSspl:
					m_level = 90;
					curveTypes = new List<HitCurveType>
						{
							HitCurveType.Calculated,
							HitCurveType.OutputCalculated
						};
					break;
			}
			return curveTypes;
		}

		/// <summary>
		/// Live data is probe data, so CreateCurveViewModel turns it into a
		/// FrequencyCurveViewModel.
		/// </summary>
		protected override IHitCurveData CreateLiveCurveData() => new HitProbeCurveData();

		protected override void CreateLiveCurveViewModels( IHitCurveData liveDataCurve )
		{
			base.CreateLiveCurveViewModels(liveDataCurve);

			// The input curve always uses the BasicFrequencyResponse test id. NoEarside resolves
			// to the current Earside. UpdateInputCurve decides whether it joins the live curves.
			m_liveInputCurve = CreateCurveViewModel(
				liveDataCurve, HitCurveType.Input, Earside.NoEarside, TestId.BasicFrequencyResponse);
		}

		protected override IHitCurveViewModel CreateCurveViewModel( IHitCurveData dataCurve ) =>
			CreateCurveViewModel(dataCurve, CurveType);

		/// <summary>
		/// The default values act as "use current" markers: Unknown, NoEarside and None are
		/// replaced by CurveType, Earside and TestId. FrequencyResponseCurveData is a
		/// HitProbeCurveData (Save accepts it as one), so it must be matched first or it would get
		/// the generic view model. Any other data type yields null.
		/// </summary>
		protected IHitCurveViewModel CreateCurveViewModel( IHitCurveData curveData, HitCurveType curveType = HitCurveType.Unknown, Earside earside = Earside.NoEarside, TestId testId = TestId.None )
		{
			if (curveType == HitCurveType.Unknown)
			{
				curveType = CurveType;
			}

			if (earside == Earside.NoEarside)
			{
				earside = Earside;
			}

			if (testId == TestId.None)
			{
				testId = TestId;
			}

			switch (curveData)
			{
				case FrequencyResponseCurveData responseData:
					return new FrequencyResponseCurveViewModel(responseData, curveType, earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex)
					{
						HfaFrequencies = m_hfaFrequencies
					};
				case HitProbeCurveData probeCurveData:
					return new FrequencyCurveViewModel(probeCurveData, testId, curveType, earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex)
					{
						HfaFrequencies = m_hfaFrequencies
					};
			}
			return null;
		}

		protected T GetTest<T>() where T: IHitTest => (T) HitTest;

		public override Earside Earside
		{
			get => base.Earside;
			set
			{
				// An unchanged side returns early, so the colour pool is not reset and the visible
				// curves are not rebuilt.
				if (value == Earside)
				{
					return;
				}

				base.Earside = value;

				ColorPool.Reset();
				m_visibleHitCurves.Update();
			}
		}

		/// <summary>
		/// The switch is only consulted while m_test is null. Coupler, fitting, masking and tuning
		/// ids all share the coupler fitting test, and unmapped ids give null.
		/// </summary>
		protected override IHitTest HitTest => m_test ?? TestId switch
		{
			TestId.BasicFrequencyResponse => HitControl.GetTest<IBasicFrequencyTest>(),
			TestId.Ospl90Level or TestId.Ospl90Frequency => HitControl.GetTest<IOspl90Test>(),
			TestId.FullOnGain => HitControl.GetTest<IFullOnGainTest>(),
			TestId.FrequencyResponse => HitControl.GetTest<IFrequencyResponseTest>(),
			TestId.InductionCoil=> HitControl.GetTest<IInductionCoilTest>(),
			TestId.BatteryCurrent => HitControl.GetTest<IBatteryCurrentTest>(),
			TestId.CouplerGain or TestId.CouplerSspl or TestId.HitFitting or TestId.HitAuditoryMasking or TestId.DXOaeTuning => HitControl.GetTest<ICouplerFittingTest>(),
			_ => null
		};

		public IList<HitCurveType> CurveTypes => m_curveTypes;

		public HitCurveType CurveType
		{
			get => m_curveType;
			set
			{
				// Equal values return early, so curves are not touched and no change notification
				// is raised.
				if (value == m_curveType)
				{
					return;
				}

				m_curveType = value;
				if (UseGlobalCurveType)
				{
					m_globalCurveType = value; 
				}

				// Pushes the new type into every stored curve and the live output curve, so all of
				// them redraw in the same representation.
				foreach (IHitCurveViewModel curveModel in m_visibleHitCurves)
				{
					((HitCurveViewModel) curveModel).CurveType = m_curveType;
				}

				if (m_liveOutputCurve is not null)
				{
					((HitCurveViewModel) m_liveOutputCurve).CurveType = m_curveType;
				}

				UpdateInputCurve();

				// The reference curve is only meaningful for the Calculated type. When the value
				// changes during a run, the ShowReference setter calls UpdateInputCurve again.
				ShowReference = (m_curveType == HitCurveType.Calculated) && GeneralHitSettings.ShowReferenceCurve;

				OnCurveTypeUpdated();
				// OnCurveTypeUpdated runs before the notification, so subclass adjustments are in
				// place when bindings refresh.
				OnPropertyChanged();
			}
		}

		protected virtual void OnCurveTypeUpdated()
		{
		}

		/// <summary>
		/// Cycles through CurveTypes. Example: with [Calculated, OutputCalculated] and
		/// OutputCalculated current, the index is 1, which equals Count-1, so it wraps to 0
		/// (Calculated). A current type missing from the list (-1) also restarts at the first
		/// entry.
		/// </summary>
		public override void ToggleCurveType()
		{
			// Lists that are null or hold only one entry have nothing to toggle.
			if ((CurveTypes?.Count ?? 0) <= 1)
			{
				return;
			}

			int index = CurveTypes.IndexOf(CurveType);
			if (index == -1 || index == CurveTypes.Count - 1)
			{
				index = 0;
			}
			else
			{
				++index;
			}

			CurveType = CurveTypes[index];
		}

		protected bool ShowReference
		{
			get => m_showReference;
			set
			{
				// The input curve is only updated while running. When idle, PrepareStart calls
				// UpdateInputCurve itself before a run.
				if (SetProperty(value, ref m_showReference) && IsRunning)
				{
					UpdateInputCurve();
				}
			}
		}

        protected override void OnLevelChanged(int level)
		{
			base.OnLevelChanged(level);
		}

        protected override void OnFrequencyChanged(int frequency)
		{
			base.OnFrequencyChanged(frequency);

			// Forwards the new frequency to the test at once, so a running tone follows the
			// change. PresetTest does the same at start.
			if (m_test is IHitTestFrequency frequencyTest)
			{
				frequencyTest.Frequency = m_frequency;
			}
		}

		protected override void OnSignalTypeChanged(HitSignalType signalType)
		{
			base.OnSignalTypeChanged(signalType);
		}

		private void OnMeasurementSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			switch (args.PropertyName)
			{
				case nameof(MeasurementSettings.MaxFrequency):
					m_graphViewModel.MaxFrequency = MeasurementSettings.MaxFrequency;
					break;
			}
		}

		private void OnGeneralHitSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			switch (args.PropertyName)
			{
				case nameof(GeneralHitSettings.SmoothIndex):
                    // Each element is cast to HitCurveViewModel, so both curve collections must
                    // hold that type.
                    foreach (HitCurveViewModel curveModel in m_visibleHitCurves)
                    {
                        curveModel.SmoothIndex = GeneralHitSettings.SmoothIndex;
                    }

                    foreach (HitCurveViewModel curveModel in m_liveHitCurves)
                    {
                        curveModel.SmoothIndex = GeneralHitSettings.SmoothIndex;
                    }
                    break;

                case nameof(GeneralHitSettings.Interpolate):
	                foreach (HitCurveViewModel curveModel in m_visibleHitCurves)
	                {
	                    curveModel.Interpolation = GeneralHitSettings.Interpolate;
	                }

	                foreach (HitCurveViewModel curveModel in m_liveHitCurves)
	                {
	                    curveModel.Interpolation = GeneralHitSettings.Interpolate;
	                }
	                break;

                case nameof(GeneralHitSettings.ShowReferenceCurve):
					ShowReference = (m_curveType == HitCurveType.Calculated) && GeneralHitSettings.ShowReferenceCurve;
					break;

				case nameof(GeneralHitSettings.ShowFullToneCurve):
					// Switching full-tone display on clears bar mode on the live output curve.
					// Switching it off leaves bar mode alone until the next PrepareStart
					// recomputes it.
					if (GeneralHitSettings.ShowFullToneCurve && m_liveOutputCurve != null)
					{
						m_liveOutputCurve.IsFrequencyBar = false;
					}
					break;
			}
		}

		private void OnHitModuleViewModelPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			switch (args.PropertyName)
			{
				case nameof(m_hitModuleViewModel.LeftSession):
				case nameof(m_hitModuleViewModel.RightSession):
					// A session change on either ear reloads the data set.
					UpdateDataSet();
					break;

				case nameof(m_hitModuleViewModel.Earside):
                    if (m_liveOutputCurve is not null)
                    {
	                    m_liveOutputCurve.Earside = m_hitModuleViewModel.Earside;
                    }

                    if (m_liveInputCurve is not null)
                    {
	                    m_liveInputCurve.Earside = m_hitModuleViewModel.Earside;
                    }
					GraphViewModel.Earside = m_hitModuleViewModel.Earside;

					// The legend source is reassigned so the legend rebuilds from the visible
					// curves for the new side.
					m_graphLegendViewModels.BaseObservableCollection = m_visibleHitCurves;
					OnPropertyChanged(nameof(Earside));
					break;

				case nameof(m_hitModuleViewModel.SelectedHearingAid):
					// Only curve view models created after this point get the new list.
					m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
					break;
			}
		}

		/// <summary>
		/// Shows the live input curve only when the reference is on and the type is Calculated. It
		/// then takes the output curve's colour, so the two read as a pair. The Contains check
		/// keeps it from being added twice, since both the CurveType and ShowReference setters can
		/// call this method.
		/// </summary>
		private void UpdateInputCurve()
		{
			if (m_liveInputCurve == null)
			{
				return;
			}

			if (m_showReference && (m_curveType == HitCurveType.Calculated))
			{
				m_liveInputCurve.Color = m_liveOutputCurve.Color;
				if (!m_liveHitCurves.Contains(m_liveInputCurve))
				{
					m_liveHitCurves.Add(m_liveInputCurve);
				}
			}
			else
			{
				m_liveHitCurves.Remove(m_liveInputCurve);
			}
		}

		public override IHitGraphViewModel GraphViewModel => m_graphViewModel;

		public ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> GraphLegendViewModels => m_graphLegendViewModels;

		/// <summary>
		/// A test may implement several of these interfaces, and each one it implements gets its
		/// value: precalibration state, level and frequency.
		/// </summary>
		protected virtual void PresetTest()
		{
			if (m_test is IHitTestPrecalibrator precalibratorTest)
			{
				precalibratorTest.Precalibrator.IsActive = m_hitTestViewModel.UsePrecalibration;
			}

			if (m_test is IHitTestLevel levelTest)
			{
				levelTest.Level = m_level;
			}

			if (m_test is IHitTestFrequency frequencyTest)
			{
				frequencyTest.Frequency = m_frequency;
			}
		}

		/// <summary>
		/// In batch runs this replaces the level chosen in CreateCurveTypes for the listed tests.
		/// Example: FrequencyResponse uses AutoTestLevel instead of 60. Other tests keep their
		/// level.
		/// </summary>
		protected virtual void PresetBatchTest()
		{
			switch (TestId)
			{
				case TestId.Ospl90Level:
					m_level = 90;
					break;

				case TestId.FullOnGain:
					m_level = 50;
					break;

				case TestId.FrequencyResponse:
				case TestId.Ospl90Frequency:
					m_level = HitTestSettings.AutoTestLevel;
					break;
			}
		}

		protected override bool PrepareStart( bool autoStop )
		{
			// Re-preparing a running test is allowed only to switch between auto-stop and
			// continuous modes. The !IsRunning block below is then skipped, so the curves are not
			// added again.
			if (IsRunning && (autoStop == IsAutoStop))
			{
				return false;
			}

			if (!base.PrepareStart(autoStop))
			{
				return false;
			}

			if (m_hitTestViewModel.IsBatchRunning)
			{
				PresetBatchTest();
			}

			if (m_liveOutputCurve is not null)
			{
				// The live data's conditions record the level after any batch preset.
				m_liveCurveData.Conditions.Level = m_level;
			}

			if (!IsRunning)
			{
				if (m_hitTestViewModel.IsBatchRunning && (TestId == TestId.InductionCoil))
				{
					// In a batch, an induction-coil test waits for the user to confirm. Cancel
					// aborts the start.
					if (SuiteProps.MessageBox(Resources.Hit_SwicthHearingAidToTelecoil, EnumLocalizationConverter.Convert(TestId.InductionCoil, null), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
					{
						return false;
					}
				}

				if (m_liveInputCurve is not null)
				{
					// Colours are cleared before the curves are shown again. UpdateInputCurve then
					// copies the output colour to the input curve.
					m_liveInputCurve.Color = null;
				}

				if (m_liveOutputCurve is not null)
				{
					m_liveOutputCurve.Color = null;
					m_liveHitCurves.Add(m_liveOutputCurve);
				}

				UpdateInputCurve();
				PresetTest();
			}

			if (m_liveOutputCurve is not null)
			{
				// In continuous ChirpNoiseToneThruNRT runs, smoothing is off and the output is
				// drawn as a frequency bar unless full-tone display is on or Ctrl+Shift+T is held.
				// Every other run uses the configured smoothing and a normal curve.
				if (!autoStop && (m_hitTestViewModel.HitSignalType == HitSignalType.ChirpNoiseToneThruNRT))
				{
					m_liveOutputCurve.SmoothIndex = m_liveInputCurve.SmoothIndex = 0;
					m_liveOutputCurve.IsFrequencyBar = !GeneralHitSettings.ShowFullToneCurve && (!KeyboardHelper.IsCtrlShiftDown || !KeyboardHelper.IsKeyDown(Key.T));
				}
				else
				{
					m_liveOutputCurve.SmoothIndex = m_liveInputCurve.SmoothIndex = GeneralHitSettings.SmoothIndex;
					m_liveOutputCurve.IsFrequencyBar = false;
				}
			}

			return true;
		}

		public override bool Start( bool autoStop )
		{
			if (!base.Start(autoStop))
			{
				return false;
			}

			// For continuous runs, a test with MSC support starts MSC instead of the plain Start.
			// Graph tone-frequency control is enabled for a ChirpNoiseToneThruNRT signal, or for a
			// test with a frequency but no signal type. Otherwise the flag is left as it was.
			if (!autoStop)
			{
				if (m_test is IHitTestMsc mscTest)
				{
					mscTest.StartMsc();
					if (((m_test is IHitTestSignal {SignalType: HitSignalType.ChirpNoiseToneThruNRT}) ||
					     ((m_test is not IHitTestSignal) && (m_test is IHitTestFrequency))))
					{
						m_graphViewModel.IsToneFrequencyEnabled = true;
					}
				}
				else
				{
					m_graphViewModel.IsToneFrequencyEnabled = false;
					m_test.Start();
				}

				return true;
			}

			// Auto-stop runs always use the plain Start with tone-frequency control off.
			m_graphViewModel.IsToneFrequencyEnabled = false;
			m_test.Start();
			return true;
		}

		public override void Stop()
		{
			if (!IsRunning)
			{
				return;
			}

			// The test is stopped before the base state. Live curves are then cleared, and the
			// input curve's data is emptied.
			m_test.Stop();

			base.Stop();

			m_liveHitCurves?.Clear();
			m_liveInputCurve?.Clear();
			m_graphViewModel.IsToneFrequencyEnabled = false;

			// TestState is read after base.Stop. Only the two failure states listed here show a
			// warning.
			switch (TestState)
			{
				case HitTestState.NotFoundLevel:
					SuiteProps.WarningMessageBox(Resources.CannotReachLevel);
					break;
				case HitTestState.NoiseTooHigh:
					SuiteProps.WarningMessageBox(Resources.TooMuchNoise);
					break;
			}
		}

		protected override void SetDataConditions( HitDataConditions conditions )
		{
			base.SetDataConditions(conditions);

			// Induction-coil results record no level. Every other test stores the current Level.
			conditions.Level = (TestId == TestId.InductionCoil) ? null : Level;
		}

		protected override void SaveTestResult()
		{
			// The switch uses HitTest, which is the cached m_test once set. A frequency response
			// result also carries its frequency bounds, other probe-point results are saved as
			// plain probe data, and tests matching neither save nothing.
			switch (HitTest)
			{
				case IFrequencyResponseTest frequencyTest:
				{
					var probePoints = frequencyTest.GetResult(out var minFrequency, out var maxFrequency);
					Save(new FrequencyResponseCurveData
					{
						Points = probePoints,
						MinFrequency = minFrequency,
						MaxFrequency = maxFrequency
					});
				}
					break;
				case IHitTestProbePointsResult probePointsTest:
				{
					Save(new HitProbeCurveData(probePointsTest.ResultData));
				}
					break;
			}
		}

		/// <summary>
		/// Fills the conditions from the current settings and adds the signal type when the test
		/// has one. The data set is created on first use. The method always returns true.
		/// </summary>
		protected bool Save( HitProbeCurveData curveData )
		{
			SetDataConditions(curveData.Conditions);
			if (m_test is IHitTestSignal signalTest)
			{
				curveData.Conditions.SignalType = signalTest.SignalType;
			}

			if (DataSet == null)
			{
				CreateDataSet();
			}

			DataSet.Add(curveData);
			return true;
		}

		public override bool IsRunning
		{
			get => base.IsRunning;
			set
			{
				if (base.IsRunning == value)
				{
					return;
				}

				base.IsRunning = value;
				// Every visible stored curve is faded while running and unfaded when stopped.
				foreach (IHitCurveViewModel curveModel in m_visibleHitCurves)
				{
					curveModel.IsFaded = base.IsRunning;
				}
			}
		}

		public override void Activate( bool loadDefaults )
		{
			base.Activate(loadDefaults);
			// The type is applied through the setter, so curves, the input curve and ShowReference
			// all follow. Example: a global Output is absent from [Calculated, OutputCalculated],
			// so Calculated is chosen.
			CurveType = UseGlobalCurveType && m_curveTypes.Contains(m_globalCurveType) ? m_globalCurveType : DefaultCurveType;

			m_hfaFrequencies = m_hitModuleViewModel.SelectedHearingAid?.HfaFrequencies;
		}

		public override void Deactivate( bool resetTest )
		{
			base.Deactivate(resetTest);
		}

		/// <summary>
		/// The view receives this view model as its context.
		/// </summary>
		protected override FrameworkElement GenerateView() => new Views.Test.FrequencyResponseView(this);
	}
}
