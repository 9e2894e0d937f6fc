/*
 * Acts as a view model for one station-screen component (level bar, set-point indicator,
 * animation, script value and similar types) whose behaviour is chosen by the Type string.
 * SetComponent binds it to its YPStationComponent data and applies every configured property
 * through SetProperty. Incoming raw values arrive through SetValue: they are scaled linearly into
 * engineering units, handed to the Lua OnGetValue script, formatted with the mask into Text, and
 * used to pick the shown reference (color, image or text) or to start and stop the animation
 * timer. Name-based lookups (SetComponentValue, GetComponentValue, SetPropertyValue,
 * SetComponentAddress and others) are answered locally when the name matches and otherwise
 * forwarded up the ParentComponent chain. Level components broadcast size and range changes
 * through the MvvmLight Messenger, using their Name as the token, and set-point indicators
 * registered under that same token follow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SelreRex.Messaging;
using CommonServiceLocator;
using System.Timers;
using DataModel.ViewModel;
using System.ComponentModel;
using SelreRex.YPScript;
using TorvoLia.ViewModel.Component;
using DataLibrary.Common;
using System.Globalization;
using DataModel.Data;
using SelreRex.ViewModel;
using SelreRex.Extensions;
namespace TorvoLia.ViewModel.Component
{
	public class YPLevelViewModel : BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent
	{
		/// <summary>
		/// updateOnSet decides whether each recomputed value is also written into Text right away
		/// (see UpdateValue). Everything else starts at neutral defaults, and in the designer a
		/// sample value, color and size are filled in so the view renders.
		/// </summary>
		public YPLevelViewModel(bool updateOnSet = true)
		{
			Enabled = false;
			Min = 0;
			Max = 0;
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
      // Holds components that asked for this value before it was known; their value scripts are
      // run again once the first value arrives in SetValue.
      CallWhenValueKnown = new Queue<IScriptComponent> ();
			if (IsInDesignMode) {
        Value = 500;
        SetCurrent (new YPColorReference { Color = "#FFFF00" });
				CurrentImage = new YPImageViewModel ();
				Max = 1000;
				Min = 0;
				LevelParentHeight = 500;
				LevelParentWidth = 200; 
				
			}
		}

    int _LevelParentHeight;
    /// <summary>
    /// Fraction of the Min..Max range covered by Value, clamped to 0..1. For example, Value 250
    /// with Min 0 and Max 1000 gives 250 / 1000 = 0.25, and Value 1200 gives 1.2, which is clamped
    /// to 1.
    /// </summary>
    public double ValuePercent {
      get {
				double retval = ((Value - Min ) / ((double)Max - (double)Min));
				if (retval > 1) {
					retval = 1;
				}
				if (retval < 0) {
					retval = 0;
				}
				return retval;
			}

    }

    /// <summary>
    /// Bar height in this component's own Height units. It is derived, so Min, Max and SetValue
    /// raise its change notification by name.
    /// </summary>
    public double LevelHeight
    {
      get {
				return this.Height * ValuePercent;
			}
    }

    /// <summary>
    /// Height of the level that a set-point indicator follows, received through
    /// OnLevelComponentPropertyMessage rather than set from this component's own "height" property.
    /// </summary>
    public int LevelParentHeight
    {
			get{ return _LevelParentHeight; }
			set
			{

				Set<int>(ref _LevelParentHeight, value);
			}
		}

		int _LevelParentWidth;
		public int LevelParentWidth
		{
			get{ return _LevelParentWidth; }
			set
			{

				Set<int>(ref _LevelParentWidth, value);
			}
		}

		/// <summary>
		/// Same fraction as LevelHeight but applied to the followed level's height, so an indicator
		/// sits at the matching spot on that bar.
		/// </summary>
		public double LevelIndicatorHeight
		{
			get{ return LevelParentHeight * ValuePercent;}
		}

		/// <summary>
		/// Value-driven reference switching in UpdateOnValue happens only when there is more than
		/// one reference to choose between. ComponentData must already be set by SetComponent.
		/// </summary>
		public bool CanChangeReference {
      get { return ComponentData.References.Count > 1; }
    }

    protected YPReference _CurrentReference;
    public virtual YPReference CurrentReference {
      get {
        return _CurrentReference;
      }
      set {
        Set<YPReference>(ref _CurrentReference, value);
      }
    }

    /// <summary>
    /// Uses the named Set overload because this is a method, not the CurrentReference setter, so
    /// the caller-name default would give the wrong property name. The follow-up work runs only
    /// when the reference actually changed.
    /// </summary>
    private void SetCurrent(YPReference current)
    {
			if (Set<YPReference>("CurrentReference", ref _CurrentReference, current))
			{
				if (current == null)
				{
					// Reset values
					if (Type == "YPTextLabel" ||
						Type == "YPComboBox")
						Text = "";
				}
				else if (current is YPImageReference)
				{
					SetCurrentImage(current as YPImageReference);
				}
				else if (current is YPColorReference)
				{
					// CurrentColor is computed from CurrentReference, so it has no setter of its
					// own to raise this.
					RaisePropertyChanged("CurrentColor");
				}
				else if (current is YPTextReference)
				{
					Text = (current as YPTextReference).Text;
				}
			}
		}

		public string CurrentColor
		{
			get
			{
				// Returns null for image or text references, and when no reference is set.
				if (CurrentReference != null && (CurrentReference is YPColorReference))
				{
					return (CurrentReference as YPColorReference).Color;
				}
				return null;
			}

		}

		private YPImageViewModel _CurrentImage;
		public YPImageViewModel CurrentImage
		{
			get {
				return _CurrentImage;
			}
			set {
				Set<YPImageViewModel>(ref _CurrentImage, value);
			}
		}

		public bool Enabled { get; set; }
    public int Interval{get;set;}

    string _Font;
    bool _FontWeight;
    double _FontSize;
    int _TextAlignment;
    string _FontColor;

    public string Font { 
      get { 
        return _Font;
      } 
      set { 
        Set<string>(ref _Font, value);
      }
    }
    public bool FontWeight { 
      get { 
        return _FontWeight;
      } 
      set { 
        Set<bool>(ref _FontWeight, value);
      }
    }
    public double FontSize { 
			get { 
				return _FontSize;
			} 
			set { 
				Set<double>(ref _FontSize, value);
			}
		}
		public int TextAlignment { 
			get { 
				return _TextAlignment;
			} 
			set { 
				Set<int>(ref _TextAlignment, value);
			}
		}
		public string FontColor { 
      get { 
        return _FontColor;
      } 
      set { 
        Set<string>(ref _FontColor, value);
      }
    }

    public Guid ChildAddress { get; set; }
    /// <summary>
    /// Yields an empty Guid until SetComponent has supplied ComponentData.
    /// </summary>
    public Guid ComponentID { get { return ComponentData != null ? ComponentData.ID : new Guid (); } }

    public double[] LocalVars { get { return _LocalVar; } }

    public double[] Values {
      get {
        return _Values;
      }
    }

    /// <summary>
    /// Script-facing alias for the last slot (index 5) of the six-element LocalVars array.
    /// </summary>
    public double LocalVar {
			get {
				return LocalVars [5];
			}
			set {
				LocalVars [5] = value;
			}
    }

    public int ValueCnt {
      get { return _ValueCnt; }
      set { _ValueCnt = value; }
    }

    public int DefaultValue { get; set; }

    private YPAddressValue _YPValue;
    /// <summary>
    /// When no value object has been assigned yet, the getter returns a new one built from
    /// DefaultValue on every read. That object is not stored, so changes made to it are lost.
    /// </summary>
    protected YPAddressValue YPValue {
			get {
				return _YPValue ?? new YPAddressValue (DefaultValue);
      }
      set {
        _YPValue = value;
      }
    }

    double[] _Values = new double[10];
    private double[] _LocalVar = new double[6];
    private int _ValueCnt = 1;

    /// <summary>
    /// With no assigned value object, the getter refreshes slot 0 from the default value object
    /// first. Otherwise it returns whatever UpdateValue or SetValue last wrote into slot 0.
    /// </summary>
    public virtual double Value {
			get {
				if (!HasValue) {
					_Values [0] = YPValue.Values [0];
				}
				return _Values [0];
			}

      set {
        // Stores through the array element directly, so Value and Values[0] always share the same
        // storage.
        Set<double>(ref _Values[0], value);
      }
    }

    public bool HasValue { get { return _YPValue != null; } }

    public bool HasAddress { get { return Address != null; } }


    public YPAddress Address { get; set; }

    bool _IsTransparent;
    /// <summary>
    /// BackgroundColor depends on this flag, so its change notification is raised as well.
    /// </summary>
    public bool IsTransparent {
      get {
        return _IsTransparent;
      } 
      set {
        if (Set<bool>(ref _IsTransparent, value)) {
          RaisePropertyChanged ("BackgroundColor");
        }
      }
    }

		string _BackgroundColor;
		public string BackgroundColor
		{
			get {
				// While transparent, the getter returns a fully transparent ARGB color string and
				// ignores the stored color, which is kept for when transparency is switched off.
				return IsTransparent ? "#00000000" : _BackgroundColor;
			}

			set
			{
        Set<string>(ref _BackgroundColor, value);
			}
		}

    string _ComponentColor;
		public string ComponentColor
		{
			get
			{
				return _ComponentColor;
			}

			set
			{
        Set<string>(ref _ComponentColor, value);
			}
		}
    string _Text;
    public virtual string Text {
      get {
        return _Text;
      }
      set {
        Set<string>(ref _Text, value);
      }
    }
    /// <summary>
    /// Caption is applied only when Text is blank, so an explicit "text" property or reference text
    /// takes precedence over it.
    /// </summary>
    public string Caption { 
			get {
				return Text;
			}
			set {
				// didn't set the label, so only set if empty
				if (string.IsNullOrWhiteSpace(Text)) {
					Text = value;
				}
			}
		}
		public IYPBaseViewModel ParentComponent { get; set; }
    public int Orientation { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public string GroupName { get; set; }
    bool _IsEnabled;
    public virtual bool IsEnabled {
      get {
        return _IsEnabled;
      } 
      set {
        Set<bool>(ref _IsEnabled, value);
      }
    }

    int _Height;
    public int Height {
      get {
        return _Height;
      } 
      set {
        Set<int>(ref _Height, value);
      }
    }

    int _Width;
    public int Width {
      get {
        return _Width;
      } 
      set {
        Set<int>(ref _Width, value);
      }
    }

    int _Top;
    public int Top {
      get {
        return _Top;
      } 
      set {
        Set<int>(ref _Top, value);
      }
    }

    int _Left;
    public int Left {
      get {
        return _Left;
      } 
      set {
        Set<int>(ref _Left, value);
      }
    }

    int _Index;
    public int Index {
      get {
        return _Index;
      }
      set {
        Set<int>(ref _Index, value);
      }
    }

    bool _IsAddressEnabled = true;
    public bool IsAddressEnabled {
      get { return _IsAddressEnabled; }
      set
      {
        Set<bool>(ref _IsAddressEnabled, value);
      }
    }

    bool _IsVisible = true;
    /// <summary>
    /// A component with a GroupName is hidden whenever the component named by GroupName reports
    /// "visible" as false. That lookup goes through GetPropertyValue and the parent chain. If the
    /// group cannot be found, only the component's own flag counts.
    /// </summary>
    public bool IsVisible {
      get {
        if (string.IsNullOrWhiteSpace(GroupName)) {
          return _IsVisible;
        }
        object result = GetPropertyValue(GroupName, "visible");
        if (result == null) {
          return _IsVisible;
        }
        if (!(bool)result) {
          return false;
        }
        return _IsVisible;
      } 
      set {
        // Only "YPLevel" components tell their parent that their visibility changed, and only when
        // the value actually changed.
        if (Set<bool>(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel")) {
          ParentComponent.ParentPropertyChanged(Name, "IsVisible");
        }
      }
    }

    int _Min;
    public virtual int Min {
      get {
        return _Min;
      } 
      set {
        // A change to the range alters the derived bar heights, so their notifications follow. The
        // indicator height is raised only for set-point indicators.
        if (Set<int>(ref _Min, value)) {
          RaisePropertyChanged("LevelHeight");
          if (Type == "YPLevelSetPointIndicator") {
            RaisePropertyChanged("LevelIndicatorHeight");
          }
        }
      }
    }

    int _Max;
    public virtual int Max {
      get {
        return _Max;
      } 
      set {
        if (Set<int>(ref _Max, value)) {
          RaisePropertyChanged("LevelHeight");
          if (Type == "YPLevelSetPointIndicator") {
            RaisePropertyChanged("LevelIndicatorHeight");
          }
        }
      }
    }

    // Scripts
    public string OnGetValue { get; set; }
    public string OnSetValue { get; set; }
    public string OnTimerValue { get; set; }

    public bool TimerDisabled {
      get;
      set;
    }

    /// <summary>
    /// Each component has its own interpreter. RunScript passes the component itself to Execute so
    /// that scripts can call back into its public methods.
    /// </summary>
    SelreRex.YPScript.LuaInterpreter luaInterpreter = new SelreRex.YPScript.LuaInterpreter ();

    // Array of value handling
    private bool DefaultSet {
      get;
      set;
    }

    private int Format {
      get;
      set;
    }

    protected bool IsInverse {
      get;
      set;
    }

    protected virtual int BitNr {
      get;
      set;
    }

    private double MeasuredValue1 {
      get;
      set;
    }

    private double MeasuredValue2 {
      get;
      set;
    }

    private double EngineeringValue1 {
      get;
      set;
    }

    private double EngineeringValue2 {
      get;
      set;
    }

    private bool SwapMsbLsb {
      get;
      set;
    }

    private string Masker {
      get;
      set;
    }

    /// <summary>
    /// Type is assigned before the property loop because SetProperty reads it indirectly (the
    /// IsVisible setter checks it). A "type" entry in the properties may then override it.
    /// Registration comes after the loop so that GroupName is already known.
    /// </summary>
    public void SetProperties(YPStationComponent component)
    {
			Type = component.Type;

			Index = component.Index;
			foreach (var item in component.Properties)
			{
				SetProperty(item.Key, item.Value);
			}
			switch (Type)
      {
        case "YPLevelSetPointIndicator":
          // The token is this indicator's GroupName, while levels send their messages with their
          // own Name as the token. An indicator therefore hears only the level whose Name matches
          // its GroupName.
          Messenger.Default.Register<LevelComponentPropertyMessage>(this, GroupName, OnLevelComponentPropertyMessage);
          break;
			}
		}

		private void OnLevelComponentPropertyMessage(LevelComponentPropertyMessage obj)
		{
			// The followed level's height and width are stored as LevelParent values. Its min, max
			// and top are copied into this indicator's own properties so that it shares the
			// level's range and vertical position.
			switch(obj.Name.ToLower())
      {

        case "height":
          LevelParentHeight = int.Parse(obj.Value);
          break;
        case "width":
          LevelParentWidth = int.Parse(obj.Value);
          break;
        case "min":
        case "max":
        case "top":
          SetProperty(obj.Name, obj.Value);
          break;
      }
		}

    /// <summary>
    /// Sets the property here when the name matches. Otherwise the request climbs to the parent,
    /// and once no parent is left it is broadcast as a SetPropertyMessage for listeners outside
    /// this tree.
    /// </summary>
    public void OnSetProperty(string component, string element, string value)
    {
			if (component.Equals(Name))
			{
				// Find internally
				SetProperty(element, value);
			}
			else {
				// Escalate to Parent
				if (ParentComponent != null)
				{
					ParentComponent.OnSetProperty(component, element, value);
				}
				else
				{
					// Send outside
					Messenger.Default.Send(new SetPropertyMessage(component, element, value));
				}
			}
		}

		/// <summary>
		/// Unlike OnSetProperty, this returns false at the root instead of broadcasting when no
		/// component in the chain has the name.
		/// </summary>
		public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
		{
			if (componentName.Equals(Name))
			{
				SetProperty(propertyName, value);
				return true;
			}
			// Seek the component and set its property
			if (ParentComponent != null)
			{
				return ParentComponent.SetPropertyValue(componentName, propertyName, value);
			}
			return false;
		}

		/// <summary>
		/// Names are matched without regard to case. The result is false only for unknown names.
		/// Integer values go through int.Parse, so text that is not numeric throws instead of being
		/// ignored.
		/// </summary>
		public bool SetProperty(string name, string value)
    {
      bool used = true;
			switch (name.ToLower())
			{
        case "value":
          // Only DefaultValue is recorded here and the value is marked as known. Value itself
          // still comes from the value object until a real value is assigned.
          ValueKnown = true;
          DefaultValue = int.Parse(value);
					break;
				case "height":
					Height = int.Parse(value);
					// Size, position and range changes are broadcast under this component's Name
					// so that any set-point indicators grouped under that name follow them.
					Messenger.Default.Send(new LevelComponentPropertyMessage(name, value), Name);
					break;
				case "width":
					Width = int.Parse(value);
					Messenger.Default.Send(new LevelComponentPropertyMessage(name, value), Name);
					break;
				case "top":
					Top = int.Parse(value);
					Messenger.Default.Send(new LevelComponentPropertyMessage(name, value), Name);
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
					Caption = value;
					break;
				case "color":
          // Strings starting with '#' are kept as they are; any other string is resolved as a
          // color name through ColorTranslator and converted to an HTML color string.
          BackgroundColor = value.StartsWith("#") ? value : DataLibrary.Common.ColorTranslator.ToHtml(DataLibrary.Common.ColorTranslator.GetColor(value));
					break;
				case "componentcolor":
          ComponentColor = value.StartsWith("#") ? value : DataLibrary.Common.ColorTranslator.ToHtml(DataLibrary.Common.ColorTranslator.GetColor(value));
					break;
				case "backgroundcolor":
          BackgroundColor = value.StartsWith("#") ? value : DataLibrary.Common.ColorTranslator.ToHtml(DataLibrary.Common.ColorTranslator.GetColor(value));
					break;
				case "type":
					Type = value;
					break;
				case "text":
					Text = value;
					break;
				case "font.size":
					// This uses the current culture, while the measured and engineering values
					// below are parsed with the invariant culture.
					FontSize = double.Parse(value);
					break;
				case "font.color":
					FontColor = value;
					break;
				case "visible":
					IsVisible = value.Parse();
					break;
				case "transparent":
          IsTransparent = value.Parse();
					break;
				case "alignment":
				case "textalignment":
					TextAlignment = int.Parse(value);
					break;
				case "groupname":
					GroupName = value;
					break;
				case "orientation":
					Orientation = int.Parse(value);
					break;
				case "addressenabled":
					IsAddressEnabled = value.Parse();
					break;
				case "min":
					Min = int.Parse(value);
					Messenger.Default.Send(new LevelComponentPropertyMessage(name, value), Name);
					break;
				case "max":
					Max = int.Parse(value);
					Messenger.Default.Send(new LevelComponentPropertyMessage(name, value), Name);
					break;
				case "inverse":
					IsInverse = value.Parse();
					break;
				case "swapmsblsb":
					SwapMsbLsb = value.Parse();
					break;
				case "bitnr":
					BitNr = int.Parse(value);
					break;
				case "measuredvalue1":
					MeasuredValue1 = double.Parse(value, CultureInfo.InvariantCulture);
					break;
				case "measuredvalue2":
					MeasuredValue2 = double.Parse(value, CultureInfo.InvariantCulture);
					break;
				case "engineeringvalue1":
					EngineeringValue1 = double.Parse(value, CultureInfo.InvariantCulture);
					break;
				case "engineeringvalue2":
					EngineeringValue2 = double.Parse(value, CultureInfo.InvariantCulture);
					break;
				case "mask":
					Masker = value;
					break;
				case "format":
					Format = int.Parse(value);
					break;
        case "ongetvalue":
          OnGetValue = value;
          break;
        case "onsetvalue":
          OnSetValue = value;
          break;
        case "ontimervalue":
          OnTimerValue = value;
          break;
        case "timerdisabled":
          TimerDisabled = value.Parse();
          break;
        case "interval":
          Interval = int.Parse(value);
          break;
        case "font.name":
          Font = value;
          break;
        case "font.bold":
          FontWeight = value.Parse();
          break;
        default:
          used = false;
          break;
			}
      return used;
    }

    public virtual object GetPropertyValue(string component, string property)
    {
      if (Name.Equals(component)) {
        return GetPropertyValue(property);
      }
      return ParentComponent?.GetPropertyValue(component, property);
    }

    /// <summary>
    /// Reverse lookup used by scripts and by IsVisible. "font.height" is an alias for FontSize and
    /// "color" returns the transparency-aware BackgroundColor. Names handled only by SetProperty,
    /// such as "componentcolor", "backgroundcolor" and "font.size"'s sibling "font.name" aside,
    /// fall through to null, as do any unknown names.
    /// </summary>
    public object GetPropertyValue(string propertyName)
    {
      switch (propertyName.ToLower()) {
        case "ongetvalue":
          return OnGetValue;
        case "onsetvalue":
          return OnSetValue;
        case "ontimervalue":
          return OnTimerValue;
        case "timerdisabled":
          return TimerDisabled;
        case "min":
          return Min;
        case "max":
          return Max;
        case "bitnr":
          return BitNr;
        case "inverse":
          return IsInverse;
        case "swapmsblsb":
          return SwapMsbLsb;
        case "value":
          return Value;
        case "measuredvalue1":
          return MeasuredValue1;
        case "measuredvalue2":
          return MeasuredValue2;
        case "engineeringvalue1":
          return EngineeringValue1;
        case "engineeringvalue2":
          return EngineeringValue2;
        case "mask":
          return Masker;
        case "format":
          return Format;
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
        case "type":
          return Type;
        case "text":
          return Text;
        case "font.height":
          return FontSize;
        case "font.size":
          return FontSize;
        case "font.bold":
          return FontWeight;
        case "font.color":
          return FontColor;
        case "visible":
          return IsVisible;
        case "transparent":
          return IsTransparent;
        case "alignment":
        case "textalignment":
          return TextAlignment;
        case "groupname":
          return GroupName;
        case "addressenabled":
          return IsAddressEnabled;
        case "interval":
          return Interval;
        case "font.name":
          return Font;
      }
      return null;
    }

    /// <summary>
    /// Empty hook that a containing component can override to react when a child's property
    /// changes, as the IsVisible setter reports.
    /// </summary>
    public virtual void ParentPropertyChanged(string componentName, string propertyName)
    {
      
    }

    public virtual object GetOtherValue(string componentName, string propertyName)
    {
      if (ParentComponent != null) {
        return ParentComponent.GetOtherValue(componentName, propertyName);
      }
      return null;
    }

    /// <summary>
    /// Only "YPScript" components expose more than one value. Every other type reports exactly one.
    /// </summary>
    public int GetValueCnt()
    {
      if (!Type.Equals("YPScript")) {
        return 1;
      }
      return ValueCnt;
    }

    /// <summary>
    /// nr is 1-based. For a YPScript component with ValueCnt 3, GetValue(2) returns Values[1],
    /// while GetValue(0) or GetValue(4) fall back to Value.
    /// </summary>
    public double GetValue(int nr)
    {
      if (nr > 0 && GetValueCnt() >= nr) {
        return Values[nr - 1];
      }
      return Value;
    }

    public void ShowForm(string formName)
    {
      Messenger.Default.Send(new ShowFormMessage(formName));
    }

    public void CloseForm(string formName = null)
    {
      Messenger.Default.Send(new CloseFormMessage(formName, false));
    }

    public void RunValueScript()
    {
      RunScript(OnGetValue);
		}

    /// <summary>
    /// Scripts are skipped while the component is disabled or the script text is blank. Any
    /// exception thrown while running is caught and published as a ServiceScriptExceptionEvent that
    /// names this component, its parent and the script.
    /// </summary>
    protected void RunScript(string script)
    { 
			// Run if script is set and enabled
			if (!IsEnabled || string.IsNullOrWhiteSpace(script)) {
				return;
			}
      try {
				luaInterpreter.Execute(script, this);
      } catch (Exception exception) {
				Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(exception, Name, ParentComponent?.Name, script));
      }
		}

    public void RequestRefresh()
    {
      Messenger.Default.Send(new RequestRefreshMessage());
    }

    private bool ValueKnown;

    private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

    /// <summary>
    /// Ensures a stored value object exists, writes the integer into it, and then re-enters
    /// SetValue with update set. Because the item is the stored object itself, changed comes out
    /// false, and update is what forces the script, display and height refresh.
    /// </summary>
    public void SetValue(int newValue)
    {
      if (!HasValue) {
        YPValue = new YPAddressValue();
      }
      YPValue.SetValue(newValue);
      SetValue (YPValue, true);
    }
    /// <summary>
    /// When a value object exists it is first reset to 0. All configured properties and the base
    /// address are then reapplied. The value is marked unknown again, so waiting components are
    /// notified on the next arrival, and DefaultSet forces that next SetValue to count as a change.
    /// </summary>
    public virtual void SetDefault()
    {
			// Do not set the value from default
			if (HasValue)
			{
				SetValue(0);
			}
			SetProperties (ComponentData);
			Address = ComponentData.BaseAddress;

			ValueKnown = false;
			DefaultSet = true;
		}

    public void SetValue(YPAddressValue item, bool update = false)
    {
			// Compared before the stored object is replaced. With no value stored yet, any item
			// counts as a change.
			var changed = HasValue ? !item.Equals(YPValue) : true;

			// if the value is set from default, set the value even though items are equal
			if (DefaultSet)
			{
				DefaultSet = false;
				changed = true;
			}
			if (YPValue != null)
			{
				// Moves the change subscription from the old value object to the new one, so
				// in-place updates of the current object re-run UpdateValue and the replaced
				// object no longer does.
				YPValue.OnValueChanged -= YPValue_OnValueChanged;
			}
			YPValue = item;
			if (YPValue != null)
			{
				YPValue.OnValueChanged += YPValue_OnValueChanged;
			}

      UpdateValue();
      // At this point, hopefully the value has been set...
      if (!ValueKnown) {
        ValueKnown = true;
        foreach (var item1 in CallWhenValueKnown) {
          item1.RunValueScript();
        }
      }

      if (changed || update)
			{
        switch (Type)
        {
          case "YPScript":
            // For script components, all raw values are copied into Values. This includes slot 0,
            // which replaces the scaled Value that UpdateValue just computed with the raw first
            // entry.
            ValueCnt = item.Values.Count;
            for (int i = 0; i < item.Values.Count; i++) {
              _Values[i] = item.Values[i];
            }
            break;
        }
				RunValueScript();
				UpdateDisplayValue();
			}
      // Always runs, changed or not. The double is truncated to int here, so 3.9 becomes 3 and
      // -3.9 becomes -3.
      UpdateOnValue((int)Value);

			// of original value changed
			if (changed || update)
			{
				RaisePropertyChanged("LevelHeight");
				if (Type == "YPLevelSetPointIndicator")
				{
					RaisePropertyChanged("LevelIndicatorHeight");
				}

			}
		}

    private bool UpdateOnSetValue;
    void UpdateValue()
    {
			// The raw number comes from the value object, read according to Format and SwapMsbLsb,
			// and is then scaled into engineering units by GetCalculatedValue.
			Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));

			if (UpdateOnSetValue)
			{
				UpdateDisplayValue();
			}
		}

    private void YPValue_OnValueChanged()
    {
			UpdateValue();
		}

    /// <summary>
    /// This must run before anything that reads ComponentData, such as CanChangeReference, SetFirst
    /// or SetNew. It finishes by showing the default reference.
    /// </summary>
    public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
    {
      ComponentData = component;
      ScreenData = screen;
      Address = ComponentData.BaseAddress;
      SetProperties (ComponentData);

      SetFirst();
    }

    protected YPStationScreen ScreenData;
    protected YPStationComponent ComponentData;

    public void SetComponentValue(string componentName, int value)
    {
			if (Name.Equals(componentName)) {
				SetValue(value);
        return;
      }
			if (ParentComponent != null)
			{
				ParentComponent.SetComponentValue(componentName, value);
			}
		}

    /// <summary>
    /// A request for another component's value puts the caller on this component's wait queue while
    /// the value is still unknown, at most once per caller. A component reading itself gets the
    /// scaled Value. Other callers get the result of GetValue(), which runs OnSetValue and converts
    /// back to raw units. When no component in the chain has the name, 0 is returned.
    /// </summary>
    public double GetComponentValue(string targetName, IScriptComponent caller)
    {
			if (Name.Equals(targetName))
			{
				if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
				{
					CallWhenValueKnown.Enqueue(caller);
				}
				if (caller.Equals(this))
				{
					return Value;
				}
				return GetValue().GetValue(Format, SwapMsbLsb);
			}
			if (ParentComponent != null)
			{
				return ParentComponent.GetComponentValue(targetName, caller);
			}
			return 0;
		}

    private void UpdateOnValue(int newValue)
    {
			switch (Type)
			{
				case "YPAnimate":
          // For "YPAnimate" only bit 0 matters: 3 (binary 11) runs the animation and 2 (binary 10)
          // stops it. Work happens only when that bit flips.
          if (Enabled != ((newValue & 1) != 0)) {
            Enabled = (newValue & 1) != 0;
						if (Enabled)
            {
							if (AnimateTimer == null)
							{
								// The timer is created once and then reused. Its interval is set
								// only when Interval is positive; otherwise the System.Timers
								// default of 100 ms applies.
								AnimateTimer = new Timer();
                if (Interval > 0) AnimateTimer.Interval = Interval;
								AnimateTimer.Elapsed += AnimateTimer_Tick;
							}
              AnimateTimer.Start();
            } else {
							if (AnimateTimer != null)
							{
								AnimateTimer.Stop();
							}
              // A stopped animation returns to the default reference.
              SetFirst();
            }
					}
					break;
				default:
					if (CanChangeReference == true)
					{
						SetNew(newValue);
					}
					break;
			}
		}

    private Timer AnimateTimer;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so SetNext and the property
		/// notifications it triggers run there.
		/// </summary>
		private void AnimateTimer_Tick(object sender, object e)
		{
			SetNext();
		}

		/// <summary>
		/// Shows the reference flagged IsDefault or, failing that, the first one. Nothing changes
		/// when the component has no references.
		/// </summary>
		public void SetFirst()
		{
			if (ComponentData.References.Count > 0)
			{
				YPReference found = ComponentData.References.FirstOrDefault(x => x.IsDefault == true);
				if (found == null)
				{
					found = ComponentData.References.FirstOrDefault();
				}
				if (found != null)
				{
					SetCurrent(found);
				}
			}
		}

    public void SetNew(int value)
    {
      // The current reference is kept only while it is not the default and still matches the
      // value. Note that here the value is cast to byte, so 300 is tested as 44, whereas the
      // search below passes the int unchanged. The first non-default reference that matches wins,
      // and the default reference is used when none matches.
      if ((CurrentReference == null) || (CurrentReference.IsDefault == true) || ((CurrentReference.IsSet((byte)value)) == false))
      {
				bool found = false;
        foreach (var item in ComponentData.References.Where(anitem => anitem.IsDefault != true))
				{
					if (item.IsSet(value))
					{
						found = true;
						SetCurrent(item);
						return;
					}
        }
				if (!found)
        {
					SetFirst();
        }
      }

		}

		/// <summary>
		/// Steps to the next reference in list order. When the end is passed it resumes at index 1,
		/// not 0. A current reference that is not in the list gives IndexOf -1, so the step lands
		/// on index 0.
		/// </summary>
		public void SetNext()
		{
			// Get next...
			int index = ComponentData.References.IndexOf(CurrentReference);
			index++;
			if (index >= ComponentData.References.Count)
			{
				index = 1;
			}
			SetCurrent(ComponentData.References[index]);
		}

    /// <summary>
    /// Image view models are shared through the service locator, keyed by the image ID text. Each
    /// is loaded only once, from the screen's image list. If the image is not found in that list,
    /// the unloaded view model is still assigned.
    /// </summary>
    public async void SetCurrentImage(YPImageReference reference)
    {
			var imgVM = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
			if (!imgVM.Loaded)
			{
				var imgValue = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
				if (imgValue != null)
				{
					await imgVM.SetImage(imgValue);
				}
			}
			// set the image on this control to display
			CurrentImage = imgVM;
		}

    public void UpdateDisplayValue()
    {
			// These input-style types manage their own Text, so the formatted value is written
			// only for the other types.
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

    // Will run OnSetValue and the inverse of the calculation
    public YPAddressValue GetValue()
    {
			RunScript(OnSetValue);
			var newValue = GetUncalculatedValue(Value);

			var result = YPValue;
			result.SetValue((int)newValue);

			return result;
		}

		public virtual object GetComponentPropertyValue(string componentName, string propertyName)
		{
			// Seek the component and get its property
			if (componentName.Equals(Name))
			{
        return GetPropertyValue(propertyName);
			}
			if (ParentComponent != null)
			{
				return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
			}
			return null;
		}

		/// <summary>
		/// Reads the mask: each '#' or '*' before the first other character counts as an integer
		/// digit, and each one after it counts as a decimal digit. The separator is the last
		/// non-placeholder character seen. For example, "###.##" gives 3, 2 and '.', and an empty
		/// mask gives 0, 0 and '.'.
		/// </summary>
		void GetCounts(out int preCount, out int secCount, out char seperator)
		{
			// Need to get the seperator location first!!;
			var predone = false;
			seperator = '.';
      preCount = 0;
			secCount = 0;
			if (string.IsNullOrWhiteSpace(Masker)) {
        return;
      }
			for (int i = 0; i < Masker.Length; i++)
			{
				char chr = Masker[i];
				switch (chr)
				{
					case '#':
					case '*':
						if (predone)
						{
							secCount++;
						}
						else
						{
							preCount++;
						}
						break;
					default:
						seperator = chr;
						predone = true;
						break;
				}
			}
		}

		/// <summary>
		/// Treats the value as an integer scaled by 10 to the power of the decimal count. With mask
		/// "###.##", 12345 gives 123 and 12345 - 12300 = 45, so the text is "123.45". The value -5
		/// gives first 0 and second 5, so the text is "-000.05". With no decimal places, the mask
		/// "###" turns 7 into "007".
		/// </summary>
		private string GetDisplayValue(double value)
		{
			if (string.IsNullOrWhiteSpace(Masker))
			{
				return string.Format("{0}", value);
			}

			int preCount;
			int secCount;
			char seperator;
			GetCounts(out preCount, out secCount, out seperator);

			if (secCount > 0)
			{
				var mulby = Math.Pow(10, secCount);
				var newValue = value / mulby;
				var isNeg = newValue < 0;
				if (isNeg)
				{
					newValue = newValue * -1;
				}
				var first = Math.Floor(newValue);
				var second = Math.Floor(Math.Abs(value) - (first * mulby));
				return (isNeg ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", first, seperator, second);
			}
			return string.Format("{0" + GetZeros(preCount) + "}", value);
		}

		/// <summary>
		/// Builds the zero-padding part of a format item: a count of 3 gives ":000", so "{0:000}"
		/// is produced. A count of 0 gives no padding at all.
		/// </summary>
		private string GetZeros(int count)
		{
			if (count == 0)
			{
				return "";
			}
			var retval = ":";
			for (int i = 0; i < count; i++)
			{
				retval += "0";
			}
			return retval;
		}

		/// <summary>
		/// Keeps only digits and minus signs, which drops grouping, spaces and unit text before
		/// parsing.
		/// </summary>
		public string StripString(string value)
		{
			return new string(value.Where(c => char.IsDigit(c) || c == '-').ToArray());
		}

		/// <summary>
		/// Reverses GetDisplayValue. The text is split on the mask separator, both parts are
		/// stripped, rejoined with the current culture's decimal separator, parsed, and then
		/// multiplied back by 10 to the power of the decimal count. With mask "###.##", "123.45"
		/// becomes 123.45 and then 12345. Parts after the second are ignored.
		/// </summary>
		public bool TryGetOriginalValue(string value, out double newValue)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				newValue = 0;
				return false;
			}

			int preCount;
			int secCount;
      char seperator;
			GetCounts(out preCount, out secCount, out seperator);
			var parts = value.Split(seperator);

			var retval = double.TryParse(parts.Length > 1 ? string.Format("{0}{1}{2}", StripString(parts[0]), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StripString(parts[1])) : StripString(value), out newValue);
			if (retval && secCount > 0)
			{
				var mulby = Math.Pow(10, secCount);
				newValue = newValue * mulby;
			}
			return retval;
		}

		/// <summary>
		/// Maps linearly from the measured range to the engineering range. With measured values 0
		/// and 4095 and engineering values 0 and 100, a raw 2048 becomes 2048 * 100 / 4095 ≈ 50.01.
		/// Equal measured values leave the input unscaled.
		/// </summary>
		private double GetCalculatedValue(double value)
		{
			var newValue = value;
			if ((MeasuredValue2 - MeasuredValue1) != 0)
			{
				newValue = EngineeringValue1 + ((newValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
			}
			return newValue;
		}

		/// <summary>
		/// Inverse of GetCalculatedValue, applied only when the engineering range is non-zero. The
		/// input is clamped to Min..Max first. With the same ranges and Min 0, Max 100, an input of
		/// 50 becomes 2047.5 (truncated to 2047 by GetValue), and 150 is clamped to 100 and becomes
		/// 4095.
		/// </summary>
		private double GetUncalculatedValue(double Input)
		{
			var retval = Input;
			if ((EngineeringValue2 - EngineeringValue1) != 0)
			{
				if (retval > Max)
				{
					retval = Max;
				}
				if (retval < Min)
				{
					retval = Min;
				}
				retval = MeasuredValue1 + ((retval - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
			}
			return retval;
		}

		public bool SetComponentAddress(string component, string newAddress)
		{
			// A new or different address means the current value no longer applies, so components
			// reading it are queued again until a fresh value arrives.
			if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
      {
        ValueKnown = false;
      }
			if (Name.Equals(component))
			{
				if (!HasAddress)
				{
					Address = new YPAddress(newAddress);
          return true;
				}
        // Returns true when the address was created or differed. The existing address object is
        // updated in place rather than replaced.
        var retval = !Address.Equals(newAddress);
				Address.SetAddress(newAddress);
        return retval;
			}
			return ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);
		}

    /// <summary>
    /// Only the animation timer and the LevelComponentPropertyMessage registration made in
    /// SetProperties are released here.
    /// </summary>
    public virtual void Dispose()
    {
      AnimateTimer?.Dispose();
      Messenger.Default.Unregister<LevelComponentPropertyMessage>(this);
    }
  }
}
