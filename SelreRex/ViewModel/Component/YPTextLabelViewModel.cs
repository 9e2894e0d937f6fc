/*
 * A view model for one screen component whose text, color, image or animation follows a numeric
 * value, with the component kind chosen by the Type string rather than by subclass. SetComponent
 * loads named properties from the component data and selects a starting reference. SetValue binds
 * a YPAddressValue, scales its raw reading linearly into Value, runs the OnGetValue Lua script and
 * formats Text through the mask; UpdateOnValue then toggles the animation timer or picks a
 * reference matching the value. GetValue goes the other way: it runs OnSetValue, clamps and
 * unscales Value into the bound address value. Requests naming another component are passed up the
 * ParentComponent chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;
using Timer = System.Timers.Timer;
namespace TorvoLia.ViewModel.Component
{
    public class YPTextLabelViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        protected YPReference _CurrentReference;
        /// <summary>
        /// The setter only stores the reference and raises the change; unlike SetCurrent it does
        /// not update Text, CurrentImage or CurrentColor.
        /// </summary>
        public virtual YPReference CurrentReference
        {
            get { return _CurrentReference; }
            set
            {
                Set(ref _CurrentReference, value);
            }
        }

        /// <summary>
        /// Slot 0 backs Value; for a YPScript component SetValue copies each entry of the bound
        /// value's Values list into these ten slots.
        /// </summary>
        private double[] _Values = new double[10]; 
        /// <summary>
        /// Six script-local slots; LocalVar reads and writes the last one, index 5.
        /// </summary>
        private double[] _LocalVar = new double[6];

		/// <summary>
		/// Only reported by GetValueCnt for a YPScript component; any other type counts as one
		/// value.
		/// </summary>
		private int _ValueCnt = 1;
		private bool _IsVisible = true;
		private YPImageViewModel _CurrentImage;
		private bool _IsAddressEnabled = true;
		/// <summary>
		/// Created on the first enable of a YPAnimate component and reused after that; Dispose
		/// releases it.
		/// </summary>
		private Timer AnimateTimer;

		/// <summary>
		/// Reference selection in UpdateOnValue is skipped unless there are at least two references
		/// to choose between.
		/// </summary>
		public bool CanChangeReference
        {
            get { return ComponentData.References.Count > 1; }
        }
		#region Set Reference
		private int _Height;
		private int _Width;
		private int _Top;
		private int _Left;
		private int _Index;
		private bool _IsTransparent;
		private bool _IsEnabled;
		private string _BackgroundColor;
		private string _ComponentColor;
		private string _Text;
		private YPAddressValue _YPValue;
		protected YPStationScreen ScreenData;
		protected YPStationComponent ComponentData;
		private LuaInterpreter luaInterpreter = new LuaInterpreter();
		

		/// <summary>
		/// Acts only when Set reports a real change, so choosing the current reference again does
		/// nothing. A null reference clears Text only for label and combo box types. An image
		/// reference loads its image asynchronously, a color reference raises CurrentColor because
		/// that property has no backing field, and a text reference copies its text.
		/// </summary>
		private void SetCurrent(YPReference current)
        {
            if (Set("CurrentReference", ref _CurrentReference, current))
            {
                if (current == null)
                {
                    if (Type == "YPTextLabel" || Type == "YPComboBox")
                    {
                        Text = "";
                    }
                }
                else
                {
	                if (current is YPImageReference)
	                {
						SetCurrentImage(current as YPImageReference);
					}
	                else if (current is YPColorReference)
	                {
						RaisePropertyChanged("CurrentColor");
	                }
	                else if (current is YPTextReference)
					{
						Text = (current as YPTextReference).Text;
					}
                }
            }
        }

        /// <summary>
        /// Derived on every read from CurrentReference, so it is null whenever the current
        /// reference is not a color reference.
        /// </summary>
        public string CurrentColor
        {
			get
			{
				if (CurrentReference != null && CurrentReference is YPColorReference)
				{
					return (CurrentReference as YPColorReference).Color;
				}
				return null;
			}
        }

	    public YPImageViewModel CurrentImage
	    {
	        get { return _CurrentImage; }
	        set { Set(ref _CurrentImage, value); }
	    }

        #endregion Set Reference

	    /// <summary>
	    /// For YPAnimate it records whether the timer is running; UpdateOnValue compares it with
	    /// bit 0 of the incoming value.
	    /// </summary>
	    public bool Enabled { get; set; }
	    /// <summary>
	    /// Timer interval in milliseconds; when zero or less the System.Timers.Timer default of 100
	    /// ms is kept.
	    /// </summary>
	    public int Interval { get; set; }

		#region Font

	    private string _Font;

	    public string Font
	    {
	        get { return _Font; }
	        set { Set(ref _Font, value); }
	    }

	    private bool _FontWeight;

	    public bool FontWeight
	    {
	        get { return _FontWeight; }
	        set { Set(ref _FontWeight, value); }
	    }

	    private double _FontSize;

	    public double FontSize
	    {
	        get { return _FontSize; }
	        set { Set(ref _FontSize, value); }
	    }

	    private int _TextAlignment;

	    public int TextAlignment
	    {
	        get { return _TextAlignment; }
	        set { Set(ref _TextAlignment, value); }
	    }

	    private string _FontColor;

	    public string FontColor
	    {
	        get { return _FontColor; }
	        set { Set(ref _FontColor, value); }
	    }
        #endregion Font

        public Guid ChildAddress { get; set; }

        public Guid ComponentID
        {
            get { return ComponentData != null ? ComponentData.ID : Guid.Empty; }
        }
	   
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

        public int ValueCnt
        {
            get { return _ValueCnt; }
            set { _ValueCnt = value; }
        }

        /// <summary>
        /// Raw value used by the YPValue getter while no address value is bound.
        /// </summary>
        public int DefaultValue { get; set; }

        protected YPAddressValue YPValue
        {
            // With nothing bound, each read builds a new YPAddressValue, so changes made to that
            // object are lost; SetValue(int) assigns one first when HasValue is false.
            get { return _YPValue == null ? new YPAddressValue(DefaultValue) : _YPValue; }
            set { _YPValue = value; }
        }

        /// <summary>
        /// Until a value is bound, the getter refreshes slot 0 from the default address value on
        /// every read.
        /// </summary>
        public virtual double Value
        {
            get { if (!HasValue)
                    _Values[0] = YPValue.Values[0];
                return Values[0]; }
            set
            {
                Set(ref _Values[0], value);
            }
        }

		public bool HasValue
		{
			// Tests the backing field because the YPValue getter never returns null.
			get { return _YPValue != null; }
		}

		public bool HasAddress
		{
			get { return Address != null; }
		}

		public YPAddress Address
	    {
	        get; set;
	    }

	    public bool IsTransparent
	    {
	        get { return _IsTransparent; }
	        // BackgroundColor depends on this flag, so its change is raised too.
	        set { if (Set(ref _IsTransparent, value)) RaisePropertyChanged("BackgroundColor"); }
	    }

	    public string BackgroundColor
	    {
	        // A transparent component reports fully transparent ARGB, while the stored color is
	        // kept for when transparency is turned off.
	        get { return IsTransparent ? "#00000000" : _BackgroundColor; }
	        set { Set(ref _BackgroundColor, value); }
	    }

	    public string ComponentColor
	    {
	        get { return _ComponentColor; }
	        set { Set(ref _ComponentColor, value); }
	    }

	    public virtual string Text
	    {
	        get { return _Text; }
	        set
	        {
		        Set(ref _Text, value);
	        }
	    }

	    public string Caption
	    {
	        get
	        {
	            return Text;
	        }
	        // Fills Text only when it is empty or whitespace, so a caption never overwrites text
	        // that is already set.
	        set
	        {
	            if (string.IsNullOrWhiteSpace(Text))
	            {
	                Text = value;
	            }
	        }
	    }

	    public IYPBaseViewModel ParentComponent { get; set; }

	    public int Orientation { get; set; }

	    public string Name { get; set; }
	    public string Type { get; set; }
	    public string GroupName { get; set; }

	    public virtual bool IsEnabled
	    {
	        get { return _IsEnabled; }
	        set { Set(ref _IsEnabled, value); }
	    }
	    
	    public int Height
	    {
	        get { return _Height; }
	        set { Set(ref _Height, value); }
	    }

	    public int Width
	    {
	        get { return _Width; }
	        set { Set(ref _Width, value); }
	    }

	    public int Top
	    {
	        get { return _Top; }
	        set { Set(ref _Top, value); }
	    }

	    public int Left
	    {
	        get { return _Left; }
	        set { Set(ref _Left, value); }
	    }

	    public int Index
	    {
	        get { return _Index; }
	        set { Set(ref _Index, value); }
	    }

	    public bool IsAddressEnabled
	    {
	        get { return _IsAddressEnabled; }
	        set { Set(ref _IsAddressEnabled, value); }
	    }

	    public bool IsVisible
	    {
	        get
	        {
	            // Without a group, or when no component in the parent chain answers for GroupName,
	            // only the component's own flag counts; a hidden group hides it regardless of that
	            // flag.
	            if (string.IsNullOrWhiteSpace(GroupName))
	                return _IsVisible;
	            var groupVisible = GetPropertyValue(GroupName, "visible");
	            if (groupVisible == null)
	                return _IsVisible;
	            if (!(bool)groupVisible)
	                return false;
	            return _IsVisible;
	        }
	        set
	        {
	            // Only a YPLevel reports a visibility change to its parent, and only when the flag
	            // actually changed.
	            if (Set(ref _IsVisible, value) && ParentComponent != null && Type.Equals("YPLevel"))
	            {
	                ParentComponent.ParentPropertyChanged(Name, "IsVisible");
	            }
	        }
	    }

	    public virtual int Min { get; set; }
	    public virtual int Max { get; set; }
       
        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }
        /// <summary>
        /// Set by SetDefault so that the next SetValue treats its value as new even if it equals
        /// the old one.
        /// </summary>
        private bool DefaultSet { get; set; }
        /// <summary>
        /// Passed together with SwapMsbLsb to YPAddressValue.GetValue when reading the raw number.
        /// </summary>
        private int Format { get; set; }

        protected bool IsInverse { get; set; }
        protected virtual int BitNr { get; set; }

        /// <summary>
        /// Two calibration points: MeasuredValue1 maps to EngineeringValue1 and MeasuredValue2 to
        /// EngineeringValue2, see GetCalculatedValue.
        /// </summary>
        private double MeasuredValue1 { get; set; }
        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }
        private double EngineeringValue2 { get; set; }

        private bool SwapMsbLsb { get; set; }

        /// <summary>
        /// Display mask: '#' or '*' stand for digits and any other character separates integer from
        /// fraction digits, see GetCounts.
        /// </summary>
        private string Masker { get; set; }
        /// <summary>
        /// When true, every UpdateValue, including those raised by the bound value's change event,
        /// also refreshes Text.
        /// </summary>
        private bool UpdateOnSetValue;

        /// <summary>
        /// Cleared by SetDefault and by an address change, set again by SetValue.
        /// </summary>
        private bool ValueKnown;
        /// <summary>
        /// Components that read this one through GetComponentValue; their OnGetValue scripts rerun
        /// whenever this component receives a new value. Entries are added once and never removed.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

        public YPTextLabelViewModel(bool updateOnSet = true)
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

            // Design-time sample data so the component renders in the designer.
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference() { Color = "#FFFF00" });
                CurrentImage = new YPImageViewModel();
            }
        }

        /// <summary>
        /// Type and Index are applied before the property loop, so a "value" entry that reaches
        /// UpdateOnValue already sees the right Type. Names SetProperty does not know are ignored.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (var p in component.Properties)
            {
                SetProperty(p.Key, p.Value);
            }
        }

        /// <summary>
        /// Applies the property here if the name matches, otherwise hands it to the parent; the top
        /// of the chain broadcasts a SetPropertyMessage instead.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name))
            {
                SetProperty(element, value);
                return;
            }
            if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
                return;
            }
			Messenger.Default.Send<SetPropertyMessage>(new SetPropertyMessage(component, element, value));
        }

        /// <summary>
        /// Unlike OnSetProperty this does not broadcast; it returns false when no component in the
        /// chain has the name.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            return ParentComponent != null && ParentComponent.SetPropertyValue(componentName, propertyName, value);
        }

        public bool SetProperty(string name, string value)
        {
            bool set = true;
            // Names are matched case-insensitively. Numeric parses throw on bad text; font.size
            // uses the current culture while the calibration values use the invariant culture, so
            // "1.5" works there everywhere.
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
                    Caption = value;
                    break;
                // "color" and "backgroundcolor" both set the same property.
                case "color":
                    BackgroundColor = value;
                    break;
                case "componentcolor":
                    ComponentColor = value;
                    break;
                case "backgroundcolor":
                    BackgroundColor = value;
                    break;
                case "type":
                    Type = value;
                    break;
                case "text":
                    Text = value;
                    break;
                case "font.name":
                    Font = value;
                    break;
                case "font.size":
                    FontSize = double.Parse(value);
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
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
                    break;
                case "max":
                    Max = int.Parse(value);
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
                case "value":
	                // Does not change Value; it only drives animation or reference selection as if
	                // this raw number had arrived.
	                UpdateOnValue(int.Parse(value));
                    break;
                case "interval":
                    Interval = int.Parse(value);
                    break;
                default:
                    set = false;
                    break;
            }
            return set;
        }

        /// <summary>
        /// Returns null when neither this component nor any parent has the name.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);
            return ParentComponent?.GetPropertyValue(component, property);
        }

        public object GetPropertyValue(string propertyName)
        {
            // The names do not fully match SetProperty: "font.height" can only be read, while
            // "componentcolor", "backgroundcolor" and "orientation" can only be written. "value"
            // returns the scaled Value.
            switch (propertyName.ToLower())
            {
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
				case "font.name":
					return Font;
				case "font.height":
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
				default:
					return null;
            }
        }

        /// <summary>
        /// Does nothing in this class; the IsVisible setter of a YPLevel child calls it on its
        /// parent.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
            
        }

        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
        }

	    public int GetValueCnt()
	    {
		    if (!Type.Equals("YPScript"))
			    return 1;
		    return ValueCnt;
		}

	    /// <summary>
	    /// Numbers are one-based: with ValueCnt 3, nr 2 returns Values[1] and nr 4 falls back to
	    /// Value. For non-script types only nr 1 reads the slot directly.
	    /// </summary>
	    public double GetValue(int nr)
	    {
		    if (nr > 0 && GetValueCnt() >= nr)
		    {
			    return Values[nr - 1];
		    }
		    return Value;
	    }
		#region Runscript
		public void ShowForm(string formName)
		{
			Messenger.Default.Send<ShowFormMessage>(new ShowFormMessage(formName));
		}

		public void CloseForm(string formName = null)
		{
			Messenger.Default.Send(new CloseFormMessage(formName, false));
		}

		public void RunValueScript()
        {
            RunScript(OnGetValue);
        }

        protected void RunScript(string script)
        {
            // Skipped while the component is disabled or the script is blank. A failing script is
            // reported as a ServiceScriptExceptionEvent and not rethrown.
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
                try
                {
                   luaInterpreter.Execute(script,this);
                }
                catch (Exception E)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(E, Name, ParentComponent?.Name, script));
                }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send<RequestRefreshMessage>(new RequestRefreshMessage());
        }

        /// <summary>
        /// Writes a raw value into the bound address value, creating one if needed, and forces a
        /// full update because the object passed is the one already bound.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (!HasValue)
            {
                YPValue = new YPAddressValue();
            }
            YPValue.SetValue(newValue);
            SetValue(YPValue, true);
        }
        #endregion Runscript

        /// <summary>
        /// Needs ComponentData, so SetComponent must have run. It resets a bound value to 0,
        /// reapplies the stored properties, restores the base address and marks the next SetValue
        /// as new.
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
            // The change test runs before the field is replaced, comparing the incoming value with
            // the one bound so far.
            bool newYpValue = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                DefaultSet = false;
                newYpValue = true;
            }
			// The old value is unsubscribed before the swap; otherwise its later changes would
			// keep rewriting this component's Value.
			if (YPValue != null)
				YPValue.OnValueChanged -= YPValue_OnValueChanged;
			YPValue = item;
	        if (YPValue != null)
		        YPValue.OnValueChanged += YPValue_OnValueChanged;

			UpdateValue();

            if (!ValueKnown)
            {
                ValueKnown = true;
            }
            
            // Scripts and display are refreshed only for a new value or a forced update; dependent
            // components' scripts run before this component's own.
            if (newYpValue || update)
            {
                if (Type == "YPScript")
                {
                    ValueCnt = item.Values.Count;
                    for (int i = 0; i < item.Values.Count; i++)
                    {
                        _Values[i] = item.Values[i];
                    }
                }
                foreach (IScriptComponent item1 in CallWhenValueKnown)
                {
                    item1.RunValueScript();
                }
				RunValueScript();
				UpdateDisplayValue();
			}
			// The scaled Value is truncated toward zero, so 12.7 drives reference selection as 12.
			UpdateOnValue((int)Value);
		}

		/// <summary>
		/// Reads the raw number and maps it through the calibration into Value. Also called from
		/// the change event, which updates Value without running scripts or UpdateOnValue.
		/// </summary>
		private void UpdateValue()
		{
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
		/// ComponentData must be stored first, because SetProperties may reach UpdateOnValue and
		/// SetFirst reads its references.
		/// </summary>
		public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
	        ComponentData = component;
	        ScreenData = screen;
	        Address = ComponentData.BaseAddress;
			SetProperties(ComponentData);
            SetFirst();
        }

        /// <summary>
        /// Does nothing when no component in the chain has the name.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                SetValue(value);
                return;
            }
            if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
            }
        }


        /// <summary>
        /// Other callers are registered so their scripts rerun when this value changes. The
        /// component itself gets the scaled Value, while other callers get the raw number from
        /// GetValue(), which runs OnSetValue and writes the unscaled value back first. An unknown
        /// name yields 0.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                if (!CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                    CallWhenValueKnown.Enqueue(caller);
                if (caller.Equals(this))
                    return Value;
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
		            // Only bit 0 counts: 3 starts the animation and 2 stops it. Nothing happens
		            // unless the state changes; stopping returns to the first reference.
		            if (Enabled != ((newValue & 1) != 0))
		            {
			            Enabled = (newValue & 1) != 0;
			            if (Enabled)
			            {
				            if (AnimateTimer == null)
				            {
					            AnimateTimer = new Timer();
					            if (Interval > 0) AnimateTimer.Interval = Interval;
					            AnimateTimer.Elapsed += AnimateTimer_Tick;
				            }
				            AnimateTimer.Start();
			            }
			            else
			            {
				            if (AnimateTimer != null)
				            {
					            AnimateTimer.Stop();
				            }
				            SetFirst();
			            }
		            }
		            break;
	            default:
	            {
		            if (CanChangeReference)
		            {
			            SetNew(newValue);
		            }
	            }
	                break;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set, so the reference changes from SetNext are raised from that thread.
        /// </summary>
        private void AnimateTimer_Tick(object sender, object e)
        {
            SetNext();
        }

        /// <summary>
        /// Prefers the reference marked IsDefault and falls back to the first in the list; with no
        /// references nothing changes.
        /// </summary>
        public void SetFirst()
        {
            if (ComponentData.References.Count > 0)
            {
                var first = ComponentData.References.FirstOrDefault(x => x.IsDefault);
                if (first == null)
                {
                    first = ComponentData.References.FirstOrDefault();
                }
                if (first != null)
                {
                    SetCurrent(first);
                }
            }
        }

        public void SetNew(int value)
        {
            // The current reference is kept while it is not the default and still matches. This
            // check casts to byte, keeping only the low eight bits (300 becomes 44), while the
            // search below passes the full int.
            if (CurrentReference == null || CurrentReference.IsDefault || !CurrentReference.IsSet((byte)value))
            {
                var found = false;
                // The first non-default reference in list order that matches wins; if none
                // matches, SetFirst picks the default again.
                foreach (var item in ComponentData.References.Where(anitem => !anitem.IsDefault))
                {
                    if (item.IsSet(value))
                    {
                        found = true;
                        SetCurrent(item);
                        break;
                    }
                }
                if (!found)
                {
                    SetFirst();
                }
            }
        }

        public void SetNext()
        {
            // The wrap goes to index 1, not 0, so with four references the cycle is 1, 2, 3, 1 and
            // the reference at index 0 is only shown on entry. A current reference not in the list
            // gives IndexOf -1, which advances to 0.
            int index = ComponentData.References.IndexOf(CurrentReference);
            index++;
            if (index >= ComponentData.References.Count)
            {
                index = 1;
            }
            SetCurrent(ComponentData.References[index]);
        }

	    /// <summary>
	    /// Image view models are shared through the service locator under the image ID, so each
	    /// image is loaded once. If the screen has no matching image, the unloaded instance is
	    /// still assigned.
	    /// </summary>
	    public async void SetCurrentImage(YPImageReference reference)
	    {
		    var current = ServiceLocator.Current.GetInstance<YPImageViewModel>($"{reference.ImageID}");
			if (!current.Loaded)
			{
				var image = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
				if (image != null)
					await current.SetImage(image);
			}
			CurrentImage = current;
		}

	    public void UpdateDisplayValue()
	    {
		    // Input-style types keep their own Text; every other type shows the formatted Value.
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
        /// OnSetValue runs first so the script can adjust Value. The unscaled result is truncated
        /// to int and stored in the bound YPValue instance itself, which is then returned; with
        /// nothing bound that is a fresh default object.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);            
            double uncalculatedValue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)uncalculatedValue);
            return result;
        }

        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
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
        /// Counts digit markers before and after the separator; the separator is the last
        /// non-marker character. "###.##" gives 3, 2 and '.', while "#,###.##" gives 1, 5 and '.',
        /// because every marker after the first separator counts as a fraction digit.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            var after = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
                return;
            for (int i = 0; i < Masker.Length; i++)
            {
                char c = Masker[i];
                if (c == '#' || c == '*')
                {
                    if (after)
                        secCount++;
                    else
                        preCount++;
                }
                else
                {
                    seperator = c;
                    after = true;
                }
            }
        }

		private string GetDisplayValue(double value)
		{
			// Without a mask the value is printed as is, in the current culture.
			if (string.IsNullOrWhiteSpace(Masker))
			{
				return $"{value}";
			}
			int beforeDecimal;
			int afterDecimal;
			char seperator;
			GetCounts(out beforeDecimal, out afterDecimal, out seperator);
			// The value is taken as a count of the smallest fraction unit. With mask "###.##" and
			// 12345: power 100, integer part 123, fraction floor(12345 - 12300) = 45, giving
			// "123.45". A value of 5 gives "000.05", and -12345 gives "-123.45".
			if (afterDecimal > 0)
			{
				var power = Math.Pow(10, afterDecimal);
				var newValue = value / power;
				var negative = newValue < 0;
				if (newValue < 0)
				{
					newValue *= -1;
				}
				double beforeValue = Math.Floor(newValue);
				double afterValue = Math.Floor(Math.Abs(value) - (beforeValue * power));
				return (negative ? "-" : "") + string.Format($"{{0{GetFormat(beforeDecimal)}}}{{1}}{{2{GetFormat(afterDecimal)}}}", beforeValue, seperator, afterValue);
			}
			return string.Format($"{{0{GetFormat(beforeDecimal)}}}", value);
		}
		#region areas with numbers

        /// <summary>
        /// Zero digits means no format specifier at all; 3 gives ":000", padding with leading
        /// zeros.
        /// </summary>
        private string GetFormat(int count)
        {
			if (count == 0)
			{
				return "";
			}
	        return ":" + (new string('0', count));

		}

        public string StripString(string value)
        {
            // Keeps only digits and minus signs, dropping any grouping characters or units the
            // user typed.
            return new string(value.Where(c => char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue: "123.45" with mask "###.##" is rebuilt with the culture's
        /// decimal separator, parsed as 123.45 and multiplied by 100 to give 12345. Only the first
        /// two parts of the split are used. Blank input returns false and 0.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                newValue = 0;
                return false;
            }
            int beforeCount;
            int afterCount;
            char seperator;
            GetCounts(out beforeCount, out afterCount, out seperator);
            var splitted = value.Split(new char[] { seperator });
            var success = double.TryParse(splitted.Length > 1 ? $"{StripString(splitted[0])}{CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator}{StripString(splitted[1])}" : StripString(value), out newValue);
            if (success && afterCount > 0)
            {
                var power = Math.Pow(10, afterCount);
                newValue = newValue * power;
            }
            return success;
        }
        #endregion area with numbers
        /// <summary>
        /// Linear mapping from measured to engineering units. With measured 0..4095 and engineering
        /// 0..100, a raw 2048 gives about 50.01. Equal measured points leave the value unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            var returnValue = value;
            if ((MeasuredValue2 - MeasuredValue1) != 0)
                returnValue = EngineeringValue1 + ((returnValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));

            return returnValue;
        }

        /// <summary>
        /// Inverse of GetCalculatedValue, clamping to Min and Max first; with the scaling above and
        /// Max 100, an input of 150 becomes 100 and then 4095. Equal engineering points skip both
        /// clamping and scaling.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            var value = Input;
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (value > Max)
                    value = Max;
                if (value < Min)
                    value = Min;
                value = MeasuredValue1 + ((value - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return value;
        }

        public bool SetComponentAddress(string component, string newAddress)
        {
            // The value is marked unknown whenever this component's address is missing or differs
            // from the new one.
            if (Name.Equals(component))
            {
                if (!HasAddress || !Address.Equals(newAddress))
                {
                    ValueKnown = false;
                }
            }
            if (Name.Equals(component))
            {
                // With no address yet, one is created and the call reports a change; otherwise the
                // existing address object is updated in place and the result says whether it
                // differed.
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;
                }
                bool changed = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);
                return changed;
            }
            return ParentComponent != null && ParentComponent.SetComponentAddress(component,newAddress);
        }

        /// <summary>
        /// The animation timer is the only resource released here.
        /// </summary>
        public virtual void Dispose()
        {
            AnimateTimer?.Dispose();
        }
    }
}
