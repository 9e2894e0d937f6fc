/*
 * Drives one screen component from a device value. SetComponent loads the component data and its
 * properties and selects the first reference. SetValue takes in a raw address value, scales it
 * from the measured range to the engineering range, runs the OnGetValue Lua script, and picks the
 * reference (image, color or text) that matches the value's bits; "YPAnimate" components instead
 * cycle references on a timer. GetValue reverses the scaling so the value can be written back.
 * Name-based property, value and address requests that don't match this component's Name are
 * passed up the ParentComponent chain.
 */
using System;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using DataModel.Model;
using DataModel.ViewModel;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using SelreRex.YPScript;
using System.Globalization;
using System.Linq;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using DataModel.Data;

namespace TorvoLia.ViewModel.Component
{
	public class YPComboBoxViewModel : BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent, IEditComponent
	{
		#region Properties

		/// <summary>
		/// Set by SetComponent; ComponentData is dereferenced by References, CanChangeReference,
		/// SetFirst, SetNew, SetNext and SetDefault, so those need SetComponent to have run first.
		/// </summary>
		protected YPStationScreen ScreenData;
		protected YPStationComponent ComponentData;

		protected YPReference _CurrentReference;
		public virtual YPReference CurrentReference {
			get {
				return _CurrentReference;
			}
			set {
				// Only a real change marks the component as edited; SetCurrent writes the backing
				// field directly so that value-driven selection does not count as an edit.
				if (Set (ref _CurrentReference, value)) {
					EditChanged = true;
				}
			}
		}

		public List<YPReference> References {
			get {
				return ComponentData.References;
			}
		}

		public bool CanChangeReference {
			get {
				// With zero or one reference there is nothing to choose between, so UpdateOnValue
				// skips SetNew.
				return ComponentData.References.Count > 1;
			}
		}

		private bool _EditChanged = false;
		public bool EditChanged {
			get {
				return _EditChanged;
			}
			set {
				if (Set (ref _EditChanged, value)) {
					if (IsEnabled) {
						// The message goes to listeners registered under the parent's ID token;
						// ParentComponent is dereferenced here, so an enabled component needs a
						// parent when this flag flips.
						Messenger.Default.Send (new NotifyEditChangedMessage (this), ParentComponent.ID);
					}
				}
			}
		}

