/*
 * Runs a reference gain test through a modal dialog and keeps the high-frequency-average values on
 * HitControl current. The test object is fetched lazily from HitControl and cached. HFA values are
 * recomputed from the OSPL90 and full-on-gain data sets on activation and whenever the ear side
 * changes, and CanStart is re-announced each time. Start blocks while the dialog is open, copying
 * each new test Gain into the dialog's RefLevel. Closing the dialog calls Stop, which stops the
 * test and detaches the gain handler.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Test;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class RefGainTestViewModel : FrequencyTestViewModel
    {
        private IReferenceGainTest m_refGainTest;
        
        private RefGainDialogViewModel m_refGainDialogViewModel;

        #region Construction

        public RefGainTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.ReferenceGain)
        {
            m_name = EnumLocalizationConverter.Convert( TestId.ReferenceGain );
        }

        #endregion

        #region Overrides

        protected override IHitTest HitTest
        {
            // The test is requested once; later reads return the cached instance.
            get { return m_refGainTest ?? (m_refGainTest = HitControl.GetTest<IReferenceGainTest>()); }
        }

        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();
            UpdateHfa();
        }

        private void UpdateHfa()
        {
            // The first curve of the data set is used, and a missing data set passes null data to
            // CalculateHfa. Both calculations below use the OSPL90RAW curve type.
            HitProbeCurveData data = (HitProbeCurveData)GetDataSet(TestId.Ospl90Level)?.FirstOrDefault();
            HitControl.Ospl90Hfa = HitCurveViewModel.CalculateHfa(data, HitCurveType.OSPL90RAW,
                                                                  HitControl.HearingAid?.HfaFrequencies );
            data = (HitProbeCurveData)GetDataSet(TestId.FullOnGain)?.FirstOrDefault();
            HitControl.FogHfa = HitCurveViewModel.CalculateHfa(data, HitCurveType.OSPL90RAW,
                                                                  HitControl.HearingAid?.HfaFrequencies );

            // Raises a change notification for CanStart after the HFA values are written.
            OnPropertyChanged(nameof(CanStart));
        }

        protected override void UpdateDataSet(TestId? testId = null)
        {
            // The requested id is ignored, so the OSPL90 level data set is always loaded.
            base.UpdateDataSet(TestId.Ospl90Level);
        }

        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData dataCurve)
        {
            // Every curve is created with NoEarside and the OSPL90 level test id, whatever the
            // source of dataCurve.
            return CreateCurveViewModel(dataCurve, CurveType, Earside.NoEarside, TestId.Ospl90Level);
        }

        public override void Activate(bool loadDefaults)
        {
            base.Activate(loadDefaults);

            UpdateHfa();
        }

        public override bool CanStart
        {
            get { return m_refGainTest.TargetGain != null; }
        }

        public override bool Start(bool autoStop)
        {
            // A start while already running is reported as success without opening a second
            // dialog.
            if ( IsRunning ) return true;

            if ( m_refGainTest.TargetGain == null )
                return false;

            // Show the dialog, start the broadband noise, and wait until the noise is terminated
            m_refGainDialogViewModel = new RefGainDialogViewModel(m_hitTestViewModel.IsBatchRunning );
            // Each run gets a new dialog, so this handler is attached to that run's dialog only.
            m_refGainDialogViewModel.PropertyChanged += OnRefGainDialogViewModelPropertyChanged;
            // Removing before adding keeps exactly one subscription, even if an earlier run
            // detached nothing because Stop returned early.
            m_refGainTest.PropertyChanged -= OnRefGainTestPropertyChanged;
            m_refGainTest.PropertyChanged += OnRefGainTestPropertyChanged;

            // Important to set the target gain before the reference level, because the control will start
            // emitting noise as soon as a reference level is set within limits.
            m_refGainDialogViewModel.Target = m_refGainTest.TargetGain.Value;
            // The dialog shows no level until the test reports its first Gain.
            m_refGainDialogViewModel.RefLevel = null;

            m_refGainTest.Start();
            IsRunning = true;
            // Blocks until the dialog closes. Meanwhile, gain changes reach the dialog through
            // OnRefGainTestPropertyChanged.
            ButtonType result = SuiteProps.Dialog.ShowDialog(m_refGainDialogViewModel);
            // Cancelling during a batch stops the whole batch, not just this test.
            if ( m_hitTestViewModel.IsBatchRunning && result.IsCancel() ) m_hitTestViewModel.Stop();

            // Stops the test here even if closing the dialog has already called Stop.
            m_refGainTest.Stop();
            IsRunning = false;

            m_refGainDialogViewModel = null;

            return true;
        }

        private void OnRefGainDialogViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only when the dialog reports that it is no longer shown.
            if ( args.PropertyName == nameof(m_refGainDialogViewModel.IsShown) && !m_refGainDialogViewModel.IsShown )
                Stop();
        }

        public override void Stop()
        {
            if ( !IsRunning ) return;

            m_refGainTest.Stop();
            // Detaches the handler so later gain changes no longer write to the dialog.
            m_refGainTest.PropertyChanged -= OnRefGainTestPropertyChanged;
        }

        private void OnRefGainTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Forwards each new Gain from the test to the dialog as its reference level.
            if ( args.PropertyName == nameof(m_refGainTest.Gain) )
                m_refGainDialogViewModel.RefLevel = m_refGainTest.Gain;
        }

        #endregion

        #region Helper methods

        protected override FrameworkElement GenerateView()
        {
            return new FrequencyResponseView(this);
        }

        #endregion
    }
}
