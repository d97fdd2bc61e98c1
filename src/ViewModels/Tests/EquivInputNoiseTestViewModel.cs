/*
 * Drives the equivalent input noise measurement through the shared frequency-test flow. The
 * concrete test object is fetched from HitControl on the first read of HitTest and cached. The
 * default level is set to 50 before UpdateDataSet runs in the constructor. Live data is switched
 * off by returning no live curve data and creating no live curve view models. Saved results become
 * equivalent input noise curves, which are also the only data turned into curve view models. These
 * curves are drawn on a graph whose Y axis starts at zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.EquivalentInputNoise;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class EquivInputNoiseTestViewModel : FrequencyTestViewModel, IHitDataViewModel
    {
        #region - Fields

        private IEquivalentInputNoiseTest m_equInputNoiseTest;

        #endregion

        #region - Constructors

        public EquivInputNoiseTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.EquivalentInputNoise)
        {
            // m_level is assigned before UpdateDataSet, so anything that call reads from it sees
            // 50.
            m_level = 50;

            UpdateDataSet();
        }
        #endregion

        #region HitTest methods

        protected override IHitTest HitTest
        {
            // The null-coalescing assignment fetches the test once; later reads return the cached
            // instance.
            get { return m_equInputNoiseTest ?? (m_equInputNoiseTest = HitControl.GetTest<IEquivalentInputNoiseTest>()); }
        }
        
        // override data curve type.
        protected override IList<HitCurveType> CreateCurveTypes()
        {
            // Two curve types are offered: the spectrum and the equivalent input noise curve.
            return new List<HitCurveType> { HitCurveType.Spectrum, HitCurveType.EquivalentInputNoise };
        }

        // no live data
        protected override IHitCurveData CreateLiveCurveData()
        {
            return null;
        }

        /// <summary>
        /// Left empty so no live curve view models are built, matching the null returned by
        /// CreateLiveCurveData.
        /// </summary>
        protected override void CreateLiveCurveViewModels(IHitCurveData liveDataCurve)
        {
        }

        protected override BaseHitGraphViewModel CreateGraphViewModel()
        {
            var graphViewModel = base.CreateGraphViewModel();

            // overwrite start Y to zero.
            graphViewModel.OverrideStartY = 0;

            return graphViewModel;
        }

        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData)
        {
            if (curveData is EquivInputNoiseCurveData)
            {
                return new EquivInputNoiseCurveViewModel(curveData as EquivInputNoiseCurveData, CurveType, Earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex);
            }

            return null;
        }

        protected override void SetDataConditions(HitDataConditions conditions)
        {
            // The base runs first so the three assignments below win over whatever it set:
            // narrowband signal type, and no single frequency or level.
            base.SetDataConditions(conditions);
            conditions.SignalType = HitSignalType.Narrowband;
            conditions.Frequency = null;
            conditions.Level = null;
        }

        protected override void SaveTestResult()
        {
            var equivTest = HitTest as IEquivalentInputNoiseTest;
            if (equivTest != null)
            {
                // Nothing is saved when no EIN value was produced; a missing HFA50 value is stored
                // as 0.
                if (equivTest.ResultEin.HasValue)
                {
                    Save(new EquivInputNoiseCurveData(equivTest.ResultData, equivTest.ResultEin.Value, equivTest.ResultHfa50 ?? 0));
                }
            }
        }
        #endregion    
    }
}