		private void SetCurrent(YPReference current)
		{
			// Applies a reference only when it differs from the current one: null clears the text
			// of label and combo types, an image starts an async load, a color refreshes
			// CurrentColor, and a text reference copies its text.
			if (Set ("CurrentReference", ref _CurrentReference, current))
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

		public string CurrentColor {
			get {
				if (CurrentReference != null && CurrentReference is YPColorReference) {
					return (CurrentReference as YPColorReference).Color;
				}

				return null;
			}
		}


		private YPImageViewModel _CurrentImage;
		public YPImageViewModel CurrentImage {
			get { return _CurrentImage; }
			set { Set(ref _CurrentImage, value); }
		}


		public bool Enabled { get; set; }
		System.Timers.Timer AnimateTimer;

		public int Interval { get; set; }

		// Font of Label
		private string _Font;
		public string Font {
			get {
				return _Font;
			}
			set {
				Set(ref _Font, value);
			}
		}

		// Bold font of Label
		private bool _FontWeight = false;
		public bool FontWeight {
			get { return _FontWeight; }
			set { Set(ref _FontWeight, value); }
		}

		// Size of Font
		private double _FontSize;
		public double FontSize {
			get { return _FontSize; }
			set { Set (ref _FontSize, value); }
		}

		private int _TextAlignment = 0;
		public int TextAlignment {
			get {
				return _TextAlignment;
			}
			set {
				Set (ref _TextAlignment, value);
			}
		}

		// Text color
		private string _FontColor;
		public string FontColor {
			get { return _FontColor; }
			set { Set(ref _FontColor, value); }
		}

		public Guid ChildAddress { get; set; }

		public Guid ComponentID {
			get {
				if (ComponentData != null) {
					return ComponentData.ID;
				}

				return Guid.Empty;
			}
		}

		/// <summary>
		/// Holds up to ten raw values; for "YPScript" SetValue copies every entry of the incoming
		/// value here, so that value must hold at most ten entries.
		/// </summary>
		private double[] _Values = new double[10];
		/// <summary>
		/// Six script-local slots; LocalVar reads and writes slot 5.
		/// </summary>
		private double[] _LocalVar = new double[6];
		public double[] LocalVars {
			get {
				return _LocalVar;
			}
		}

		public double[] Values {
			get {
				return _Values;
			}
		}

		public double LocalVar {
			get { return LocalVars[5]; }
			set { LocalVars[5] = value; }
		}

		private int _ValueCnt = 1;

		public int ValueCnt {
			get {
				return _ValueCnt;
			}
			set {
				_ValueCnt = value;
			}
		}

		public int DefaultValue { get; set; } = 0;

		protected YPAddressValue YPValue {
			get {
				// With nothing stored, each read returns a new value built from DefaultValue that
				// is not kept, which is why HasValue checks the field and not this property.
				if (_YPValue == null) {
					return new YPAddressValue (DefaultValue);
				}
				return _YPValue;
			}
			set {
				_YPValue = value;
			}
		}

		public virtual double Value {
			get {
				// Until a value arrives, slot 0 is refreshed from the default on every read;
				// afterwards it holds the scaled value written by UpdateValue.
				if (!HasValue) {
					_Values[0] = YPValue.Values[0];
				}
				return _Values[0];
			}
			set {
				Set(ref _Values[0], value);
			}
		}

		private YPAddressValue _YPValue;
		private bool UpdateOnSetValue;
		/// <summary>
		/// Stays false until the first SetValue; while false, GetComponentValue queues readers to
		/// be rerun once a value arrives. SetDefault and an address change set it back to false.
		/// </summary>
		private bool ValueKnown;       // can only change if value is known

		public bool HasValue {
			get {
				return _YPValue != null;
			}
		}

		public bool HasAddress {
			get {
				return Address != null;
			}
		}

		public YPAddress Address { get; set; }

		private bool _IsTransparent;
		public bool IsTransparent {
			get {
				return _IsTransparent;
			}
			set {
				if (Set (ref _IsTransparent, value)) {
					RaisePropertyChanged ("BackgroundColor");
				}
			}
		}

		private string _BackgroundColor;
		public string BackgroundColor {
			get {
				if (IsTransparent) {
					// Transparency overrides the stored color with fully transparent ARGB without
					// losing it, so clearing IsTransparent brings the old color back.
					return "#00000000";
				}

				return _BackgroundColor;
			}
			set {
				Set (ref _BackgroundColor, value);
			}
		}

		private string _ComponentColor;
		public string ComponentColor {
			get {
				return _ComponentColor;
			}
			set {
				Set (ref _ComponentColor, value);
			}
		}

		private string _Text;
		public virtual string Text {
			get {
				return _Text;
			}
			set {
				Set (ref _Text, value);
			}
		}

		public string Caption

		{
			get {
				return Text;
			}
			set {
				// A caption only fills an empty or blank Text, so once text exists the caption can
				// no longer replace it.
				if (string.IsNullOrWhiteSpace (Text)) {
					Text = value;
				}
			}
		}

		public IYPBaseViewModel ParentComponent { get; set; }
		public int Orientation { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string GroupName { get; set; }

		private bool _IsEnabled;
		public virtual bool IsEnabled {
			get {
				return _IsEnabled;
			}
			set {
				Set (ref _IsEnabled, value);
			}
		}

		private int _Height;
		public int Height {
			get {
				return _Height;
			}
			set {
				Set (ref _Height, value);
			}
		}

		private int _Width;
		public int Width {
			get {
				return _Width;
			}
			set {
				Set (ref _Width, value);
			}
		}

		private int _Top;
		public int Top {
			get {
				return _Top;
			}
			set {
				Set (ref _Top, value);
			}
		}

		private int _Left;
		public int Left {
			get {
				return _Left;
			}
			set {
				Set (ref _Left, value);
			}
		}

		private int _Index;
		public int Index {
			get {
				return _Index;
			}
			set {
				Set (ref _Index, value);
			}
		}

		private bool _IsAddressEnabled = true;
		public bool IsAddressEnabled {
			get {
				return _IsAddressEnabled;
			}
			set {
				Set (ref _IsAddressEnabled, value);
			}
		}

		private bool _IsVisible = true;
		public bool IsVisible {
			get {
				if (!string.IsNullOrWhiteSpace (GroupName)) {
					// The group's visibility is looked up by name through the parent chain; a
					// false group hides this component whatever its own flag is, and a group that
					// is not found (null) is ignored.
					object groupVisible = GetPropertyValue (GroupName, "visible");
					if (groupVisible != null) {
						if (!(bool) groupVisible) {
							return false;
						}
					}
				}
				return _IsVisible;
			}

			set {
				if (Set (ref _IsVisible, value)) {
					if (ParentComponent != null) {
						// Only "YPLevel" components tell their parent about visibility changes;
						// Type must be non-null here.
						if (Type.Equals ("YPLevel")) {
							ParentComponent.ParentPropertyChanged (Name, "IsVisible");
						}
					}
				}
			}
		}

		// Boundary Settings
		public virtual int Min { get; set; }
		public virtual int Max { get; set; }

		// Scripts
		public string OnGetValue { get; set; }
		public string OnSetValue { get; set; }
		public string OnTimerValue { get; set; }

		public bool TimerDisabled { get; set; }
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
		/// <summary>
		/// Components that read this value before it was known; RunValueScript is called on each of
		/// them when the first value arrives.
		/// </summary>
		private Queue<IScriptComponent> CallWhenValueKnown { get; set; }
		LuaInterpreter luaInterpreter = new LuaInterpreter ();

		#endregion

		/// <summary>
		/// updateOnSet decides whether UpdateValue refreshes the displayed text straight away or
		/// only when SetValue sees a change.
		/// </summary>
		public YPComboBoxViewModel (bool updateOnSet=true)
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
			ValueKnown = false;           // can only change if value is known
			UpdateOnSetValue = updateOnSet;
			CallWhenValueKnown = new Queue< IScriptComponent>();
			if (IsInDesignMode) {
				Value = 500;
				SetCurrent (new YPColorReference { Color = "#FFFF00" });
				CurrentImage = new YPImageViewModel ();
			}
		}
		public void ClearChanged()
		{
			// Goes around the EditChanged setter, so clearing raises PropertyChanged but sends no
			// NotifyEditChangedMessage to the parent.
			Set("EditChanged", ref _EditChanged, false, false);
		}

		#region Methods

		/// <summary>
		/// Type and Index are taken first, then every stored property string goes through
		/// SetProperty; unknown keys are ignored, and a number that fails to parse throws.
		/// </summary>
		public void SetProperties (YPStationComponent component)
		{
			Type = component.Type;
			Index = component.Index;
			foreach (KeyValuePair<string, string> item in component.Properties) {
				SetProperty (item.Key, item.Value);
			}
		}

		public void OnSetProperty (string component, string element, string value)
		{
			// A request for another component climbs the chain; the top component broadcasts a
			// SetPropertyMessage instead of dropping it, unlike SetPropertyValue, which returns
			// false there.
			if (component.Equals (Name)) {
				SetProperty (element, value);
			} else {
				if (ParentComponent != null) {
					ParentComponent.OnSetProperty (component, element, value);
				} else {
					Messenger.Default.Send (new SetPropertyMessage (component, element, value));
				}
			}
		}

		/// <summary>
		/// See if we are the component that is addressed by the script, 
		/// The parent is notified if we are not the component
		/// </summary>
		/// <returns><c>true</c>, if component _property is set, <c>false</c> otherwise.</returns>
		/// <param name="componentName">Component name.</param>
		/// <param name="propertyName">Property name.</param>
		public virtual bool SetPropertyValue (string componentName, string propertyName, string value)
		{
			if (componentName.Equals (Name)) {
				SetProperty (propertyName, value);
				return true;
			}

			if (ParentComponent != null) {
				return ParentComponent.SetPropertyValue (componentName, propertyName, value);
			}

			return false;
		}

		public virtual object GetPropertyValue (string component, string property)
		{
			// Name is dereferenced, so it must be set; the top of the chain yields null for names
			// that are not found.
			if (Name.Equals (component)) {
				return GetPropertyValue (property);
			}
			return ParentComponent?.GetPropertyValue (component, property);
		}

		public object GetPropertyValue (string propertyName)
		{
			// Keys are matched in lower case and unknown keys return null; "color" returns
			// BackgroundColor, so it reads the transparent color while IsTransparent is set.
			switch (propertyName.ToLower ()) {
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
			case "interval":
				return Interval;
			case "font.name":
				return Font;
			default:
				return null;
			}
		}

		/// <summary>
		/// Sets one property in the component
		/// </summary>
		/// <returns><c>true</c>, if property was settable., <c>false</c> if property could not be set
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public bool SetProperty (string name, string value)
		{
			bool returnValue = true;
			// Integers and font.size parse with the current culture, while the four scaling points
			// parse with the invariant culture, so "0.5" always means one half for them. Booleans
			// go through the string Parse extension.
			switch (name.ToLower ()) {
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
			case "value":
				// A "value" property does not store a value; it only drives reference selection or
				// animation through UpdateOnValue.
				UpdateOnValue (int.Parse (value));
				break;
			case "interval":
				Interval = int.Parse (value);
				break;
			case "font.name":
				Font = value;
				break;
			case "font.bold":
				FontWeight = value.Parse ();
				break;
			default:
				returnValue = false;
				break;
			}
			return returnValue;
		}

		/// <summary>
		/// Handles the parent property changed event.
		/// </summary>
		/// <param name="componentName">Component name.</param>
		/// <param name="propertyName">Property name.</param>
		public virtual void ParentPropertyChanged (string componentName, string propertyName)
		{
		}

		public virtual object GetOtherValue (string componentName, string propertyName)
		{
			// Only forwards upward; the top of the chain answers null.
			if (ParentComponent != null) {
				return ParentComponent.GetOtherValue (componentName, propertyName);
			}
			return null;
		}

		public int GetValueCnt ()
		{
			// Only "YPScript" components expose more than one value; every other type reports one.
			if (!Type.Equals ("YPScript")) {
				return 1;
			}
			return ValueCnt;
		}

		public double GetValue (int nr)
		{
			// nr is 1-based: with ValueCnt 3, nr 2 returns Values[1]; 0, a negative nr or one
			// beyond the count falls back to the scaled Value.
			if (nr > 0 && GetValueCnt () >= nr) {
				return Values [nr - 1];
			}
			return Value;
		}

		public void ShowForm (string formName)
		{
			Messenger.Default.Send (new ShowFormMessage (formName));
		}

		/// <summary>
		/// Close (dialog) form with specified name
		/// </summary>
		/// <param name="formName">Form name</param>
		public void CloseForm(string formName = null)
		{
			Messenger.Default.Send(new CloseFormMessage(formName, false));
		}

		/// <summary>
		/// (Re-)run "get value script"
		/// </summary>
		public void RunValueScript ()
		{
			RunScript(OnGetValue);
		}

		/// <summary>
		/// Run script in parameter
		/// </summary>
		/// <param name="script"></param>
		protected void RunScript (string script)
		{
			// Disabled components and blank scripts run nothing; a failing script is caught and
			// broadcast as a ServiceScriptExceptionEvent, so the caller carries on.
			if (IsEnabled && !string.IsNullOrWhiteSpace (script)) {
				try {
					luaInterpreter.Execute (script, this);
				} catch (Exception ex) {
					// script has crashed or has a bug...
					Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));

				}
			}
		}

