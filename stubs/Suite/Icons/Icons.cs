// Stand-in for the suite's icon library: blank placeholder elements of icon size.
using System.Windows.Controls;
using Common.Icons.BaseClasses;

namespace Common.Icons.BaseClasses
{
    /// <summary>A blank 16x16 placeholder where the suite draws an icon.</summary>
    public abstract class BaseIcon : Border
    {
        protected BaseIcon()
        {
            Width = 16;
            Height = 16;
        }
    }
}

namespace Common.Icons
{
    public class BoxCheckedIcon : BaseIcon { }
    public class CalibrationIcon : BaseIcon { }
    public class CheckedIcon : BaseIcon { }
    public class ControlsIcon : BaseIcon { }
    public class CouplerIcon : BaseIcon { }
    public class Eye : BaseIcon { }
    public class GlobalSettingsIcon : BaseIcon { }
    public class HearingAid2 : BaseIcon { }
    public class HitIcon : BaseIcon { }
    public class SettingsIcon : BaseIcon { }
    public class SignalToneSweepIcon : BaseIcon { }
    public class SpeakerIcon : BaseIcon { }
}
