/*
 * Drives one screen component from a device value. Its layout, text, calibration and script
 * settings come from string key/value pairs, and the component shows either a formatted number or
 * one of its references (image, color or text). SetComponent loads the settings and picks the
 * first reference. SetValue then attaches a YPAddressValue, scales the raw reading linearly into
 * engineering units, runs the OnGetValue Lua script, refreshes the text and uses the integer value
 * to pick a reference or start and stop the animation timer. Lookups by component name go up the
 * ParentComponent chain. Components that read this value before it is known are queued and re-run
 * once it arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using SelreRex.ViewModel;
using DataModel.Model;
using GalaSoft.MvvmLight;
using SelreRex.YPScript;
using System.Globalization;
using SelreRex.Messaging;
using SelreRex.Extensions;
using DataModel.Data;
using CommonServiceLocator;
using System.Timers;

namespace TorvoLia.ViewModel.Component
{
  public class YPAnimateViewModel : DataModel.ViewModel.BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent
  {
    #region Variables
    /// <summary>
    /// Backing field shared by the CurrentReference property and SetCurrent. Only SetCurrent also
    /// refreshes the text, color or image that depend on it.
    /// </summary>
    protected YPReference _CurrentReference;
    /// <summary>
    /// Needs at least two references. With one or none, UpdateOnValue leaves the reference chosen
    /// by SetFirst in place.
    /// </summary>
    public bool CanChangeReference { get { return ComponentData.References.Count > 1; } }
    /// <summary>
    /// Assigning through this property only raises the change notification. Text, CurrentColor and
    /// CurrentImage are not updated, as they are in SetCurrent.
    /// </summary>
    public virtual YPReference CurrentReference
    {
      get { return _CurrentReference; }
      set
      { 
        Set(        ref _CurrentReference, value); }
    }


    /// <summary>
    /// Does nothing when Set reports no change. A null reference clears the text only for
    /// YPTextLabel and YPComboBox. An image reference starts the image load, a color reference
    /// raises CurrentColor because that property is computed, and a text reference copies its text.
    /// </summary>
    private void SetCurrent(YPReference current)
    {
      if (Set("CurrentReference", ref _CurrentReference, current))
        if (_CurrentReference == null)
        {
          if (Type == "YPTextLabel" || Type == "YPComboBox")
            Text = string.Empty;
        }
        else if (_CurrentReference is YPImageReference)
          SetCurrentImage(_CurrentReference as YPImageReference);
        else if (_CurrentReference is YPColorReference)
          RaisePropertyChanged("CurrentColor");
        else if (_CurrentReference is YPTextReference)
          Text = (_CurrentReference as YPTextReference).Text;
    }

    /// <summary>
    /// Computed from CurrentReference, with nothing stored. It is null unless the current reference
    /// is a color reference.
    /// </summary>
    public string CurrentColor
    {
      get
      {
        if (CurrentReference != null && CurrentReference is YPColorReference)
          return (CurrentReference as YPColorReference).Color;
        return null;
      }
    }

    private YPImageViewModel _CurrentImage;
    public YPImageViewModel CurrentImage
    {
      get { return _CurrentImage; }
      set { Set(        ref _CurrentImage, value); }
    }

    /// <summary>
    /// Tracks whether the YPAnimate timer is running. UpdateOnValue compares it with bit 0 of the
    /// value, so it only acts on transitions.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>
    /// Timer period in milliseconds. It is applied only when the timer is first created and only if
    /// positive, so later changes do not reach a running timer.
    /// </summary>
    public int Interval { get; set; }

    #region Text properties

    /// <summary>
    /// A System.Timers.Timer, created lazily on the first enable. Its Elapsed event runs on a
    /// thread-pool thread, so SetNext is called off the caller's thread.
    /// </summary>
    private Timer AnimateTimer;
    private string _Font;
    public string Font
    {
      get { return _Font; }
      set { Set(        ref _Font, value); }
    }

    /// <summary>
    /// Holds the boolean "font.bold" setting rather than a weight value.
    /// </summary>
    private bool _FontWeight;
    public bool FontWeight
    {
      get { return _FontWeight; }
      set { Set(        ref _FontWeight, value); }
    }

    private double _FontSize;
    public double FontSize
    {
      get { return _FontSize; }
      set { Set(        ref _FontSize, value); }
    }

    private int _TextAlignment;
    public int TextAlignment
    {
      get { return _TextAlignment; }
      set { Set(        ref _TextAlignment, value); }
    }

    private string _FontColor;

    public string FontColor
    {
      get { return _FontColor; }
      set { Set(        ref _FontColor, value); }
    }

    #endregion

    #region Properties

    private int _Height;
    private int _Width;
    private int _Top;
    private int _Left;
    private int _Index;
    public Guid ChildAddress { get; set; }


    /// <summary>
    /// Guid.Empty until SetComponent has supplied ComponentData.
    /// </summary>
    public Guid ComponentID
    {
      get
      {
        if (ComponentData != null)
          return ComponentData.ID;
        return Guid.Empty;
      }
    }

    #endregion

    #region Values

    /// <summary>
    /// Ten slots. Slot 0 backs Value, and for YPScript components SetValue copies each raw value of
    /// the address value into the slots in order.
    /// </summary>
    private double[] _Values = new double[10];
    /// <summary>
    /// Exposes the six-element _LocalVar array. LocalVar reads and writes its last slot, index 5.
    /// </summary>
    public double[] LocalVars
    {
      get { return _LocalVar; }
    }
    public double[] Values
    {
      get { return _Values; }
    }

    public double LocalVar
    {
      get { return LocalVars[5]; }
      set { LocalVars[5] = value; }
    }

    /// <summary>
    /// Number of values a YPScript component received. It is set in SetValue and read through
    /// GetValueCnt.
    /// </summary>
    private int _ValueCnt = 1;
    public int ValueCnt { get { return _ValueCnt; } set { _ValueCnt = value; } }
    private double[] _LocalVar = new double[6];
    /// <summary>
    /// Only used to build a YPAddressValue when none has been assigned.
    /// </summary>
    public int DefaultValue { get; set; }

    private YPAddressValue _YPValue;
    /// <summary>
    /// With no value assigned, each read returns a fresh YPAddressValue(DefaultValue) that is not
    /// stored. HasValue therefore tests the backing field, not this getter.
    /// </summary>
    protected YPAddressValue YPValue
    {
      get
      {
        if (_YPValue == null)
          return new YPAddressValue(DefaultValue);
        return _YPValue;
      }
      set
      {
        _YPValue = value;
      }
    }
    /// <summary>
    /// Before a value is assigned, each read copies the first raw value of the default address
    /// value into slot 0. Afterwards it returns the scaled value that UpdateValue stored.
    /// </summary>
    public virtual double Value
    {
      get
      {
        if (HasValue == false)
          this._Values[0] = YPValue.Values[0];

        return this._Values[0];
      }
      set
      {
        // MVVM Light's Set writes into the array slot and raises the notification for Value
        // through the caller member name.
        Set(ref this._Values[0], value);
      }
    }
    public bool HasValue { get { return _YPValue != null; } }
    public bool HasAddress { get { return Address != null; } }
    public YPAddress Address { get; set; }
    #endregion

    #region Screen variables

    private bool _IsTransparent;
    public bool IsTransparent
    {
      get { return _IsTransparent; }
      // BackgroundColor's getter depends on this flag, so its change is raised too.
      set { if (Set(          ref _IsTransparent, value)) RaisePropertyChanged("BackgroundColor"); }
    }

    private string _BackgroundColor;
    public string BackgroundColor
    {
      get
      {
        // Fully transparent ARGB color, overriding any stored background.
        if (IsTransparent) return "#00000000";
        return _BackgroundColor;
      }
      set
      {
        Set(        ref _BackgroundColor, value);
      }
    }

    private string _ComponentColor;
    public string ComponentColor
    {
      get { return _ComponentColor; }
      set
      {
        Set(        ref _ComponentColor, value);
      }
    }

    private string _Text;
    public virtual string Text
    {
      get
      {
        return _Text;
      }
      set
      {
        Set(        ref _Text, value);
      }
    }

    /// <summary>
    /// The setter fills Text only while it is blank. If "text" is applied after "caption" it
    /// overrides it, but a caption applied after text is ignored.
    /// </summary>
    public string Caption
    {
      get { return Text; }
      set
      {
        if (string.IsNullOrWhiteSpace(Text))
          Text = value;
      }
    }

    private bool _IsEnabled;

    /// <summary>
    /// Name-based lookups and setters that do not match this component are forwarded to this
    /// parent.
    /// </summary>
    public IYPBaseViewModel ParentComponent
    {
      get;
      set;
    }

    public int Orientation
    {
      get;
      set;
    }

    public string Name
    {
      get;
      set;
    }

    public string Type
    {
      get;
      set;
    }

    public string GroupName
    {
      get;
      set;
    }
    public virtual bool IsEnabled
    {
      get
      {
        return _IsEnabled;
      }
      set
      {
        Set(        ref _IsEnabled, value);
      }
    }

    public int Height
    {
      get { return _Height; }
      set { Set(        ref _Height, value); }
    }

    public int Width
    {
      get { return _Width; }
      set { Set(        ref _Width, value); }

    }
    public int Top
    {
      get { return _Top; }
      set { Set(        ref _Top, value); }

    }
    public int Left
    {
      get { return _Left; }
      set { Set(        ref _Left, value); }

    }

    public int Index
    {
      get { return _Index; }
      set { Set(        ref _Index, value); }
    }

    private bool _IsAddressEnabled = true;
    public bool IsAddressEnabled
    {
      get { return _IsAddressEnabled; }
      set { Set(        ref _IsAddressEnabled, value); }
    }

    /// <summary>
    /// With a GroupName, the getter looks up the "visible" property of the component of that name
    /// through this component and its parents. If nothing is found, the group is ignored. If the
    /// group is hidden, the result is false whatever this component's own flag says. The found
    /// value is cast to bool.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        if (string.IsNullOrWhiteSpace(GroupName))
          return _IsVisible;

        object groupVisible = GetPropertyValue(GroupName, "visible");

        if (groupVisible == null) return _IsVisible;

        if (!(bool)groupVisible) return false;

        return _IsVisible;
      }
      set
      {
        // Only YPLevel components tell their parent about a visibility change, and only when the
        // value actually changed.
        if (Set(          ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
          ParentComponent.ParentPropertyChanged(Name, "IsVisible");
      }
    }

    private bool _IsVisible = true;
    #endregion

    #region Value variables
    public virtual int Min { get; set; }
    public virtual int Max { get; set; }
    /// <summary>
    /// Lua script run after each changed value arrives (through RunValueScript).
    /// </summary>
    public string OnGetValue { get; set; }
    /// <summary>
    /// Lua script run by GetValue before the value is converted back to raw units.
    /// </summary>
    public string OnSetValue { get; set; }
    public string OnTimerValue { get; set; }

    public bool TimerDisabled { get; set; }

    /// <summary>
    /// Set by SetDefault so that the next SetValue counts as a change even if the value is equal.
    /// </summary>
    private bool DefaultSet { get; set; }

    /// <summary>
    /// Format and SwapMsbLsb are passed to YPAddressValue.GetValue to decode the raw reading.
    /// </summary>
    private int Format { get; set; }
    protected bool IsInverse { get; set; }
    protected virtual int BitNr { get; set; }
    /// <summary>
    /// The two measured/engineering pairs define the linear scaling in GetCalculatedValue and
    /// GetUncalculatedValue.
    /// </summary>
    private double MeasuredValue1 { get; set; }
    private double MeasuredValue2 { get; set; }
    private double EngineeringValue1 { get; set; }
    private double EngineeringValue2 { get; set; }
    private bool SwapMsbLsb { get; set; }
    /// <summary>
    /// Display mask parsed by GetCounts, for example "###.##".
    /// </summary>
    private string Masker { get; set; }
    /// <summary>
    /// Components that asked for this value before it was known. SetValue runs their value scripts
    /// once a value arrives. The queue is not emptied, so they run again after ValueKnown is reset.
    /// </summary>
    private Queue<IScriptComponent> CallWhenValueKnown { get; set; }
    #endregion

    protected YPStationScreen ScreenData;
    protected YPStationComponent ComponentData;
    /// <summary>
    /// When true, every raw update (including OnValueChanged events) also refreshes the display
    /// text.
    /// </summary>
    private bool UpdateOnSetValue;
    /// <summary>
    /// Reset by SetDefault and by an address change. Set on the first SetValue.
    /// </summary>
    private bool ValueKnown;
    /// <summary>
    /// One interpreter per component. Scripts run with this component as their context.
    /// </summary>
    private LuaInterpreter luaInterpreter = new LuaInterpreter();
    #endregion


    #region Initialization
    /// <summary>
    /// Design mode gets a sample value, a yellow color reference and an empty image, so designers
    /// show something.
    /// </summary>
    public YPAnimateViewModel(bool updateOnSet = true)
      : base()
    {
      Enabled = false;
      IsEnabled = true;
      TimerDisabled = false;
      DefaultSet = false;
      DefaultValue = 0;
      MeasuredValue1 = 0;
      MeasuredValue2 = 0;
      EngineeringValue1 = 0;
      EngineeringValue2 = 0;
      SwapMsbLsb = false;
      ValueKnown = false;
      UpdateOnSetValue = updateOnSet;
      CallWhenValueKnown = new Queue<IScriptComponent>();

      if (IsInDesignMode)
      {
        Value = 500;
        SetCurrent(new YPColorReference() { Color = "#FFFF00" });
        CurrentImage = new YPImageViewModel();
      }
    }




    /// <summary>
    /// Type and Index come from the component's own fields first, then each property pair goes
    /// through SetProperty. Unknown keys are silently skipped, and a malformed number throws from
    /// int.Parse or double.Parse.
    /// </summary>
    public void SetProperties(YPStationComponent component)
    {
      Type = component.Type;
      Index = component.Index;
      foreach (KeyValuePair<string, string> item in component.Properties)
      {
        SetProperty(item.Key, item.Value);
      }
    }

    #endregion

    /// <summary>
    /// Routing: apply here if the name matches, else pass to the parent. At the top of the chain,
    /// broadcast a SetPropertyMessage for other listeners.
    /// </summary>
    public void OnSetProperty(string component, string element, string value)
    {
      if (component.Equals(Name))
        SetProperty(element, value);
      else
      {
        if (ParentComponent != null)
          ParentComponent.OnSetProperty(component, element, value);
        else
          Messenger.Default.Send(new SetPropertyMessage(component, element, value));
      }
    }

    /// <summary>
    /// Same routing as OnSetProperty, but at the top of the chain it returns false instead of
    /// messaging.
    /// </summary>
    public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
    {
      if (componentName.Equals(Name))
      {
        SetProperty(propertyName, value);
        return true;
      }
      if (ParentComponent != null)
        return ParentComponent.SetPropertyValue(componentName, propertyName, value);

      return false;
    }
    //Set properties
    public bool SetProperty(string name, string value)
    {
      bool Found = true;
      // Keys are matched case-insensitively. Integer and font-size values parse with the current
      // culture, while the calibration keys use the invariant culture. Boolean values go through
      // the string Parse extension.
      switch (name.ToLower())
      {
        case "height":
          Height = int.Parse(value);
          break;
        case "width":
          Width = int.Parse(value);
          break;
        case "top":
          Top = int.Parse(value);
          break;
        case "left":
          Left = int.Parse(value);
          break;
        case "index":
          Index = int.Parse(value);
          break;
        case "name":
          Name = value;
          break;
        case "caption":
          // Goes through Caption, so it only fills an empty Text.
          Caption = value;
          break;
        case "color":
          // "color" and "backgroundcolor" both set BackgroundColor.
          BackgroundColor = value;
          break;
        case "componentcolor":
          ComponentColor = value;
          break;
        case "backgroundcolor":
          BackgroundColor = value;
          break;
        case "type": Type = value; break;
        case "text": Text = value; break;
        case "font.name": Font = value; break;
        case "font.size": FontSize = double.Parse(value); break;
        case "font.bold": FontWeight = value.Parse(); break;
        case "font.color": FontColor = value; break;
        case "visible": IsVisible = value.Parse(); break;
        case "transparent": IsTransparent = value.Parse(); break;
        case "alignment":
        case "textalignment": TextAlignment = int.Parse(value); break;
        case "groupname": GroupName = value; break;
        case "orientation": Orientation = int.Parse(value); break;
        case "addressenabled": IsAddressEnabled = value.Parse(); break;
        case "min": Min = int.Parse(value); break;
        case "max": Max = int.Parse(value); break;
        case "inverse": IsInverse = value.Parse(); break;
        case "swapmsblsb": SwapMsbLsb = value.Parse(); break;
        case "bitnr": BitNr = int.Parse(value); break;
        case "measuredvalue1": MeasuredValue1 = double.Parse(value, CultureInfo.InvariantCulture); break;
        case "measuredvalue2": MeasuredValue2 = double.Parse(value, CultureInfo.InvariantCulture); break;
        case "engineeringvalue1": EngineeringValue1 = double.Parse(value, CultureInfo.InvariantCulture); break;
        case "engineeringvalue2": EngineeringValue2 = double.Parse(value, CultureInfo.InvariantCulture); break;
        case "mask": Masker = value; break;
        case "format": Format = int.Parse(value); break;
        case "ongetvalue": OnGetValue = value; break;
        case "onsetvalue": OnSetValue = value; break;
        case "ontimervalue": OnTimerValue = value; break;
        case "timerdisabled": TimerDisabled = value.Parse(); break;
        // Goes straight to UpdateOnValue. It picks a reference or toggles the animation without
        // changing Value, running scripts or updating text.
        case "value":
          UpdateOnValue(int.Parse(value));
          break;
        case "interval":
          Interval = int.Parse(value);
          break;
        default:
          Found = false;
          break;
      }

      return Found;
    }

    /// <summary>
    /// Answers for this component or asks the parent. Returns null when no component in the chain
    /// has that name.
    /// </summary>
    public virtual object GetPropertyValue(string component, string property)
    {
      if (Name.Equals(component))
        return GetPropertyValue(property);
      else
        return ParentComponent?.GetPropertyValue(component, property);
    }

    /// <summary>
    /// Returns null for any key not listed here, including componentcolor, backgroundcolor and
    /// orientation, which SetProperty accepts. "font.height" is read as FontSize.
    /// </summary>
    public object GetPropertyValue(string propertyName)
    {
      switch (propertyName.ToLower())
      {
        case "ongetvalue": return OnGetValue;
        case "onsetvalue": return OnSetValue;
        case "ontimervalue": return OnTimerValue;
        case "timerdisabled": return TimerDisabled; 
        case "min": return Min;
        case "max": return Max;
        case "bitnr": return BitNr;
        case "inverse": return IsInverse;
        case "swapmsblsb": return SwapMsbLsb;
        case "value": return Value;
        case "measuredvalue1": return MeasuredValue1;
        case "measuredvalue2": return MeasuredValue2;
        case "engineeringvalue1": return EngineeringValue1;
        case "engineeringvalue2": return EngineeringValue2;
        case "mask": return Masker;
        case "format": return Format;
        case "height":
          return Height;
        case "width":
          return Width;
        case "top":
          return Top;
        case "left":
          return Left;
        case "index":
          return Index;
        case "name":
          return Name;
        case "caption":
          return Caption;
        case "color":
          return BackgroundColor;
        case "type": return Type;
        case "text": return Text;
        case "font.name": return Font;
        case "font.height": return FontSize;
        case "font.size": return FontSize;
        case "font.bold": return FontWeight;
        case "font.color": return FontColor;
        case "visible": return IsVisible;
        case "transparent": return IsTransparent;
        case "alignment":
        case "textalignment": return TextAlignment;
        case "groupname": return GroupName;
        case "addressenabled": return IsAddressEnabled;
        case "interval": return Interval;
      }
      return null;
    }

    /// <summary>
    /// Empty hook. Child YPLevel components call it when their visibility changes.
    /// </summary>
    public virtual void ParentPropertyChanged(string componentName, string propertyName)
    {
     
    }

    /// <summary>
    /// This component has no other values of its own, so it always defers to the parent, and
    /// returns null at the root.
    /// </summary>
    public virtual object GetOtherValue(string componentName, string propertyName)
    {
      if (ParentComponent != null)
        return ParentComponent.GetOtherValue(componentName, propertyName);
      return null;
    }

    /// <summary>
    /// Only YPScript components report more than one value.
    /// </summary>
    public int GetValueCnt()
    {
      if (!Type.Equals("YPScript"))
        return 1;

      return ValueCnt;
    }

    /// <summary>
    /// The index starts at 1. For a YPScript with ValueCnt 3, GetValue(2) returns Values[1]. Zero
    /// or an index past the count falls back to Value.
    /// </summary>
    public double GetValue(int nr)
    {
      if (nr > 0 && GetValueCnt() >= nr)
        return Values[nr - 1]; ;

      return Value;
    }

    public void ShowForm(string formName)
    {
      Messenger.Default.Send<ShowFormMessage>(new ShowFormMessage(formName));
    }

    public void CloseForm(string formName = null)
    {
      Messenger.Default.Send<CloseFormMessage>(new CloseFormMessage(formName, false));
    }

    public void RunValueScript()
    {
      RunScript(OnGetValue);
    }

    /// <summary>
    /// Skipped when the component is disabled or the script is blank. A thrown exception is caught
    /// and sent as a ServiceScriptExceptionEvent with this and the parent's names, so script errors
    /// do not reach the caller.
    /// </summary>
    protected void RunScript(string script)
    {
      if(IsEnabled && !string.IsNullOrWhiteSpace(script) )
        try
        {
            luaInterpreter.Execute(script, this);
        }
        catch (Exception ex)
        {
            Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));
        }
    }

    public void RequestRefresh()
    {
      Messenger.Default.Send(new RequestRefreshMessage());
    }
    //Set new value
    public void SetValue(int newValue)
    {
      // Creates an address value on first use. It then passes the same instance with update set to
      // true, so the script and display refresh even if the change check finds it equal.
      if (HasValue == false)
      {
        YPValue = new YPAddressValue();
      }
      YPValue.SetValue(newValue);

      SetValue(YPValue, true);
    }

    /// <summary>
    /// Requires SetComponent to have set ComponentData. It zeroes an existing value, reapplies the
    /// stored properties and base address, then marks the value unknown and forces the next
    /// SetValue to count as a change.
    /// </summary>
    public virtual void SetDefault()
    {
      if (HasValue)
        SetValue(0);

      SetProperties(ComponentData);
      Address = ComponentData.BaseAddress;
      ValueKnown = false;
      DefaultSet = true;
    }

    public void SetValue(YPAddressValue item, bool update = false)
    {
      // The change is judged against the old value before it is replaced. Without a previous value
      // it always counts as changed.
      bool changed = HasValue ? !item.Equals(YPValue) : true;
      if (DefaultSet)
      {
        DefaultSet = false;
        changed = true;
      }
      // Detaching from the old value first keeps its later OnValueChanged events from updating
      // this component.
      if(YPValue != null)
        YPValue.OnValueChanged -= YPValue_OnValueChanged;

      YPValue = item;

      if (YPValue != null)
        YPValue.OnValueChanged += new YPAddressValue.ValueChanged(YPValue_OnValueChanged);

      // Scaling runs before the queued callers are released, so they read the new value.
      UpdateValue();

      // Only the first value after construction or a reset releases the waiting components.
      if(ValueKnown==false)
      {
        ValueKnown=true;
        foreach(IScriptComponent scriptItem in CallWhenValueKnown)
        {
          scriptItem.RunValueScript();
        }
      }

      if (changed || update)
      {
        // For YPScript, every raw value is copied so that GetValue(nr) can read them.
        switch (Type)
        {
          case "YPScript":
            ValueCnt = item.Values.Count;
            for (int x = 0; x < item.Values.Count; x++)
              _Values[x] = item.Values[x];
            break;
        }

        RunValueScript();
        UpdateDisplayValue();
      }

      // The cast truncates toward zero, for example 3.9 becomes 3, before the value picks a
      // reference or tests bit 0.
      UpdateOnValue((int)Value);
    }

    /// <summary>
    /// Decodes the raw reading with Format and SwapMsbLsb, then scales it. Runs from SetValue and
    /// on every OnValueChanged of the attached value.
    /// </summary>
    private void UpdateValue()
    {
      Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));

      if (UpdateOnSetValue)
        UpdateDisplayValue();
    }

    private void YPValue_OnValueChanged()
    {
      UpdateValue();
    }

    /// <summary>
    /// ComponentData must be set first because SetProperties and SetFirst read it. The properties
    /// are applied before SetFirst chooses the starting reference.
    /// </summary>
    public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
    {
      ComponentData = component;
      ScreenData = screen;
      Address = ComponentData.BaseAddress;


      SetProperties(ComponentData);
      SetFirst();
    }

    #region ComponentManagement
    /// <summary>
    /// Matches by name up the parent chain. An unknown name is ignored silently.
    /// </summary>
    public void SetComponentValue(string componentName, int value)
    {
      if (Name.Equals(componentName))
        SetValue(value);
      else
      {
        if (ParentComponent != null)
          ParentComponent.SetComponentValue(componentName, value);
      }
    }

    /// <summary>
    /// A caller reading this value before it is known is queued once (never itself) to be re-run
    /// later. Self reads get the cached Value. Others get the result of GetValue, which runs
    /// OnSetValue, converts back to raw units and is then decoded with Format and SwapMsbLsb. An
    /// unmatched name returns 0.
    /// </summary>
    public double GetComponentValue(string targetName, IScriptComponent caller)
    {
      if (Name.Equals(targetName))
      {
        if (ValueKnown==false && CallWhenValueKnown.Contains(caller)==false && caller.Equals(this)==false)
          CallWhenValueKnown.Enqueue(caller);

        if (caller.Equals(this))
          return Value;
        else
          return GetValue().GetValue(Format, SwapMsbLsb);
      }
      if (ParentComponent != null)
        return ParentComponent.GetComponentValue(targetName, caller);

      return 0;
    }

    /// <summary>
    /// YPAnimate uses bit 0 as on/off. Value 3 starts the timer, and value 2 stops it and returns
    /// to the first reference. Nothing happens unless the bit differs from Enabled. Other types
    /// choose a reference from the value.
    /// </summary>
    private void UpdateOnValue(int newValue)
    {
      switch (Type)
      {
        case "YPAnimate":
          if (Enabled != ((newValue & 1) != 0))
          {
            Enabled = (newValue & 1) != 0;
              if (Enabled)
              {
                  if (AnimateTimer == null)
                  {
                      AnimateTimer = new Timer();
                      // A non-positive Interval leaves the timer's default period.
                      if (Interval > 0) AnimateTimer.Interval = Interval;
                      AnimateTimer.Elapsed += AnimateTimer_Tick;
                  }
                  AnimateTimer.Start();
              }
              else
              {
                  if (AnimateTimer != null)
                      AnimateTimer.Stop();
                  SetFirst();
              }
          }
          break;
        default:
          if (CanChangeReference)
            SetNew(newValue);
          break;
      }
    }

    /// <summary>
    /// Each tick advances to the next reference.
    /// </summary>
    void AnimateTimer_Tick(object sender, EventArgs e)
    {
          SetNext();
    }

    /// <summary>
    /// Prefers the reference marked default, otherwise the first one. Does nothing when there are
    /// no references.
    /// </summary>
    public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var reference = (from z in ComponentData.References where z.IsDefault == true select z).FirstOrDefault();

                if (reference == null)
                    reference = ComponentData.References.FirstOrDefault();

                if (reference != null)
                    SetCurrent(reference);
            }
    }

    /// <summary>
    /// Keeps the current reference when it is a non-default one whose IsSet check passes for the
    /// value. Otherwise it picks the first non-default reference in list order whose IsSet passes.
    /// If none does, it falls back to SetFirst.
    /// </summary>
    public void SetNew(int value)
    {
      if (CurrentReference == null || CurrentReference.IsDefault || CurrentReference.IsSet((byte)value) == false)
      {
        bool Found = false;

        foreach (YPReference item in ComponentData.References.Where(anitem => anitem.IsDefault == false))
        {
          if (item.IsSet(value))
          {
            Found = true;
            SetCurrent(item);
            break;
          }
        }

        if (!Found)
          SetFirst();
      }
    }

    /// <summary>
    /// Wraps to index 1, not 0, so the first reference is skipped in the cycle. With three
    /// references it goes 0, 1, 2, 1, 2. A current reference not in the list gives IndexOf -1 and
    /// starts at 0.
    /// </summary>
    public void SetNext()
    {
      int index = ComponentData.References.IndexOf(CurrentReference);
      index++;
      if (index >= ComponentData.References.Count)
        index = 1;

      SetCurrent(ComponentData.References[index]);
    }


    /// <summary>
    /// Gets the shared image view model registered under the image ID. If it is not loaded yet, the
    /// view model loads it from the screen's matching image entry, and CurrentImage is assigned
    /// after that await.
    /// </summary>
    public async void SetCurrentImage(YPImageReference reference)
    {
      YPImageViewModel NewImageData = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
      
        
      if (NewImageData.Loaded == false)
      {
        YPImageValue ImageRef = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));

        if (ImageRef != null)
          await NewImageData.SetImage( ImageRef);
      }

      CurrentImage = NewImageData;
      
        
    }
    #endregion

    /// <summary>
    /// The listed input-style types keep their own text. All others show Value formatted by the
    /// mask.
    /// </summary>
    public void UpdateDisplayValue()
    {
      switch (Type)
      {
        case "YPRadioButton":
        case "YPCheckBox":
        case "YPTextLabel":
        case "YPComboBox":
        case "YPButton":
          break;
        default:
          Text = GetDisplayValue(Value);
          break;
      }
    }


    /// <summary>
    /// Runs OnSetValue first so the script can change Value. It then converts back to raw units,
    /// clamped to Min and Max, writes that into the current address value and returns that same
    /// instance.
    /// </summary>
    public YPAddressValue GetValue()
    {
      RunScript(OnSetValue);

      double uncalculated = GetUncalculatedValue(Value);
      var result = YPValue;
      result.SetValue((int)uncalculated);
      return result;
    }
    /// <summary>
    /// Same name routing as GetPropertyValue, returning null when nothing matches.
    /// </summary>
    public virtual object GetComponentPropertyValue(string componentName, string propertyName)
    {
      if (componentName.Equals(Name))
        return GetPropertyValue(propertyName);
      else
      {
        if (ParentComponent != null)
          return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
      }
      return null;
    }

    #region Value manipulation
    /// <summary>
    /// Counts '#' or '*' before and after the separator. "###.##" gives 3, 2 and '.'. Any other
    /// character becomes the separator, and the last one wins. A blank mask gives 0, 0 and '.'.
    /// </summary>
    private void GetCounts(out int preCount, out int secCount, out char seperator)
    {
      bool isPost = false;
      seperator = '.';

      preCount = 0;
      secCount = 0;

      if (string.IsNullOrWhiteSpace(Masker))
        return;

      for (int x = 0; x < Masker.Length; x++)
      {
        char c = Masker[x];
        if (c == '#' || c == '*')
        {
          if (isPost) secCount++; else preCount++;
        }
        else
        {
          seperator = c;
          isPost = true;
        }
      }
    }


    /// <summary>
    /// Treats value as a count of the smallest unit. With mask "##.#" and 1234: the factor is 10,
    /// Pre is 123 and Post is floor(1234 - 1230) = 4, giving "123.4". For -1234 the sign is handled
    /// separately, giving "-123.4". With no separator in the mask, "###" pads 5 to "005".
    /// </summary>
    private string GetDisplayValue(double value)
    {
      if (string.IsNullOrWhiteSpace(Masker))
        return string.Format("{0}", value);

      int preCount, secCount;
      char seperator;

      GetCounts(out preCount, out secCount, out seperator);

      if (secCount > 0)
      {
        double factor = Math.Pow(10, secCount);
        double ScaledValue = value / factor;

        bool isNegative = (ScaledValue < 0);
        if (ScaledValue < 0)
          ScaledValue *= -1;

        double Pre = Math.Floor(ScaledValue);
        double Post = Math.Floor(Math.Abs(value) - (Pre * factor));

        return string.Format((isNegative ? "-" : "") + "{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", Pre, seperator, Post);
      }
      else
        return string.Format("{0" + GetZeros(preCount) + "}", value);
    }

    /// <summary>
    /// Builds a format suffix, for example a count of 3 gives ":000". Zero gives no suffix.
    /// </summary>
    private string GetZeros(int count)
    {
      if (count == 0)
        return string.Empty;

      string result = ":";
      for (int x = 0; x < count; x++)
        result += "0";
      return result;

    }

    /// <summary>
    /// Keeps only digits and minus signs, so "1,2a3" becomes "123".
    /// </summary>
    public string StripString(string value)
    {
      return new string(value.Where(c => Char.IsDigit(c) || c == '-').ToArray());
    }

    /// <summary>
    /// Reverses GetDisplayValue. The text is split on the mask separator, the first two parts are
    /// stripped, joined with the current culture's decimal separator, parsed and multiplied by
    /// 10^secCount. "123.4" with mask "##.#" gives 1234. Blank input returns false and 0.
    /// </summary>
    public bool TryGetOriginalValue(string value, out double newValue)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        newValue = 0;
        return false;
      }
      int preCount, secCount;
      char seperator;

      GetCounts(out preCount, out secCount, out seperator);

      string[] strs = value.Split(seperator);

      bool Result = double.TryParse(strs.Length>1?string.Format("{0}{1}{2}",StripString(strs[0]),CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(strs[1])):StripString(value), out newValue);

      if (Result && secCount > 0)
      {
        double factor = Math.Pow(10, secCount);
        newValue = newValue * factor; ;
      }

      return Result;
    }

    /// <summary>
    /// Linear map from measured to engineering units. For measured 0..4000 and engineering 0..100,
    /// raw 2000 gives 50. If both measured points are equal, as they are by default, the value
    /// passes unchanged.
    /// </summary>
    private double GetCalculatedValue(double value)
    {
      double result = value;
      if ((MeasuredValue2 - MeasuredValue1) != 0)
        result = EngineeringValue1 + (result - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
 

      return result;
    }

    /// <summary>
    /// Inverse of GetCalculatedValue, clamping to Min and Max first and only when the engineering
    /// range is non-zero. With Min and Max left at 0, every input is clamped to 0.
    /// </summary>
    private double GetUncalculatedValue(double Input)
    {
      double result = Input;
      if ((EngineeringValue2 - EngineeringValue1) != 0)
      {
        if (result > Max) result = Max;
        if (result < Min) result = Min;

        result = MeasuredValue1 + (result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
      }
      return result;
    }

    #endregion

    /// <summary>
    /// A new or different address marks the value unknown, so waiting components re-run. It returns
    /// true when an address is created or actually changed. Names that do not match go up the
    /// parent chain, and the result is false when there is no parent.
    /// </summary>
    public bool SetComponentAddress(string component, string newAddress)
    {
      if (Name.Equals(component) && (HasAddress == false || Address.Equals(newAddress)==false))
        ValueKnown = false;

      if (Name.Equals(component))
      {
        if (HasAddress == false)
        {
          Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
          return true;
        }
        else
        {
          bool result = !Address.Equals(newAddress);
          Address.SetAddress(newAddress);
          return result;
        }
      }
      else
        return (ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress));
    }



    /// <summary>
    /// Stops timer callbacks and detaches from the current value's change event.
    /// </summary>
    public virtual void Dispose()
    {
      AnimateTimer?.Dispose();
      YPValue.OnValueChanged -= YPValue_OnValueChanged;
    }
  }
}
