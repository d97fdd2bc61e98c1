/*
 * Runs the harmonic distortion measurement through the shared frequency-test flow with a fixed
 * spectrum curve type and no live data. The concrete test is fetched from HitControl through
 * HitTest and cached in m_harmonicDistortionTest. PresetTest and SaveTestResult use that field
 * directly, so it must already be filled when they run. Before a run, the frequencies and harmonic
 * count come from the test settings. After a run, each THD result becomes its own curve, and that
 * curve's conditions carry the result's frequency and level. The frequency response view is reused
 * to show the results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse;
using Common.SelviTixUiElements.Module.ViewModels.Hit.HarmonicDistortion;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class HarmonicDistortionTestViewModel : FrequencyTestViewModel
    {
        #region - Fields

        protected IHarmonicDistortionTest m_harmonicDistortionTest;
        #endregion

        #region - Constructors
        public HarmonicDistortionTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.HarmonicDistortion)
        {
            // The default level of 70 and the spectrum curve type are set for this test before any
            // run.
            m_level = 70;

            m_curveType = HitCurveType.Spectrum;
        }
        #endregion

        #region HitTest methods

        protected override IHitTest HitTest
        {
            get { return m_harmonicDistortionTest ?? (m_harmonicDistortionTest = HitControl.GetTest<IHarmonicDistortionTest>()); }
        }

        // override data curve type.
        protected override IList<HitCurveType> CreateCurveTypes()
        {
            // in this test, the curve type is fixed.
            return new List<HitCurveType> { HitCurveType.Spectrum };
        }

        // no live data
        protected override IHitCurveData CreateLiveCurveData()
        {
            return null;
        }

        // Override CreateCurveViewModel method to create HarmonicDistortionCurve properly.
        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData)
        {
            // Distortion result curves and plain probe curves get different view models; any other
            // data yields null.
            if (curveData is HarmonicDistortionCurveData)
            {
                return new HarmonicDistortionCurveViewModel(curveData as HarmonicDistortionCurveData, Earside);
            }
            else if (curveData is HitProbeCurveData)
            {
                // Probe data is drawn as a frequency response spectrum with bars shown.
                return new FrequencyCurveViewModel(curveData as HitProbeCurveData, TestId.FrequencyResponse, HitCurveType.Spectrum, Earside) { ShowBars = true };
            }

            return null;
        }

        protected override void PresetTest()
        {
            base.PresetTest();

            // A null frequency list is passed unless the settings select custom frequencies.
            m_harmonicDistortionTest.Frequencies = (HitTestSettings.HarmonicDistortionFrequencyToUse == FrequencyToUse.Custom) ? HitTestSettings.HarmonicDistortionCustomFrequencies : null;
            m_harmonicDistortionTest.HarmonicNumber = HitTestSettings.HarmonicDistortionNumber;
        }

        protected override void SaveTestResult()
        {
            foreach (var result in m_harmonicDistortionTest.ResultThd)
            {
                // The points are copied into an array for the curve data.
                var curveData = new HarmonicDistortionCurveData(result.Frequency, result.Level, result.Points.ToArray(), result.Thd);
                curveData.Conditions.Frequency = result.Frequency;
                // The (int) cast drops any fractional part of a non-integer level, e.g. 69.8 is
                // stored as 69.
                curveData.Conditions.Level = (int)result.Level;

                Save(curveData);
            }
        }

        protected override FrameworkElement GenerateView()
        {
            // Harmonic distortion results share the frequency response view.
            return new Modules.HitModule.Views.Test.FrequencyResponseView(this);
        }
        #endregion

    }
}
