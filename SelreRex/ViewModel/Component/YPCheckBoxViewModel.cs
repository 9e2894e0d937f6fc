/*
 * A view model that shows one bit of a station value as a check box and writes the user's choice
 * back into that value. An incoming YPAddressValue goes through SetValue, which scales it linearly
 * into Value; CheckedValue then reads bit BitNr, inverted when IsInverse is set. A user edit is
 * held in IsChecked and EditChanged until GetValue folds it into the bit, scales it back, returns
 * the value object and disables the component until the next SetValue. Configuration arrives as
 * string pairs through SetProperty, and requests for another component's name walk up the
 * ParentComponent chain. Lua scripts run after value changes, and components that read this value
 * before it is known are queued to rerun once it arrives.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Timers;
using DataModel.Data;
using DataModel.ViewModel;
using DataModel.Model;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;
using SelreRex.Extensions;

namespace TorvoLia.ViewModel.Component {
    public class YPCheckBoxViewModel : BaseViewModel, IYPBaseViewModel , IScriptComponent, IEditComponent
    {
        #region Properties
        /// <summary>
        /// Assigned by SetComponent; SetDefault and ComponentID read ComponentData, so SetComponent
        /// must run before SetDefault.
        /// </summary>
        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;

        private int _Max;
		/// <summary>
		/// True once Max has been assigned at all, including zero, so the upper limit applies only
		/// after it is configured; CheckValue and GetUncalculatedValue test it.
		/// </summary>
		private bool HasMax { get; set; }
        public virtual int Max
        {
            get { return _Max; }
            set
            {
                base.Set(ref _Max, value);
                HasMax = true;
            }
        }

		private int _Min;
		private bool HasMin { get; set; }
        public virtual int Min
        {
	        get { return _Min; }
            set
            {
                base.Set(ref _Min, value);
                HasMin = true;
            }
        }

		private bool _EditChanged = false;
		public bool EditChanged
		{
			get
			{
				return _EditChanged;
			}
			set
			{
				// Set returns true only on a real change, and nothing is sent while the component
				// is disabled, which is the case between GetValue and the next SetValue. The
				// message goes to the token of the parent's ID, or to a null token when there is
				// no parent.
				if (Set (ref _EditChanged, value) && IsEnabled)
                    Messenger.Default.Send (new NotifyEditChangedMessage(this), ParentComponent?.ID);
			}
		}

		private string _EditText;
		public string EditText
		{
			get
			{
				// With no pending edit the committed Text is shown.
				if (!EditChanged)
					return Text;
				
				return _EditText;
			}
			set
			{
				// Valid input is stored and counts as an edit when Text is empty or differs.
				// Rejected input is not stored; after 100 ms a timer raises EditText so the
				// binding reads the getter again and shows the previous text.
				if (CheckValue (value)) 
				{
					
					Set(ref _EditText, value);
					EditChanged = string.IsNullOrWhiteSpace(Text) || !Text.Equals (_EditText);
				} 
				else 
				{
					System.Timers.Timer timer = new System.Timers.Timer { Interval = 100 };
					timer.Elapsed += timer_Tick;
					timer.Start();
				}
			}
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread. The timer is stopped here,
		/// so each rejected entry gives exactly one notification.
		/// </summary>
		void timer_Tick(object sender, object e)
		{
			var timer = sender as System.Timers.Timer;
			timer.Stop();
			RaisePropertyChanged("EditText");
		}

		public bool CheckedValue
		{
			get 
			{
				// The value is cut to an int and bit BitNr is tested. For example, Value 5 with
				// BitNr 2 gives 5 & 4 = 4, so true, or false when inverted.
				bool value = ((int)Value & (1 << BitNr)) != 0;
				return IsInverse ? !value : value;
			}
		}

		private bool _IsChecked;
		public bool IsChecked
		{
			get
			{
				// While an edit is pending the user's choice is shown; otherwise the bit from the
				// current value is shown.
				if(!EditChanged)
					return CheckedValue;
				
				return _IsChecked;
			}
			set
			{
				Set(ref _IsChecked, value);
				// Setting the state back to the current bit clears EditChanged through its setter,
				// so any change notification is sent from there.
				EditChanged = !(CheckedValue == _IsChecked);
			}
		}

		private string _Font;
		public string Font
		{
			get 
			{
				return _Font;
			}
			set
			{
				Set (ref _Font, value);
			}
		}

		private bool _FontWeight;
		public bool FontWeight
		{
			get
			{
				return _FontWeight;
			}
			set
			{
				Set (ref _FontWeight, value);
			}
		}

		private double _FontSize;
		public double FontSize
		{
			get
			{
				return _FontSize;
			}
			set
			{
				Set (ref _FontSize, value);
			}
		}

		private int  _TextAlignment;
		public int  TextAlignment
		{
			get
			{
				return _TextAlignment;
			}
			set
			{
				Set (ref _TextAlignment, value);
			}
		}

		private string _FontColor;
		public string FontColor
		{
			get
			{
				return _FontColor;
			}
			set
			{
				Set (ref _FontColor, value);
			}
		}

    
		public Guid ChildAddress
		{
			get;
			set;
		}

		public Guid ComponentID {
			get 
			{
				if ((ComponentData != null))
					return ComponentData.ID;
				return Guid.Empty;
			}
		}

		/// <summary>
		/// The arrays are returned as they are, so callers write straight into this component's
		/// storage.
		/// </summary>
		public double[] LocalVars 
		{
		  get
		  {
		     return _LocalVar;
		  }
		}

		public double[] Values 
		{
		  get
		  {
		     return _Values;
		  }
		}

		public double LocalVar {
			get 
			{
				return LocalVars[5];
			}
			set {
				// LocalVar is slot 5, the last of the six local entries.
				LocalVars[5] = value;
			}
		}

		private int _ValueCnt = 1;
		/// <summary>
		/// The number of valid entries in _Values; SetValue sets it for the YPScript type only.
		/// </summary>
		public int ValueCnt 
		{
				get 
				{
					return _ValueCnt;
				}
				set {
				 _ValueCnt = value;
				}
		}

		public int DefaultValue
		{
			get;
			set;
		}

		private YPAddressValue _YPValue;
		protected YPAddressValue YPValue 
		{
			get 
			{
				// When no value object has been assigned, a new one built from DefaultValue is
				// returned on every read and is not stored, so HasValue stays false.
				if (_YPValue == null)
					return new YPAddressValue (DefaultValue);
				return _YPValue;
			}
			set 
			{
				_YPValue = value;
			}
		}

		public virtual double Value
		{
			get 
			{
				// Until a real value arrives, slot 0 is refreshed from DefaultValue on each read
				// and overwrites anything written there earlier.
				if(!HasValue)
					_Values [0] = YPValue.Values [0];
				return _Values [0];
			}
			set 
			{
				Set(ref _Values [0], value);
			}
		}

		public bool HasValue 
		{
			get 
			{
				return _YPValue != null;
			}
		}

		public bool HasAddress 
		{
			get 
			{
				return Address != null;
			}
		}

		public YPAddress Address
		{
			get;
			set;
		}

		private bool _IsTransparent;
		public bool IsTransparent
		{
			get
			{
				return _IsTransparent;
			}
			set
			{
				if (Set (ref _IsTransparent, value ))
				{
					// The BackgroundColor getter depends on this flag, so bindings must read it
					// again.
					RaisePropertyChanged("BackgroundColor");                }
			}
		}

		private string _BackgroundColor;
		public string BackgroundColor
		{
			get
			{
				// Transparency masks the stored color with a fully transparent ARGB string and
				// does not change the stored color.
				return IsTransparent ? "#00000000" : _BackgroundColor;
			}
			set
			{
				Set (ref _BackgroundColor, value);
			}
		}

		private string _ComponentColor;
		public string ComponentColor
		{
			get
			{
				return _ComponentColor;
			}
			set
			{
				Set (ref _ComponentColor, value);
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
				Set (ref _Text, value);
			}
		}

		public string Caption
		{
			get
			{
				return Text;
			}
			set
			{
				// Caption fills Text only when it is empty, so an explicit text setting wins
				// whichever of the two keys arrives first.
				if (string.IsNullOrWhiteSpace (Text))
					Text = value;
			}
		}
       
		public IYPBaseViewModel  ParentComponent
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
		private bool _IsEnabled;
		public virtual bool IsEnabled
		{
			get
			{
				return _IsEnabled;
			}
			set
			{
				Set (ref _IsEnabled, value);
			}
		}
		private int _Height;
		public int Height
		{
			get
			{
				return _Height;
			}
			set
			{
				Set (ref _Height, value);
			}
		}

		private int _Width;
		public int Width
		{
			get
			{
				return _Width;
			}
			set
			{
				Set (ref _Width, value);
			}
		}

		private int _Top;
		public int Top
		{
			get
			{
				return _Top;
			}
			set
			{
				Set (ref _Top, value);
			}
		}

		private int _Left;
		public int Left
		{
			get
			{
				return _Left;
			}
			set
			{
				Set (ref _Left, value);
			}
		}

		private int _Index;
		public int Index
		{
			get
			{
				return _Index;
			}
			set
			{
				Set (ref _Index, value);
			}
		}

		private bool _IsAddressEnabled = true;
		public bool IsAddressEnabled
		{
			get
			{
				return _IsAddressEnabled;
			}
			set
			{
				Set (ref _IsAddressEnabled, value);
			}
		}

		private bool _IsVisible = true;
		public bool IsVisible
		{
			get
			{
				// With a GroupName, the "visible" property of the named component is looked up
				// through the parent chain. A hidden group hides this component; otherwise the
				// component's own flag decides. A non-null result must be a bool or the cast
				// throws.
				if (string.IsNullOrWhiteSpace (GroupName))
					return _IsVisible;

                object val = GetPropertyValue (GroupName, "visible");
                if(val != null)
                {
                    if( !(bool)val )
                        return false;
                }
                return _IsVisible;

			}
			set
			{
				if(Set(ref _IsVisible, value))
				{
					// Only a YPLevel reports a visibility change to its parent, and only when the
					// value actually changed.
					if ((ParentComponent != null) && Type.Equals("YPLevel")) {
						ParentComponent.ParentPropertyChanged (Name, "IsVisible");
					}
				}

			}
		}

		/// <summary>
		/// Script text run by RunValueScript after the value changes; OnSetValue runs inside
		/// GetValue before the write-back, and OnTimerValue is only stored and reported here.
		/// </summary>
		public string OnGetValue
		{
			get;
			set;
		}

		public string OnSetValue
		{
			get;
			set;
		}

		public string OnTimerValue
		{
			get;
			set;
		}
	
		public bool TimerDisabled
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// updateOnSet decides whether every incoming value also refreshes Text at once through
		/// UpdateValue.
		/// </summary>
		public YPCheckBoxViewModel(bool updateOnSet = true)
		{
			HasMax = false;
			HasMin = false;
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
			CallWhenValueKnown = new Queue<IScriptComponent> () ;

			if (IsInDesignMode)
			{
				Value = 500;
			}
		}

		/// <summary>
		/// Set by SetDefault so that the next SetValue counts as a change even when the value is
		/// equal.
		/// </summary>
		private bool DefaultSet {get;set;}

		public void ClearChanged()
		{
			// The backing field is written directly, which skips the setter and so sends no
			// NotifyEditChangedMessage. IsChecked is then raised so the UI shows the bit from the
			// value again; exceptions from that notification are swallowed.
			_EditChanged = false;
			try { 
				RaisePropertyChanged ("IsChecked");
			} catch (Exception) {
			}
		}

        public void SetProperties(YPStationComponent component)
        {
            // Type and Index are copied first, and any matching keys in Properties then override
            // them. Unknown keys are ignored because the result of SetProperty is discarded.
            Type = component.Type;
            Index = component.Index;
            foreach (var pair in component.Properties)
            {
                SetProperty(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// A matching name is handled here, otherwise the request goes to the parent; the component
        /// at the top of the chain broadcasts a SetPropertyMessage instead.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name)) {
                SetProperty(element, value);
            } else {
                if (ParentComponent!= null)
                {
                    ParentComponent.OnSetProperty(component, element, value);
                }
                else
                {
                    Messenger.Default.Send(new SetPropertyMessage(component, element, value));
                }
            }
        }
        /// <summary>
        /// Like OnSetProperty, but it returns false at the top of the chain instead of
        /// broadcasting. It returns true for a matching name even when the property is unknown.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            if (ParentComponent != null)
            {
                return ParentComponent.SetPropertyValue(componentName, propertyName, value);
            }
            return false;
        }

		#region Non Observable Properties
		/// <summary>
		/// The properties in this region raise no change notification, so the UI is not told when
		/// they are set.
		/// </summary>
		private int Format {get;set;}

        protected bool IsInverse {get;set;}

		protected virtual int BitNr {
			get;
			set;
		}

		private double MeasuredValue1 {get;set;}
		private double MeasuredValue2 {get;set;}
		private double EngineeringValue1 {get;set;}
		private double EngineeringValue2 {get;set;}
		private string Masker {get;set;}

		private bool SwapMsbLsb {get;set;}

        /// <summary>
        /// Holds callers that read this value before it was known. SetValue runs their scripts each
        /// time ValueKnown changes from false to true, and iterating does not remove them.
        /// </summary>
        private  Queue<IScriptComponent> CallWhenValueKnown {get;set;}
        private LuaInterpreter luaInterpreter = new LuaInterpreter();
            
        /// <summary>
        /// Ten slots; a YPScript value with more entries makes the copy in SetValue throw
        /// IndexOutOfRangeException.
        /// </summary>
        private double[] _Values = new double[10];
        private double[] _LocalVar = new double[6];
        #endregion

		public bool SetProperty(string name, string value)
		{
		    bool retValue = true;
			// Keys are matched without regard to case. Integer fields and font.size are parsed
			// with the current culture and throw FormatException on bad text; the measured and
			// engineering pairs use the invariant culture, so "1.5" parses the same everywhere.
			switch (name.ToLower ()) {
			case "value":
					// This sets only the default that Value falls back to while no value object
					// exists. It also marks the value as known, so queued callers are not run on
					// the first SetValue.
					DefaultValue = int.Parse(value);
                    ValueKnown = true;
				break;
			case "height":
				Height = int.Parse (value);
				break;
			case "width":
				Width = int.Parse (value);
				break;
			case "top":
				Top = int.Parse (value);
				break;
			case "left":
				Left = int.Parse (value);
				break;
			case "index":
				Index = int.Parse (value);
				break;
			case "name":
				Name = value;
				break;
			case "caption":
				// color and backgroundcolor both set BackgroundColor.
				Caption = value;
				break;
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
			case "font.size":
				FontSize = double.Parse (value);
				break;
			case "font.color":
				FontColor = value;
				break;
			case "visible":
				IsVisible = value.Parse ();
				break;
			case "transparent":
				IsTransparent = value.Parse ();
				break;
			case "alignment":
			case "textalignment":
				TextAlignment = int.Parse (value);
				break;
			case "groupname":
				GroupName = value;
				break;
			case "orientation":
				Orientation = int.Parse (value);
				break;
			case "addressenabled":
				IsAddressEnabled = value.Parse ();
				break;
			case "min":
				// Assigning through the properties also sets HasMin or HasMax, which turns on the
				// limit checks.
				Min = int.Parse (value);
				break;
			case "max":
				Max = int.Parse (value);
				break;
			case "inverse":
				IsInverse = value.Parse ();
				break;
			case "swapmsblsb":
				SwapMsbLsb = value.Parse ();
				break;
			case "bitnr":
				BitNr = int.Parse (value);
				break;
			case "measuredvalue1":
				MeasuredValue1 = double.Parse (value, CultureInfo.InvariantCulture);
				break;
			case "measuredvalue2":
				MeasuredValue2 = double.Parse (value, CultureInfo.InvariantCulture);
				break;
			case "engineeringvalue1":
				EngineeringValue1 = double.Parse (value, CultureInfo.InvariantCulture);
				break;
			case "engineeringvalue2":
				EngineeringValue2 = double.Parse (value, CultureInfo.InvariantCulture);
				break;
			case "mask":
				Masker = value;
				break;
			case "format":
				Format = int.Parse (value);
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
				TimerDisabled = value.Parse ();
				break;
			case "font.name":
				Font = value;
				break;
			case "font.bold":
				FontWeight = value.Parse ();
				break;
			default:
				// Unknown keys return false, and no field changes.
				retValue = false;
				break;
			}
            return retValue;
		}

		public virtual object GetPropertyValue(string component, string property)
		{
			// Returns null from the top of the chain when no component has the requested name.
			if (Name.Equals (component)) {
				return GetPropertyValue(property);
			}
			return ParentComponent?.GetPropertyValue (component, property);
		}

		public object GetPropertyValue(string propertyName)
		{
			// The reverse mapping of SetProperty; font.height is read as FontSize, and keys not
			// listed return null.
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
			case "font.name":
				return Font;
			}
			return null;
		}

		/// <summary>
		/// Does nothing here; an IsVisible change on a YPLevel child calls this on the parent.
		/// </summary>
		public virtual void ParentPropertyChanged(string componentName, string propertyName)
		{

		}
       
        public virtual object GetOtherValue(string componentName, string propertyName)
		{
			if (ParentComponent != null) {
				return ParentComponent.GetOtherValue (componentName, propertyName);
			}
			return null;
		}


        #region IScriptComponent implementation
        /// <summary>
        /// Only the YPScript type reports more than one value.
        /// </summary>
        public int GetValueCnt() 
        {
            if(!Type.Equals("YPScript"))
                return 1;
            return ValueCnt;
        }

        public double GetValue(int nr)
        {
             // nr is 1-based. For a YPScript with ValueCnt 3, nr 2 returns Values[1]; nr 0 or nr
             // above the count falls back to Value.
             if ((nr > 0) && (GetValueCnt() >= nr))
                return Values[nr-1];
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
        /// Scripts are skipped while the component is disabled or the text is blank. This instance
        /// is the script's context, and script exceptions are reported through the messenger, not
        /// rethrown.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace (script)) 
			{
	            try 
	            {
		            luaInterpreter.Execute(script, this);
	            }
	            catch (Exception ex)
	            {
	                Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));
	            }     
			}
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }
        #endregion

        #region Setvalue Stuff
        public void SetValue(int newValue)
        {
			// A value object is created if none exists. update is passed as true, so scripts and
			// the display run even when the number is unchanged.
			if (!HasValue)
				YPValue = new YPAddressValue ();
			YPValue.SetValue (newValue);
			SetValue (YPValue, true);
        }

		/// <summary>
		/// Resets to zero if a value existed, applies the configured properties and base address
		/// again, and marks the value as unknown. DefaultSet makes the next incoming value count as
		/// a change.
		/// </summary>
		public virtual void SetDefault()
		{
			if (HasValue)
				SetValue (0);
			SetProperties (ComponentData);
			Address = ComponentData.BaseAddress;
			ValueKnown = false;
			DefaultSet = true;

		}

        private bool ValueKnown {get;set;}
		private bool UpdateOnSetValue {get;set;}

		public void SetValue(YPAddressValue item, bool update = false)
		{
			// The change is judged against the previous object before it is replaced.
			bool valueHasChanged = HasValue ? !item.Equals(YPValue) : true;
			if (DefaultSet) 
			{
				DefaultSet = false;
				valueHasChanged = true;
			}

			// The handler is removed from the old object before the new one is hooked, so only the
			// current object can trigger UpdateValue.
			if (YPValue != null) 
				YPValue.OnValueChanged -= YPValue_OnValueChanged;

			YPValue = item;
			if (YPValue != null) 
				YPValue.OnValueChanged += YPValue_OnValueChanged;
            UpdateValue ();

            // This runs only when the value changes from unknown to known: the scripts of all
            // queued callers run, and the queue is kept.
            if (!ValueKnown)
            {
				ValueKnown = true;
                foreach(IScriptComponent component in CallWhenValueKnown)
                {
                    component.RunValueScript();
                }
            }

			if (valueHasChanged || update) 
			{
				// A YPScript copies all of its values so GetValue(nr) can return them, and
				// ValueCnt gives how many are valid.
				switch (Type) 
				{
				case "YPScript":
					ValueCnt = item.Values.Count;
						for(int i = 0; i < item.Values.Count;i++)
							_Values[i] = item.Values[i];
					break;
				default:
					break;
				}
				RunValueScript ();
                UpdateDisplayValue();
			} 

			// If the new value already has the bit the user chose, the pending edit is dropped
			// without a message; otherwise IsChecked is raised so the displayed state is read
			// again.
			if (EditChanged && CheckedValue.Equals (IsChecked))
				ClearChanged ();
			else
				RaisePropertyChanged ("IsChecked");

			// Turns the component back on after GetValue, which had disabled it. The scripts above
			// run under the earlier state.
			IsEnabled = true;
		}

        /// <summary>
        /// Writes the edited IsChecked state into bit BitNr of the input, cut to an int. For
        /// example, input 6 with BitNr 0 becomes 7 when checked and not inverted, and stays 6 when
        /// checked and inverted.
        /// </summary>
        public double ApplyValue(double input)
        {
            int mask = 1 << BitNr;
            int newValue = (int)input;

            if (IsInverse)
            {
                newValue = IsChecked ? newValue & ~mask : newValue | mask;
            }
            else
            {
                newValue = IsChecked ? newValue | mask : newValue & ~mask;    
            }
            return newValue;
        }

        private void UpdateValue()
        {
			// The raw number is read using Format and SwapMsbLsb, then scaled into engineering
			// units.
			Value = GetCalculatedValue (YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
                UpdateDisplayValue();
        }

		/// <summary>
		/// Raised when the current value object changes in place, so Value follows it without a new
		/// SetValue.
		/// </summary>
		void YPValue_OnValueChanged ()
		{
			UpdateValue ();
		}
        #endregion

        #region ComponentSetup
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(component);
        }

        /// <summary>
        /// A name not found anywhere in the chain is dropped without notice.
        /// </summary>
        public void SetComponentValue(string componentName, int value)
        {
            if(Name.Equals(componentName))
            {
                SetValue(value);
            }
            else
            {
                if(ParentComponent != null)
                {
                    ParentComponent.SetComponentValue(componentName, value);
                }
            }
        }

        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if(Name.Equals(targetName))
            {
                // A caller that reads before the value is known is queued once, never this
                // component itself, so its value script runs again when the value arrives.
                if(!ValueKnown && !CallWhenValueKnown.Contains(caller) && (!caller.Equals(this)))
                    CallWhenValueKnown.Enqueue(caller);
                
                // This component gets its own scaled Value; other callers get the raw, unscaled
                // number from the value object.
                if(caller.Equals(this))
                {
                    return Value;
                }
                return YPValue.GetValue(Format, SwapMsbLsb);
            }
            else
            {
                if(ParentComponent != null)
                {
                    return ParentComponent.GetComponentValue(targetName, caller);
                }
            }

            return 0;
        }
		public void UpdateDisplayValue()
		{
			// These types keep their own Text; every other type shows Value formatted with the
			// mask.
			switch (Type) {
			case "YPRadioButton":
			case "YPCheckBox":
			case "YPTextLabel":
			case "YPComboBox":
			case "YPButton":
				break;
			default:
				Text = GetDisplayValue (Value);
				break;
			}
		}

        public YPAddressValue GetValue()
        {
            // The order matters: the edited bit goes into Value, OnSetValue may then adjust Value,
            // and only afterwards is Value scaled back to raw units.
            Value = ApplyValue(Value);
			RunScript(OnSetValue);

            double temp = GetUncalculatedValue(Value);

			// With no value object assigned this is the new default object from the getter, which
			// is returned but not kept.
			var result = YPValue;
			result.SetValue((int)temp);
			// Disabling first means clearing EditChanged sends no message. Scripts stay blocked
			// until SetValue enables the component again.
			IsEnabled = false;
			EditChanged = false;
			return result;

            
		}

		private bool CheckValue(string newValue)
		{
			if ( string.IsNullOrWhiteSpace(newValue) )
				return false;

			double val;
		
			// The limits are compared with the scaled integer form. With mask "##.#", the input
			// "12.5" becomes 125, so a Max of 100 rejects it.
			if (TryGetOriginalValue (newValue, out val)) {
				if(HasMin && (val < Min) )
					return false;
				if(HasMax && (val > Max))
					return false;
				return true;
			}
			return false;
		}

		public virtual object GetComponentPropertyValue(string componentName, string propertyName)
		{
			if (componentName.Equals (Name)) {
				return GetPropertyValue (propertyName);
			}
			if (ParentComponent != null) {
				return ParentComponent.GetComponentPropertyValue (componentName, propertyName);
			}
			return null;
		}

		/// <summary>
		/// Each '*' or '#' counts as a digit, before or after the separator; any other character
		/// becomes the separator, and the last one wins. For example, "###,##" gives 3, 2 and ','.
		/// An empty mask gives 0, 0 and '.'.
		/// </summary>
		private void GetCounts(out int preCount, out int secCount, out char seperator)
		{
			bool doingsec = false;
			seperator = '.';
			preCount = 0;
			secCount = 0;
			if (string.IsNullOrWhiteSpace (Masker))
				return;
		
			for (int i = 0; i < Masker.Length; i++) {
				char c = Masker [i];
				if ((c == '*') || (c == '#')) {
					if (doingsec)
						secCount++;
					else
						preCount++;
				} 
				else 
				{
					seperator = c;
					doingsec = true;
				}
			}
		}

		private string GetDisplayValue(double value)
		{
			if (string.IsNullOrWhiteSpace (Masker))
				return string.Format ("{0}", value);

			int preCount;
			int secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);

			// The value is stored as an integer with secCount implied decimals. With mask "##.#"
			// and 1234: d = 10, pre = 123, post = floor(1234 - 1230) = 4, and the formats ":00"
			// and ":0" give "123.4"; -1234 gives "-123.4".
			if (secCount > 0) {
				double d = Math.Pow (10, secCount);

				double tempvalue = value/d;
				bool negative = tempvalue < 0;
				if (tempvalue < 0)
					tempvalue *= -1;
				
				double pre = Math.Floor (tempvalue);
				double post = Math.Floor (Math.Abs(value) - pre * d);

				string preformat = GetZeros (preCount);
				string postformat = GetZeros (secCount);

				return (negative ? "-":"") + string.Format ("{0" + preformat + "}{1}{2" + postformat + "}", pre, seperator, post);
			} else {
				// Without decimals the digit count only sets zero padding, so mask "###" shows 7
				// as "007".
				string preformat = GetZeros (preCount);
				return string.Format ("{0" + preformat + "}", value);
			}
		}

		/// <summary>
		/// Builds a format spec such as ":000" for zero padding; a count of 0 gives an empty
		/// string, so default formatting applies.
		/// </summary>
		private string GetZeros(int count)
		{
			if (count == 0)
				return "";
			
			string retString = ":";
			for(int i = 0; i < count; i++)
				retString += "0";
			return retString;
		}

		public string StripString(string value)
		{
			// Keeps only digits and '-', so spaces, '+' and grouping characters are dropped before
			// parsing.
			return new string ((from c in value where char.IsDigit (c) || c == '-' select c).ToArray ());
		}

		public bool TryGetOriginalValue(string value, out double newValue)
		{
			if ( string.IsNullOrWhiteSpace(value) )
			{
				newValue = 0;
				return false;
			}

			int preCount;
			int secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);

			string[] str = value.Split (seperator);

			// The whole and fractional parts are joined with the current culture's decimal
			// separator so TryParse accepts them; parts after the second are ignored. For example,
			// "12.5" with mask "##.#" parses to 12.5 and is scaled to 125.
			bool retVal = double.TryParse (str.Length > 1 ? string.Format("{0}{1}{2}", StripString(str[0]), System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(str[1])) : StripString (value), out newValue);
			if (retVal && (secCount > 0)) {
				double d = Math.Pow (10, secCount);
				newValue = newValue*d;
			}

			return retVal;
		}

		private double GetCalculatedValue(double value)
		{
			double retValue = value;
			// Linear map from the measured range to the engineering range. With 0 to 4000 measured
			// and 0 to 100 engineering, the raw value 2000 gives 50. Equal measured points leave
			// the value unchanged.
			if ((MeasuredValue2 - MeasuredValue1) != 0) {
				retValue = EngineeringValue1 + (retValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
			}
			return retValue;
		}

		private double GetUncalculatedValue(double Input)
		{
			double retValue = Input;
			// The inverse of GetCalculatedValue, so 50 maps back to 2000. Clamping to Min and Max
			// happens in engineering units, and both are skipped when the engineering points are
			// equal.
			if ((EngineeringValue2 - EngineeringValue1) != 0) {
				if (HasMax && retValue > Max)
					retValue = Max;
				if (HasMin && retValue < Min)
					retValue = Min;
				retValue = MeasuredValue1 + (retValue - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
			}
			return retValue;
		}

		#endregion

		public bool SetComponentAddress(string component, string newAddress)
		{
			// A new or different address makes the value unknown again, so callers that read it
			// before it arrives are queued anew.
			if (Name.Equals (component) && (!HasAddress || !Address.Equals (newAddress)))
				ValueKnown = false;
			if (Name.Equals (component)) {
				if (!HasAddress) {
					Address = new YPAddress (newAddress, BaseAddress.BaseTypeWord, false);
					return true;
				}
					
				// The result of the comparison made before the update is returned, and a newly
				// created address returns true.
				bool retvalue = !Address.Equals (newAddress);
				Address.SetAddress (newAddress);
				return retvalue;
			} else {
				if (ParentComponent != null)
					return ParentComponent.SetComponentAddress (component, newAddress);
			}
			return false;
		}

        /// <summary>
        /// Empty here.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
