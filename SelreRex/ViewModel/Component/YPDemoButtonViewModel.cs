/*
 * Backs one configurable screen component whose behaviour depends on its Type string, such as a
 * button, hot image, script or level. SetComponent or SetProperties feeds a YPStationComponent's
 * name/value pairs through SetProperty to set layout, colors, scaling ranges, display mask and
 * script texts. SetValue then attaches a YPAddressValue, scales its raw number into Value, reruns
 * the OnGetValue script and refreshes the display text. Lookups by component name for values,
 * properties and addresses are answered here on a name match and are otherwise passed up the
 * ParentComponent chain. Other components that read this value before it is known are queued, and
 * their value scripts are rerun when the first value arrives.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using System.Runtime.InteropServices;
using System.Linq.Expressions;
using SelreRex.Messaging;
using GalaSoft.MvvmLight.Messaging;
using System.Globalization;
using SelreRex.Extensions;
using SelreRex.YPScript;
using SelreRex.ViewModel;
using DataModel.Model;
using DataModel.Data;
using DataModel.ViewModel;

namespace TorvoLia.ViewModel.Component
{
    /// <summary>
    /// Serves as IYPBaseViewModel for lookups along the parent chain, and as IScriptComponent for
    /// script execution and for the queue of components waiting on this value.
    /// </summary>
    public class YPDemoButtonViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {

        /// <summary>
        /// Each component owns its interpreter, and RunScript passes this instance along with every
        /// script it executes.
        /// </summary>
        private LuaInterpreter luaInterpreter = new LuaInterpreter();

        #region Properties and help properties.

        /// <summary>
        /// Slot 0 backs Value, and for YPScript components SetValue copies one entry per incoming
        /// value, so the array length bounds how many values such an item can carry.
        /// </summary>
        private double[] _Values = new double[10];

        /// <summary>
        /// Six script-local slots, of which only the last is exposed singly through LocalVar.
        /// </summary>
        private double[] _LocalVar = new double[6];

        public RelayCommand ClickCommand { get; set; }

        /// <summary>
        /// Starts at 1 and is overwritten only for YPScript components, where it records how many
        /// values the last changed SetValue carried.
        /// </summary>
        private int _ValueCnt = 1;

        /// <summary>
        /// Taken from the constructor argument; when true, every UpdateValue also rewrites Text,
        /// including updates raised by the attached value itself.
        /// </summary>
        private bool UpdateOnSetValue;

        /// <summary>
        /// False until a value is known. While it is false, GetComponentValue queues other callers.
        /// A "value" property or the first SetValue sets it, and SetDefault or an address change
        /// clears it again.
        /// </summary>
        private bool ValueKnown;

        /// <summary>
        /// If isLoading is true them control is currently loading.
        /// </summary>
        private bool _IsLoading;
        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                ///If one proeprty goes it also sends one for the linked property
                if (Set<bool>(ref _IsLoading, value))
                {
                    // IsEnabled's getter reads IsLoading, so bindings on IsEnabled must be told
                    // when this flag changes.
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        private bool _IsEnabled;
        /// <summary>
        /// Loading always disables the component. Types other than send and reset buttons are
        /// otherwise always enabled, whatever _IsEnabled or ReadOnly hold, while send and reset
        /// buttons need both ReadOnly false and _IsEnabled true. RunScript checks this, so a
        /// disabled component runs none of its scripts.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return !IsLoading && ((!IsSendButton && !IsResetButton) || (!ReadOnly && _IsEnabled));
            }

            set
            {
                Set<bool>(ref _IsEnabled, value);
            }
        }

        /// <summary>
        /// Only a YPButton whose Action is actSend counts, and only such buttons and reset buttons
        /// are affected by ReadOnly in IsEnabled.
        /// </summary>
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

        private string Form { get; set; }
        private string Action { get; set; }
        private bool _ReadOnly;
        /// <summary>
        /// Setting it raises IsEnabled, whose getter reads this flag for send and reset buttons.
        /// </summary>
        private bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                if (Set<bool>(ref _ReadOnly, value))
                {
                    RaisePropertyChanged("IsEnabled");
                }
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
                Set<string>(ref _Font, value);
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
                Set<bool>(ref _FontWeight, value);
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
                Set<double>(ref _FontSize, value);
            }
        }

        private int _TextAlignment;
        public int TextAlignment
        {
            get
            {
                return _TextAlignment;
            }
            set
            {
                Set<int>(ref _TextAlignment, value);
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
                Set<string>(ref _FontColor, value);
            }
        }

        public Guid ChildAddress { get; set; }
        public Guid ComponentID
        {
            get
            {
                // Returns Guid.Empty until SetComponent has supplied ComponentData.
                return ComponentData != null ? ComponentData.ID : Guid.Empty;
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
                // Reads and writes slot 5, the last of the six LocalVars.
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

        private YPAddressValue _YPValue;

        /// <summary>
        /// When nothing is attached, the getter builds a new YPAddressValue from DefaultValue on
        /// every read. Changes made to that object are therefore not kept, and HasValue still
        /// reports false.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                return _YPValue == null ? new YPAddressValue(this.DefaultValue) : _YPValue;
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
                // Without an attached value, each read refreshes slot 0 from the default-built
                // value. Once a value is attached, slot 0 holds whatever UpdateValue, a setter or
                // a YPScript copy last wrote.
                if (!HasValue)
                {
                    _Values[0] = YPValue.Values[0];
                }
                return _Values[0];
            }
            set
            {
                Set<double>(ref _Values[0], value);
            }
        }

        /// <summary>
        /// Tests the backing field, because the YPValue getter never returns null.
        /// </summary>
        public bool HasValue { get { return _YPValue != null; } }
        public bool HasAddress { get { return Address != null; } }

        public YPAddress Address { get; set; }

        private bool _IsTransparent;
        public bool IsTransparent
        {
            get
            {
                return _IsTransparent;
            }
            set
            {
                if (Set<bool>(ref _IsTransparent, value))
                {
                    // BackgroundColor's getter depends on IsTransparent, so its binding must
                    // refresh too.
                    RaisePropertyChanged("BackgroundColor");
                }
            }
        }

        private string _BackgroundColor;
        public string BackgroundColor
        {
            get
            {
                // Transparency hides the stored color without discarding it, so clearing
                // IsTransparent shows the stored color again.
                return IsTransparent ? "#00000000" : _BackgroundColor;
            }
            set
            {
                Set<string>(ref _BackgroundColor, value);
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
                Set<string>(ref _ComponentColor, value);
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
                Set<string>(ref _Text, value);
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
                // Caption only fills a blank Text, so a non-blank "text" value wins whichever of
                // the two arrives first.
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

        private int _Height;
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                Set<int>(ref _Height, value);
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
                Set<int>(ref _Width, value);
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
                Set<int>(ref _Top, value);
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
                Set<int>(ref _Left, value);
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
                Set<int>(ref _Index, value);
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
                Set<bool>(ref _IsAddressEnabled, value);
            }
        }

        private bool _IsVisible = true;
        public bool IsVisible
        {
            get
            {
                // A named group can hide this component. The group's "visible" property is looked
                // up along the parent chain, and false there overrides _IsVisible, while a null
                // answer leaves _IsVisible in charge.
                if (!string.IsNullOrWhiteSpace(GroupName))
                {
                    object val = GetPropertyValue(GroupName, "visible");
                    if (val != null)
                    {
                        if (!(bool)val)
                        {
                            return false;
                        }
                    }
                }

                return _IsVisible;
            }
            set
            {
                if (Set<bool>(ref _IsVisible, value))
                {
                    // Only YPLevel components report their visibility change to the parent through
                    // ParentPropertyChanged.
                    if (this.ParentComponent != null && Type.Equals("YPLevel"))
                    {
                        this.ParentComponent.ParentPropertyChanged(Name, "IsVisible");
                    }
                }
            }
        }
        public virtual int Min { get; set; }
        public virtual int Max { get; set; }
        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }

        protected YPStationScreen ScreenData;
        /// <summary>
        /// SetComponent sets both fields, and SetDefault reloads from ComponentData, so it needs
        /// SetComponent to have run first.
        /// </summary>
        protected YPStationComponent ComponentData;
        private bool DefaultSet { get; set; }
        private int Format { get; set; }

        protected bool IsInverse { get; set; }

        protected virtual int BitNr { get; set; }

        /// <summary>
        /// The measured pair and the engineering pair define the linear mapping used by
        /// GetCalculatedValue and GetUncalculatedValue; both pairs start at 0, which leaves values
        /// unscaled.
        /// </summary>
        private double MeasuredValue1 { get; set; }
        private double MeasuredValue2 { get; set; }

        private double EngineeringValue1 { get; set; }
        private double EngineeringValue2 { get; set; }

        private bool SwapMsbLsb { get; set; }

        private string Masker { get; set; }
        /// <summary>
        /// Holds components that asked for this value before it was known. SetValue reruns their
        /// value scripts when a value arrives and keeps them queued, so they run again after
        /// ValueKnown is cleared.
        /// </summary>
        private Queue<IScriptComponent> CallWhenValueKnown { get; set; }
        #endregion

        public YPDemoButtonViewModel(bool updateOnSet = true)
        {
            this.ClickCommand = new RelayCommand(OnClick);
            // ReadOnly false plus _IsEnabled true makes send and reset buttons start out enabled.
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
            // In the designer the component shows a sample value and the loading state, which also
            // disables it.
            if (IsInDesignMode)
            {
                Value = 500;
                IsLoading = true;
            }
        }

        /// <summary>
        /// Dispatches on Type. A YPButton turns its Action into a form, close, reset or send
        /// message; YPHotImage and YPDemoButton run the Action text as a script; all other types
        /// and unknown actions do nothing.
        /// </summary>
        private void OnClick()
        {
            switch (this.Type)
            {
                case "YPButton":
                    switch (this.Action)
                    {
                        case "actForm":
                            Messenger.Default.Send<ShowFormMessage>(new ShowFormMessage(Form));
                            break;
                        case "actClose":
                            Messenger.Default.Send<CloseFormMessage>(new CloseFormMessage(Form, true));
                            break;
                        case "actReset":
                            // The reset message carries this component so the receiver knows which
                            // one was pressed.
                            Messenger.Default.Send<SendResetMessage>(new SendResetMessage(this));
                            break;
                        case "actSend":
                            Messenger.Default.Send<SendDataMessage>(new SendDataMessage());
                            break;
                        default:
                            break;
                    }
                    break;
                case "YPHotImage":
                case "YPDemoButton":
                    // RunScript does nothing when the component is disabled or the Action text is
                    // blank.
                    RunScript(this.Action);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Type and Index come from the record first, and each property pair is then applied over
        /// them, so "type" or "index" pairs win. SetProperty's false result for unknown keys is
        /// ignored, and a parse exception stops the loop with earlier pairs already applied.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            this.Type = component.Type;
            this.Index = component.Index;
            foreach (var p in component.Properties)
            {
                SetProperty(p.Key, p.Value);
            }
        }

        public void OnSetProperty(string component, string element, string value)
        {
            // On a name match the property is set here, otherwise the request goes to the parent;
            // at the top of the chain it is broadcast as a SetPropertyMessage instead of being
            // dropped.
            if (component.Equals(this.Name))
            {
                SetProperty(element, value);
            }
            else if (ParentComponent != null)
            {
                ParentComponent.OnSetProperty(component, element, value);
            }
            else
            {
                Messenger.Default.Send<SetPropertyMessage>(new SetPropertyMessage(component, element, value));
            }
        }

        /// <summary>
        /// Unlike OnSetProperty this never broadcasts, and it returns false at the top of the
        /// chain. It returns true on a name match even when SetProperty did not recognise the key.
        /// </summary>
        public virtual bool SetPropertyValue(string componentName, string propertyName, string value)
        {
            if (componentName.Equals(this.Name))
            {
                SetProperty(propertyName, value);
                return true;
            }
            else if (ParentComponent != null)
            {
                return ParentComponent.SetPropertyValue(componentName, propertyName, value);
            }

            return false;
        }

        /// <summary>
        /// Keys match case-insensitively and the result is false only for unknown keys. Integer and
        /// font.size values parse with the current culture and throw on bad text, while the four
        /// scaling values parse with the invariant culture, so "0.5" reads the same everywhere.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool ret = true;
            switch (name.ToLower())
            {
                case "value":
                    // A configured value marks the component as known, so callers are no longer
                    // queued, but it only sets DefaultValue, which Value uses only while no
                    // YPAddressValue is attached.
                    ValueKnown = true;
                    DefaultValue = Int32.Parse(value);
                    break;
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
                case "font.size":
                    FontSize = Double.Parse(value);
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
                case "font.name":
                    Font = value;
                    break;
                case "font.bold":
                    FontWeight = value.Parse();
                    break;
                case "action":
                // "onclick" is an alias of "action"; for script types this text is what a click
                // runs.
                case "onclick":
                    Action = value;
                    break;
                case "form":
                    Form = value;
                    break;
                default:
                    ret = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Answers on a name match, otherwise asks the parent, and returns null at the top of the
        /// chain.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            object o = null;
            if (Name.Equals(component))
            {
                o = GetPropertyValue(property);
            }
            else
            {
                return ParentComponent?.GetPropertyValue(component, property);
            }
            return o;
        }

        /// <summary>
        /// Uses the same keys as SetProperty, with "font.height" added as an alias of "font.size"
        /// and "componentcolor" left out. Unknown names return null, which IsVisible treats as no
        /// group override.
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
                    // Returns the scaled Value, not the raw number held by the address value.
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
                default:
                    return null;
            }
        }

        public void SetReadOnly(bool value = true)
        {
            this.ReadOnly = value;
        }

        /// <summary>
        /// Empty hook in this class, called on a parent when a YPLevel child's IsVisible changes.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {

        }

        /// <summary>
        /// Never answers for itself and only forwards to the parent, so it yields null when there
        /// is no parent.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            return ParentComponent != null ? ParentComponent.GetOtherValue(componentName, propertyName) : null;
        }

        public int GetValueCnt()
        {
            // Only YPScript components report ValueCnt, and every other type exposes exactly one
            // value.
            return Type.Equals("YPScript") ? ValueCnt : 1;
        }

        /// <summary>
        /// nr is 1-based. For a YPScript with 3 values, GetValue(2) returns Values[1], while
        /// GetValue(0) or GetValue(4) falls back to Value.
        /// </summary>
        public double GetValue(int nr)
        {
            return nr > 0 && GetValueCnt() >= nr ? Values[nr - 1] : this.Value;
        }

        public void ShowForm(string formName)
        {
            Messenger.Default.Send(new ShowFormMessage(formName));
        }

        public void CloseForm(string formName = null)
        {
            // Sends false as the second message argument, where OnClick's actClose sends true.
            Messenger.Default.Send(new CloseFormMessage(formName, false));
        }

        /// <summary>
        /// Called by SetValue after a change, and on other components queued in CallWhenValueKnown
        /// once this value becomes known.
        /// </summary>
        public void RunValueScript()
        {

            RunScript(OnGetValue);
        }

        /// <summary>
        /// Script errors are caught and broadcast as a ServiceScriptExceptionEvent with this name,
        /// the parent's name and the script text, so callers such as SetValue carry on afterwards.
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
                    Messenger.Default.Send<ServiceEvent>(new ServiceScriptExceptionEvent(e, Name, ParentComponent != null ? ParentComponent.Name : null, script));
                }
            }
        }

        public void RequestRefresh()
        {
            Messenger.Default.Send<RequestRefreshMessage>(new RequestRefreshMessage());
        }

        /// <summary>
        /// When nothing is attached, this attaches an empty YPAddressValue rather than the
        /// DefaultValue-built one. It then writes the integer and reattaches the same object with
        /// update true, so scripts and display run even though the item equals the current one.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (!this.HasValue)
            {
                YPValue = new YPAddressValue();
            }
            YPValue.SetValue(newValue);
            SetValue(YPValue, true);
        }

        /// <summary>
        /// SetValue(0) runs while DefaultSet is still false. The property pairs and base address
        /// are then reapplied, ValueKnown is cleared so readers queue again, and DefaultSet forces
        /// the next SetValue to count as changed even when it carries an equal value.
        /// </summary>
        public virtual void SetDefault()
        {
            if (this.HasValue)
            {
                SetValue(0);
            }
            SetProperties(ComponentData);
            this.Address = ComponentData.BaseAddress;
            ValueKnown = false;
            DefaultSet = true;

        }

        /// <summary>
        /// changed is true when nothing was attached, when the item differs from the current one,
        /// or once after SetDefault. The OnValueChanged handler moves from the old value to the new
        /// one, so only the attached value triggers UpdateValue.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            bool changed = this.HasValue ? !(item.Equals(YPValue)) : true;
            if (DefaultSet)
            {
                this.DefaultSet = false;
                changed = true;
            }
            if (YPValue != null)
            {
                YPValue.OnValueChanged -= YPValue_OnValueChanged;
            }
            YPValue = item;
            if (YPValue != null)
            {
                YPValue.OnValueChanged += YPValue_OnValueChanged;
            }
            // Runs on every call, even when nothing changed, and before the known-value callbacks
            // so that waiting scripts read the new Value.
            UpdateValue();
            // Only the first value after ValueKnown is false releases waiting components. Contains
            // in GetComponentValue keeps each caller in the queue only once.
            if (!ValueKnown)
            {

                ValueKnown = true;
                foreach (IScriptComponent comp in CallWhenValueKnown)
                {
                    comp.RunValueScript();
                }
            }
            if (changed || update)
            {
                // For YPScript every incoming value is copied in, so slot 0 then holds
                // item.Values[0] directly in place of the scaled value UpdateValue just stored.
                switch (this.Type)
                {
                    case "YPScript":
                        ValueCnt = item.Values.Count;
                        for (int i = 0; i < item.Values.Count; i++)
                        {
                            this._Values[i] = item.Values[i];
                        }
                        break;
                    default:
                        break;
                }
                // The value script runs before the display refresh, so Text reflects whatever the
                // script left in Value.
                RunValueScript();
                UpdateDisplayValue();
            }
        }
        
        /// <summary>
        /// Reads the raw number through the attached value with Format and SwapMsbLsb, then maps it
        /// through the measured and engineering ranges into Value.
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
        /// Must run before SetDefault. The address is set before the property pairs are applied.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            this.Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
        }

        public void SetComponentValue(string componentName, int value)
        {
            // On a name match the value is set here, otherwise it goes to the parent; at the top
            // of the chain the request is dropped.
            if (this.Name.Equals(componentName))
            {
                SetValue(value);
            }
            else if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
            }
        }

        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            // On a name match, another component asking before the value is known is queued once,
            // and this component never queues itself. This component gets the scaled Value, while
            // others get the raw number from GetValue(), which first runs OnSetValue. With no
            // match and no parent the result is 0.
            if (this.Name.Equals(targetName))
            {
                if (!ValueKnown && !CallWhenValueKnown.Contains(caller) && !caller.Equals(this))
                {
                    CallWhenValueKnown.Enqueue(caller);
                }
                return (caller.Equals(this) ? Value : GetValue().GetValue(Format, SwapMsbLsb));
            }
            if (ParentComponent != null)
            {

                return ParentComponent.GetComponentValue(targetName, caller);
            }
            return 0;
        }

        public void UpdateDisplayValue()
        {
            // The listed types keep their configured Text, and every other type shows Value
            // formatted through the mask.
            switch (this.Type)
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
        /// Runs OnSetValue, maps the possibly changed Value back to the raw scale, truncates it
        /// with the int cast and writes it into YPValue. For example, 12.7 with no scaling range
        /// becomes 12. With nothing attached, the write goes into a fresh default-built object that
        /// is not stored.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);
            double newValue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)newValue);
            return result;
        }

        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(this.Name))
            {
                return GetPropertyValue(propertyName);
            }
            else if (ParentComponent != null)
            {
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);
            }
            return null;
        }

        /// <summary>
        /// Each # or * is a digit, counted into preCount before the first other character and into
        /// secCount after it; any other character becomes the separator, and the last one wins. For
        /// example, "###,##" gives 3, 2 and ','. With no mask the counts are 0 and the separator is
        /// '.'.
        /// </summary>
        private void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool sec = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (!string.IsNullOrWhiteSpace(Masker))
            {
                for (int i = 0; i < Masker.Length; i++)
                {
                    char c = Masker[i];
                    if (c == '#' || c == '*')
                    {
                        if (sec)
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
                        seperator = c;
                        sec = true;
                    }
                }
            }
        }

        /// <summary>
        /// Value counts units of the last decimal place. Mask "###.##" with 12345 gives a divider
        /// of 100, newValue 123.45, floored 123 and secValue floor(12345 - 12300) = 45, which
        /// formats with "{0:000}{1}{2:00}" as "123.45". A negative value gets a "-" in front of its
        /// magnitude.
        /// </summary>
        private string GetDisplayValue(double value)
        {

            if (!string.IsNullOrWhiteSpace(Masker))
            {
                int preCount;
                int secCount;
                char seperator;
                GetCounts(out preCount, out secCount, out seperator);
                if (secCount > 0)
                {
                    double divider = Math.Pow(10, secCount);
                    double newValue = value / divider;
                    bool negative = newValue < 0;
                    if (newValue < 0)
                    {
                        newValue = newValue * -1;
                    }

                    double floored = Math.Floor(newValue);
                    double secValue = Math.Floor(Math.Abs(value) - (floored * divider));
                    return (negative ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", floored, seperator, secValue);
                }
                else
                {
                    // With no digits after the separator, only the integer part is padded to
                    // preCount digits.
                    return string.Format("{0" + GetZeros(preCount) + "}", value);
                }
            }
            return string.Format("{0}", value);
        }

        /// <summary>
        /// Builds a custom format suffix: 3 gives ":000", which pads to at least three digits, and
        /// 0 gives an empty suffix so the default format applies.
        /// </summary>
        private string GetZeros(int count)
        {
            if (count == 0)
            {
                return "";
            }

            string ret = ":";
            for (int i = 0; i < count; i++)
            {
                ret = ret + "0";
            }

            return ret;
        }

        /// <summary>
        /// Keeps only digits and minus signs, dropping separators, spaces and any other text.
        /// </summary>
        public string StripString(string value) 
        {
            return new string(value.Where(c => Char.IsDigit(c) || c == '-').ToArray());
        }

        /// <summary>
        /// Reverses GetDisplayValue. The text is split at the mask separator, each of the first two
        /// parts is stripped, and they are rejoined with the current culture's decimal separator so
        /// TryParse can read them. The result is then scaled by 10^secCount, so "123.45" under
        /// "###.##" becomes 123.45 × 100 = 12345. Blank text returns false with 0.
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
            string[] vals = value.Split(seperator);

            bool ret = double.TryParse((vals.Length > 1 ? string.Format("{0}{1}{2}", StripString(vals[0]), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StripString(vals[1])) : StripString(value)), out newValue);
            if (ret && secCount > 0)
            {
                double divider = Math.Pow(10, secCount);
                newValue = newValue * divider;
            }
            return ret;
        }

        private double GetCalculatedValue(double value)
        {
            double Output = value;
            // Equal measured values, including both at 0, leave the value unscaled, which avoids
            // dividing by zero. With measured 0..4095 and engineering 0..100, a raw 2048 becomes
            // 2048 × 100 / 4095 ≈ 50.01.
            if (MeasuredValue2 - MeasuredValue1 != 0)
                Output = EngineeringValue1 + ((Output - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
            return Output;
        }

        private double GetUncalculatedValue(double Input)
        {
            double result = Input;
            // Clamping and mapping happen only when the engineering range is non-degenerate, and
            // otherwise the value passes through unclamped. Min and Max start at 0, so they need
            // configuring together with the range. With the ranges above, 50 maps to 50 × 4095 /
            // 100 = 2047.5.
            if (EngineeringValue2 - EngineeringValue1 != 0)
            {
                if (result > Max)
                {
                    result = Max;
                }
                if (result < Min)
                {
                    result = Min;
                }
                result = MeasuredValue1 + ((result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return result;
        }

        public bool SetComponentAddress(string component, string newAddress)
        {
            bool changed = false;
            // A new or different address clears ValueKnown, so readers queue again until the next
            // value arrives.
            if (Name.Equals(component) && (!HasAddress || !(Address.Equals(newAddress))))
            {
                this.ValueKnown = false;
            }
            if (Name.Equals(component))
            {
                // Without an address, a new YPAddress is built from the text and reported as a
                // change. Otherwise the existing address is compared with the text and then
                // updated in place.
                if (!HasAddress)
                {
                    this.Address = new YPAddress(newAddress, BaseAddress.BaseTypeWord, false);
                    changed = true;
                }
                else
                {
                    changed = !(Address.Equals(newAddress));
                    Address.SetAddress(newAddress);
                }
            }
            else
            {
                // Names that do not match go to the parent, and the result is false at the top of
                // the chain.
                changed = ParentComponent != null && ParentComponent.SetComponentAddress(component, newAddress);
            }

            return changed;
        }

        /// <summary>
        /// Virtual with an empty body, so it releases nothing in this class.
        /// </summary>
        public virtual void Dispose()
        {

        }

    }
}
