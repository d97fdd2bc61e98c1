/*
 * Runs the input/output measurement on the base hit test view model rather than the frequency-test
 * one. It has a single fixed input/output curve type and its own graph view model, created in the
 * constructor. Start runs the base start with auto-stop forced on and copies the frequencies,
 * start level and true-RMS choice from the test settings. It then puts the live output curve last
 * in the live curve list and starts the test. Live points update the live curve data, and saved
 * results become one curve per frequency. A change of the Interpolate setting is pushed to every
 * visible and live curve view model.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput;
using Seldavex.MvvmTools.Collections;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.Views.Test;
using System.ComponentModel;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class InputOutputTestViewModel : BaseHitTestViewModel, IHitDataViewModel
    {
        #region - Fields [IInputOutputTest]

        /// <summary>
        /// Filled by the HitTest getter; Start, Stop and SaveTestResult read this field directly
        /// rather than through HitTest.
        /// </summary>
        private IInputOutputTest m_inputOutputTest;

        #endregion

        #region -  Fields [GraphViewModel]

        private readonly InputOutputGraphViewModel m_graphViewModel;

        #endregion
        
        #region - Constructor

        public InputOutputTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.InputOutput)
        {
            m_graphViewModel = new InputOutputGraphViewModel(Earside, this, false);
            // Subscribes so that interpolation changes reach existing curve view models, see
            // OnGeneralHitSettingsPropertyChanged.
            GeneralHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
        }
        #endregion

        #region - HitTest and curve types

        protected override IHitTest HitTest
        {
            get { return m_inputOutputTest ?? (m_inputOutputTest = HitControl.GetTest<IInputOutputTest>()); }
        }

        public HitCurveType CurveType
        {
            get
            {
                // Always reports InputOutput; the setter ignores assigned values.
                return HitCurveType.InputOutput;
            }

            set
            {
                 // Should never be here            
            }
        }

        public IList<HitCurveType> CurveTypes
        {
            get
            {
                // A new one-item list is built on each read.
                return new List<HitCurveType>() { HitCurveType.InputOutput };
            }
        }
        #endregion

        #region - Protected Methods

        // Override CreateLiveCurveData method to create a InputOutputCurveData properly.
        protected override IHitCurveData CreateLiveCurveData()
        {
            return new InputOutputCurveData();
        }

        protected override void CreateLiveCurveViewModels(IHitCurveData liveDataCurve)
        {
            // Create live curve viewmodel
            base.CreateLiveCurveViewModels(liveDataCurve);
          
        }

        // Override CreateCurveViewModel method to create InputOutputCurveViewModel correctly.
        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData dataCurve)
        {
            return CreateCurveViewModel(dataCurve, CurveType);
        }

        private IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData, HitCurveType curveType = default(HitCurveType), Earside earside = Earside.NoEarside)
        {
            // NoEarside means no ear side was given, so the view model's own Earside is used
            // instead.
            if (earside == Earside.NoEarside)
                earside = Earside;

            // Only input/output curve data gets a view model; anything else returns null.
            if (curveData is InputOutputCurveData)
            {
                return new InputOutputCurveViewModel(curveData as InputOutputCurveData, earside, GeneralHitSettings.Interpolate);
            }

            return null;
        }

        protected override void SetDataConditions(HitDataConditions conditions)
        {
            base.SetDataConditions(conditions);
        }

        public override IHitGraphViewModel GraphViewModel
        {
            get { return m_graphViewModel; }
        }

        public ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> GraphLegendViewModels
        {
            get { return m_graphLegendViewModels; }
        }

        #endregion

        #region - Public Methods

        // Override Start method.
        // Within current structure, every individual test will start the Ear_HitTest and get the result.
        // Therefore, only must do individual test in Start method.
        public override bool Start(bool autoStop)
        {
            // The base start is called with true whatever autoStop holds; a false result aborts
            // before the test is configured.
            if (!base.Start(true))
                return false;
            // Null frequencies are passed unless the settings select custom ones.
            m_inputOutputTest.Frequencies = (HitTestSettings.InputOutputFrequencyToUse == FrequencyToUse.Custom) ? HitTestSettings.InputOutputCustomFrequencies : null;
            m_inputOutputTest.LevelStart = HitTestSettings.InputOutputStartLevel;

            m_inputOutputTest.UseTrueRms = HitTestSettings.InputOutputUseTrueRMS;
                 
            // Removing and then adding moves the live output curve to the end of the list, and it
            // is not added a second time if it was already there.
            m_liveHitCurves.Remove(m_liveOutputCurve);
            m_liveHitCurves.Add(m_liveOutputCurve);
            
            // The test starts only after all settings have been copied onto it.
            m_inputOutputTest.Start();
            return true;
        }

        public override void Stop()
        {
            // A call while not running returns early without touching the test or the base.
            if (!IsRunning)
                return;
            // The test is stopped before the base stop runs.
            m_inputOutputTest.Stop();
            base.Stop();
        }

        protected override void SaveTestResult()
        {
            // The data set is created when needed so results can be added to it.
            if (DataSet == null)
                CreateDataSet();
            foreach (var frequencyPoints in m_inputOutputTest.ResultData)
            {
                // Empty groups are skipped because the curve's frequency comes from the first
                // point; e.g. a group of three points at 1000 Hz yields one curve with Frequency
                // 1000.
                if (frequencyPoints.Length == 0)
                {
                    continue;
                }
                DataSet.Add(new InputOutputCurveData { Frequency = frequencyPoints[0].Frequency, Points = frequencyPoints });
            }
        }

        protected override void OnLiveDataReady(ProbePoint[] points)
        {
            // Probe curve data takes the whole point array, while input/output curve data takes
            // the first point's frequency, so points must be non-empty in that case.
            if (m_liveCurveData is HitProbeCurveData)
            {
                (m_liveCurveData as HitProbeCurveData).Points = points;
            }

            if (m_liveCurveData is InputOutputCurveData)
            {
                (m_liveCurveData as InputOutputCurveData).Frequency = points[0].Frequency;
            }
        }

        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the Interpolate property is handled; other setting changes are ignored.
            if (args.PropertyName == "Interpolate")
            {
                // Each curve view model is cast to HitCurveViewModel, so both lists must hold only
                // that type or its subclasses.
                foreach (var curveViewModel in m_visibleHitCurves)
                    ((HitCurveViewModel)curveViewModel).Interpolation = GeneralHitSettings.Interpolate;
                foreach (var curveViewModel in m_liveHitCurves)
                    ((HitCurveViewModel)curveViewModel).Interpolation = GeneralHitSettings.Interpolate;
            }
        }

        protected override FrameworkElement GenerateView()
        {
            return new FrequencyResponseView(this);
        }
        #endregion
    }
}
