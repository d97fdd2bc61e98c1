/*
 * Backs the reference gain dialog: it titles the dialog with the localized reference gain test
 * name and holds a target value and an optional measured reference level. In auto-run mode the
 * default buttons are replaced by an OK button that is enabled only once RefLevel has a value,
 * plus a Close button.
 */
using System;
using System.Windows;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Test;

namespace Modules.HitModule.ViewModels.Tests
{
    public class RefGainDialogViewModel : BaseDialogViewModel
    {
        #region - Fields

        private double m_target;

        private double? m_refLevel;

        #endregion

        #region - Constructors

        public RefGainDialogViewModel(bool autoRun)
        {
            m_title = EnumLocalizationConverter.Convert(TestId.ReferenceGain);
            if (autoRun)
            {
                m_buttons.Clear();
                m_buttons.Add(new DialogButton(ButtonType.Ok, () => RefLevel.HasValue));
                m_buttons.Add(new DialogButton(ButtonType.Close));
            }
        }
        #endregion 

        #region - Properties

        public double Target 
        {
            get { return m_target; }
            set { SetProperty(value, ref m_target); }
        }

        public double? RefLevel
        {
            get { return m_refLevel; }
            set
            {
                // Update runs only when SetProperty reports a change, so assigning the same level
                // again does nothing further.
                if (SetProperty(value, ref m_refLevel))
                    Update();
            }
        }
        #endregion 

        protected override FrameworkElement GenerateView()
        {
            return new RefGainDialogView();
        }
    }
}
