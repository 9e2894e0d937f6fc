/*
 * Backs one screen component whose look is driven by an address value: it turns a string property
 * bag into bindable properties, scales raw values linearly into engineering units for display and
 * back when writing, and picks a reference (image, color or text) to show, either from the value
 * or by cycling on a timer. Components form a parent chain, and every lookup by component name
 * (property, value, address) is answered by this component first, then passed to ParentComponent.
 * SetComponent must run before the value and reference code, because that code reads
 * ComponentData. Incoming values go through SetValue, which rescales, runs the OnGetValue script,
 * refreshes Text and reselects the reference.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using SelreRex.ViewModel;
using SelreRex.Messaging;
using DataModel.Model;
using DataModel.ViewModel;
using DataModel.Data;
using SelreRex;
using SelreRex.YPScript;
using SelreRex.Extensions;
using TorvoLia.ViewModel.Component;
using CommonServiceLocator;
using System.Timers;

namespace TorvoLia.ViewModel.Component
{
	public class YPHeaterViewModel:BaseViewModel, IYPBaseViewModel, IScriptComponent
	{
		#region Declarations
		/// <summary>
		/// Slot 0 backs Value. For YPScript components, SetValue copies every incoming value into
		/// the slots in order, and GetValue(nr) reads them 1-based.
		/// </summary>
		private double[] _Values = new double[10];
		/// <summary>
		/// LocalVar reads and writes only slot 5. The other slots are reachable only through
		/// LocalVars.
		/// </summary>
		private double[] _LocalVar = new double[6];
		/// <summary>
		/// Number of meaningful entries in _Values. It stays 1 unless a YPScript component receives
		/// a value, in which case SetValue sets it to the incoming count.
		/// </summary>
		private int _ValueCnt = 1;
			
		private bool _IsVisible = true;
		private bool _IsAddressEnabled = true;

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
		private string _Font;
		private bool _FontWeight;
		private double _FontSize;
		private int _TextAlignment;
		private string _FontColor;
		/// <summary>
		/// Set from the constructor. When false, UpdateValue rescales Value without rewriting Text,
		/// so the display changes only on the changed-or-forced path of SetValue.
		/// </summary>
		private bool UpdateOnSetValue;
		/// <summary>
		/// False until the first SetValue. SetDefault and an address change reset it. While it is
		/// false, components that read this value through GetComponentValue are queued to be re-run
		/// later.
		/// </summary>
		private bool ValueKnown;
		#endregion

		#region Constructor
		/// <summary>
		/// Starts with animation off but the component enabled. updateOnSet decides whether every
		/// rescale also refreshes Text.
		/// </summary>
		public YPHeaterViewModel(bool updateOnSet = true)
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

            // Designer preview only: gives a sample value, a color reference and an empty image,
            // so bindings show something without ComponentData.
            if (IsInDesignMode)
            {
                Value = 500;
                SetCurrent(new YPColorReference { Color ="#FFFF00"});
                CurrentImage = new YPImageViewModel();
            }
		}
        #endregion

        #region Reference data
        protected YPReference _CurrentReference;
        /// <summary>
        /// Only with two or more references can a value choose between them. UpdateOnValue skips
        /// reference selection otherwise.
        /// </summary>
        public bool CanChangeReference { get { return ComponentData.References.Count > 1; } }
		public virtual YPReference CurrentReference 
		{
			get { return _CurrentReference; }
            set 
			{
				Set(ref _CurrentReference, value);
			}
			
		}

		/// <summary>
		/// Uses the named Set overload so the notification is for CurrentReference. The
		/// type-specific follow-up runs only when the reference actually changes, so setting the
		/// same reference twice does not reload an image or overwrite Text.
		/// </summary>
		private void SetCurrent(YPReference current)
		{
			if (Set("CurrentReference", ref _CurrentReference, current))
			{
				if (current == null)
				{
					// A null reference clears Text only for text labels and combo boxes. Other
					// types keep their current text.
					if (Type == "YPTextLabel" || Type == "YPComboBox")
					{
						Text = "";
					}
				}
				else if (current is YPImageReference)
				{
					SetCurrentImage(current as YPImageReference);
				}
				else if (current is YPColorReference)
				{
					// CurrentColor has no setter, so its change must be raised here by hand.
					RaisePropertyChanged("CurrentColor");
				}
				else if (current is YPTextReference)
				{
					Text = ((YPTextReference)current).Text;
				}
			}
		}

		/// <summary>
		/// Null unless the current reference is a color reference.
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
		private YPImageViewModel _CurrentImage;
		public YPImageViewModel CurrentImage
		{
			get
			{
				return _CurrentImage;
			}
			set
			{
				Set(ref _CurrentImage, value);
			}
		}

        #endregion

        #region Suplementary Data
        public bool Enabled { get; set; }

        public int Interval { get; set; }

        public string Font
        {
            get { return _Font; }
            set { Set(ref _Font, value); }
        }

        public bool FontWeight
        {
            get { return _FontWeight; }
            set { Set(ref _FontWeight, value); }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set { Set(ref _FontSize, value); }
        }

        public int TextAlignment
        {
            get { return _TextAlignment; }
            set { Set(ref _TextAlignment, value); }
        }

        public string FontColor
        {
            get { return _FontColor; }
            set { Set(ref _FontColor, value); }
        }
        #endregion
        #region Properties
        public Guid ChildAddress { get; set; }

		public Guid ComponentID
		{
			// Guid.Empty until SetComponent has assigned ComponentData.
			get { return ComponentData != null ? ComponentData.ID : Guid.Empty; }
		}

		#region Local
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

		public int ValueCnt { get { return _ValueCnt; } set { _ValueCnt = value; } }

		public int DefaultValue { get; set; }

		private YPAddressValue _YPValue;
		/// <summary>
		/// The getter never returns null. While nothing is stored, each read builds a new
		/// YPAddressValue from DefaultValue, so changes made to that instance are lost unless it is
		/// assigned back, as SetValue(int) does.
		/// </summary>
		protected YPAddressValue YPValue 
		{
			get
			{
				return _YPValue != null ? _YPValue : new YPAddressValue(DefaultValue);
			}
			set
			{
				_YPValue = value;
			}
		}

		public virtual double Value 
        {
            // Without a stored value, slot 0 is refreshed from the first entry of a default-built
            // YPAddressValue on every read.
            get { if (!HasValue) { _Values[0] = YPValue.Values[0]; } return _Values[0]; }
            set{ Set(ref _Values[0], value); } 
        }
		/// <summary>
		/// Tests the backing field, because the YPValue getter always yields an object.
		/// </summary>
		public bool HasValue { get { return _YPValue != null; } }
		#endregion

		#region Address
		public bool HasAddress { get { return Address != null; } }
		public YPAddress Address { get; set; }
		#endregion

		#region Visual
		public bool IsTransparent
		{
			get { return _IsTransparent; }
			set
			{
				// BackgroundColor's getter depends on this flag, so its change is raised too.
				if (Set(ref _IsTransparent, value))
				{
					RaisePropertyChanged("BackgroundColor");
				}
			}
		}

		public string BackgroundColor
		{
			get
			{
				// While transparent, the stored color is kept but hidden behind a fixed
				// transparent color string, and it comes back when the flag is cleared.
				return IsTransparent ? "#00000000" : _BackgroundColor;
			}
			
			set
			{
				Set(ref _BackgroundColor, value);
			}
		}
		
		public string ComponentColor
		{
			get
			{
                return _ComponentColor;
            }
			
			set
			{
				Set(ref _ComponentColor, value);
			}
		}

		public virtual string Text 
		{
			get { return _Text; }
			set
			{
				Set(ref _Text, value);
			}
		}

		/// <summary>
		/// The setter fills Text only while Text is blank, so a "text" property wins over "caption"
		/// whichever order they are applied in.
		/// </summary>
		public string Caption
		{
			get { return Text; }
			set
			{
				if (string.IsNullOrWhiteSpace(Text))
				{
					Text = value;
				}
			}
		}
		#endregion

		public string GroupName { get; set; }

		public IYPBaseViewModel ParentComponent { get; set; }

		public int Orientation { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }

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

		
		/// <summary>
		/// With a GroupName, the group's "visible" property is looked up by name through the parent
		/// chain. A group that reports false hides this component even when its own flag is true.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				if (string.IsNullOrWhiteSpace(GroupName))
				{
					return _IsVisible;
				}
                object isVisible = GetPropertyValue(GroupName, "visible");
                if (isVisible!=null && (bool)isVisible==false)
                {
                    return false;
                }
                return _IsVisible;
            }
			set 
			{
				// Only YPLevel components tell their parent about a visibility change, and only
				// when the flag actually changed.
				if (Set(ref _IsVisible, value) && ParentComponent !=null && Type.Equals("YPLevel"))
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

		#region Local
		//internal references
		private bool DefaultSet { get; set; }
		private int Format { get; set; }
		#endregion
		
		protected bool IsInverse { get; set; }

		protected virtual int BitNr { get; set; }

		private double MeasuredValue1 { get; set; }
		private double MeasuredValue2 { get; set; }
		private double EngineeringValue1 { get; set; }
		private double EngineeringValue2 { get; set; }

		private bool SwapMsbLsb { get; set; }
		private string Masker { get; set; }

        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

		#endregion

		#region Functions

		#region Properties

		/// <summary>
		/// Type and Index are applied first. Then each property is applied in bag order, so a later
		/// key overrides an earlier one that sets the same property.
		/// </summary>
		public void SetProperties(YPStationComponent component)
		{
			Type = component.Type;
			Index = component.Index;
			foreach (KeyValuePair<string, string> datum in component.Properties)
			{
				SetProperty(datum.Key, datum.Value);
			}
		}

		/// <summary>
		/// Routing order: this component by name, else the parent chain, else a SetPropertyMessage
		/// broadcast for the screen.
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

            // Screen level can handle it
			Messenger.Default.Send(new SetPropertyMessage(component, element, value));

        }

        /// <summary>
        /// Same routing as OnSetProperty but without the broadcast. It returns false when no
        /// component in the chain matches.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
		{
			if (componentName.Equals(Name))
			{
				SetProperty(propertyName, value);
				return true;
			}
			return ParentComponent != null ? ParentComponent.SetPropertyValue(componentName, propertyName, value) : false;
		}

        private SelreRex.YPScript.LuaInterpreter luaInterpreter = new SelreRex.YPScript.LuaInterpreter();
		/// <summary>
		/// Returns false for an unknown key. Integer and font.size values are parsed with the
		/// current culture and throw on malformed text, while the measured and engineering values
		/// use the invariant culture, so "1.5" is always read with a dot.
		/// </summary>
		public bool SetProperty(string name, string value)
		{
			bool ret = true;
			// Keys are matched case-insensitively. "color" and "backgroundcolor" both set
			// BackgroundColor, and "alignment" and "textalignment" both set TextAlignment.
			switch (name.ToLower())
			{
				case "height":
					Height = Int32.Parse(value);
					break;
				case "width":
					Width = Int32.Parse(value);
					break;
				case "top":
					Top = Int32.Parse(value);
					break;
				case "left":
					Left = Int32.Parse(value);
					break;
				case "index":
					Index = Int32.Parse(value);
					break;
				case "name":
					Name = value;
					break;
				case "caption":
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
				case "font.name":
					Font= value;
					break;
				case "font.size":
					FontSize = Double.Parse(value);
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
					TextAlignment = Int32.Parse(value);
					break;
				case "groupname":
					GroupName = value;
					break;
				case "orientation":
					Orientation = Int32.Parse(value);
					break;
				case "addressenabled":
					IsAddressEnabled = value.Parse();
					break;
				case "min":
					Min = Int32.Parse(value);
					break;
				case "max":
					Max = Int32.Parse(value);
					break;
				case "inverse":
					IsInverse = value.Parse();
					break;
				case "swapmsblsb":
					SwapMsbLsb = value.Parse();
					break;
				case "bitnr":
					BitNr = Int32.Parse(value);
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
					Format = Int32.Parse(value);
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
                // Stores no value. It only runs the animation toggle or reference selection for
                // that number, as SetValue does at its end.
                case "value":
                    UpdateOnValue(Int32.Parse(value));
				    break;
                case "interval":
                    Interval = Int32.Parse(value);
                    break;
				default:
					ret = false;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Resolves by name up the parent chain. It returns null when no component matches, because
		/// the top of the chain has no parent.
		/// </summary>
		public virtual object GetPropertyValue(string component, string property)
		{
			if (Name.Equals(component))
			{
				return GetPropertyValue(property);
			}
			return ParentComponent?.GetPropertyValue(component, property);
		}

		/// <summary>
		/// Returns boxed values, or null for unknown keys. "componentcolor", "orientation" and
		/// "backgroundcolor" can be set but have no case here, so they also read as null.
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
			switch(propertyName.ToLower())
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
				// "font.height" is read-only: SetProperty has no case for it.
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
            }
			return null ;
		}

		#endregion

		#region Location



		public virtual void ParentPropertyChanged(string componentName, string propertyName)
		{
		}


		public virtual object GetOtherValue(string componentName, string propertyName)
		{
			if (ParentComponent != null)
			{
				return ParentComponent.GetOtherValue(componentName, propertyName);
			}
			return null;
		}
		#endregion

        #region Scripting
        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;
        /// <summary>
        /// Only YPScript components expose more than one value.
        /// </summary>
        public int GetValueCnt()
        {
            return Type.Equals("YPScript")  ? ValueCnt : 1;
        }
        /// <summary>
        /// nr is 1-based. With ValueCnt 3, nr 2 returns Values[1], while nr 0 or 4 falls back to
        /// Value.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr > 0 && GetValueCnt() >= nr)
            {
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
        /// Skipped while disabled or when the script is blank. A script exception is not rethrown
        /// but sent as a ServiceScriptExceptionEvent carrying the component name, the parent name
        /// and the script.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception e)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name,script));
                }
            }
        }
		
		public void RequestRefresh()
		{
			Messenger.Default.Send(new RequestRefreshMessage());
		}

		/// <summary>
		/// Writes a raw integer. The forced update reruns the value script and display even when
		/// the integer equals the stored one.
		/// </summary>
		public void SetValue(int newValue)
		{
			if (!HasValue)
			{
				// Without storing an instance first, the SetValue call below would change a
				// throwaway object from the YPValue getter.
				YPValue = new YPAddressValue();
			}
			YPValue.SetValue(newValue);
			SetValue(YPValue,true);
		}
        /// <summary>
        /// Needs ComponentData from SetComponent. It zeroes a held value, reapplies the stored
        /// properties and base address, and marks the value unknown. DefaultSet makes the next
        /// SetValue count as a change.
        /// </summary>
        public virtual void SetDefault()
        {
			if (HasValue)
			{
				SetValue(0);
			}
			SetProperties(ComponentData);
			Address = ComponentData.BaseAddress;
			ValueKnown = false;
            DefaultSet = true;
        }
        /// <summary>
        /// Adopts item as the stored value and subscribes to its changes. It rescales Value, and on
        /// a change or when update is set it runs the value script and refreshes Text. It always
        /// ends by reselecting the reference or animation state.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            // Computed before item replaces the stored value. With nothing stored yet, it always
            // counts as changed.
            bool changed = !HasValue || !item.Equals(YPValue);
            if (DefaultSet)
            {
                DefaultSet = false;
                changed = true;
            }
            // Detaching from the old value first keeps each value object from raising UpdateValue
            // more than once, or after it has been replaced.
            if (YPValue != null)
            {
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            }
			YPValue = item;
			if (YPValue!=null)
			{
				YPValue.OnValueChanged += YPValue_OnValueChanged;
			}
            
			UpdateValue();
			// On the first known value, every queued reader re-runs its OnGetValue script. The
			// queue is enumerated, not drained, so the same readers run again after ValueKnown is
			// reset.
			if (!ValueKnown)
			{
				ValueKnown = true;
				foreach( IScriptComponent component in CallWhenValueKnown)
				{
					component.RunValueScript();
				}
			}
			// For YPScript, every incoming value is copied, so GetValue(nr) can reach it.
			if (changed || update)
			{
				switch (Type)
				{
					case "YPScript":
						ValueCnt = item.Values.Count;
						for (int count = 0; count < item.Values.Count; count++)
						{
							_Values[count] =  item.Values[count];
						}
						break;
					default:
						break;
				}
				RunValueScript();
				UpdateDisplayValue();
			}
			// The scaled value is truncated to int before it selects a reference or toggles
			// animation.
			UpdateOnValue((int)Value);
        }

		/// <summary>
		/// Reads the raw value using Format and the byte-swap flag, then maps it to engineering
		/// units.
		/// </summary>
		private void UpdateValue()
		{
			Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
			if (UpdateOnSetValue)
			{
				UpdateDisplayValue();
			}
		}

		/// <summary>
		/// Fires when the stored value object changes by itself, so Value follows without SetValue
		/// being called.
		/// </summary>
		private void YPValue_OnValueChanged()
		{
			UpdateValue();
		}

		/// <summary>
		/// The order matters: the address and properties (including Type) must be in place before
		/// SetFirst picks the initial reference from ComponentData.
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
		/// Routes by name up the parent chain. It does nothing when no component matches.
		/// </summary>
		public void SetComponentValue(string componentName, int value)
		{
			if (Name.Equals(componentName))
			{
				SetValue(value);
			}
			else if (ParentComponent!= null)
			{
				ParentComponent.SetComponentValue(componentName, value);
			}
		}

		/// <summary>
		/// Returns 0 when no component in the chain has targetName.
		/// </summary>
		public double GetComponentValue(string targetName, IScriptComponent caller)
		{
			if (Name.Equals(targetName))
			{
				// A reader that asks before this value is known is queued once, so its script can
				// re-run when the value arrives. Self-reads are never queued.
				if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
				{
					CallWhenValueKnown.Enqueue(caller);
				}
				// This component reads its own scaled Value. Others get GetValue(), which runs
				// OnSetValue and converts back to raw units before Format is applied.
				return caller.Equals(this) ? Value : GetValue().GetValue(Format, SwapMsbLsb);
			}
			else if (ParentComponent != null)
			{
				return ParentComponent.GetComponentValue(targetName, caller);
			}
			return 0;
		}
		#endregion

		#region Image
		/// <summary>
		/// For YPAnimate, bit 0 of the value switches the cycling timer on or off: 5 starts it, 4
		/// stops it. Other types pick a reference by value when there is more than one.
		/// </summary>
		private void UpdateOnValue(int newValue)
		{		
			switch (Type)
			{
				case "YPAnimate":
					// Acts only when bit 0 differs from the current state, so repeated values do
					// not restart the timer.
					if (Enabled != ((newValue & 1) != 0))
					{
						Enabled = (newValue & 1) != 0;
						if (Enabled)
						{
							if (AnimateTimer == null)
							{
								// The timer is created once and reused. Interval is applied only
								// at creation, and only if positive.
								AnimateTimer = new Timer();
								if (Interval > 0) AnimateTimer.Interval = Interval;
								AnimateTimer.Elapsed +=AnimateTimer_Tick;
							}
							AnimateTimer.Start();
						}
						else
						{
							if (AnimateTimer != null)
							{
								AnimateTimer.Stop();
							}
							// Stopping the animation returns the display to the default or first
							// reference.
							SetFirst();
						}
					}
					break;
				default:
					if (CanChangeReference)
					{
						SetNew(newValue);
					}
					break;
			}
		}

		private Timer AnimateTimer;
		
		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, so SetNext and its notifications
		/// run there.
		/// </summary>
		private void AnimateTimer_Tick(object sender, object e)
		{
			SetNext();
		}

		/// <summary>
		/// Prefers the reference marked IsDefault, else the first in the list. It does nothing when
		/// the list is empty.
		/// </summary>
		public void SetFirst()
		{
			if (ComponentData.References.Count > 0)
			{
				YPReference reference = ComponentData.References.FirstOrDefault(x => x.IsDefault);
				if (reference == null)
				{
					foreach (YPReference currentReference in ComponentData.References)
					{
						reference = currentReference;
						break;
					}
				}
				{
					if (reference != null)
					{
						SetCurrent(reference);
					}
				}
            }
		}

		/// <summary>
		/// Keeps the current reference if it is a non-default one that still matches the value
		/// (tested as a byte). Otherwise it takes the first non-default reference that matches,
		/// else falls back to SetFirst.
		/// </summary>
		public void SetNew(int value)
		{
			if (CurrentReference == null || CurrentReference.IsDefault || !CurrentReference.IsSet((byte) value))
			{
				bool found = false;
                foreach (YPReference currentReference in ComponentData.References.Where(anitem => !anitem.IsDefault))
				{
					if ((currentReference).IsSet(value))
					{
						found = true;
						SetCurrent(currentReference);
						break; 
					}
				}
				if (!found)
				{
					SetFirst();
				}
			}
		}

		/// <summary>
		/// Cycles forward and wraps to index 1. With three references, index 2 moves to 1, so index
		/// 0 is reached only when the current reference is missing from the list (IndexOf gives -1,
		/// then 0).
		/// </summary>
		public void SetNext()
		{
			int current = ComponentData.References.IndexOf(CurrentReference);
			current++;
			if (current >= ComponentData.References.Count)
			{
				current = 1;
			}
			SetCurrent(ComponentData.References[current]);
		}

		/// <summary>
		/// Takes the image view model registered under the image ID and loads it from the screen's
		/// image list only if it is not loaded yet. CurrentImage is set after the load completes,
		/// or to the unloaded image when no data matches.
		/// </summary>
		public async void SetCurrentImage(YPImageReference reference)
		{
			YPImageViewModel image = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}",reference.ImageID));
			if (!image.Loaded) 			{
				YPImageValue imageData = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
				if (imageData != null) { await image.SetImage(imageData);}
			}
			CurrentImage = image;
		}
		#endregion
	    #region Format and conversion

	    /// <summary>
	    /// Types whose Text is a label, caption or choice keep their text. All others show the
	    /// formatted Value.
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
	    /// Runs OnSetValue first, so the script can change Value before it is converted back to raw
	    /// units and truncated to int. Without a stored value, the result is a fresh object that is
	    /// not kept.
	    /// </summary>
	    public YPAddressValue GetValue()
		{
			RunScript(OnSetValue);
			double uncalculatedValue = GetUncalculatedValue(Value);

			var result = YPValue;
			result.SetValue((int)uncalculatedValue);
			return result;
		}
		
		/// <summary>
		/// Same name routing as GetPropertyValue(component, property): this component first, then
		/// the parent, else null.
		/// </summary>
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

		#region Masker
		/// <summary>
		/// '#' and '*' count as digits. Any other character becomes the separator, and digits after
		/// it count as decimals. Mask "###.#" gives preCount 3, secCount 1, separator '.'. An empty
		/// mask gives 0, 0 and '.'.
		/// </summary>
		private void GetCounts(out int preCount, out int secCount, out char seperator)
		{
			bool decimals = false;
			seperator = '.';
			preCount = 0;
			secCount = 0;
			if (string.IsNullOrWhiteSpace(Masker))
			{
				return;
			}
			foreach(char currentChar in Masker)
			{
				if (currentChar=='#' || currentChar == '*')
				{
					if (decimals)
					{
						secCount++;
					}
					else
					{
						preCount++;
					}
				
				}
				else
				{
					seperator = currentChar;
					decimals = true;
				}
			}
		}

		/// <summary>
		/// Treats the value as fixed point. With mask "###.#", 1234 gives divider 10 and integer
		/// part 123; the decimals are 1234-1230=4, so the result is "123.4". For -1234 the
		/// magnitude is formatted and "-" is prefixed, giving "-123.4".
		/// </summary>
		private string GetDisplayValue(double value)
		{
			if (string.IsNullOrWhiteSpace(Masker))
			{
				return string.Format("{0}",value);
			}

			int preCount, secCount;
			char seperator;
			GetCounts(out preCount, out secCount, out seperator);

			if (secCount > 0)
			{
				double divider = Math.Pow(10, secCount);
				double tempValue = value / divider;
				bool neg = tempValue<0;
				if (tempValue<0)
				{
					tempValue *= -1; 
				}
				double trunceValue = Math.Floor(tempValue);
				// Math.Abs keeps the decimals positive, since the sign is added separately.
				double decimals = Math.Floor(Math.Abs(value) - (trunceValue * divider));
				return (neg ? "-" : "") + string.Format("{0"+GetZeros(preCount)+"}{1}{2"+GetZeros(secCount)+"}", trunceValue,seperator, decimals);
			}
			return string.Format("{0"+GetZeros(preCount)+"}",value);
		}
		/// <summary>
		/// Builds a zero-padding format suffix: 3 gives ":000", so 5 formats as "005". 0 gives no
		/// suffix.
		/// </summary>
		private string GetZeros(int count)
		{
			if (count == 0)
			{
				return "";
			}
			string ret = ":";
			for(int x=0;x< count; x++)
			{
				ret += "0";
			}
			return ret;
		}

		/// <summary>
		/// Keeps only digits and '-', so "12 °C" becomes "12".
		/// </summary>
		public string StripString(string value)
		{
			return new string(value.Where(c => Char.IsDigit(c) || (c == '-')).ToArray());
		}

		/// <summary>
		/// Reverses GetDisplayValue. With mask "###.#", "123.4" is split on '.', rejoined with the
		/// current culture's decimal separator, parsed as 123.4, then multiplied by 10 to give
		/// 1234. Blank input gives 0 and false.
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
			string[] values = value.Split(seperator);
			bool ret = double.TryParse(values.Length > 1 ? string.Format("{0}{1}{2}", StripString(values[0]), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StripString(values[1])) : StripString(value), out newValue);
			if (ret && secCount > 0)
			{
				double multiplier = Math.Pow(10, secCount);
				newValue = newValue * multiplier;
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Linear map from measured to engineering units, skipped when the measured span is zero.
		/// With measured 0–4095 and engineering 0–100, 2048 becomes about 50.01.
		/// </summary>
		private double GetCalculatedValue(double value)
		{
			double newValue = value;

			if (MeasuredValue2 - MeasuredValue1 != 0)
			{
				newValue =
					EngineeringValue1 +
					(newValue - MeasuredValue1)*
					((EngineeringValue2 - EngineeringValue1)/(MeasuredValue2 - MeasuredValue1));
			}
			return newValue;
		}

		/// <summary>
		/// Inverse of GetCalculatedValue, clamped to Min and Max first. Both clamp and map are
		/// skipped when the engineering span is zero. With the ranges above, 50 becomes 2047.5,
		/// which GetValue truncates to 2047.
		/// </summary>
		private double GetUncalculatedValue(double Input)
		{
			double newValue = Input;

			if (EngineeringValue2 - EngineeringValue1 != 0)
			{
				if (newValue > Max)
				{
					newValue = Max;
				}
				if (newValue < Min)
				{
					newValue = Min;
				}
				newValue =
					MeasuredValue1 +
					(newValue - EngineeringValue1)*
					((MeasuredValue2 - MeasuredValue1)/(EngineeringValue2 - EngineeringValue1));
			}
			return newValue;
		}
		#endregion

		#region Address

		/// <summary>
		/// Marks the value unknown when the address is new or differs. With no address, one is
		/// created from the string and true is returned. Otherwise it returns whether the address
		/// changed, then passes unmatched names up the parent chain.
		/// </summary>
		public bool SetComponentAddress(string component, string newAddress)
		{
			if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
			{
				
				ValueKnown = false;
			}
			if (Name.Equals(component))
			{
				if (!HasAddress)
				{
					Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
					return true;
				}
				bool changed = !Address.Equals(newAddress);
				Address.SetAddress(newAddress);
				return changed;
			}
			return ParentComponent != null ? ParentComponent.SetComponentAddress(component, newAddress) : false;
		}
		#endregion

		#region IBase
		/// <summary>
		/// Only the animation timer is released here. Event subscriptions on the stored value stay
		/// in place.
		/// </summary>
		public virtual void Dispose()
		{
			AnimateTimer?.Dispose();
		}
		#endregion
    }
  #endregion
}
