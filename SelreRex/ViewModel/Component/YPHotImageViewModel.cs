/*
 * Backs one configurable screen component (button, hot image, script, level or display field),
 * selected by its Type string and set up from string key/value properties. SetComponent stores the
 * component data and feeds each property through SetProperty. SetValue(YPAddressValue) then
 * attaches a device value, scales its raw reading linearly into Value, runs the OnGetValue Lua
 * script and formats Text through the mask. GetValue goes the other way: it runs OnSetValue,
 * reverses the scaling and writes the result into the attached value. Lookups by component name
 * are answered locally when the name matches and otherwise passed up the ParentComponent chain.
 * Scripts that read this value before it is known are queued and rerun once the first value
 * arrives.
 */
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelreRex.Extensions;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;

namespace TorvoLia.ViewModel.Component
{
    public class YPHotImageViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        #region Private Variables
        /// <summary>
        /// Each instance has its own interpreter. RunScript passes this object to it, so scripts
        /// read and change the component through its IScriptComponent members.
        /// </summary>
        private LuaInterpreter luaInterpreter = new LuaInterpreter();

        private bool _IsLoading;
        private bool _IsEnabled;
        private bool _ReadOnly;

        private int _Height;
        private int _Width;
        private int _Top;
        private int _Left;
        private int _Index;
        private bool _IsTransparent;
        private string _BackgroundColor;
        private string _ComponentColor;
        private string _Text;

        private YPAddressValue _YPValue;

        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;

        private string _Font;
        private bool _FontWeight;
        private double _FontSize;
        private int _TextAlignment;
        private string _FontColor;

        /// <summary>
        /// Slot 0 backs Value. For YPScript components, SetValue copies every entry of the incoming
        /// value into these slots, so at most ten entries fit.
        /// </summary>
        private double[] _Values = new double[10];
        /// <summary>
        /// Six script-local slots. LocalVar reads and writes only the last one, index 5.
        /// </summary>
        private double[] _LocalVar = new double[6];
        private int _ValueCnt = 1;
        /// <summary>
        /// When true, every UpdateValue also rewrites Text, including updates raised by the
        /// attached value's change event. The constructor argument sets it and defaults to true.
        /// </summary>
        private bool UpdateOnSetValue;

        private bool _IsVisible = true;
        private bool _IsAddressEnabled = true;

        /// <summary>
        /// Set by SetDefault so the next SetValue refreshes the display even when the new value
        /// equals the old one. That SetValue clears it again.
        /// </summary>
        private bool DefaultSet;

        /// <summary>
        /// Components that asked for this value through GetComponentValue while it was still
        /// unknown. Each one reruns its value script when SetValue first makes the value known.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown;

        /// <summary>
        /// Becomes true from a "value" property or from SetValue. SetDefault and a changed address
        /// in SetComponentAddress reset it.
        /// </summary>
        private bool ValueKnown;
        #endregion

        #region Properities
        /// <summary>
        /// Bound to the component's click and routed to OnClick.
        /// </summary>
        public RelayCommand ClickCommand { get; set; }

        public bool IsLoading
        {
            get { return _IsLoading; }
            // IsEnabled is derived from IsLoading, so a change must also notify IsEnabled.
            set { if (Set(ref _IsLoading, value)) { RaisePropertyChanged("IsEnabled"); } }
        }

        public virtual bool IsEnabled
        {
            get
            {
                // Loading always disables the component. Send and reset buttons are enabled only
                // when not read-only and _IsEnabled is set. All other types report true whatever
                // _IsEnabled holds. RunScript checks this, so scripts do not run while loading.
                if (!IsLoading)
                    if (IsSendButton || IsResetButton)
                        return !ReadOnly && _IsEnabled;
                    else
                        return true;
                else
                    return false;
            }
            set { Set(ref _IsEnabled, value); }
        }

        public bool IsSendButton
        {
            get
            {
                return Type == "YPButton" && Action == "actSend";
            }
        }

        public bool IsResetButton
        {
            get
            {
                return Type == "YPButton" && Action == "actReset";
            }
        }

        /// <summary>
        /// Form names the target of actForm and actClose buttons. Action holds either a button
        /// action code or, for hot images and demo buttons, the Lua text run on click. Both come
        /// from properties.
        /// </summary>
        private string Form { get; set; }
        private string Action { get; set; }

