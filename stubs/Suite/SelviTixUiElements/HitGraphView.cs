// Stand-in for the suite's HIT graph renderer: a plain control drawing each curve as a polyline (a mark for one point).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.SelviTixUiElements.Module.ViewModels.Hit;

namespace Common.SelviTixUiElements.Module.Views.Hit
{
    /// <summary>Draws the curves of a graph view model (or the given curves) over a logarithmic frequency axis,
    /// or a linear axis for curves whose x is a level or a time; redraws when collections or points change.</summary>
    public class HitGraphView : FrameworkElement
    {
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(
            nameof(Graph), typeof(IHitGraphViewModel), typeof(HitGraphView), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty CurvesProperty = DependencyProperty.Register(
            nameof(Curves), typeof(IEnumerable), typeof(HitGraphView), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty CurveProperty = DependencyProperty.Register(
            nameof(Curve), typeof(IHitCurveViewModel), typeof(HitGraphView), new PropertyMetadata(null, OnSourceChanged));

        private readonly List<INotifyCollectionChanged> m_collections = new List<INotifyCollectionChanged>();
        private readonly List<INotifyPropertyChanged> m_items = new List<INotifyPropertyChanged>();

        public HitGraphView()
        {
            MinHeight = 150;
            MinWidth = 200;
        }

        public IHitGraphViewModel Graph
        {
            get { return (IHitGraphViewModel)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        public IEnumerable Curves
        {
            get { return (IEnumerable)GetValue(CurvesProperty); }
            set { SetValue(CurvesProperty, value); }
        }

        public IHitCurveViewModel Curve
        {
            get { return (IHitCurveViewModel)GetValue(CurveProperty); }
            set { SetValue(CurveProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HitGraphView)d).Resubscribe();
        }

        private IEnumerable<IEnumerable> Sources()
        {
            var graph = Graph;
            yield return graph?.DataViewModel?.VisibleHitCurves;
            yield return graph?.DataViewModel?.LiveHitCurves;
            yield return (graph?.TargetViewModel ?? graph?.DataViewModel as IHitTargetViewModel)?.Targets;
            yield return Curves;
            yield return Curve == null ? null : new[] { Curve };
        }

        private List<IHitCurveViewModel> CurrentCurves()
        {
            return Sources().Where(s => s != null).SelectMany(s => s.OfType<IHitCurveViewModel>()).ToList();
        }

        private void Resubscribe()
        {
            foreach (var c in m_collections)
            {
                c.CollectionChanged -= OnCollectionChanged;
            }
            foreach (var i in m_items)
            {
                i.PropertyChanged -= OnItemChanged;
            }
            m_collections.Clear();
            m_items.Clear();
            m_items.Add(Graph);
            m_collections.AddRange(Sources().OfType<INotifyCollectionChanged>());
            m_items.AddRange(CurrentCurves());
            m_items.RemoveAll(i => i == null);
            foreach (var c in m_collections)
            {
                c.CollectionChanged += OnCollectionChanged;
            }
            foreach (var i in m_items)
            {
                i.PropertyChanged += OnItemChanged;
            }
            InvalidateVisual();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            if (Dispatcher.CheckAccess())
            {
                Resubscribe();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(Resubscribe));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var area = new Rect(40, 10, Math.Max(1, ActualWidth - 50), Math.Max(1, ActualHeight - 30));
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), area);
            var curves = CurrentCurves().Where(c => c.GraphPoints.Count > 0).ToList();
            bool linear = curves.Any(c => c.IsLinearXAxis);
            var all = curves.SelectMany(c => c.GraphPoints).Where(p => linear || p.X > 0).ToList();
            double minX = linear ? (all.Count > 0 ? Math.Floor(all.Min(p => p.X) / 10) * 10 : 0) : 125;
            double maxX = linear ? (all.Count > 0 ? Math.Ceiling(all.Max(p => p.X) / 10) * 10 : 100) : Math.Max(250, Graph?.MaxFrequency ?? 8000);
            maxX = Math.Max(maxX, minX + 10);
            double minY = Graph?.OverrideStartY ?? (all.Count > 0 ? Math.Floor(all.Min(p => p.Y) / 10) * 10 : 0);
            double maxY = Math.Max(all.Count > 0 ? Math.Ceiling(all.Max(p => p.Y) / 10) * 10 : 100, minY + 10);
            Func<Point, Point> map = p => new Point(
                linear ? area.Left + (p.X - minX) / (maxX - minX) * area.Width
                       : area.Left + Math.Log(p.X / minX) / Math.Log(maxX / minX) * area.Width,
                area.Bottom - (p.Y - minY) / (maxY - minY) * area.Height);
            DrawLabel(dc, minX, new Point(area.Left, area.Bottom + 2));
            DrawLabel(dc, maxX, new Point(area.Right - 30, area.Bottom + 2));
            DrawLabel(dc, maxY, new Point(2, area.Top));
            DrawLabel(dc, minY, new Point(2, area.Bottom - 12));
            dc.PushClip(new RectangleGeometry(area));
            if (Graph?.ToneFrequency is int tone && !linear && tone > 0)
            {
                var x = map(new Point(tone, minY)).X;
                dc.DrawLine(new Pen(Brushes.LightGray, 2), new Point(x, area.Top), new Point(x, area.Bottom));
            }
            foreach (var curve in curves)
            {
                var hitCurve = curve as HitCurveViewModel;
                var color = hitCurve?.OverrideColor ?? curve.Color ?? Colors.Black;
                if (curve.IsFaded)
                {
                    color.A = 80;
                }
                var pen = new Pen(new SolidColorBrush(color), (hitCurve?.LineThickness ?? 1.5) * (curve.IsHighlighted ? 2 : 1));
                var points = curve.GraphPoints.Where(p => linear || p.X > 0).Select(map).ToList();
                if (curve.IsFrequencyBar)
                {
                    points.ForEach(p => dc.DrawLine(pen, new Point(p.X, area.Bottom), p));
                }
                else if (points.Count == 1)
                {
                    dc.DrawEllipse(pen.Brush, null, points[0], 3 + pen.Thickness, 3 + pen.Thickness);
                }
                else if (points.Count > 0)
                {
                    var geometry = new StreamGeometry();
                    using (var ctx = geometry.Open())
                    {
                        ctx.BeginFigure(points[0], false, false);
                        ctx.PolyLineTo(points.Skip(1).ToList(), true, true);
                    }
                    dc.DrawGeometry(null, pen, geometry);
                }
            }
            dc.Pop();
            if (Graph != null && !Graph.IsReport)
            {
                DrawText(dc, Graph.Earside.ToString(), new Point(area.Left + 4, area.Top + 2));
            }
        }

        private void DrawLabel(DrawingContext dc, double value, Point at)
        {
            DrawText(dc, value.ToString("0", CultureInfo.InvariantCulture), at);
        }

        private void DrawText(DrawingContext dc, string text, Point at)
        {
            var ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(ft, at);
        }
    }
}