		public void RequestRefresh ()
		{
			Messenger.Default.Send (new RequestRefreshMessage ());
		}

		/// <summary>
		/// Set value of the component
		/// </summary>
		/// <param name="newValue">New value.</param>
		public void SetValue (int newValue)
		{
			// Creates a value store if none exists, writes the raw integer into it, then goes
			// through the full update path with the update flag forced on.
			if (!HasValue) {
				YPValue = new YPAddressValue ();
			}
			YPValue.SetValue (newValue);
			SetValue (YPValue, true);
		}

		/// <summary>
		/// Set default values to the component
		/// </summary>
		public virtual void SetDefault ()
		{
			// The value is zeroed only if one exists; the properties are then reloaded from the
			// component data, which undoes script changes, the address goes back to the base
			// address, and DefaultSet makes the next SetValue count as a change.
			if (HasValue) {
				SetValue (0);
			}
			SetProperties (ComponentData);
			Address = ComponentData.BaseAddress;
			ValueKnown = false;           // can only change if value is known
			DefaultSet = true;
		}

		/// <summary>
		/// Set value of the component
		/// </summary>
		/// <param name="newValue">New value.</param>
		public void SetValue (YPAddressValue item, bool update = false)
		{
			// Compares against the old value before it is replaced; the very first value always
			// counts as a change.
			bool hasChanged = HasValue ? !item.Equals (YPValue) : true;

			if (DefaultSet) {
				DefaultSet = false;
				hasChanged = true;
			}

			// The handler is detached from the old store so that its later changes no longer
			// update this component, then attached to the new one.
			if (YPValue != null) {
				YPValue.OnValueChanged -= YPValue_OnValueChanged;
			}
			YPValue = item;
			if (YPValue != null) {
				YPValue.OnValueChanged += YPValue_OnValueChanged;
			}
			
			// Scaling happens before the queued readers run, so their scripts see the new value.
			UpdateValue ();

			if (!ValueKnown) {
				ValueKnown = true;
				foreach (IScriptComponent target in CallWhenValueKnown) {
					target.RunValueScript ();
				}
			}

			// When the value changed or an update was forced, script components copy their raw
			// values, OnGetValue runs, and the display text is refreshed; reference selection
			// below runs every time.
			if (hasChanged | update) {
				switch (Type) {
				case "YPScript":
					ValueCnt = item.Values.Count;
					for (int i = 0; i < item.Values.Count; i++) {
						Values [i] = (double)item.Values [i];
					}
					break;
				}
				RunValueScript ();
				UpdateDisplayValue ();
			}
			// The cast truncates toward zero, so a scaled 3.9 selects references as 3.
			UpdateOnValue ((int)Value);
		}