        /// <summary>
        /// Only SetReadOnly changes it from outside. It affects IsEnabled only for send and reset
        /// buttons.
        /// </summary>
        private bool ReadOnly
        {
            get { return _ReadOnly; }
            set { if (Set(ref _ReadOnly, value)) { RaisePropertyChanged("IsEnabled"); } }
        }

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

        public Guid ChildAddress { get; set; }

        /// <summary>
        /// Guid.Empty until SetComponent has supplied component data.
        /// </summary>
        public Guid ComponentID
        {
            get
            {
                if (ComponentData != null)
                    return ComponentData.ID;
                else
                    return Guid.Empty;
            }
        }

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

        public double LocalVar
        {
            get
            {
                return LocalVars[5];
            }
            set
            {
                LocalVars[5] = value;
            }
        }

        public int ValueCnt
        {
            get
            {
                return _ValueCnt;
            }
            set
            {
                _ValueCnt = value;

            }
        }

        public int DefaultValue { get; set; }

        /// <summary>
        /// With no value attached, every read builds a new YPAddressValue from DefaultValue.
        /// Changes made to that temporary object are not stored in the component.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                if (_YPValue == null)
                    return new YPAddressValue(DefaultValue);
                else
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
                // Until a value is attached, slot 0 is refreshed from the default-based value on
                // each read. Afterwards it holds what UpdateValue last computed.
                if (!HasValue)
                {
                    _Values[0] = YPValue.Values[0];
                }

