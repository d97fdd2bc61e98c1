/*
 * Base view model for one hit test. It ties the hit module, the per-test settings view model and
 * the hardware test control together. Each ear side gets its own dataset, taken from the module
 * session. A converter collection turns that dataset into curve view models, and a second one
 * turns those into legend entries. Start, Stop and the HitControl property events drive the
 * running state and the live curve, and Activate and Deactivate attach and detach those event
 * handlers. Curves in the visible and live collections get their colors from a shared pool through
 * one handler.
 */
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Modules.HitModule.ViewModels
{


  /// <summary>
  /// Subclasses supply the hardware test, the graph, the live curve data and how a curve view model
  /// is built. The constructor calls several of these overridable members, so derived overrides run
  /// before the derived constructor body does.
  /// </summary>
  internal abstract class BaseHitTestViewModel : BaseTestViewModel
  {
    protected readonly HitModuleViewModel m_hitModuleViewModel;
    protected readonly IHitTestViewModel m_hitTestViewModel;
    private string? m_informationText;
    protected bool m_isRunning;
    protected bool m_autoRun;
    /// <summary>
    /// There are two slots indexed by Earside.Index(). A null slot means this test has no dataset
    /// for that side yet.
    /// </summary>
    protected readonly HitDataSet<IHitCurveData>[] m_dataSet = new HitDataSet<IHitCurveData>[2];
    protected readonly TestId m_testId;
    protected bool m_autoStop;
    protected int m_level;
    protected int m_frequency;
    /// <summary>
    /// This is the color held by the current live run. Live curves added later reuse it so that one
    /// run keeps one color. Stop resets it to null.
    /// </summary>
    protected Color? m_color = null;
    private readonly ColorPool m_colorPool = new ColorPool(false);

    //  constructed once in the constructor
    protected readonly IHitCurveData m_liveCurveData;

    //  constructed once, never deleted
    protected IHitCurveViewModel? m_liveOutputCurve;

    /// <summary>
    /// Mirrors the current side's dataset, converting each IHitCurveData through
    /// CreateCurveViewModel. UpdateDataSet and CreateDataSet swap its source when the side or the
    /// dataset changes.
    /// </summary>
    protected readonly ConverterObservableCollection<IHitCurveData, IHitCurveViewModel> m_visibleHitCurves;

    /// <summary>
    /// Shares OnAllVisibleCurvesCollectionChanged with the visible curves, so both draw from the
    /// same color pool.
    /// </summary>
    protected readonly IObservableCollection<IHitCurveViewModel> m_liveHitCurves = new AsyncObservableCollection<IHitCurveViewModel>();

    //  converter collection of m_visibleHitCurves
    protected readonly ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> m_graphLegendViewModels;

    /// <summary>
    /// The order matters here. The collections must exist before UpdateDataSet assigns their
    /// source. The live curve is built after the dataset, and test defaults are preset last.
    /// </summary>
    public BaseHitTestViewModel(HitModuleViewModel hitModuleViewModel,
                                IHitTestViewModel hitTestViewModel, TestId testId)
      : base(hitModuleViewModel.ModuleController, testId, null, null)
    {
      m_hitModuleViewModel = hitModuleViewModel;
      m_hitTestViewModel = hitTestViewModel;
      m_testId = testId;
      m_name = EnumLocalizationConverter.Convert(m_testId);
      m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;
      // The DataSet slot is still null at this point; the real source is attached by UpdateDataSet
      // below.
      m_visibleHitCurves = new ConverterObservableCollection<IHitCurveData, IHitCurveViewModel>(
        DataSet, curveData => CreateCurveViewModel(curveData));
      m_visibleHitCurves.CollectionChanged += OnAllVisibleCurvesCollectionChanged;
      m_liveHitCurves.CollectionChanged += OnAllVisibleCurvesCollectionChanged;
      // Each visible curve gets a legend entry. Its delete command accepts either the curve view
      // model itself or a legend item wrapping one, and ignores any other parameter.
      m_graphLegendViewModels = new ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel>(
        m_visibleHitCurves,
        model => new HitLegendViewModel(
          model,
          new GenericManualCommand<object>(
            obj =>
            {
              if (obj is IHitCurveViewModel curveViewModel)
              {
                DeleteCurve(curveViewModel);
              }
              else if (obj is LegendItemViewModel legendItemViewModel &&
                       legendItemViewModel.CurveViewModel is IHitCurveViewModel curveViewModel1)
              {
                DeleteCurve(curveViewModel1);
              }
            })));

      InitCurveType();

      UpdateDataSet();
      // A subclass may return null here, in which case no live output curve is created.
      m_liveCurveData = CreateLiveCurveData();
      if (m_liveCurveData != null)
      {
        CreateLiveCurveViewModels(m_liveCurveData);
      }

      PresetTestDefaults();
    }

    public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

    public HitModuleViewModel HitModuleViewModel => m_hitModuleViewModel;

    protected Cores.Hit.HitControl HitControl => m_hitModuleViewModel.HitControl;

    protected Cores.Hit.IHitCore HitCore => HitControl.HitCore;

    protected abstract IHitTest HitTest { get; }

    protected virtual IHitTargetViewModel? HitTargetViewModel => null;

    protected virtual void InitCurveType() { }

    protected virtual HitCurveType DefaultCurveType => HitCurveType.Unknown;

    public virtual void ToggleCurveType() { }

    protected HitSettings HitSettings => m_hitModuleViewModel.HitSettings;

    protected HitTestSettings HitTestSettings => HitSettings.HitTestSettings;

    protected GeneralHitSettings GeneralHitSettings => m_hitModuleViewModel.GeneralHitSettings;

    /// <summary>
    /// Builds the live output curve view model only; it is not added to m_liveHitCurves here.
    /// </summary>
    protected virtual void CreateLiveCurveViewModels(IHitCurveData liveCurveData)
    {
      if (liveCurveData != null)
      {
        m_liveOutputCurve = CreateCurveViewModel(liveCurveData);
      }
    }

    /// <summary>
    /// Get an existing dataset
    /// </summary>
    /// <param name="testId"></param>
    /// <returns></returns>
    protected HitDataSet<IHitCurveData>? GetDataSet(TestId testId) =>
      (HitDataSet<IHitCurveData>)m_hitModuleViewModel.Session[Earside.Index()].
        FirstOrDefault(n => n.TestId == testId);

    protected HitDataSet<IHitCurveData> DataSet => m_dataSet[Earside.Index()];

    /// <summary>
    /// A null testId means this test's own TestId. When the session has no collection for this
    /// side, the slot is cleared and the method returns before the visible curve source is touched.
    /// Otherwise an existing dataset is picked up again, for example one left over from an earlier
    /// activation.
    /// </summary>
    protected virtual void UpdateDataSet(TestId? testId = null)
    {
      //  keep existing dataset if any when this test is activated
      var index = Earside.Index();
      if (m_hitModuleViewModel.Session[index] == null)
      {
        m_dataSet[index] = null;
        return;
      }
      m_dataSet[index] = (HitDataSet<IHitCurveData>)m_hitModuleViewModel.Session[index]
        .FirstOrDefault(n => n.TestId == (testId ?? TestId));
      m_visibleHitCurves.BaseObservableCollection = m_dataSet[index];
    }

    /// <summary>
    /// Runs only when the current side has no dataset. It registers the new dataset in the session
    /// and makes it the visible curve source, so any later Add shows up as a curve.
    /// </summary>
    protected virtual void CreateDataSet()
    {
      int index = Earside.Index();
      if (m_dataSet[index] == null)
      {
        m_dataSet[index] = new HitDataSet<IHitCurveData>(TestId)
        {
          HitCalibrationConditions = CreateCalibrationConditions(),
        };
        m_hitModuleViewModel.Session[index].Add(m_dataSet[index]);
        m_visibleHitCurves.BaseObservableCollection = m_dataSet[index];
      }
    }

    /// <summary>
    /// Looks at both sides, so data kept for the inactive side still allows clearing.
    /// </summary>
    public override bool CanClearData => m_dataSet.Any(d => d != null && d.HasData);

    /// <summary>
    /// For both sides, this detaches the dataset from its session when it has one, empties it and
    /// frees the slot. CreateDataSet will then build a fresh dataset on the next AddCurve.
    /// </summary>
    public override void ClearData()
    {
      for (int i = 0; i < 2; ++i)
      {
        if (m_dataSet[i] != null)
        {
          m_dataSet[i].Session?.Remove(m_dataSet[i]);
          m_dataSet[i].Clear();
          m_dataSet[i] = null!;
        }
      }
    }

    /// <summary>
    /// The device serial and the sound-pressure calibration time are read for Earside.Left whatever
    /// side is current.
    /// </summary>
    protected HitCalibrationConditions CreateCalibrationConditions() =>
      new HitCalibrationConditions
      {
        DeviceSerial = HitCore.HitCalibration.GetDeviceSerial(Earside.Left),
        CalibrationTime = HitCore.HitCalibration.GetCalibrationTime(Earside.Left,
                                                                    RemHitCalibrationType.SoundPressure)
      };

    /// <summary>
    /// Level is set to null for tests without a level. Frequency and SignalType, by contrast, are
    /// left as they were when the test lacks those interfaces.
    /// </summary>
    protected virtual void SetDataConditions(HitDataConditions conditions)
    {
      conditions.Level = HitTest is IHitTestLevel ? Level : null;
      if (HitTest is IHitTestFrequency)
      {
        conditions.Frequency = Frequency;
      }
      if (HitTest is IHitTestSignal signalTest)
      {
        conditions.SignalType = signalTest.SignalType;
      }
    }

    /// <summary>
    /// Adding to the dataset is enough to make the curve visible, because the dataset is the source
    /// of m_visibleHitCurves.
    /// </summary>
    protected virtual void AddCurve(IHitCurveViewModel curve)
    {
      //  create an HitDataSet if one does not exist
      if (DataSet == null)
      {
        CreateDataSet();
      }
      DataSet.Add(curve.HitCurveData);
    }

    /// <summary>
    /// The highlight is cleared before removal. Holding Ctrl empties the whole dataset of the
    /// current side instead of removing one curve.
    /// </summary>
    protected virtual void DeleteCurve(IHitCurveViewModel curve)
    {

      if (curve == null)
      {
        return;
      }
      curve.IsHighlighted = false;
      //  check if ctrl is pressed = delete all data
      if (KeyboardHelper.IsCtrlDown)
      {
        DataSet.Clear();
        return;
      }
      DataSet.Remove(curve.HitCurveData);
    }

    /// <summary>
    /// Writes the backing fields directly rather than going through Level and Frequency, so no
    /// property-changed notification or live-condition update follows. For example, a hardware
    /// level of 64.5 becomes 65 and -64.5 becomes -65.
    /// </summary>
    protected virtual void PresetTestDefaults()
    {
      if (HitTest is IHitTestFrequency frequencyTest)
      {
        m_frequency = frequencyTest.Frequency;
      }

      // HIT-54673
      // Presetting HIT test level should not trigger a live curve data update (ignore the already retrived results).
      //  set displayed level and frequency preset in Hardware
      if (HitTest is IHitTestLevel testLevel)
      {
        m_level = (int)Math.Round(testLevel.Level, MidpointRounding.AwayFromZero);
      }
    }

    //  override to limit starting a new run
    public virtual bool CanStart => true;

    /// <summary>
    /// Prepare to start
    /// </summary>
    /// <param name="autoStop"></param>
    /// <returns>true to start</returns>
    protected virtual bool PrepareStart(bool autoStop)
    {
      //  set test signal type
      if (HitTest is IHitTestSignal signalTest)
      {
        signalTest.SignalType = m_hitTestViewModel.HitSignalType;
      }

      //  subscribe to live data
      if (!IsRunning && HitTest is IHitTestLiveData liveDataTest)
      {
        liveDataTest.LiveDataReady += OnLiveDataReady;
      }
      //  change color of live output curve to normal if highlighted
      if (m_liveOutputCurve != null)
      {
        m_liveOutputCurve.Color = null;
      }
      return true;
    }

    /// <summary>
    /// InformationText is cleared on every call. If a run is already in progress this returns true
    /// without applying the data conditions again.
    /// </summary>
    public virtual bool Start(bool autoStop = true)
    {
      InformationText = null;

      if (!PrepareStart(autoStop))
      {
        return false;
      }
      //  set run state
      if (m_isRunning)
      {
        return true;
      }
      IsRunning = true;

      //  initialize actual test conditions
      if (m_liveCurveData != null)
      {
        SetDataConditions(m_liveCurveData.Conditions);
      }
      return true;
    }

    /// <summary>
    /// Does nothing unless running. OnStopped runs before the live curves are cleared, so overrides
    /// still see them. Clearing the live collection raises a Reset, which releases all colors held
    /// for that collection. Nulling m_color then lets the next run draw a new color.
    /// </summary>
    public virtual void Stop()
    {
      if (!m_isRunning)
      {
        return;
      }
      IsRunning = false;

      //  unsubscribe to live data
      if (HitTest is IHitTestLiveData liveDataTest)
      {
        liveDataTest.LiveDataReady -= OnLiveDataReady;
      }

      //  update live output
      OnStopped();

      //  clear live curves and release color
      m_liveHitCurves.Clear();
      m_color = null;

      return;
    }

    public bool AutoRun
    {
      get => m_autoRun;
      set => SetProperty(value, ref m_autoRun);
    }

    protected virtual void OnStopped()
    {
      foreach (var curveViewModel in m_liveHitCurves)
      {
        curveViewModel.Clear();
      }
    }

    /// <summary>
    /// The handler is removed before being added so that a repeated subscription cannot double it.
    /// </summary>
    public override void Activate(bool loadDefaults = false)
    {
      if (m_isActive)
      {
        return;
      }
      InformationText = null;
      base.Activate(loadDefaults);

      m_hitTestViewModel.PropertyChanged -= OnHitTestViewModelPropertyChanged;
      m_hitTestViewModel.PropertyChanged += OnHitTestViewModelPropertyChanged;

      //  notify of current active dataset
      //  this could be a previous dataset if we left
      //  the test without clearing data
      UpdateDataSet();

      HitControl.TestPropertyChanged += OnTestPropertyChanged;
    }

    /// <summary>
    /// A running test is stopped before base deactivation so that the live-data handler and live
    /// curves are released first.
    /// </summary>
    public override void Deactivate(bool resetTest = true)
    {
      if (!m_isActive)
      {
        return;
      }

      Stop();
      base.Deactivate(resetTest);
      m_hitTestViewModel.PropertyChanged -= OnHitTestViewModelPropertyChanged;

      //  remove update UI so a test window can be replaced before deactivation
      HitControl.TestPropertyChanged -= OnTestPropertyChanged;
    }

    public virtual void Reset()
    {
      HitCore.Reset(false);
      UpdateProgress();
    }

    //  save test results to DataSet in order to view them in Report list
    protected virtual bool CanSave()
    {
      var saveData = HitCore.ResultData?.Points;
      return saveData != null && saveData.Length > 0;
    }
    protected virtual void SaveTestResult()
    {
    }

    protected void UpdateProgress()
    {
      OnPropertyChanged(nameof(TestProgress));
    }

    /// <summary>
    /// Null when the hardware test does not implement IHitTestPrecalibrator, which makes
    /// IsPrecalibrationSupported false.
    /// </summary>
    public IPrecalibrationControl? Precalibrator => (HitTest as IHitTestPrecalibrator)?.Precalibrator;

    public bool IsPrecalibrationSupported => Precalibrator != null;
    /// <summary>
    /// Each of these Is…Fixed flags is true when the hardware test lacks the matching interface,
    /// meaning the user cannot change that setting.
    /// </summary>
    public virtual bool IsLevelFixed => HitTest is not IHitTestLevel;

    public virtual bool IsSignalFixed => HitTest is not IHitTestSignal;

    public virtual bool IsFixedFrequency => HitTest is not IHitTestFrequency;

    public bool SupportMsc => HitTest is IHitTestMsc;

    /// <summary>
    /// Test status
    /// </summary>
    public HitTestState TestState
    {
      get => HitTest.TestState;
      set
      {
        if (HitTest.TestState == value)
        {
          return;
        }

        HitTest.TestState = value;

        OnPropertyChanged(nameof(TestStatusText));
      }
    }

    public string TestStatusText
    {
      get
      {
        switch (TestState)
        {
          case HitTestState.Stopped:
            // Anything other than an explicit IsSimulated of false counts as disconnected. A null
            // hardware or device gives null != false, which is true, so the disconnected text is
            // shown.
            return HitCore.Hardware?.Device?.IsSimulated != false ? Resources.DisconnectedString : Resources.ReadyToTest;
          case HitTestState.AdjustingLevel:
            return Resources.AdjustingLevel;
          case HitTestState.Measuring:
            return Resources.Measuring;
          case HitTestState.Completed:
            return String.Empty;
          default:
            return String.Empty;
        }
      }
    }

    //  Information about the run from the device
    //  Set to null at the start of each run
    public string? InformationText
    {
      get => m_informationText;
      set => SetProperty(value, ref m_informationText);
    }

    public virtual bool IsRunning
    {
      get => m_isRunning;
      set => SetProperty(value, ref m_isRunning);
    }

    public bool IsAutoStop
    {
      get => m_autoStop;
      set => SetProperty(value, ref m_autoStop);
    }

    public double TestProgress => HitTest.TestProgress;

    /// <summary>
    /// Only stores and notifies. Values reach the hardware test through OnLevelChanged, which is
    /// driven by the test view model.
    /// </summary>
    public virtual int Level
    {
      get => m_level;
      set => SetProperty(value, ref m_level);
    }
    public virtual int Frequency
    {
      get => m_frequency;
      set => SetProperty(value, ref m_frequency);
    }

    protected ColorPool ColorPool => m_colorPool;

    /// <summary>
    /// Pushes the level to a level-capable hardware test and into the live curve's conditions so
    /// that new live data is tagged correctly.
    /// </summary>
    protected virtual void OnLevelChanged(int level)
    {
      m_level = level;
      if (HitTest is IHitTestLevel levelTest)
      {
        levelTest.Level = m_level;
      }

      if (m_liveCurveData != null)
      {
        m_liveCurveData.Conditions.Level = m_level;
      }
    }

    /// <summary>
    /// Updates only the stored value and the live curve's conditions.
    /// </summary>
    protected virtual void OnFrequencyChanged(int frequency)
    {
      m_frequency = frequency;

      if (m_liveCurveData != null)
      {
        m_liveCurveData.Conditions.Frequency = frequency;
      }
    }

    protected virtual void OnSignalTypeChanged(HitSignalType signalType)
    {

    }

    /// <summary>
    /// Routes setting changes from the per-test view model to the overridable handlers. Other
    /// property names are ignored.
    /// </summary>
    private void OnHitTestViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(IHitTestViewModel.Level):
          OnLevelChanged(m_hitTestViewModel.Level);
          break;
        case nameof(IHitTestViewModel.Frequency):
          OnFrequencyChanged(m_hitTestViewModel.Frequency);
          break;
        case nameof(IHitTestViewModel.HitSignalType):
          OnSignalTypeChanged(m_hitTestViewModel.HitSignalType);
          break;
      }
    }

    //  connected to HitControl.TestPropertyChanged
    private void OnTestPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
      //  only process if active
      if (!IsActive)
      {
        return;
      }

      switch (args.PropertyName)
      {
        case nameof(HitControl.TestState):
          //  completed status means completed save, get the correct the session id
          //  only when getting completed status
          if (TestState == HitTestState.Completed)
          {
            SaveTestResult();
          }

          OnPropertyChanged(nameof(TestState));
          OnPropertyChanged(nameof(TestStatusText));

          switch (TestState)
          {
            case HitTestState.LevelFailure:
              InformationText = Resources.CannotReachLevel;
              break;
            case HitTestState.NoiseFailure:
              InformationText = Resources.TooMuchNoise;
              break;
          }
          break;
        case nameof(IHitTest.IsRunning):
          if (!HitTest.IsRunning)
          {
            // The result should be updated before running the following
            Stop();
          }
          break;
        case nameof(HitControl.TestProgress):
          OnPropertyChanged(nameof(TestProgress));
          break;
      }
    }

    /// <summary>
    /// Only probe-type live data is updated, and the point array is replaced as a whole on each
    /// notification.
    /// </summary>
    protected virtual void OnLiveDataReady(ProbePoint[] points)
    {
      if (m_liveCurveData is HitProbeCurveData hitProbeCurveData)
      {
        hitProbeCurveData.Points = points;
      }
    }

    /// <summary>
    /// A side change stops any run first, then moves the graph to the new side and switches to that
    /// side's dataset, looked up by TestId. GraphViewModel is assumed to be non-null here.
    /// </summary>
    private void OnHitModuleViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(HitModuleViewModel.Earside):
          Stop();
          GraphViewModel!.Earside = m_hitModuleViewModel.Earside;
          //  reset dataset to match earside, using TestId to find correct dataset
          UpdateDataSet();
          break;
        case nameof(HitModuleViewModel.HitCore):
          //  this will never happen because we to recreate the tests if this happens
          break;
      }
    }

    public virtual IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_visibleHitCurves;

    public virtual IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_liveHitCurves;

    public abstract IHitGraphViewModel? GraphViewModel { get; }

    protected abstract IHitCurveData? CreateLiveCurveData();

    protected abstract IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData);

    //  synchronize curve colors
    private void OnAllVisibleCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      bool isLive = sender == m_liveHitCurves;
      var observable = (IObservableCollection<IHitCurveViewModel>)sender;

      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Add:
          AddColors();
          break;
        case NotifyCollectionChangedAction.Remove:
          RemoveColors();
          break;
        case NotifyCollectionChangedAction.Replace:
          RemoveColors();
          AddColors();
          break;
        case NotifyCollectionChangedAction.Move:
          break;
        case NotifyCollectionChangedAction.Reset:
          RemoveColors();
          AddColors(observable);
          break;
        default:
          break;
      }
      // A curve that already has a color locks that color. One without a color takes m_color if a
      // live run holds it, or else a fresh pool color. A live curve then stores its color in
      // m_color. For example, the first live curve draws color C, and each further live curve of
      // that run also gets C.
      void AddColors(IEnumerable? newItems = null)
      {
        if (newItems == null)
        {
          newItems = args.NewItems;
        }
        if (newItems != null)
        {
          foreach (object item in newItems)
          {
            if (item is IHitCurveViewModel curveViewModel)
            {
              if (curveViewModel.Color != null)
              {
                m_colorPool.LockColor(curveViewModel.Color.Value, curveViewModel, sender!);
              }
              else
              {
                if (m_color != null)
                {
                  m_colorPool.LockColor(m_color.Value, curveViewModel, sender!);
                  curveViewModel.Color = m_color;
                }
                else
                {
                  curveViewModel.Color = m_colorPool.GetColor(curveViewModel, sender!);
                }
                if (isLive)
                {
                  m_color = curveViewModel.Color;
                }
              }
            }
          }
        }
      }
      // With no OldItems, as on Reset, every color held for this sender is released; otherwise
      // each removed curve's color is released.
      void RemoveColors()
      {
        if (args.OldItems == null)
        {
          m_colorPool.ReleaseColor(null, sender);
          return;
        }

        foreach (object item in args.OldItems)
        {
          if (item is IHitCurveViewModel curveViewModel)
          {
            m_colorPool.ReleaseColor(curveViewModel, sender);
          }
        }
      }
    }
  }
}
