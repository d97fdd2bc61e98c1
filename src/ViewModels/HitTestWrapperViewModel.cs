using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Seldavex.MvvmTools.Commands;
using Common.Interfaces.Setup;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views;
using System.Windows.Controls;
using Common.Icons;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// The view model wrapper for all of the HIT tests.
    /// </summary>
    internal class HitTestWrapperViewModel : BaseHitTestWrapperViewModel, IHitTestViewModel
    {
        /// <summary>
        /// Snapshot of the auto-run tests taken when a batch starts; later AutoRun changes do not
        /// alter a running batch.
        /// </summary>
        private List<BaseHitTestViewModel> m_batchTests;
        private readonly bool m_apiOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="HitTestWrapperViewModel"/> class.
        /// </summary>
        /// <param name="hitModuleViewModel">The view model for the module.</param>
        public HitTestWrapperViewModel(HitModuleViewModel hitModuleViewModel) :
            base(hitModuleViewModel)
        {
            // With the Export_Hit_Comm_PC feature, only the basic frequency response test is
            // offered. No AutoRun handlers are attached then, so the auto-run settings are never
            // touched.
            if (Hardware.Device.GetInterface<IFeatureControl>()?.IsAllowed(HitFeature.Export_Hit_Comm_PC) ?? false)
            {
                m_apiOnly = true;
                m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.BasicFrequencyResponse));
            }
            else
            {
                m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.Ospl90Level));
                m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FullOnGain));
                m_tests.Add(new RefGainTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FrequencyResponse));
                m_tests.Add(new HarmonicDistortionTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new EquivInputNoiseTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new InputOutputTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new AttackReleaseTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new BatteryCurrentTestViewModel(hitModuleViewModel, this));
                m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.InductionCoil));

                // Defaults apply only when the list is null or empty, so unchecking every test
                // brings the defaults back on the next construction. Battery current and induction
                // coil are not in the default set.
                if (m_hitSettings.HitTestSettings.AutoRunTests == null || m_hitSettings.HitTestSettings.AutoRunTests.Count == 0)
                {
                    // Default on first run.
                    m_hitSettings.HitTestSettings.AutoRunTests = new List<TestId>()
                    {
                        TestId.Ospl90Level,
                        TestId.FullOnGain,
                        TestId.ReferenceGain,
                        TestId.FrequencyResponse,
                        TestId.HarmonicDistortion,
                        TestId.EquivalentInputNoise,
                        TestId.InputOutput,
                        TestId.AttackRelease,
                    };
                }

                // AutoRun is assigned before the handler is attached, so restoring the saved state
                // does not write back into the settings.
                foreach (var test in m_tests)
                {
                    test.AutoRun = m_hitSettings.HitTestSettings.AutoRunTests.Contains(test.TestId);
                    test.PropertyChanged += OnBatchTestPropertyChanged;
                }
            }
            AutoStartCommand = new ManualCommand(StartBatch, () => CanStart(true));
        }

        /// <summary>
        /// Gets a flag indicating whether the HIT tests are for API/CPC only or PC.
        /// </summary>
        public bool ApiOnly { get { return m_apiOnly; } }

        /// <summary>
        /// Updates the global settings when the auto run setting changes.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="args">The event arguments</param>
        private void OnBatchTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "AutoRun")
            {
                BaseHitTestViewModel test = sender as BaseHitTestViewModel;
                if (test != null)
                {
                    if (test.AutoRun)
                        m_hitSettings.HitTestSettings.AutoRunTests.Add(test.TestId);
                    else
                        m_hitSettings.HitTestSettings.AutoRunTests.Remove(test.TestId);
                }
            }
        }

        /// <summary>
        /// Starts running all marked to run tests.
        /// </summary>
        private void StartBatch()
        {
            // Tests run in m_tests order. An empty selection does nothing. If the first test fails
            // to start, the batch flag is cleared at once.
            m_batchTests = m_tests.Where(n => n.AutoRun).ToList();
            if (m_batchTests.Count <= 0)
                return;

            IsBatchRunning = true;
            SelectedTest = m_batchTests.First(); // Force to the first test.
            if (!Start(true))
                IsBatchRunning = false;
        }

        /// <summary>
        /// Called when the test is completed.
        /// </summary>
        /// <param name="isRunning">Running flag</param>
        protected override void OnIsRunningChanged(bool isRunning)
        {
            // Advances only once the selected test has stopped. If the selected test is not in the
            // batch, IndexOf gives -1, so idx is 0 and the batch goes back to its first test.
            if (m_isBatchRunning && !m_selectedTest.IsRunning)
            {
                var idx = m_batchTests.IndexOf(m_selectedTest) + 1;
                if (idx < m_batchTests.Count)
                {
                    SelectedTest = m_batchTests[idx];
                    // This line forces a delay between tests to prevent tones overlapping.
                    SynchronizationContext.Current.Post(delegate (object cb)
                    {
                        // The posted callback runs later, so the module may have been deactivated
                        // meanwhile; the batch then ends without starting the next test.
                        if (!IsActive)
                        {
                            IsBatchRunning = false;
                        }
                        else if (!Start(true))
                        {
                            IsBatchRunning = false;
                        }
                    }, null);
                }
                else
                    IsBatchRunning = false;
            }
        }

        /// <summary>
        /// Gets a command to start running tests pre-configured to run.
        /// </summary>
        public ManualCommand AutoStartCommand { get; set; }

        /// <summary>
        /// Updates the availability state of the commands.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            AutoStartCommand.Update();
        }

        /// <summary>
        /// Creates the side panel holding the test controls.
        /// </summary>
        protected override void CreateSidePanels()
        {
            // The side panel is created once and reused on later calls.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new ControlsView(this), false));
            }
            ActiveSidePanel ??= m_sidePanels.FirstOrDefault();
        }

        /// <summary>
        /// Generates the set up to pass to the setup dialog.
        /// </summary>
        /// <returns>The generated setup.</returns>
        protected override ISetup GenerateSetup()
        {
            // The setup is always opened with BasicFrequencyResponse as its test id.
            return new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId.BasicFrequencyResponse);
        }

        /// <summary>
        /// Generates the associated view for the instance.
        /// </summary>
        /// <returns>The view for the instance</returns>
        protected override FrameworkElement GenerateView()
        {
            return new HitTestView(this);
        }
    }
}