		private void UpdateValue ()
		{
			// The raw number is read from the store according to Format and the byte-swap flag,
			// then scaled linearly.
			Value = GetCalculatedValue (YPValue.GetValue (Format, SwapMsbLsb));
			if (UpdateOnSetValue) {
				UpdateDisplayValue ();
			}
		}

		void YPValue_OnValueChanged ()
		{
			// Keeps Value in step when the store changes on its own, outside SetValue.
			UpdateValue ();
		}

		public virtual void SetComponent (YPStationScreen screen, YPStationComponent component)
		{
			// The data is stored before SetProperties and SetFirst, which both read it.
			ComponentData = component;
			ScreenData = screen;
			Address = ComponentData.BaseAddress;
			SetProperties (ComponentData);
            
			SetFirst ();
		}

		public void SetComponentValue (string componentName, int value)
		{
			if (Name.Equals (componentName)) {
				SetValue (value);
			} else {
				if (ParentComponent != null) {
					ParentComponent.SetComponentValue (componentName, value);
				}
			}
		}

		public double GetComponentValue (string targetName, IScriptComponent caller)
		{
			if (Name.Equals (targetName)) {
				// A reader other than this component is queued at most once while the value is
				// unknown.
				if (!ValueKnown && !CallWhenValueKnown.Contains (caller) && !caller.Equals (this)) {
					CallWhenValueKnown.Enqueue (caller);
				}
				if (caller.Equals (this)) {
					// This component gets its scaled Value; other components get the unscaled raw
					// number from the store, or the default when none is stored.
					return Value;
				}
				else {
					return YPValue.GetValue (Format, SwapMsbLsb);
				}
			} else {
				if (ParentComponent != null) {
					return ParentComponent.GetComponentValue (targetName, caller);
				}
			}

			// Returned when the target name is not found anywhere up the chain.
			return 0;
		}