                return _Values[0];
            }
            // Set works on the array element by reference, so a change raises the usual Value
            // notification.
            set { Set(ref _Values[0], value); }
        }

        /// <summary>
        /// Counts only an attached value, not the DefaultValue fallback.
        /// </summary>
        public bool HasValue => _YPValue != null;

        public bool HasAddress => Address != null;

        public YPAddress Address { get; set; }

        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set { if (Set(ref _IsTransparent, value)) RaisePropertyChanged("BackgroundColor"); }
        }

        public string BackgroundColor
        {
            get
            {
                // Reports a fully transparent ARGB colour while keeping the stored colour for when
                // transparency is turned off again.
                if (IsTransparent)
                    return "#00000000";
                else
                    return _BackgroundColor;
            }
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
            set { Set(ref _Text, value); }
        }

        /// <summary>
        /// Fills Text only while Text is empty or whitespace. An explicit "text" property therefore
        /// wins whichever order the two properties arrive in.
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

        public IYPBaseViewModel ParentComponent { get; set; }

        public int Orientation { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string GroupName { get; set; }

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
                // With a GroupName set, the "visible" property of the component of that name is
                // looked up, here or up the parent chain. A false there hides this component,
                // while null or true leaves its own flag in charge. A non-bool result would fail
                // the cast.
                if (string.IsNullOrWhiteSpace(GroupName))
                    return _IsVisible;
                object groupVis = this.GetPropertyValue(GroupName, "visible");
                if (groupVis != null)
                {
                    if ((bool)groupVis == false)
                        return false;
                }
                return _IsVisible;
            }
            set
            {
                // Only YPLevel components tell their parent that visibility changed, and only when
                // the flag actually changed.
                if (Set(ref _IsVisible, value) && ParentComponent != null)
                    if (Type.Equals("YPLevel"))
                        ParentComponent.ParentPropertyChanged(Name, "IsVisible");
            }
        }

        public virtual int Min { get; set; }
        public virtual int Max { get; set; }

        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }

        public bool TimerDisabled { get; set; }
        #endregion

        /// <summary>
        /// updateOnSet fills UpdateOnSetValue. In the designer a sample value of 500 and the
        /// loading state are shown.
        /// </summary>
        public YPHotImageViewModel(bool updateOnSet = true)
        {
            ClickCommand = new RelayCommand(OnClick);
            ReadOnly = false;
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
                IsLoading = true;
            }
        }


        #region YPHotImage Methods

        private void OnClick()
        {
            // Buttons broadcast a Messenger message chosen by Action. Hot images and demo buttons
            // run Action as a Lua script. Any other type or unknown action does nothing.
            switch (Type)
            {
                case "YPButton":
                    switch (Action)
                    {
                        case "actForm":
                            Messenger.Default.Send(new ShowFormMessage(Form));
                            break;
                        case "actClose":
                            Messenger.Default.Send(new CloseFormMessage(Form, true));
                            break;
                        case "actReset":
                            Messenger.Default.Send(new SendResetMessage(this));
                            break;
                        case "actSend":
                            Messenger.Default.Send(new SendDataMessage());
                            break;
                    }
                    break;
                case "YPHotImage":
                    RunScript(Action);
                    break;
                case "YPDemoButton":
                    RunScript(Action);
                    break;
            }
        }
        #endregion

        #region IYPBaseViewModel Methods

        /// <summary>
        /// Type and Index are applied first, then each stored property. Keys SetProperty does not
        /// recognise are skipped, while malformed numbers throw.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;

            foreach (KeyValuePair<string, string> prop in component.Properties)
                SetProperty(prop.Key, prop.Value);
        }

        /// <summary>
        /// Handled here when the name matches, otherwise by the parent. At the top of the chain a
        /// SetPropertyMessage is broadcast instead.
        /// </summary>
        public void OnSetProperty(string component, string element, string value)
        {
            if (component.Equals(Name))
                SetProperty(element, value);
            else if (ParentComponent != null)
                ParentComponent.OnSetProperty(component, element, value);
            else
                Messenger.Default.Send(new SetPropertyMessage(component, element, value));
        }

        /// <summary>
        /// Returns false when no component up the chain carries the name.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            else
            {
                return ParentComponent != null && ParentComponent.SetPropertyValue(componentName, propertyName, value);
            }
        }

        /// <summary>
        /// Keys are case-insensitive. Integers and font.size parse with the current culture, while
        /// the four calibration points use the invariant culture, so "1.5" always reads as 1.5
        /// there. Returns false for unknown keys and throws on unparsable numbers.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            switch (name.ToLower())
            {
                case "value":
                    // Only DefaultValue is stored, with no value attached. Value therefore reads
                    // the default through the YPValue fallback, while the value counts as known
                    // for GetComponentValue callers.
                    ValueKnown = true;
                    DefaultValue = int.Parse(value);
                    break;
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
                case "color":
                    BackgroundColor = value; //Some components use color or backgroundcolor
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
                case "font.name":
                    Font = value;
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                case "action":
                case "onclick":
                    Action = value;
                    break;
                case "form":
                    Form = value;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the named component the same way as SetPropertyValue and returns null when no
        /// component in the chain matches.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);
            else
                return ParentComponent?.GetPropertyValue(component, property);
        }

        public object GetPropertyValue(string propertyName)
        {
            // Mirrors SetProperty, with "font.height" as an extra alias for FontSize.
            // "componentcolor" and "backgroundcolor" have no case here, so only "color" returns
            // the background colour. Unknown names give null.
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
                case "action":
                case "onclick":
                    return Action;
                case "form":
                    return Form;
            }
            return null;
        }

        public void SetReadOnly(bool value = true)
        {
            ReadOnly = value;
        }

        /// <summary>
        /// Empty here. Child YPLevel components call it when their visibility changes.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
        }

        /// <summary>
        /// Only forwards to the parent. At the top of the chain the result is null.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null)
                return ParentComponent.GetOtherValue(componentName, propertyName);
            else
                return null;
        }

        #endregion

        #region IScriptComponent

        /// <summary>
        /// Only YPScript components expose more than one value. Every other type reports one.
        /// </summary>
        public int GetValueCnt()
        {
            if (!Type.Equals("YPScript"))
                return 1;
            else
                return ValueCnt;
        }

        /// <summary>
        /// nr is one-based. With ValueCnt 3, nr 2 returns Values[1], while nr 0 or 4 falls back to
        /// Value.
        /// </summary>
        public double GetValue(int nr)
        {
            if (nr > 0 && GetValueCnt() >= nr)
                return Values[nr - 1];
            else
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

        protected void RunScript(string script)
        {
            // Runs nothing while disabled or for empty text. A script exception is not rethrown
            // but broadcast with this component's name, its parent's name and the script text.
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception e)
                {
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent?.Name, script));
                }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }

        #endregion
        #region IYPExplorer

        /// <summary>
        /// Creates a value object if none is attached, stores the raw integer, then calls SetValue
        /// with update set so the value script and the display always rerun.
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

        /// <summary>
        /// Zeroes an attached value, reapplies the original properties and base address, marks the
        /// value unknown and forces a display refresh on the next SetValue. It needs ComponentData,
        /// so SetComponent must have run first.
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

        public void SetValue(YPAddressValue item, bool update = false)
        {
            bool UpdateDisplay = false;

            // A refresh is needed when nothing was attached before, when the new item differs from
            // the old one, or once after SetDefault.
            UpdateDisplay = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                UpdateDisplay = true;
                DefaultSet = false;
            }

            // The handler is moved from the old value to the new one, so later changes on the old
            // object no longer update this component.
            if (YPValue != null)
            {
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            }

            YPValue = item;

            if (YPValue != null)
            {
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            }

            UpdateValue();
            // The first known value releases the queued callers, each of which reruns its
            // OnGetValue script and now reads a real value.
            if (!ValueKnown)
            {
                ValueKnown = true;
                foreach (IScriptComponent item2 in CallWhenValueKnown)
                {
                    item2.RunValueScript();
                }
            }

            if (UpdateDisplay || update)
            {
                // For YPScript all entries are copied in. This overwrites slot 0, the scaled
                // Value, with the raw first entry before the script and display run.
                switch (Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int i = 0; i < item.Values.Count; i++)
                            _Values[i] = item.Values[i];
                        break;
                }
                RunValueScript();
                UpdateDisplayValue();
            }
        }

        private void UpdateValue()
        {
            // The raw reading, decoded by Format and the byte-swap flag, goes through the
            // measured-to-engineering mapping before it reaches Value.
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
                UpdateDisplayValue();
        }

        private void YPValue_OnValueChanged()
        {
            UpdateValue();
        }

        /// <summary>
        /// Must run before SetDefault, which reuses ComponentData. Properties are applied after the
        /// base address, so a later SetComponentAddress starts from that address.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
        }

        public void SetComponentValue(string componentName, int value)
        {
            // Routed like the property setters. A name no component in the chain matches is
            // ignored.
            if (Name.Equals(componentName))
                SetValue(value);
            else if (ParentComponent != null)
                ParentComponent.SetComponentValue(componentName, value);
            else
                return;
        }

        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (Name.Equals(targetName))
            {
                // While the value is unknown, another caller is queued once so it can rerun its
                // value script when the value arrives.
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                    CallWhenValueKnown.Enqueue(caller);

                // Scripts of this component see the scaled Value. Other callers get the
                // device-side figure from GetValue(), which also runs this component's OnSetValue
                // script.
                if (caller.Equals(this))
                    return Value;
                else
                {
                    return GetValue().GetValue(Format, SwapMsbLsb);
                }
            }
            else if (ParentComponent != null)
                return ParentComponent.GetComponentValue(targetName, caller);
            else
                return 0.0;
        }

        #endregion

        public void UpdateDisplayValue()
        {
            // Inputs, labels and buttons keep their own text. All other types show Value formatted
            // through the mask.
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

        public YPAddressValue GetValue()
        {
            // OnSetValue may change Value first. The result is unscaled and truncated toward zero,
            // for example 12.7 to 12, and written into the attached value, which is then returned.
            // With nothing attached, YPValue yields a fresh default-based object.
            RunScript(OnSetValue);
            double output = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)output);
            return result;
        }

        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
                return GetPropertyValue(propertyName);
            else if (ParentComponent != null)
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            else
                return null;
        }

        #region Protected Properties

        protected bool IsInverse { get; set; }
        protected virtual int BitNr { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Two calibration points, raw measured readings paired with engineering values, defining
        /// the straight-line mapping used in both directions.
        /// </summary>
        private double MeasuredValue1 { get; set; }
        private double MeasuredValue2 { get; set; }
        private double EngineeringValue1 { get; set; }
        private double EngineeringValue2 { get; set; }

        private bool SwapMsbLsb { get; set; }

        /// <summary>
        /// Passed with SwapMsbLsb to YPAddressValue.GetValue to decode the raw reading.
        /// </summary>
        private int Format { get; set; }

        /// <summary>
        /// Display mask in which '#' and '*' stand for digits and any other character splits the
        /// integer part from the decimals.
        /// </summary>
        private string Masker { get; set; }
        #endregion

        #region Protected Methods

        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            // Placeholders before the first other character count as preCount and those after it
            // as secCount. Each non-placeholder overwrites the separator, so the last one wins.
            // "###.##" gives 3, 2 and '.', and an empty mask gives 0, 0 and '.'.
            bool isSec = false;
            seperator = '.';

            preCount = 0;
            secCount = 0;

            if (string.IsNullOrWhiteSpace(Masker))
                return;

            for (int i = 0; i < Masker.Length; i++)
            {
                char value = Masker[i];

                if (value == '#' || value == '*')
                {
                    if (isSec)
                        secCount++;
                    else
                        preCount++;
                }
                else
                {
                    seperator = value;
                    isSec = true;
                }
            }
        }

        /// <summary>
        /// Treats value as a fixed-point integer with secCount implied decimals. With "###.##" and
        /// 12345, power is 100, pre 123 and sec 45, giving "123.45". With -5 it gives "-000.05".
        /// Without decimals, "####" and 42 give "0042", and no mask at all gives the plain number.
        /// </summary>
        private string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
                return $"{value}";

            int preCount;
            int secCount;
            char seperator;

            GetCounts(out preCount, out secCount, out seperator);

            if (secCount > 0)
            {
                double power = Math.Pow(10, secCount);

                double temp = value / (power);

                bool isNeg = temp < 0 ? true : false;
                if (temp < 0)
                    temp = temp * -1;
                double pre = Math.Floor(temp);
                double sec = Math.Floor(Math.Abs(value) - (pre * power));
                return (isNeg ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", pre, seperator, sec);
            }
            else
                return string.Format("{0" + GetZeros(preCount) + "}", value);
        }

        /// <summary>
        /// Builds a zero-padding format specifier: count 3 gives ":000", while 0 gives an empty
        /// string so no padding is applied.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
                return "";
            string output = ":";
            for (int i = 0; i < count; i++)
                output += "0";
            return output;
        }

        /// <summary>
        /// Keeps only digits and minus signs, so group separators, spaces and plus signs are
        /// dropped.
        /// </summary>
        public string StripString(string value)
        {
            var temp = from c in value
                       where char.IsDigit(c) || c == '-' 
                       select c;
            return new string(temp.ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue for typed text. The text is split on the mask separator and
        /// rejoined with the current culture's decimal separator, because double.TryParse uses that
        /// culture. The result is then scaled by 10^secCount, so "123.45" with "###.##" yields
        /// 12345. Empty input gives 0 and false.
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

            string[] splitValue = value.Split(seperator);

            bool success = double.TryParse((splitValue.Length > 1 ?
                string.Format("{0}{1}{2}", StripString(splitValue[0]), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StripString(splitValue[1])) :
                StripString(value)), out newValue);
            if (success && secCount > 0)
            {
                double power = Math.Pow(10, secCount);

                newValue = newValue * (power);
            }
            return success;
        }

        /// <summary>
        /// Maps measured readings onto engineering units. With measured 0 to 4095 and engineering 0
        /// to 100, a raw 2048 becomes about 50.01. Equal measured points leave the value unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double output = value;

            if (MeasuredValue2 - MeasuredValue1 != 0.0)
                output = (EngineeringValue1 + ((output - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1))));

            return output;
        }

        /// <summary>
        /// The inverse mapping, which clamps to Min and Max first, but only when the engineering
        /// points differ. With the same calibration, Min 0 and Max 100, an input of 50 gives
        /// 2047.5, which GetValue truncates to 2047.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            double output = Input;

            if (EngineeringValue2 - EngineeringValue1 != 0.0)
            {
                if (output > Max)
                    output = Max;
                if (output < Min)
                    output = Min;
                output = MeasuredValue1 + ((output - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }

            return output;
        }

        #endregion

        #region IDispose

        public bool SetComponentAddress(string component, string newAddress)
        {
            // A matching name with no address, or with one that differs according to
            // Address.Equals, marks the value unknown again.
            if (Name.Equals(component) && (!HasAddress || !Address.Equals(newAddress)))
            {
                ValueKnown = false;
            }

            if (Name.Equals(component))
            {
                // With no address yet, a new one is built from the text using
                // BaseAddress.BaseTypeWord, and the call reports a change. Otherwise the existing
                // address is updated in place and the result says whether it differed. At the top
                // of the chain an unmatched name gives false.
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    return true;
                }
                else
                {
                    bool newWordAddress = !Address.Equals(newAddress);
                    Address.SetAddress(newAddress);
                    return newWordAddress;
                }
            }
            return ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);
        }

        /// <summary>
        /// Nothing to release here. Derived components may override it.
        /// </summary>
        public virtual void Dispose()
        {

        }

        #endregion
    }
}
