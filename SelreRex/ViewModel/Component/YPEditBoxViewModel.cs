/*
 * Backs one on-screen control, whose behaviour is chosen by the Type string (edit box, check box,
 * radio button, script and others), with a value read from an address. Settings arrive as
 * name/value strings through SetComponent and SetProperties. SetValue takes a YPAddressValue,
 * scales it linearly from measured to engineering units, runs the OnGetValue script and formats
 * the result through the mask into Text. User input lands in EditText or IsChecked and raises
 * EditChanged, which messages the parent; GetValue reverses the path, writes the raw integer back
 * and disables the control until the next SetValue. Requests naming a different component are
 * forwarded up ParentComponent, and components that read this value before it is known are queued
 * and re-run once it arrives.
 */
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelreRex;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    public class YPEditBoxViewModel : DataModel.ViewModel.BaseViewModel, IYPBaseViewModel, IBase, IDisposable, IScriptComponent, IEditComponent
    {
        #region fields
        private int _Max, _Min;
        /// <summary>
        /// True once Max has been assigned, so the range checks in CheckValue and
        /// GetUncalculatedValue apply only to limits that were actually configured.
        /// </summary>
        private bool HasMax { get; set; }
        public virtual int Max
        {
            get { return _Max; }
            set
            {
                Set(ref _Max, value);
                // Set even when the value is unchanged, so configuring a limit of 0 still enables
                // the check.
                HasMax = true;
            }
        }
        private bool HasMin { get; set; }
        public virtual int Min
        {
            get { return _Min; }
            set
            {
                Set(ref _Min, value);
                HasMin = true;
            }
        }
        private bool _EditChanged;
        /// <summary>
        /// Signals that a control on the screen was changed by the used.
        /// EditText could change without this property changing (getting a new value from the server)
        /// </summary>
        public bool EditChanged
        {
            get { return _EditChanged; }
            set
            {
                // The message goes out only when the flag really flips and the control is enabled;
                // GetValue disables the control before clearing the flag, so a write-back never
                // raises it.
                if (Set(ref _EditChanged, value))
                    if (IsEnabled)
                        Messenger.Default.Send<NotifyEditChangedMessage>(new NotifyEditChangedMessage(this), ParentComponent?.ID);
            }
        }
        /// <summary>
        /// called by the screen when entry has been loaded
        /// </summary>
        public void CheckValue()
        {
            // Runs after the view has pushed the typed text into EditText. Text that parses and
            // lies within Min/Max becomes a pending edit; anything else is discarded by resetting
            // the backing field to the displayed Text, without raising a change notification.
            if (CheckValue(_EditText))
            {
                // A blank display counts as changed, so a valid entry over an empty box is always
                // kept as an edit.
                EditChanged = string.IsNullOrWhiteSpace(Text) || !Text.Equals(_EditText);
            }
            else
                _EditText = Text;
        }
        private string _EditText;

        public string EditText
        {
            // The typed text is shown only while an edit is pending; otherwise the box mirrors
            // Text, which SetValue and UpdateDisplayValue refresh from the live value.
            get { if (EditChanged) return _EditText; return Text; }
            set
            {
                // Storing the text does not flag an edit; CheckValue decides that once entry is
                // complete.
                Set(ref _EditText, value);
            }
        }

        private void timer_Tick(object sender, object e)
        {
            var timer = (System.Timers.Timer)sender;
            timer.Stop();
            RaisePropertyChanged("EditText");
        }

        private bool _IsChecked;
        public bool CheckedValue
        {
            get
            {
                // Tests a single bit of the truncated integer value; for example Value 12 (binary
                // 1100) with BitNr 2 tests mask 4 and gives true, and IsInverse flips the result.
                bool IsValueChecked = ((Int32)Value & (1 << BitNr)) != 0;
                if (IsInverse)
                    return !IsValueChecked;
                return IsValueChecked;
            }
        }
        public bool IsChecked
        {
            // While no edit is pending the box follows the bit in Value; after a click it shows
            // the user's choice until ClearChanged or a matching value arrives.
            get { if (EditChanged) return _IsChecked; return CheckedValue; }
            set
            {
                Set(ref _IsChecked, value);
                // An edit is pending only while the chosen state differs from the bit in Value, so
                // clicking back to the original state clears it.
                EditChanged = !(CheckedValue == _IsChecked);
            }
        }


        /// <summary>
        /// Slot 0 is the backing store of Value; for YPScript components SetValue fills up to ten
        /// slots, which GetValue(nr) exposes by 1-based index.
        /// </summary>
        private double[] _Values = new double[10];
        public double[] LocalVars
        {
            get { return _LocalVar; }
        }
        public double[] Values { get { return _Values; } }

        /// <summary>
        /// Six script-local slots; LocalVar reads and writes the last one, index 5.
        /// </summary>
        private double[] _LocalVar=new double[6];
        public double LocalVar
        {
            get { return LocalVars[5]; }
            set { LocalVars[5] = value; }
        }
        /// <summary>
        /// Number of values a YPScript component currently holds; SetValue updates it from the
        /// incoming item, and GetValueCnt ignores it for other types.
        /// </summary>
        private int _ValueCnt = 1;
        public int ValueCnt
        {
            get { return _ValueCnt; }
            set
            {
                _ValueCnt = value;
            }
        }
        #endregion
        #region IBase
        public IYPBaseViewModel ParentComponent { get; set; }

        public int Orientation { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string GroupName { get; set; }

        private bool _IsEnabled;
        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set { Set(ref _IsEnabled, value); }
        }
        private int _Height;
        public int Height
        {
            get { return _Height; }
            set { Set(ref _Height, value); }
        }
        private int _Width;
        public int Width
        {
            get { return _Width; }
            set { Set(ref _Width, value); }
        }
        private int _Top;
        public int Top
        {
            get { return _Top; }
            set { Set(ref _Top, value); }
        }
        private int _Left;
        public int Left
        {
            get { return _Left; }
            set { Set(ref _Left, value); }
        }
        private int _Index;
        public int Index
        {
            get { return _Index; }
            set { Set(ref _Index, value); }
        }

        private bool _IsAddressEnabled = true;
        public bool IsAddressEnabled
        {
            get { return _IsAddressEnabled; }
            set { Set(ref _IsAddressEnabled, value); }
        }

        private bool _IsVisible = true;
        public bool IsVisible
        {
            get
            {
                // Visibility of the named group overrides this control's own flag: only an
                // explicit false from the group hides it, and a group that cannot be resolved
                // (null) leaves _IsVisible in charge.
                if (!string.IsNullOrWhiteSpace(GroupName))
                {
                    var result = GetPropertyValue(GroupName, "visible");
                    if (result != null && (!(bool)result))
                        return false;
                }
                return _IsVisible;
            }
            set
            {
                if (Set(ref _IsVisible, value))
                    //Because the group could be changed by the viewmodel, we have to notify every component that uses it.
                    if (ParentComponent != null && Type.Equals("YPLevel"))
                        ParentComponent.ParentPropertyChanged(Name, "IsVisible");
            }
        }
        private bool _IsTransparent;
        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                if (Set(ref _IsTransparent, value))
                    RaisePropertyChanged("BackgroundColor");
            }
        }
        private string _BackgroundColor;
        public string BackgroundColor
        {
            get
            {
                // A transparent control reports an ARGB colour with zero alpha instead of the
                // stored colour.
                if (IsTransparent)
                    return "#00000000";
                return _BackgroundColor;
            }
            set
            {
                Set(ref _BackgroundColor, value);
            }
        }
        private string _ComponentColor;
        public string ComponentColor
        {
            get { return _ComponentColor; }
            set { Set(ref _ComponentColor, value); }
        }
        private string _Text;
        public virtual string Text
        {
            get { return _Text; }
            set { Set(ref _Text, value); }
        }
        public string Caption
        {
            get
            {
                return Text;
            }
            set
            {
                // A caption only fills an empty Text, so a "text" property applied earlier wins,
                // while one applied later overwrites the caption.
                if (string.IsNullOrWhiteSpace(Text))
                    Text = value;
            }
        }
        public int DefaultValue { get; set; }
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
        public Guid ChildAddress { get; set; }

        /// <summary>
        /// Empty until SetComponent has attached component data.
        /// </summary>
        public Guid ComponentID { get { if (ComponentData != null) return ComponentData.ID; return Guid.Empty; } }

        /// <summary>
        /// False until SetValue or SetValue(int) assigns a holder; a configured default does not
        /// count.
        /// </summary>
        public bool HasValue { get { return _YPValue != null; } }
        private YPAddressValue _YPValue;
        /// <summary>
        /// Without an assigned holder each read builds a new YPAddressValue from DefaultValue, so
        /// changes made to that temporary are not retained; SetValue(int) assigns a real holder
        /// first for that reason.
        /// </summary>
        protected YPAddressValue YPValue { get { if (_YPValue == null) return new YPAddressValue(DefaultValue); return _YPValue; } set { _YPValue = value; } }
        public YPAddress Address { get; set; }
        public bool HasAddress { get { return Address != null; } }
        public virtual double Value
        {
            get
            {
                // With no holder assigned, slot 0 is refreshed from the default on every read, so
                // a "value" property takes effect before any data arrives.
                if (!HasValue)
                    _Values[0] = YPValue.Values[0];
                return _Values[0];
            }
            set { Set(ref _Values[0], value); }
        }
        #endregion
        /// <summary>
        /// updateOnSet controls whether holder changes reported through UpdateValue also reformat
        /// Text; SetValue always reformats regardless.
        /// </summary>
        public YPEditBoxViewModel(bool updateOnSet = true)
        {
            HasMax = false;
            HasMin = false;
            IsEnabled = true;
            TimerDisabled = false;
            DefaultSet = false;
            DefaultValue = 0;
            MeasuredValue1 = 0; MeasuredValue2 = 0; EngineeringValue1 = 0; EngineeringValue2 = 0;
            SwapMsbLsb = false;
            ValueKnown = false;
            UpdateOnSetValue = updateOnSet;
            // Components that asked for this value before it was known; SetValue re-runs their
            // value scripts.
            CallWhenValueKnown = new Queue<IScriptComponent>();
            // Gives the designer a sample value to render.
            if (IsInDesignMode)
                Value = 500;

        }
        private LuaInterpreter luaInterpreter = new LuaInterpreter();

        #region event
        /// <summary>
        /// Writes the backing field directly so no NotifyEditChangedMessage is sent, then asks the
        /// view to re-read EditText or IsChecked, which now fall back to Text or CheckedValue.
        /// </summary>
        public void ClearChanged()
        {
            _EditChanged = false;
            try
            {
                switch (Type)
                {
                    case "YPEdit":
                        RaisePropertyChanged("EditText");
                        break;
                    case "YPCheckBox":
                    case "YPRadioButton":
                        RaisePropertyChanged("IsChecked");
                        break;

                }
            }
            catch (Exception e) { }
        }

        #endregion

        #region method

        public void SetProperties(YPStationComponent component)
        {
            // Type and Index are taken from the component first; a "type" or "index" entry in its
            // property list is applied afterwards and overrides them.
            Type = component.Type;
            Index = component.Index;
            foreach (var kvp in component.Properties)
                SetProperty(kvp.Key, kvp.Value);
        }
        //Sets a property. If the GroupName property is set, the visibility is Managed by this viewmodel if the group visibility changes.
        //When the Group visibility changes the parentcomponent has to be informed to check the visibility

        public void OnSetProperty(string component, string element, string value)
        {
            // A matching name is handled here; otherwise the request climbs the parent chain, and
            // only a component without a parent broadcasts it as a SetPropertyMessage.
            if (component.Equals(Name))
                SetProperty(element, value);
            else if (ParentComponent != null)
                ParentComponent.OnSetProperty(component, element, value);
            else
                Messenger.Default.Send<SetPropertyMessage>(new SetPropertyMessage(component, element, value));
        }
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            // Returns true as soon as the name matches, even if SetProperty does not recognise the
            // property; false means no component up the chain had that name.
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            else if (ParentComponent != null)
                return ParentComponent.SetPropertyValue(componentName, propertyName, value);
            return false;
        }
        /// <summary>
        /// Applies one named setting, case-insensitively, and returns false for unknown names.
        /// Integers and font.size parse with the current culture while the four scaling values
        /// parse invariantly, so "1.5" is read the same everywhere; malformed numbers throw.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool result = true;
            // Any "value" entry marks the value as known, even though it only sets DefaultValue.
            if (name.ToLower().Equals("value"))
                ValueKnown = true;
            switch (name.ToLower())
            {
                case ("value"):
                    DefaultValue = int.Parse(value);
                    break;
                case ("height"):
                    Height = int.Parse(value);
                    break;
                case ("width"):
                    Width = int.Parse(value);
                    break;
                case ("top"):
                    Top = int.Parse(value);
                    break;
                case ("left"):
                    Left = int.Parse(value);
                    break;
                case ("index"):
                    Index = int.Parse(value);
                    break;
                case ("name"):
                    Name = value;
                    break;
                // Goes through Caption, which only fills an empty Text.
                case ("caption"):
                    Caption = value;
                    break;
                // "color" and "backgroundcolor" are aliases for the same property.
                case ("color"):
                    BackgroundColor = value;
                    break;
                case ("componentcolor"):
                    ComponentColor = value;
                    break;
                case ("backgroundcolor"):
                    BackgroundColor = value;
                    break;
                case ("type"):
                    Type = value;
                    break;
                case ("text"):
                    Text = value;
                    break;
                case ("font.size"):
                    FontSize = double.Parse(value);
                    break;
                case ("font.color"):
                    FontColor = value;
                    break;
                case ("visible"):
                    IsVisible = value.Parse();
                    break;
                case ("transparent"):
                    IsTransparent = value.Parse();
                    break;
                case ("alignment"):
                case ("textalignment"):
                    TextAlignment = int.Parse(value);
                    break;
                case ("groupname"):
                    GroupName = value;
                    break;
                case ("orientation"):
                    Orientation = int.Parse(value);
                    break;
                case ("addressenabled"):
                    IsAddressEnabled = value.Parse();
                    break;
                case ("min"):
                    Min = int.Parse(value);
                    break;
                case ("max"):
                    Max = int.Parse(value);
                    break;
                case ("inverse"):
                    IsInverse = value.Parse();
                    break;
                case ("swapmsblsb"):
                    SwapMsbLsb = value.Parse();
                    break;
                case ("bitnr"):
                    BitNr = int.Parse(value);
                    break;
                case ("measuredvalue1"):
                    MeasuredValue1 = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ("measuredvalue2"):
                    MeasuredValue2 = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ("engineeringvalue1"):
                    EngineeringValue1 = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ("engineeringvalue2"):
                    EngineeringValue2 = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ("mask"):
                    Masker = value;
                    break;
                case ("format"):
                    Format = int.Parse(value);
                    break;
                case ("ongetvalue"):
                    OnGetValue = value;
                    break;
                case ("onsetvalue"):
                    OnSetValue = value;
                    break;
                case ("ontimervalue"):
                    OnTimerValue = value;
                    break;
                case ("timerdisabled"):
                    TimerDisabled = value.Parse();
                    break;
                case ("font.name"):
                    Font = value;
                    break;
                case ("font.bold"):
                    FontWeight = value.Parse();
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Resolves a name against this component and then its ancestors, returning null when no
        /// component in the chain matches.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);
        return ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// Case-insensitive reads of the same names SetProperty uses, plus "font.height" as an
        /// alias of font.size; unknown names give null. Values are returned boxed, so callers must
        /// cast to the matching type.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            switch (propertyName.ToLower())
            {
                case ("ongetvalue"):
                    return OnGetValue;
                case ("onsetvalue"):
                    return OnSetValue;
                case ("ontimervalue"):
                    return OnTimerValue;
                case ("timerdisabled"):
                    return TimerDisabled;
                case ("min"):
                    return Min;
                case ("max"):
                    return Max;
                case ("bitnr"):
                    return BitNr;
                case ("inverse"):
                    return IsInverse;
                case ("swapmsblsb"):
                    return SwapMsbLsb;
                case ("value"):
                    return Value;
                case ("measuredvalue1"):
                    return MeasuredValue1;
                case ("measuredvalue2"):
                    return MeasuredValue2;
                case ("engineeringvalue1"):
                    return EngineeringValue1;
                case ("engineeringvalue2"):
                    return EngineeringValue2;
                case ("mask"):
                    return Masker;
                case ("format"):
                    return Format;
                case ("height"):
                    return Height;
                case ("width"):
                    return Width;
                case ("top"):
                    return Top;
                case ("left"):
                    return Left;
                case ("index"):
                    return Index;
                case ("name"):
                    return Name;
                case ("caption"):
                    return Caption;
                case ("color"):
                    return BackgroundColor;
                case ("type"):
                    return Type;
                case ("text"):
                    return Text;
                case ("font.height"):
                case ("font.size"):
                    return FontSize;
                case ("font.bold"):
                    return FontWeight;
                case ("font.color"):
                    return FontColor;
                case ("visible"):
                    return IsVisible;
                case ("transparent"):
                    return IsTransparent;
                case ("alignment"):
                case ("textalignment"):
                    return TextAlignment;
                case ("groupname"):
                    return GroupName;
                case ("addressenabled"):
                    return IsAddressEnabled;
                case ("font.name"):
                    return Font;
            }
            return null;
        }
        /// <summary>
        /// Does nothing here; virtual so a subclass can react when a group it depends on changes
        /// visibility.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {

        }

        /// <summary>
        /// Only forwards the request up the chain and returns null at the top.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null)
                return ParentComponent.GetOtherValue(componentName, propertyName);
            return null;
        }
        #region scriptmethod

        /// <summary>
        /// Only YPScript components expose several values; every other type reports one.
        /// </summary>
        public int GetValueCnt()
        {
            if (!Type.Equals("YPScript"))
                return 1;
            else
                return ValueCnt;
        }
        public double GetValue(int nr)
        {
            // nr is 1-based: for a YPScript holding three values, nr 2 returns Values[1], while nr
            // 0 or one above the count falls back to Value.
            if (nr>0&&GetValueCnt() >= nr)
                return Values[nr - 1];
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

        protected void RunScript(string script)
        {
            // Scripts run only on enabled controls, and GetValue disables the control only after
            // OnSetValue has run, so that script still executes. Exceptions are reported as a
            // ServiceScriptExceptionEvent rather than propagated.
            if (IsEnabled&&!string.IsNullOrWhiteSpace(script))
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception e)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name, script));
                }
        }
        /// <summary>
        /// Request a refresh of the screen, to update other rendered components.
        /// </summary>
        public void RequestRefresh()
        {
            Messenger.Default.Send<RequestRefreshMessage>(new RequestRefreshMessage());
        }
        #endregion
        #region value
        public void SetValue(int newValue)
        {
            // Assigns a real holder first, so the new value survives and HasValue becomes true.
            if (!HasValue)
                YPValue = new YPAddressValue();
            YPValue.SetValue(newValue);
            // Passes update = true so scaling, scripts and display run even when the holder's
            // content compares equal.
            SetValue(YPValue, true);
        }
        /// <summary>
        /// Requires SetComponent to have supplied ComponentData. It zeroes any existing value,
        /// re-applies the configured properties and base address, and arms DefaultSet so the next
        /// SetValue counts as a change even when the data is identical.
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
        /// One-shot flag set by SetDefault and consumed by the next SetValue.
        /// </summary>
        private bool DefaultSet { get; set; }
        public void SetValue(YPAddressValue item, bool update = false)
        {
            // With no holder yet, any incoming value counts as a change.
            bool valueChanged = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                DefaultSet = false;
                valueChanged = true;
            }
            // Detaches from the previous real holder only (not the temporary default), so only the
            // current holder can trigger UpdateValue.
            if (_YPValue != null)
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            YPValue = item;
            if (YPValue != null)
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            if (valueChanged||update)
                UpdateValue();
            // The first value after a reset runs the value scripts of every queued caller. The
            // queue is iterated, not drained, so callers stay registered and run again each time
            // ValueKnown is reset and a value arrives.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (var c in CallWhenValueKnown)
                {
                    c.RunValueScript();
                }
            }
            if (valueChanged|| update )//Extra update because DataTable is referenced and no change is detected too in readbuffer
            {
                // Script components take every value from the item; more than ten would not fit
                // the _Values array.
                switch (Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for(int i=0;i<item.Values.Count;i++)
                        {
                            _Values[i] = item.Values[i];
                        }
                        break;
                }
                    // Runs the own value script and reformats Text even when UpdateOnSetValue is
                    // false.
                    RunValueScript();
                    UpdateDisplayValue();
                
            }
            // A pending edit that now matches the incoming value is dropped; otherwise the view is
            // told to re-read, which keeps showing the edit while EditChanged is true.
            switch (Type)
            {
                case "YPEdit":
                    if (EditChanged && Text.Equals(EditText))
                    {
                        ClearChanged();
                    }
                    else
                        RaisePropertyChanged("EditText");
                    break;
                case "YPCheckBox":
                case "YPRadioButton":
                    if (EditChanged && CheckedValue.Equals(IsChecked))
                    {
                        ClearChanged();
                    }
                    else
                        RaisePropertyChanged("IsChecked");
                    break;
            }

            // Re-enables the control that GetValue disabled after writing, so edits and scripts
            // work again once the server answers.
            IsEnabled = true;
        }

        /// <summary>
        /// Sets or clears bit BitNr of the input from IsChecked, inverted when IsInverse. For
        /// example, with BitNr 3 (mask 8) and input 5, checked gives 13 and unchecked gives 5; the
        /// input is truncated to an integer first.
        /// </summary>
        public double ApplyValue(double input)
        {
            int bitMask = 1 << BitNr;
            int NewValue = (int)input;
            if (IsInverse)
            {
                if (!IsChecked)
                    NewValue = NewValue | bitMask;
                else
                    NewValue = NewValue & ~bitMask;
            }
            else
            {
                if (!IsChecked)
                    NewValue = NewValue & ~bitMask;
                else
                    NewValue = NewValue | bitMask;
            }
            return NewValue;
        }
        /// <summary>
        /// Decodes the raw holder using Format and SwapMsbLsb, then converts it to engineering
        /// units.
        /// </summary>
        private void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
                UpdateDisplayValue();
        }


        /// <summary>
        /// Fires when the current holder reports a change, so the value follows updates made in
        /// place without a new SetValue call.
        /// </summary>
        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            // Data is stored before SetProperties runs, so the address is in place before any
            // property is applied.
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
        }
        public void SetComponentValue(string componentName, int value)
        {
            if (Name.Equals(componentName))
            {
                // A script-set value counts as a user edit, so EditChanged notifies the parent
                // just as typing would.
                SetValue(value);
                EditChanged = true;
            }
            else if (ParentComponent != null)
                ParentComponent.SetComponentValue(componentName, value);
        }
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                // Records readers that asked before the value was known, so SetValue can re-run
                // their scripts once it is; a component reading itself is never queued.
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                        CallWhenValueKnown.Enqueue(caller);
                // The component itself receives the scaled Value, while any other caller receives
                // the decoded raw value without engineering scaling.
                if (caller.Equals(this) )
                    return Value;
                return YPValue.GetValue(Format, SwapMsbLsb);
            }
            else if (ParentComponent != null)
                return ParentComponent.GetComponentValue(targetName, caller);
            // 0 when no component in the chain has the target name.
            return 0;
        }

        public void UpdateDisplayValue()
        {
            // These types keep their caption or label in Text, so the value is never written over
            // it.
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
        /// Converts the current user input back into a holder for writing: the edit text is
        /// unmasked, or the bit is applied, then OnSetValue runs and the result is unscaled and
        /// stored as an integer. The returned holder is the same object the component keeps.
        /// </summary>
        public YPAddressValue GetValue()
        {

            double newValue;
            switch (Type)
            {
                case "YPEdit":
                    // Unparsable text leaves Value unchanged, so the previous value is written
                    // back.
                    if (TryGetOriginalValue(EditText, out newValue))
                        Value = newValue;
                    break;
                case "YPCheckBox":
                case "YPRadioButton":
                    Value = ApplyValue(Value);
                    break;
            }
            RunScript(OnSetValue);
            newValue = GetUncalculatedValue(Value);//Convert the value to a measured value, according to EngineeringValue1/2 and MeasuredValue1/2
            var result = YPValue;
            // The fraction is truncated, for example 2047.9 becomes 2047.
            result.SetValue((int)newValue);

            // Disables the control and clears the edit flag until SetValue confirms the write;
            // since the control is already disabled, clearing the flag sends no message.
            IsEnabled = false;
            EditChanged = false;
            return result;
        }
        /// <summary>
        /// Checks typed text against Min/Max after mask scaling, so the limits are in the masked
        /// integer unit: with mask "##.#", "12.5" becomes 125 and is compared to the limits as 125.
        /// </summary>
        private bool CheckValue(string newValue)
        {
            if (string.IsNullOrWhiteSpace(newValue))
                return false;
            double value;
            if (TryGetOriginalValue(newValue, out value))
                {
                    if (HasMin)
                        if (value < Min)
                            return false;
                    if (HasMax)
                        if (value > Max)
                            return false;
                    return true;
                }
            return false;
        }      
        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
                return GetPropertyValue(propertyName);
            if (ParentComponent != null)
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            return null;
        }

        /// <summary>
        /// Counts '#' and '*' placeholders before and after the separator, taking any other
        /// character as the separator (the last one seen wins). Mask "###.##" gives 3, 2 and '.'; a
        /// mask without a separator counts every placeholder as leading and keeps '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool isAfter = false;
            seperator = '.';
            preCount = 0; secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
                return;
            for (int i = 0; i < Masker.Length; i++)
            {
                var c = Masker[i];
                if (c == '#' || c == '*')
                {
                    if (isAfter)
                        secCount++;
                    else
                        preCount++;
                }
                else
                {
                    seperator = c;
                    isAfter = true;
                }
            }

        }
        /// <summary>
        /// Formats the value as an integer carrying secCount implied decimals. Mask "###.##" with
        /// 12345 gives pre 123 and sec 45, so "123.45"; -1205 gives "-012.05". The sign is handled
        /// separately so that both parts can be formatted from absolute values.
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
                double divider = Math.Pow(10, secCount);
                double val = value / divider;
                bool minus = val < 0;
                if (val < 0)
                    val = val * -1;
                double pre = Math.Floor(val);
                double sec = Math.Floor(Math.Abs(value) - (pre * divider));
                return (minus ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", pre, seperator, sec);
            }
            // Without decimal placeholders only zero padding applies, for example 7 with "###"
            // becomes "007".
            return string.Format("{0" + GetZeros(preCount) + "}", value);
        }
        /// <summary>
        /// Builds a custom format suffix such as ":000" for zero padding; a count of 0 gives no
        /// suffix.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
                return "";
            var result = ":";
            for (int i = 0; i < count; i++)
                result = result + "0";
            return result;
        }
        /// <summary>
        /// Keeps only digits and minus signs, which removes grouping characters, units and spaces.
        /// </summary>
        public string StripString(string value)
        {
            return new string(value.Where(c => (Char.IsDigit(c) || c.Equals('-'))).ToArray());
        }
        /// <summary>
        /// Inverse of GetDisplayValue: the text is split on the mask separator and rejoined with
        /// the current culture's decimal separator so that Double.TryParse accepts it, then
        /// multiplied by 10^secCount. With mask "###.##", "123.45" gives 12345; rounding to six
        /// places removes floating-point noise.
        /// </summary>
        public bool TryGetOriginalValue(string value, out double newValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                {
                    newValue = 0;
                return false;
            }
            }
            int preCount, secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            // With no mask the separator defaults to '.', so "12.5" parses as 12.5 unscaled; parts
            // after a second separator are ignored.
            var strings = value.Split(seperator);
            bool result = Double.TryParse(strings.Length > 1 ? string.Format("{0}{1}{2}", StripString(strings[0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(strings[1])) : StripString(value), out newValue);
            if (result && secCount > 0)
            {
                double divider = Math.Pow(10, secCount);
                newValue = Math.Round(newValue * divider, 6);
            }
            return result;
        }
        /// <summary>
        /// Linear map from the measured range to the engineering range; for measured 0 to 4095 and
        /// engineering 0 to 100, a raw 2048 gives about 50.01. When both measured points are equal
        /// the value passes through unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)//Private
        {
            double newValue = value;
            if ((MeasuredValue2 - MeasuredValue1) != 0)
                newValue = EngineeringValue1+ (newValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1));
            return newValue;
        }
        /// <summary>
        /// Reverse of GetCalculatedValue, clamping to configured Min/Max first; for the same
        /// ranges, 50 gives about 2047.5. When both engineering points are equal, no clamping or
        /// conversion takes place.
        /// </summary>
        private double GetUncalculatedValue(double Input)//Private
        {
            double newValue = Input;
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (HasMax && newValue > Max)
                    newValue = Max;
                if (HasMin && newValue < Min)
                    newValue = Min;
                newValue = MeasuredValue1+ (newValue - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1));
            }
            return newValue;
        }
        /// <summary>
        /// Returns true when the caller should reload the value, because the address was newly
        /// created or differs from the previous one. In either case ValueKnown is reset so that
        /// queued readers run again once the new value arrives.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component)&&(!HasAddress || !Address.Equals(newAddress)))//You never know if the address will be changed. so we have to redownload the value
                ValueKnown = false;
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;//No address yet, Definitely load the value/Edit
                }
                var result = !Address.Equals(newAddress);//Not changed, refresh value, might still be old value
                // Updates the existing address object in place rather than replacing it.
                Address.SetAddress(newAddress);
                return result;
            }
            else if (ParentComponent != null)
                return ParentComponent.SetComponentAddress(component, newAddress);
            return false;

        }
        public virtual void Dispose()
        {
        }
        #endregion
        #endregion
        /// <summary>
        /// Selects how the raw holder is decoded, together with SwapMsbLsb.
        /// </summary>
        private int Format { get; set; }
        protected bool IsInverse { get; set; }
        /// <summary>
        /// Bit index used by CheckedValue and ApplyValue; values of 31 or more shift beyond a
        /// 32-bit mask.
        /// </summary>
        protected virtual int BitNr { get; set; }
        private double MeasuredValue1 { get; set; }
        private double MeasuredValue2 { get; set; }
        private double EngineeringValue1 { get; set; }
        private double EngineeringValue2 { get; set; }
        private bool SwapMsbLsb { get; set; }
        /// <summary>
        /// Display mask read by GetCounts; empty means plain formatting.
        /// </summary>
        private string Masker { get; set; }
        /// <summary>
        /// False until a value arrives through SetValue or a "value" property is applied; reset by
        /// SetDefault and address changes.
        /// </summary>
        private bool ValueKnown;

        #region data
        /// <summary>
        /// Screen and component definitions supplied by SetComponent; SetDefault re-reads
        /// ComponentData.
        /// </summary>
        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;

        #endregion
        /// <summary>
        /// Set only by the constructor; decides whether holder-driven updates reformat Text.
        /// </summary>
        private bool UpdateOnSetValue;
        #region Script
        /// <summary>
        /// Script text run by RunValueScript after each value change; OnSetValue runs in GetValue
        /// before writing.
        /// </summary>
        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }

        #endregion
    }
}