		private void UpdateOnValue (int newValue)
		{
			// For "YPAnimate", bit 0 turns the animation on or off, and only a change of that bit
			// acts. The timer is created once, using Interval only if it is positive, and
			// System.Timers.Timer raises Elapsed on a thread-pool thread. Turning it off stops the
			// timer and goes back to the first reference.
			if ("YPAnimate".Equals (Type)) {
				if (Enabled != ((newValue & 1) != 0)) {
					Enabled = (newValue & 1) != 0;
					if (Enabled) {
						if (AnimateTimer == null) {
							AnimateTimer = new System.Timers.Timer ();
							if (Interval > 0) AnimateTimer.Interval = Interval;
							AnimateTimer.Elapsed += AnimateTimer_Tick;
						}
						AnimateTimer.Start ();
					} else {
						if (AnimateTimer != null) {
							AnimateTimer.Stop ();
						}
						SetFirst ();
					}
				}
			} else {
				if (CanChangeReference) {
					SetNew(newValue);
				}
			}
		}

		private void AnimateTimer_Tick (object sender, object e)
		{
			SetNext ();
		}

		public void SetFirst ()
		{
			if (ComponentData.References.Count > 0) {
				// The reference flagged as default wins; otherwise the first in the list: with [A,
				// B(default), C], B is chosen.
				YPReference current = ComponentData.References.FirstOrDefault (x => x.IsDefault == true);
				if (current == null) {
					current = ComponentData.References.FirstOrDefault ();
				}
				if (current != null) {
					SetCurrent (current);
				}
			}
		}

