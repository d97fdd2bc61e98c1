// Stand-in for the suite's localized strings: the texts the HIT module names, in plain English.
namespace Common.Localization.Properties
{
    /// <summary>
    /// Each property here returns a fixed English text whatever the current UI culture, unlike a
    /// resource class generated from .resx files, which looks each text up through its
    /// ResourceManager for the current culture.
    /// </summary>
    public static class Resources
    {
        public static string AdjustingLevel => "Adjusting level...";
        public static string CannotReachLevel => "The requested level cannot be reached.";
        public static string dB => "dB";
        public static string Deviation => "Deviation";
        public static string DisconnectedString => "Disconnected";
        public static string Fail => "Fail";
        public static string Hit_BatteryPillNotConnected => "The battery pill is not connected.";
        public static string Hit_SwicthHearingAidToTelecoil => "Switch the hearing aid to telecoil (T) and press OK.";
        public static string HitMicrophoneCalibration => "HIT microphone calibration";
        public static string HitModuleViewModel_HitModuleViewModel_Coupler_calibration => "Coupler calibration";
        public static string HitModuleViewModel_HitModuleViewModel_Hitbox_Verification => "HIT box verification";
        public static string HitModuleViewModel_HitModuleViewModel_Open_coupler_calibration => "Open coupler calibration";
        public static string HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification => "Open HIT box verification";
        public static string HitModuleViewModel_HitModuleViewModel_Open_mic_corrections => "Open microphone corrections";
        public static string HitModuleViewModel_HitModuleViewModel_Open_speaker_calibration => "Open speaker calibration";
        public static string HitModuleViewModel_HitModuleViewModel_Open_Tone_Sweep_calibration => "Open tone sweep calibration";
        public static string HitModuleViewModel_HitModuleViewModel_Speaker_calibration => "Speaker calibration";
        public static string HitTestViewModel_StartPrecalibration_Make_sure_the_hearing_aid_is_turned_off => "Make sure the hearing aid is turned off, then press OK.";
        public static string HitTestViewModel_StartPrecalibration_Precalibration => "Precalibration";
        public static string Level_found => "Level found";
        public static string Measuring => "Measuring...";
        public static string Microphone_Calibration => "Microphone calibration";
        public static string Openfit_Level_found__turn_on_the_hearing_aid => "The level was found. Turn on the hearing aid.";
        public static string Pass => "Pass";
        public static string ReadyToTest => "Ready to test";
        public static string Saving_to_eprom => "Saving to EPROM...";
        public static string ToneSweepCalibration => "Tone sweep calibration";
        public static string TooMuchNoise => "Too much noise.";
    }

    public static class SettingsResources
    {
        public static string General_Group => "General";
        public static string HearingAid_Group => "Hearing aid";
        public static string Measurement_Group => "Measurement";
        public static string Test_Group => "Test";
        public static string View_Group => "View";
    }
}
