/*
 * Backs one screen component described by a YPStationComponent. SetComponent stores the
 * description and applies its string properties through SetProperty, and GetPropertyValue reads
 * the same keys back for scripts. A raw YPAddressValue arrives through SetValue or its change
 * event; it is decoded with Format and SwapMsbLsb, scaled linearly from the measured range to the
 * engineering range, stored in Value and formatted into Text through the mask. GetValue works the
 * other way: it runs the OnSetValue script and scales Value back to a raw value. Requests that
 * name another component go up the ParentComponent chain.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using DataModel.ViewModel;
using SelreRex.Messaging;
using SelreRex.YPScript;
using SelreRex.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DataModel.Model;

namespace TorvoLia.ViewModel.Component
{
	public class YPBaseScriptViewModel : BaseViewModel, SelreRex.ViewModel.IYPBaseViewModel, IBase, IDisposable, SelreRex.ViewModel.IScriptComponent 
	{
		/// <summary>
		/// Slot 0 backs Value. Only a "YPScript" component uses the later slots, up to ValueCnt of
		/// them, which SetValue copies from the incoming value.
		/// </summary>
		private double[] _Values = new double[10];
		private double[] _LocalVar = new double[6];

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

		#region Fonts

		public string Font
		{
			get => _Font;
			set => Set(ref _Font, value);
		}

		public bool FontWeight
		{
			get => _FontWeight;
			set => Set(ref _FontWeight, value);
		}

		public double FontSize
		{
			get => _FontSize;
			set => Set(ref _FontSize, value);
		}

		public int TextAlignment
		{
			get => _TextAlignment;
			set => Set(ref _TextAlignment, value);
		}

		public string FontColor
		{
			get => _FontColor;
			set => Set(ref _FontColor, value);
		}

		#endregion Fonts

		public Guid ChildAddress { get; set; }

		public Guid ComponentID 
		{
			get 
			{
				if (ComponentData != null) {
					return ComponentData.ID;
				}
				return Guid.Empty;
			}
		}

		public double[] LocalVars 
		{
			get { return _LocalVar; }
		}

		public double[] Values 
		{
			get { return _Values; }
		}

		/// <summary>
		/// Maps the single LocalVar property onto the last of the six LocalVars slots.
		/// </summary>
		public double LocalVar 
		{
			get { return LocalVars [5]; }
			set { LocalVars [5] = value; }
		}

		public int ValueCnt 
		{
			get { return _ValueCnt; }
			set { _ValueCnt = value; }
		}

		public int DefaultValue { get; set; }

		/// <summary>
		/// Never returns null: when nothing is held, it returns a fresh YPAddressValue built from
		/// DefaultValue. That object is not stored, so HasValue stays false.
		/// </summary>
		protected YPAddressValue YPValue 
		{
			get {
				YPAddressValue value = _YPValue;
				if (value == null) {
					value = new YPAddressValue (DefaultValue);
				}
				return value;
			}
			set { _YPValue = value; }
		}

		#region Value 
		public virtual double Value 
		{
			get 
			{
				// With no held value, slot 0 is refreshed from a default-built value on every
				// read, so a value written earlier through the setter does not last.
				if (!HasValue) {
					_Values [0] = YPValue.Values [0];
				}
				return _Values [0];
			}
			set => Set (ref _Values [0], value);
		}
		public bool HasValue 
		{
			get { return _YPValue != null; }
		}

		#endregion Value

		#region Address
		public bool HasAddress {
			get { return Address != null; }
		}

		public YPAddress Address { get; set; }
		#endregion
		#region Colors
		/// <summary>
		/// BackgroundColor's getter depends on this flag, so a real change also announces
		/// BackgroundColor to bound views.
		/// </summary>
		public bool IsTransparent 
		{
			get { return _IsTransparent; }
			set {
				if (Set (ref _IsTransparent, value)) {
					RaisePropertyChanged ("BackgroundColor");
				}
			}
		}

		public string BackgroundColor 
		{
			// A fully transparent ARGB colour replaces the stored colour while transparent; the
			// stored colour is kept for when the flag is cleared.
			get { return IsTransparent ? "#00000000" : _BackgroundColor; }
			set { Set (ref _BackgroundColor, value);
			}
		}

		public string ComponentColor 
		{
			get =>  _ComponentColor;
			set => Set (ref _ComponentColor, value);
		}
		#endregion Colors

		#region Content text
		public virtual string Text
		{
			get => _Text;
			set => Set (ref _Text, value);
		}

		/// <summary>
		/// Caption only fills an empty or whitespace Text. A "text" property applied before
		/// "caption" therefore wins, and a later "text" still overwrites the caption.
		/// </summary>
		public string Caption 
		{
			get =>  Text; 
			set {
				if (string.IsNullOrWhiteSpace (Text)) {
					Text = value;
				}
			}
		}

		#endregion Content text
		public SelreRex.ViewModel.IYPBaseViewModel ParentComponent { get; set; }

		public int Orientation { get; set; }

		public string Name { get; set; }

		public string Type { get; set; }

		public string GroupName { get; set; }

		public virtual bool IsEnabled 
		{
			get => _IsEnabled;
			set {
				Set (ref _IsEnabled, value);
			}
		}

		public int Height {
			get => _Height;
			set => Set (ref _Height, value);
		}

		public int Width {
			get => _Width;
			set => Set (ref _Width, value);
		}

		public int Top {
			get => _Top;
			set => Set (ref _Top, value);
		}

		public int Left {
			get => _Left;
			set => Set (ref _Left, value);
		}

		public int Index 
		{
			get => _Index;
			set => Set (ref _Index, value);
		}

		public bool IsAddressEnabled 
		{
			get => _IsAddressEnabled;
			set => Set (ref _IsAddressEnabled, value);
		}

		public bool IsVisible
		{
			get
			{
				// With a group set, the component named by GroupName is looked up through the
				// parent chain. A "visible" of false hides this component whatever its own flag
				// says; a missing group or a null answer leaves its own flag in charge.
				if (string.IsNullOrWhiteSpace(GroupName))
				{
					return _IsVisible;
				}
				else
				{
					var value = GetPropertyValue(GroupName, "visible");
					if (value != null)
					{
						if (!(bool)value)
							return false;
					}
					return _IsVisible;
				}
			}
			set
			{
				if (Set(ref _IsVisible, value))
				{
					// Only "YPLevel" components report a visibility change to their parent, and
					// only when the value really changed.
					if (!(ParentComponent == null) && Type.Equals("YPLevel"))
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
		private LuaInterpreter luaInterpreter = new LuaInterpreter();
		private bool DefaultSet { get; set; }
		private int Format { get; set; }
		protected bool IsInverse { get; set; }
		protected virtual int BitNr { get; set; }
		private double MeasuredValue1 { get; set; }
		private double MeasuredValue2 { get; set; }
		private double EngineeringValue1 { get; set; }
		private double EngineeringValue2 { get; set; }
		private bool SwapMsbLsb { get; set; }

		private string Masker { get; set; }

		private Queue<SelreRex.ViewModel.IScriptComponent> CallWhenValueKnown { get; set; }

		private int _ValueCnt = 1;

		private bool _IsVisible = true;
		private bool _IsAddressEnabled = true;

		/// <summary>
		/// updateOnSet decides whether every decoded value also rewrites Text at once. When it is
		/// false, Text is refreshed only when SetValue sees a change. In design mode a sample value
		/// of 500 is shown.
		/// </summary>
		public YPBaseScriptViewModel(bool updateOnSet = true) : base()
		{
			IsEnabled = true;
			TimerDisabled = false;
			DefaultSet = false;
			DefaultValue = 0;
			MeasuredValue1 = 0d;
			MeasuredValue2 = 0d;
			EngineeringValue1 = 0d;
			EngineeringValue2 = 0d;
			SwapMsbLsb = false;
			ValueKnown = false;
			UpdateOnSetValue = updateOnSet;
			CallWhenValueKnown = new Queue<SelreRex.ViewModel.IScriptComponent>();
			if (IsInDesignMode) {
				Value = 500;
			}
		}



		public void SetProperties(YPStationComponent component)
		{
			Type = component.Type;
			Index = component.Index;
			foreach (var prop in component.Properties) {
				SetProperty(prop.Key, prop.Value);
			}
		}

		/// <summary>
		/// Routes a property write by component name: it applies here on a match, otherwise goes to
		/// the parent, and at the root of the chain it is broadcast as a SetPropertyMessage for
		/// some other receiver.
		/// </summary>
		public void OnSetProperty(string component, string element, string value)
		{
			if (component.Equals(Name)) {
				SetProperty(element, value);
			} else if (ParentComponent != null) {
				ParentComponent.OnSetProperty(component, element, value);
			} else {
				Messenger.Default.Send(new SetPropertyMessage(component, element, value));
			}
		}

		/// <summary>
		/// Returns true only if some component in the chain has the name. Unlike OnSetProperty,
		/// nothing is broadcast when no component matches.
		/// </summary>
		public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
		{
			if (componentName.Equals(Name)) {
				SetProperty(propertyName, value);
				return true;
			}
			return ParentComponent != null && ParentComponent.SetPropertyValue(componentName,propertyName,value);
		}

		/// <summary>
		/// Keys are matched case-insensitively. Returns false for an unknown key and leaves state
		/// untouched. Integer keys are parsed with the current culture, but the four scaling values
		/// use the invariant culture, so "0.5" reads the same on every machine.
		/// </summary>
		public bool SetProperty(string name, string value)
		{
			bool found = true;
			switch (name.ToLower()) {
			case "value":
				// "value" only seeds DefaultValue, which the YPValue getter uses while no real
				// value is held. It also marks the value as known.
				ValueKnown = true;
			    DefaultValue = int.Parse (value);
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
				Caption = value;
			    break;
			case "componentcolor":
				ComponentColor = value;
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
			//Scripts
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
			// "color" and "backgroundcolor" both set the same colour. GetPropertyValue reads it
			// back only under "color".
			case "color":
				BackgroundColor = value;
				break;
			case "backgroundcolor":
				BackgroundColor = value;
				break;
			case "font.name":
				Font = value;
				break;
			case "font.bold":
				FontWeight = value.Parse ();
				break;
			default:
				found = false;
				break;
			}
			return found;
		}

		public virtual object GetPropertyValue(string component, string property)
		{
			// Answers for this component on a name match, otherwise asks the parent. Returns null
			// when the chain ends without a match.
			return Name.Equals(component) ? GetPropertyValue(property) : ParentComponent?.GetPropertyValue(component ,property);
		}

		/// <summary>
		/// Returns null for unknown names. "font.height" is a read-only alias for FontSize, since
		/// SetProperty has no such key.
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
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
				case "type":
					return Type;
				case "text":
					return Text;
				case "font.height":
				case "font.size":
					return FontSize;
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
				case "color":
					return BackgroundColor;
				case "font.name":
					return Font;
				case "font.bold":
					return FontWeight;
			}
			return null;
		}

		public virtual void ParentPropertyChanged(string componentName, string propertyName)
		{
		}

		public virtual object GetOtherValue(string componentName, string propertyName)
		{
			return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
		}

		/// <summary>
		/// Only "YPScript" components expose several values; every other type reports one.
		/// </summary>
		public int GetValueCnt()
		{
            return Type.Equals("YPScript") ? ValueCnt : 1;
		}

		/// <summary>
		/// nr is 1-based. With nr from 1 to GetValueCnt() it returns the stored slot directly, so
		/// nr 1 gives slot 0 without the fallback the Value getter applies. Zero, negative or
		/// too-large numbers fall back to Value.
		/// </summary>
		public double GetValue(int nr)
		{
			return (nr > 0 && GetValueCnt() >= nr) ? Values[nr-1] : Value;
		}

		public void ShowForm(string formName)
		{
			Messenger.Default.Send (new ShowFormMessage (formName));
		}

		public void CloseForm(string formName = null)
		{
			Messenger.Default.Send (new CloseFormMessage (formName, false));
		}

		public void RunValueScript()
		{
			RunScript (OnGetValue);
		}

		/// <summary>
		/// Nothing runs while the component is disabled or the script is blank. Script exceptions
		/// are not rethrown; they are sent as a ServiceScriptExceptionEvent naming this component,
		/// its parent and the script.
		/// </summary>
		protected void RunScript(string script)
		{
			if (IsEnabled && !string.IsNullOrWhiteSpace (script)) {
				try {
					luaInterpreter.Execute (script, this);
				} catch (Exception e) {
					Messenger.Default.Send<DataModel.Data.ServiceEvent>(new DataModel.Data.ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name, script));
				}
			}
		}

		public void RequestRefresh()
		{
			Messenger.Default.Send (new RequestRefreshMessage ());
		}



		/// <summary>
		/// Creates a value holder when none is held, then goes through the full SetValue path with
		/// update forced, so scripts and the display always rerun.
		/// </summary>
		public void SetValue(int newValue)
		{
			if (!HasValue) {
				YPValue = new YPAddressValue ();
			}
			YPValue.SetValue (newValue);
			SetValue (YPValue, true);
		}

		/// <summary>
		/// Needs ComponentData, so SetComponent must have run first. It zeroes a held value,
		/// reapplies the original properties and base address, and sets DefaultSet so the next
		/// SetValue is treated as a change even if it equals the current value.
		/// </summary>
		public virtual void SetDefault()
		{
			if (HasValue) {
				SetValue (0);
			}
			SetProperties (ComponentData);
			Address = ComponentData.BaseAddress;
			ValueKnown = false;
			DefaultSet = true;
		}

		public void SetValue(YPAddressValue item, bool update = false)
		{
			// Change is measured against the old value before it is replaced; with no held value,
			// any incoming value counts as a change.
			var changed = HasValue ? !item.Equals (YPValue) : true;
			if (DefaultSet) {
				DefaultSet = false;
				changed = true;
			}
			// Detaches the handler from the outgoing value so its later changes no longer drive
			// UpdateValue on this component.
			if (YPValue != null) {
				YPValue.OnValueChanged -= YPValue_OnValueChanged;
			}
			YPValue = item;
			if (YPValue != null) {
				YPValue.OnValueChanged += YPValue_OnValueChanged;
			}
			UpdateValue ();
			if (!ValueKnown) {
				ValueKnown = true;
			}

			if (changed || update) {
				// For a script component, all incoming raw values overwrite the value slots,
				// including slot 0, which UpdateValue has just set to the scaled value. The copy
				// relies on at most ten values arriving.
				if (Type == "YPScript") {
					ValueCnt = item.Values.Count;
					for (int i = 0; i < item.Values.Count; i++) {
						_Values [i] = item.Values [i];
					}
				}
				// Components that read this value through GetComponentValue have their OnGetValue
				// scripts rerun first, then this component's own script runs and the text is
				// refreshed.
				foreach (var comp in CallWhenValueKnown) {
					comp.RunValueScript ();
				}
				RunValueScript ();
				UpdateDisplayValue ();
			}
		}

		private bool UpdateOnSetValue;
		private bool ValueKnown;

		/// <summary>
		/// Used both by SetValue and by the held value's change event, so a value that changes in
		/// place also updates Value.
		/// </summary>
		private void UpdateValue()
		{
			Value = GetCalculatedValue (YPValue.GetValue (Format, SwapMsbLsb));
			if (UpdateOnSetValue) {
				UpdateDisplayValue ();
			}
		}

		private void YPValue_OnValueChanged()
		{
			UpdateValue ();
		}

		public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
		{
			ComponentData = component;
			ScreenData = screen;
			Address = ComponentData.BaseAddress; 
			SetProperties (ComponentData);
		}

		public void SetComponentValue(string componentName, int value)
		{
			if (Name.Equals(componentName)) {
				SetValue (value);
			} else if (ParentComponent != null) {
				ParentComponent.SetComponentValue (componentName, value);
			}
		}

		public double GetComponentValue(string targetName, SelreRex.ViewModel.IScriptComponent caller)
		{
			if (Name.Equals(targetName)) {
				// Registers each distinct foreign caller once, so it is re-evaluated whenever this
				// component's value changes later. Self-reads are excluded, so a script reading
				// its own component does not trigger itself again.
				if (!CallWhenValueKnown.Contains (caller) && !caller.Equals (this)) {
					CallWhenValueKnown.Enqueue (caller);
				}
				if (caller.Equals (this)) {
					return Value;
				}
				// A read from another component returns the raw value that GetValue produces. That
				// runs this component's OnSetValue script and writes the unscaled value into the
				// held value as a side effect. When no component in the chain matches, the result
				// is 0.
				return GetValue().GetValue(Format, SwapMsbLsb);
			} 
			else if (ParentComponent != null)
			{
				return ParentComponent.GetComponentValue(targetName, caller);
			}
			return 0d;
		}

		public void UpdateDisplayValue()
		{
			// Buttons, check boxes, radio buttons, combo boxes and text labels keep their own
			// Text; every other type shows the formatted value.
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

		/// <summary>
		/// Runs OnSetValue so a script can adjust Value first, then converts it back to raw units.
		/// The cast truncates: 2047.5 becomes 2047. The returned object is the held value itself,
		/// not a copy.
		/// </summary>
		public YPAddressValue GetValue()
		{
			RunScript (OnSetValue);
			var value = GetUncalculatedValue (Value);
			var result = YPValue;
			result.SetValue ((int)value); 
			return result;
		}

		public virtual object GetComponentPropertyValue (string componentName, string propertyName)
		{
			if (componentName.Equals (Name)) {
				return GetPropertyValue (propertyName);
			} else if (ParentComponent != null) {
				return ParentComponent.GetComponentPropertyValue (componentName, propertyName);
			}
			return null;
		}

		/// <summary>
		/// '#' and '*' count digit positions. Any other character becomes the separator and
		/// switches counting to the fractional part, and the last such character wins. "###.##"
		/// gives 3, 2 and '.'; an empty mask gives 0, 0 and '.'.
		/// </summary>
		private void GetCounts(out int preCount, out int secCount, out char seperator)
		{
			bool afterSeperator = false;
			seperator = '.';
			preCount = 0;
			secCount = 0;
			if (string.IsNullOrWhiteSpace (Masker)) {
				return;
			}

			for (int i = 0; i < Masker.Length; i++) {
				char c = Masker [i];
				if (c == '#' || c == '*') {
					if (afterSeperator) {
						secCount++;
					} else {
						preCount++;
					}
				} else {
					seperator = c;
					afterSeperator = true;
				}
			}
		}

		private string GetDisplayValue(double value)
		{
			if (string.IsNullOrWhiteSpace (Masker)) {
				return $"{value}";
			}
			int preCount, secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);

			// The fractional digits are taken from the integer value itself. With mask "###.##"
			// and value -12345: faktor 100, sec 123.45 after the sign is removed, pre 123,
			// afterValue 45, giving "-123.45".
			if (secCount > 0) {
				var faktor = Math.Pow (10, secCount);
				var sec = value / faktor;
				bool neg = false;
				if (sec < 0) {
					neg = true;
					sec *= -1;
				}
				var pre = Math.Floor (sec);
				var afterValue = Math.Floor (Math.Abs(value) - pre * faktor);
				return (neg ? "-" : "") + string.Format ("{0" + GetZeros (preCount) + "}{1}{2" + GetZeros (secCount) + "}", pre, seperator, afterValue);
			}
			return string.Format("{0"+GetZeros(preCount)+"}", value);
		}

		/// <summary>
		/// Builds a zero-padding format suffix: 3 gives ":000". Zero gives no suffix, so the value
		/// is printed unpadded.
		/// </summary>
		private string GetZeros(int count)
		{
			if (count == 0) {
				return "";
			}

			string value = ":";
			for (int i = 0; i < count; i++) {
				value += "0";
			}
			return value;
		}

		/// <summary>
		/// Keeps only digits and minus signs, so "12 V" becomes "12".
		/// </summary>
		public string StripString(string value)
		{
			return new string (value.Where (c => char.IsDigit (c) || c == '-').ToArray ());
		}

		/// <summary>
		/// Reverses GetDisplayValue. With mask "###.##", "123.45" splits on '.' and is rejoined
		/// with the current culture's decimal separator so double.TryParse accepts it. The result
		/// 123.45 is multiplied by 100, giving about 12345. Blank input returns false with 0.
		/// </summary>
		public bool TryGetOriginalValue(string value, out double newValue)
		{
			if (string.IsNullOrWhiteSpace (value)) {
				newValue = 0.0d;
				return false;
			}
			int preCount, secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);

			var splitted = value.Split (new[] { seperator });
			var result = double.TryParse (splitted.Length > 1 ? string.Format ("{0}{1}{2}", StripString (splitted [0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString (splitted [1])) : StripString(value), out newValue);
		
			if (result && secCount > 0) {
				var faktor = Math.Pow (10, secCount);
				newValue = newValue * faktor;
			}
			return result;
		}

		/// <summary>
		/// Maps the measured range onto the engineering range. Measured 0–4095 to engineering 0–100
		/// turns raw 2048 into about 50.01. When both measured points are equal, the value passes
		/// through unscaled.
		/// </summary>
		private double GetCalculatedValue(double value)
		{
			double newValue = value;
			if (MeasuredValue2 - MeasuredValue1 != 0) {
				newValue = EngineeringValue1 + (newValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
			}
			return newValue;
		}

		/// <summary>
		/// Inverse of GetCalculatedValue. The input is first clamped to Min–Max, but only when an
		/// engineering range is set, so with Min and Max left at 0 every value clamps to 0.
		/// Engineering 50 on the range above gives 2047.5.
		/// </summary>
		private double GetUncalculatedValue (double Input)
		{
			var newValue = Input;
			if (EngineeringValue2 - EngineeringValue1 != 0) {
				if (newValue > Max) {
					newValue = Max;
				}
				if (newValue < Min) {
					newValue = Min;
				}
				newValue = MeasuredValue1 + (newValue - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
			}
			return newValue;
		}

        #region YPScript

		

		public bool SetComponentAddress(string component, string newAddress)
		{
			// Marks the value as unknown when this component gets its first address or a different
			// one. The return value reports whether an address was created or changed.
			if (Name.Equals (component) && (!HasAddress || !Address.Equals(newAddress))) {
				ValueKnown = false;
			}
			if (Name.Equals(component)) {
				if (!HasAddress) {
					Address = new YPAddress (newAddress, BaseAddress.BaseTypeWord, false);
					return true;
				} else {
					var changed = !Address.Equals (newAddress);
					Address.SetAddress (newAddress);
					return changed;
				}
			} else {
				return ParentComponent != null && ParentComponent.SetComponentAddress (component, newAddress);
			}
}

		#endregion YPScript

		protected YPStationComponent ComponentData;
		protected YPStationScreen ScreenData;

		private YPAddressValue _YPValue;
		public virtual void Dispose()
		{
		}

	}
}
