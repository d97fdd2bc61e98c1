// Stand-in for the suite's session data: a session per ear holding the data sets of the tests, and the audiogram data set.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Data
{
    /// <summary>The results of one test in one session.</summary>
    public interface IDataSet
    {
        TestId TestId { get; }
        ISession Session { get; set; }
        bool HasData { get; }
    }

    /// <summary>The data sets measured on one ear.</summary>
    public interface ISession : IList<IDataSet>, INotifyCollectionChanged
    {
    }

    /// <summary>A session that keeps each data set's Session pointing at it while it holds the set.</summary>
    public class Session : ObservableCollection<IDataSet>, ISession
    {
        protected override void InsertItem(int index, IDataSet item)
        {
            item.Session = this;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Session = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var dataSet in this)
            {
                dataSet.Session = null;
            }
            base.ClearItems();
        }
    }

    /// <summary>One hearing threshold (dB HL) of one ear at one frequency; null while not measured.</summary>
    public class AudiogramPoint : PropertyChangeHelper
    {
        private readonly AudiogramDataSet m_owner;
        private double? m_threshold;

        public AudiogramPoint(AudiogramDataSet owner, Earside earside, int frequency)
        {
            m_owner = owner;
            Earside = earside;
            Frequency = frequency;
        }

        public Earside Earside { get; }

        public int Frequency { get; }

        public double? Threshold
        {
            get { return m_threshold; }
            set
            {
                if (SetProperty(value, ref m_threshold))
                {
                    m_owner.OnThresholdChanged();
                }
            }
        }
    }

    /// <summary>An audiogram: thresholds per ear and frequency. Notifies "Thresholds" whenever one changes.</summary>
    public class AudiogramDataSet : PropertyChangeHelper, IDataSet
    {
        public static readonly int[] Frequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        public AudiogramDataSet()
        {
            Points = (from earside in new[] { Earside.Left, Earside.Right }
                      from frequency in Frequencies
                      select new AudiogramPoint(this, earside, frequency)).ToArray();
        }

        public TestId TestId => TestId.Aud;

        public ISession Session { get; set; }

        public IReadOnlyList<AudiogramPoint> Points { get; }

        public bool HasData => Points.Any(p => p.Threshold.HasValue);

        /// <summary>The thresholds measured on one ear, in frequency order.</summary>
        public IEnumerable<AudiogramPoint> GetThresholds(Earside earside) =>
            Points.Where(p => p.Earside == earside && p.Threshold.HasValue);

        public double? GetThreshold(Earside earside, int frequency) =>
            Points.FirstOrDefault(p => p.Earside == earside && p.Frequency == frequency)?.Threshold;

        public void Clear()
        {
            foreach (var point in Points)
            {
                point.Threshold = null;
            }
        }

        internal void OnThresholdChanged()
        {
            OnPropertyChanged("Thresholds");
            OnPropertyChanged(nameof(HasData));
        }
    }
}
