// Stand-in for the MVVM toolkit's collections: observable lists and the collections that follow a source list.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}

namespace Seldavex.MvvmTools.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Add(item);
            }
        }
    }

    /// <summary>Raises its events on the dispatcher of the thread that created it.</summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_dispatcher.CheckAccess())
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                m_dispatcher.Invoke(() => base.OnCollectionChanged(e));
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                m_dispatcher.Invoke(() => base.OnPropertyChanged(e));
            }
        }
    }

    /// <summary>
    /// A read-only list computed from a source list and kept in step with it: each change of the source is applied
    /// as single Add/Remove/Move events; a new source or Update() recomputes everything and raises Reset.
    /// </summary>
    public abstract class DerivedObservableCollection<TSource, T> : ObservableCollection<T>
    {
        private IObservableCollection<TSource> m_source;

        public IObservableCollection<TSource> BaseObservableCollection
        {
            get { return m_source; }
            set
            {
                if (m_source != null)
                {
                    m_source.CollectionChanged -= OnSourceCollectionChanged;
                }
                m_source = value;
                if (m_source != null)
                {
                    m_source.CollectionChanged += OnSourceCollectionChanged;
                }
                Update();
            }
        }

        public void Update()
        {
            var items = Compute(Source, false);
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>The items this list should hold; reuse allows keeping items made earlier.</summary>
        protected abstract IList<T> Compute(IEnumerable<TSource> source, bool reuse);

        private IEnumerable<TSource> Source => (IEnumerable<TSource>)m_source ?? Array.Empty<TSource>();

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var wanted = Compute(Source, true);
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(this[i]))
                {
                    base.RemoveItem(i);
                }
            }
            for (int i = 0; i < wanted.Count; i++)
            {
                if (i < Count && Equals(this[i], wanted[i]))
                {
                    continue;
                }
                int j = i + 1;
                while (j < Count && !Equals(this[j], wanted[i]))
                {
                    j++;
                }
                if (j < Count)
                {
                    base.MoveItem(j, i);
                }
                else
                {
                    base.InsertItem(i, wanted[i]);
                }
            }
            while (Count > wanted.Count)
            {
                base.RemoveItem(Count - 1);
            }
        }

        protected override void InsertItem(int index, T item) => throw new NotSupportedException();

        protected override void RemoveItem(int index) => throw new NotSupportedException();

        protected override void SetItem(int index, T item) => throw new NotSupportedException();

        protected override void MoveItem(int oldIndex, int newIndex) => throw new NotSupportedException();

        protected override void ClearItems() => throw new NotSupportedException();
    }

    /// <summary>The source's items converted one by one; an item keeps its converted object while it stays.</summary>
    public class ConverterObservableCollection<TSource, TTarget> : DerivedObservableCollection<TSource, TTarget>
    {
        private readonly Func<TSource, TTarget> m_convert;
        private List<TSource> m_converted = new List<TSource>();

        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> convert)
        {
            m_convert = convert;
            BaseObservableCollection = source;
        }

        protected override IList<TTarget> Compute(IEnumerable<TSource> source, bool reuse)
        {
            var sources = source.ToList();
            var targets = new List<TTarget>();
            var used = new bool[m_converted.Count];
            foreach (var item in sources)
            {
                int index = -1;
                for (int i = 0; reuse && i < m_converted.Count; i++)
                {
                    if (!used[i] && Equals(m_converted[i], item))
                    {
                        index = i;
                        break;
                    }
                }
                if (index >= 0)
                {
                    used[index] = true;
                }
                targets.Add(index >= 0 ? this[index] : m_convert(item));
            }
            m_converted = sources;
            return targets;
        }
    }

    public class FilteredObservableCollection<T> : DerivedObservableCollection<T, T>
    {
        private readonly Func<T, bool> m_filter;

        public FilteredObservableCollection(IObservableCollection<T> source, Func<T, bool> filter)
        {
            m_filter = filter;
            BaseObservableCollection = source;
        }

        protected override IList<T> Compute(IEnumerable<T> source, bool reuse) => source.Where(m_filter).ToList();
    }

    public class SortedObservableCollection<T> : DerivedObservableCollection<T, T>
    {
        private readonly IComparer<T> m_comparer;

        public SortedObservableCollection(IObservableCollection<T> source, Comparison<T> comparison)
        {
            m_comparer = Comparer<T>.Create(comparison);
            BaseObservableCollection = source;
        }

        protected override IList<T> Compute(IEnumerable<T> source, bool reuse) => source.OrderBy(x => x, m_comparer).ToList();
    }

    public class CastObservableCollection<TSource, TTarget> : DerivedObservableCollection<TSource, TTarget>
    {
        public CastObservableCollection(IObservableCollection<TSource> source)
        {
            BaseObservableCollection = source;
        }

        protected override IList<TTarget> Compute(IEnumerable<TSource> source, bool reuse) => source.Cast<TTarget>().ToList();
    }
}