		public void SetNew (int value)
		{
			// The current reference stays if it is not the default and still matches; its check
			// gets the value cast to byte, so 0x1FF is tested as 0xFF. Otherwise the first
			// non-default reference in list order that matches the full value is chosen, and
			// SetFirst runs if none matches.
			if ((CurrentReference == null) || CurrentReference.IsDefault || (!CurrentReference.IsSet ((byte)value))) {
				bool setSomething = false;
				foreach (var item in ComponentData.References.Where(anitem => !anitem.IsDefault)) {
					if (item.IsSet (value)) {
						setSomething = true;
						SetCurrent (item);
						break;
					}
				}
				if (!setSomething) {
					SetFirst ();
				}
			}
		}

		public void SetNext ()
		{
			// Wraps to index 1, not 0, so after the first pass entry 0 is skipped: with three
			// references the order is 0, 1, 2, 1, 2. A null current gives IndexOf −1 and starts at
			// 0. A single reference wraps to index 1 and throws, so at least two are needed.
			int order = ComponentData.References.IndexOf (CurrentReference);
			order++;
			if (order >= ComponentData.References.Count) {
				order = 1;
			}
			SetCurrent (ComponentData.References [order]);
		}

		public async void SetCurrentImage (YPImageReference reference)
		{
			// The image view model is shared through the service locator, keyed by the image ID
			// text, and is loaded from the screen's image list only the first time. Being async
			// void, load errors do not reach the caller, and CurrentImage is set only after the
			// load has finished, even if no image data was found.
			YPImageViewModel vm = ServiceLocator.Current.GetInstance<YPImageViewModel>(string.Format("{0}", reference.ImageID));
			if (!vm.Loaded)
			{
				//The Image Hasn't Been Initially Loaded
				var imageData = ScreenData.ImageList.FirstOrDefault(x => x.ID.Equals(reference.ImageID));
				if(imageData != null)
				{
					await vm.SetImage(imageData);
				}
			}
			CurrentImage = vm;
		}

