/*
 * Shows a modal "saving" message while the calibration for both ears is written, then closes
 * itself. SaveToEprom opens the dialog. Becoming shown starts a wait cursor and runs Save on a
 * background task. Save closes the dialog through CloseCommand, and the hide transition disposes
 * the wait cursor. The dialog has no buttons and refuses to close while m_saving is set.
 */
using System.Windows;
using System.Windows.Controls;
using Cores.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;
using System.Threading.Tasks;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Common
{
    public class SaveHitCalibrationDialog : BaseDialogViewModel
    {
        private readonly HitControl m_hitControl;
        private readonly IDialogHelper m_dialogHelper;
        private bool m_saving;
        private WaitCursor m_waitCursor;
        public SaveHitCalibrationDialog(HitControl hitControl, IDialogHelper dialogHelper)
        {
            m_hitControl = hitControl;
            m_dialogHelper = dialogHelper;
            m_canClose = button => !m_saving;
            m_buttons.Clear();
        }

        protected override FrameworkElement GenerateView()
        {
            return new TextBlock { Text = Resources.Saving_to_eprom, FontSize = 24, Margin = new Thickness(20) };
        }

        public override bool IsShown
        {
            get { return base.IsShown; }
            set
            {
                // Only a real transition starts a save or disposes the cursor, so setting the same
                // value twice does nothing.
                if (IsShown == value) return;
                base.IsShown = value;
                if (IsShown)
                {
                    m_waitCursor = new WaitCursor();
                    new Task(Save).Start();
                }
                else
                {
                    m_waitCursor.Dispose();
                    m_waitCursor = null;
                }
            }
        }

        private void Save()
        {
            lock (this)
            {
                m_saving = true;
                // A false result shows an error box, and the dialog closes either way; m_saving is
                // cleared before CloseCommand runs so the m_canClose check lets the close through.
                if (m_hitControl.HitCore.HitCalibration.Save(Earside.Both) == false)
                    SuiteProps.ErrorMessageBox("Error while saving to EPROM");
                m_saving = false;
                CloseCommand.Execute(null);
            }
        }

        public void SaveToEprom()
        {
            m_dialogHelper.ShowDialog(this);
        }
    }
}
