// Stand-in for the suite's curve support classes: colour pool, legend items and the earside controller.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>Hands out distinct curve colours and keeps track of which curve (of which owner) holds which.</summary>
    public class ColorPool
    {
        private static readonly Color[] s_light =
        {
            Colors.Blue, Colors.Red, Colors.Green, Colors.DarkOrange, Colors.Purple, Colors.Teal,
            Colors.Brown, Colors.Magenta, Colors.Olive, Colors.SteelBlue, Colors.Crimson, Colors.DarkSlateGray
        };

        private static readonly Color[] s_dark =
        {
            Colors.Yellow, Colors.Cyan, Colors.Lime, Colors.Orange, Colors.Violet, Colors.White,
            Colors.Pink, Colors.LightSkyBlue, Colors.Gold, Colors.Aquamarine, Colors.Salmon, Colors.Khaki
        };

        private readonly Color[] m_palette;
        private readonly List<(Color Color, object Curve, object Owner)> m_locks = new List<(Color, object, object)>();

        /// <param name="darkBackground">Use colours that show on a dark graph background.</param>
        public ColorPool(bool darkBackground)
        {
            m_palette = darkBackground ? s_dark : s_light;
        }

        /// <summary>The palette colour held by the fewest curves (the first free one while any is free), locked for the curve.</summary>
        public Color GetColor(object curve, object owner)
        {
            var color = m_palette.OrderBy(c => m_locks.Count(l => l.Color == c)).First();
            LockColor(color, curve, owner);
            return color;
        }

        public void LockColor(Color color, object curve, object owner)
        {
            ReleaseColor(curve, owner);
            m_locks.Add((color, curve, owner));
        }

        /// <summary>Releases the curve's colour, or every colour of the owner when curve is null.</summary>
        public void ReleaseColor(object curve, object owner)
        {
            m_locks.RemoveAll(l => Equals(l.Owner, owner) && (curve == null || Equals(l.Curve, curve)));
        }

        public void Reset()
        {
            m_locks.Clear();
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
    /// <summary>One legend entry: the curve, its colour and its text.</summary>
    public class LegendItemViewModel : PropertyChangeHelper
    {
        public LegendItemViewModel(IHitCurveViewModel curveViewModel)
        {
            CurveViewModel = curveViewModel;
            curveViewModel.PropertyChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(Brush));
                OnPropertyChanged(nameof(Text));
            };
        }

        public IHitCurveViewModel CurveViewModel { get; }

        public Brush Brush => new SolidColorBrush((CurveViewModel as HitCurveViewModel)?.OverrideColor ?? CurveViewModel.Color ?? Colors.Black);

        public string Text => (CurveViewModel as HitCurveViewModel)?.Description ?? CurveViewModel.Earside.ToString();
    }

    public class LegendCommands
    {
        public LegendCommands(ICommand deleteCommand)
        {
            DeleteCommand = deleteCommand;
        }

        /// <summary>Deletes the curve given as parameter (the curve or its legend item).</summary>
        public ICommand DeleteCommand { get; }
    }

    /// <summary>Holds the ear a module works on; notifies "Earside".</summary>
    public class EarsideController : PropertyChangeHelper, IEarsideController
    {
        private readonly Earside m_defaultEarside;
        private Earside m_earside;

        /// <param name="settings">The suite's general settings (they hold no earside choice here).</param>
        /// <param name="defaultEarside">The ear MakeDefaultEarside returns to.</param>
        public EarsideController(GeneralSettings settings, Earside defaultEarside)
        {
            m_defaultEarside = defaultEarside;
            m_earside = defaultEarside;
        }

        public Earside Earside { get => m_earside; set => SetProperty(value, ref m_earside); }

        public void MakeDefaultEarside()
        {
            Earside = m_defaultEarside;
        }
    }
}
