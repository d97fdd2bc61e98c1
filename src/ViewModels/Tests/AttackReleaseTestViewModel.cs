using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.Views.Test;

namespace Modules.HitModule.ViewModels.Tests
{  
    /// <summary>
    /// Attack/release test. It has no live curve; its results are stored as one curve per measured
    /// frequency.
    /// </summary>
    internal class AttackReleaseTestViewModel : BaseHitTestViewModel, IAttackReleaseDataViewModel
    {
        #region - Fields (IAttackReleaseTest)

        private IAttackReleaseTest m_attackReleaseTest;

        #endregion

        #region - Fields (GraphViewModel)

        private readonly AttackReleaseGraphViewModel m_graphViewModel;

        #endregion

        #region - Fields (AttackReleaseCurveViewModels)

        private readonly IObservableCollection<AttackReleaseCurveViewModel> m_arCurveViewModels;

        #endregion

        #region - Constructor

        public AttackReleaseTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel) : base(hitModuleViewModel, hitTestViewModel, TestId.AttackRelease)
        {
            // A view of VisibleHitCurves typed as attack/release curves, for the
            // IAttackReleaseDataViewModel consumers.
            m_arCurveViewModels = new CastObservableCollection<IHitCurveViewModel, AttackReleaseCurveViewModel>(VisibleHitCurves);
            m_graphViewModel = new AttackReleaseGraphViewModel(hitTestViewModel.Earside, this, false);

            UpdateDataSet();
        }

        #endregion

        #region - Protected Methods

        protected override IHitTest HitTest
        {
            // Resolved from HitControl on first access and then cached.
            get { return m_attackReleaseTest ?? (m_attackReleaseTest = HitControl.GetTest<IAttackReleaseTest>()); }
        }

        // no live data
        protected override IHitCurveData CreateLiveCurveData()
        {
            return null;            
        }

        public override IObservableCollection<IHitCurveViewModel> LiveHitCurves { get { return null; } }

        // Override CreateCurveViewModel method to create AttackReleaseCurve properly.
        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData)
        {
            // Any other curve data type yields null.
            if (curveData is AttackReleaseCurveData)
            {
                return new AttackReleaseCurveViewModel(curveData as AttackReleaseCurveData, Earside, ArCurveType.Normal);
            }

            return null;
        }

        #endregion

        #region - IAttackReleaseDataViewModel
        
        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels
        {
            get { return m_arCurveViewModels; }
        }

        public override IHitGraphViewModel GraphViewModel
        {
            get { return m_graphViewModel; }
        }
         
        public IObservableCollection<HitLegendViewModel> GraphLegendViewModels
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
            // Must call base class Start(false), in order to set Earside of IHitTest properly in HitControl.Start();
            if (base.Start(false))
            {
                // Custom frequencies are passed only when the setting is Custom; otherwise the
                // test gets null.
                m_attackReleaseTest.Frequencies = (HitTestSettings.AttackReleaseFrequencyToUse == FrequencyToUse.Custom) ? HitTestSettings.AttackReleaseCustomFrequencies : null;
                m_attackReleaseTest.Start();
                return true;
            }
            return false;
        }

        public override void Stop()
        {
            // The specific test is stopped before the base stop.
            m_attackReleaseTest.Stop();
            base.Stop(); 
        }

        protected override void SaveTestResult()
        {
            // One curve per result. Missing start and stop times become 0. The data set is created
            // on the first result.
            foreach (var result in m_attackReleaseTest.ResultAttackRelease)
            {
                var curveData = new AttackReleaseCurveData
                    {
                        AttackPoints = result.Attack.Points,
                        AttackStartTime = result.Attack.StartTime ?? 0, 
                        AttackTime = result.Attack.Time ?? 0, 
                        ReleasePoints = result.Release.Points,
                        ReleaseStartTime = result.Release.StartTime ?? 0, 
                        ReleaseTime = result.Release.Time ?? 0
                    };

                // The general conditions are set first, then the frequency is overwritten with the
                // result's own frequency; reversing these two steps would lose it.
                SetDataConditions(curveData.Conditions);
                curveData.Conditions.Frequency = result.Frequency;

                if (DataSet == null)
                    CreateDataSet();
                DataSet.Add(curveData);
            }
        }

        protected override FrameworkElement GenerateView()
        {
            return new FrequencyResponseView(this);
        }

        #endregion
    }
}
