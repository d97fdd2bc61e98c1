/*
 * Lets the user edit two left-ear calibration values, the reference and the coupler value, in a
 * dialog. Activate loads the stored values into Ref and Coupler, whose setters mirror them into
 * the text fields the view edits. OnOK parses those texts, writes both values back and saves. If
 * parsing fails, it shows a warning and reports failure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitMicCalibrationEntryViewModel : BaseDialogViewModel
    {
        private readonly IHitCalibration m_hitCalibration;
        private string m_refText;
        private string m_couplerText;
        /// <summary>
        /// Both numbers stay NaN until Activate loads the stored values.
        /// </summary>
        private double m_ref = double.NaN;
        private double m_coupler = double.NaN;

        public HitMicCalibrationEntryViewModel(IHitCalibration hitCalibration)
        {
            m_hitCalibration = hitCalibration;
            m_buttons = new List<DialogButton>() { new DialogButton(ButtonType.Ok), new DialogButton(ButtonType.Cancel) };
            m_title = Resources.Microphone_Calibration;
            m_icon = new CalibrationIcon();
        }

        public string RefText
        {
            get => m_refText;
            set => SetProperty(value, ref m_refText);
        }

        public double Ref
        {
            get => m_ref;
            set
            {
                // The text follows the number only when the number changes, and editing RefText
                // never writes back to Ref; OnOK reads the text.
                if (SetProperty(value, ref m_ref))
                    RefText = m_ref.ToString();
            }
        }

        public string CouplerText
        {
            get => m_couplerText;
            set => SetProperty(value, ref m_couplerText);
        }

        public double Coupler
        {
            get => m_coupler;
            set
            {
                if (SetProperty(value, ref m_coupler))
                    CouplerText = m_coupler.ToString();
            }
        }

        /// <summary>
        /// Both values are read, and later written, for the left ear only.
        /// </summary>
        protected override void Activate()
        {
            Ref = m_hitCalibration.GetCalValue(Earside.Left, RemHitCalibrationType.HitRef);
            Coupler = m_hitCalibration.GetCalValue(Earside.Left, RemHitCalibrationType.Hit40CB);
        }

        /// <summary>
        /// Parses both texts with the current culture, matching the ToString used to fill them, and
        /// throws on the first text that fails to parse. The catch shows the exception message and
        /// returns false.
        /// </summary>
        protected override bool OnOK()
        {
            try
            {
                if (!double.TryParse(m_refText, out var refValue))
                    throw new ArgumentException();

                if (!double.TryParse(m_couplerText, out var couplerValue))
                    throw new ArgumentException();

                m_hitCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.HitRef, refValue);
                m_hitCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.Hit40CB, couplerValue);
                // The save covers both sides, even though only the left-ear values were set.
                m_hitCalibration.Save(Earside.Both);

                return true;
            }
            catch (Exception ex)
            {
                SuiteProps.WarningMessageBox(ex.Message);
            }

            return false;
        }
        protected override FrameworkElement GenerateView()
        {
            return new HitMicCalibrationEntryView(this);
        }
    }
}