		/// <summary>
		/// Update display value of the component based on scalers and masks
		/// </summary>
		public void UpdateDisplayValue ()
		{
			// These types show references or their own text, so the formatted value must not
			// overwrite it.
			switch (Type) {
			case "YPRadioButton":
			case "YPCheckBox":
			case "YPTextLabel":
			case "YPComboBox":
			case "YPButton":
				return;
			}
			Text = GetDisplayValue (Value);
		}

		/// <summary>
		/// ReSet value of the component when done.
		/// </summary>
		public YPAddressValue GetValue ()
		{
			// A text reference's Bit becomes the value to write back. The edit flag is cleared and
			// OnSetValue runs before the reverse scaling, so the script can still change Value.
			// With no stored value, the result is a new default store that this component does not
			// keep.
			if (CurrentReference != null && CurrentReference is YPTextReference) {
				Value = (CurrentReference as YPTextReference).Bit;
			}
			ClearChanged();
			RunScript (OnSetValue);

			double output = GetUncalculatedValue (Value);
			var result = YPValue;
			result.SetValue ((int)output);

			return result;
		}

		public virtual object GetComponentPropertyValue (string componentName, string propertyName)
		{
			if (componentName.Equals (Name)) {
				return GetPropertyValue (propertyName);
			} else {
				if (ParentComponent != null) {
					return ParentComponent.GetComponentPropertyValue (componentName, propertyName);
				}
			}
			return null;
		}

		void GetCounts (out int preCount, out int secCount, out char seperator)
		{
			// Counts '#' and '*' before and after the separator, where the separator is the last
			// other character found: "###.##" gives 3, 2 and '.', while "##,###.##" gives 2, 5 and
			// '.'. A blank mask gives 0, 0 and '.'.
			bool twoPart = false;
			seperator = '.';
			preCount = 0;
			secCount = 0;
			if (string.IsNullOrWhiteSpace (Masker)) {
				return;
			}
			for (int i = 0; i < Masker.Length; i++) {
				char item = Masker [i];
				if (item == '#' || item == '*') {
					if (twoPart) {
						secCount++;
					} else {
						preCount++;
					}
				} else {
					seperator = item;
					twoPart = true;
				}
			}
		}

		private string GetDisplayValue (double value)
		{
			// The value is treated as a fixed-point number with secCount implied decimals.
			if (string.IsNullOrWhiteSpace (Masker)) {
				return string.Format ("{0}", value);
			}
			int preCount, secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);
			if (secCount > 0) {
				double scale = Math.Pow (10.0, secCount);
				double first = value / scale;
				bool isNegative = first < 0;
				if (first < 0) {
					first = first * -1;
				}
				double wholeNumber = Math.Floor (first);
				// Worked trace for "###.##": 12345 gives whole 123 and decimal 45, so "123.45";
				// −505 gives whole 5 and decimal 5, so "-005.05". The sign is added separately
				// because both parts are worked out from the absolute value.
				double decimalValue = Math.Floor ((Math.Abs(value) - (wholeNumber * scale)));
				return (isNegative ? "-" : "") + string.Format ("{0" + GetZeros (preCount) + "}{1}{2" + GetZeros (secCount) + "}", wholeNumber, seperator, decimalValue);
			} else {
				// With no decimals, the value is only padded: "###" with 7 gives "007".
				return string.Format ("{0" + GetZeros (preCount) + "}", value);
			}
		}

		private string GetZeros (int count)
		{
			// A count of 3 gives ":000", a format suffix that pads to three digits; 0 gives no
			// suffix.
			if (count == 0) {
				return "";
			}
			string returnValue = ":";
			for (int i = 0; i < count; i++) {
				returnValue += "0";
			}
			return returnValue;
		}

		public string StripString (string value)
		{
			// Keeps only digits and minus signs, so "12.5 V" becomes "125".
			return new string (value.Where (c => char.IsDigit (c) || c == '-').ToArray ());
		}

		public bool TryGetOriginalValue (string value, out double newValue)
		{
			// Reverses GetDisplayValue: the text is split on the mask separator, the first two
			// parts are joined with the current culture's decimal separator and parsed, and the
			// result is multiplied by 10^secCount. With "###.##", "123.45" parses as 123.45 and
			// becomes 12345.
			if (string.IsNullOrWhiteSpace (value)) {
				newValue = 0;
				return false;
			}

			// Get scale for multi decimal component values
			int preCount, secCount;
			char seperator;
			GetCounts (out preCount, out secCount, out seperator);
			// Check if there is a delimiter in the string
			string[] temp = value.Split (seperator);
			bool parsed = double.TryParse (temp.Length > 1 ? 
				string.Format ("{0}{1}{2}", StripString (temp [0]), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StripString (temp [1])) 
				: StripString (value), out newValue);



			if (parsed && secCount > 0) {
				double scale = Math.Pow (10.0, secCount);
				newValue = newValue * scale;
			}
			return parsed;
		}

		private double GetCalculatedValue (double value)
		{
			double retVal = value;
			// Linear map from the measured range to the engineering range: with measured 0..4095
			// and engineering 0..100, a raw 2048 gives about 50.01. Equal measured points leave
			// the value unscaled.
			if (MeasuredValue2 - MeasuredValue1 != 0) {
				retVal = EngineeringValue1 + ((retVal - MeasuredValue1) * 
					((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
			}
			return retVal;
		}

		private double GetUncalculatedValue (double Input)
		{
			double retVal = Input;
			// The inverse map is applied only when the engineering points differ, and only then is
			// the input clamped to Min..Max first. With the example above, 50 gives 2047.5, which
			// GetValue truncates to 2047.
			if (EngineeringValue2 - EngineeringValue1 != 0) {
				// adjusted for Min and Max values
				if (retVal > Max) {
					retVal = Max;
				}
				if (retVal < Min) {
					retVal = Min;
				}
				retVal = MeasuredValue1 + ((retVal - EngineeringValue1) *
					((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
			}

			return retVal;
		}

		public bool SetComponentAddress (string component, string newAddress)
		{
			if (Name.Equals (component)) {
				// A new or different address makes the value unknown again, so readers are queued
				// until the next SetValue.
				if (!HasAddress || !Address.Equals (newAddress)) {
					ValueKnown = false;       // can only change if value is known
				}
			}
			if (Name.Equals (component)) {
				if (!HasAddress) {
					// A missing address is created as a word-type address and always reports a
					// change; an existing one is updated in place and reports whether it differed.
					Address = new YPAddress (newAddress, BaseAddress.BaseTypeWord, false);
					return true;
				} else {
					bool isChanged = !Address.Equals (newAddress);
					Address.SetAddress (newAddress);
					return isChanged;
				}
			} else {
				if (ParentComponent != null) {
					return ParentComponent.SetComponentAddress (component, newAddress);
				}
			}
			// Returned when no component up the chain has this name.
			return false;
		}

		public virtual void Dispose()
		{
			// Only the animation timer is released; the value store keeps its OnValueChanged
			// subscription.
			AnimateTimer?.Dispose();
		}

		#endregion
	}
}
