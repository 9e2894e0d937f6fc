/*
 * Backs one clickable screen component (a button, hot image or demo button) whose settings arrive
 * as name/value text pairs and whose value comes from a YPAddressValue. SetComponent stores the
 * station data and feeds every pair through SetProperty, and SetDefault later replays the same
 * data, so SetComponent must run first. Incoming values pass through SetValue and UpdateValue: the
 * raw number is read with Format and SwapMsbLsb, mapped linearly from measured to engineering
 * units into Value, and shown as Text through the mask. Clicks go to Messenger messages or the Lua
 * interpreter. Name-based lookups that don't match this component are passed up the
 * ParentComponent chain.
 */
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPScript;
using SelreRex.Extensions;

namespace TorvoLia.ViewModel.Component
{
    /// <summary>
    /// Implements IScriptComponent so that Lua scripts run with this instance as their context, and
    /// IYPBaseViewModel so parents can route name-based calls to it.
    /// </summary>
    public class YPButtonViewModel : BaseViewModel, IYPBaseViewModel, IScriptComponent
    {
        #region Private Fields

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
        /// <summary>
        /// Only GetValueCnt reads this, and only for the YPScript type; every other type reports a
        /// count of 1.
        /// </summary>
        private int _ValueCnt = 1;
        private string _Font;
        private bool _FontWeight;
        private double _FontSize;
        private int _TextAlignment;
        private string _FontColor;
        /// <summary>
        /// Ten slots. Slot 0 backs Value, and for YPScript components SetValue copies each incoming
        /// raw value into consecutive slots starting at 0.
        /// </summary>
        private double[] _Values = new double[10];
        /// <summary>
        /// Six slots; the LocalVar property exposes only the last one, index 5.
        /// </summary>
        private double[] _LocalVar = new double[6];
        #endregion
        #region Public Properties
        public RelayCommand ClickCommand { get; set; }
        public System.Guid ChildAddress { get; set; }
        #region Members

        /// <summary>
        /// IsEnabled is computed partly from this flag, so a real change also raises IsEnabled for
        /// the binding.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this._IsLoading;
            }
            set
            {
                if (base.Set<bool>(ref _IsLoading, value, false, "IsLoading"))
                {
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// The result is always false while loading. For send and reset buttons it also needs
        /// ReadOnly false and the stored flag true; every other component ignores the stored flag.
        /// Example: a send button with ReadOnly true is disabled. RunScript checks this too, so a
        /// disabled component runs no script.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return !IsLoading && ((IsSendButton || IsResetButton) ? (!ReadOnly && this._IsEnabled) : (true));
            }
            set
            {
                base.Set<bool>(ref _IsEnabled, value, false, "IsEnabled");
            }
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
        /// The form name sent with ShowFormMessage and CloseFormMessage when Action is actForm or
        /// actClose.
        /// </summary>
        string Form { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// Set through SetReadOnly. It raises IsEnabled because send and reset buttons derive their
        /// enabled state from it.
        /// </summary>
        bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                if (base.Set<bool>(ref _ReadOnly, value, false, "ReadOnly"))
                {
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }


        public string Font
        {
            get
            {
                return this._Font;
            }
            set
            {
                base.Set<string>(ref _Font, value, false, "Font");
            }
        }

        public bool FontWeight
        {
            get
            {
                return this._FontWeight;
            }
            set
            {
                base.Set<bool>(ref _FontWeight, value, false, "FontWeight");
            }
        }

        public double FontSize
        {
            get
            {
                return this._FontSize;
            }
            set
            {
                base.Set<double>(ref _FontSize, value, false, "FontSize");
            }
        }

        public int TextAlignment
        {
            get
            {
                return this._TextAlignment;
            }
            set
            {
                base.Set<int>(ref _TextAlignment, value, false, "TextAlignment");
            }
        }

        public string FontColor
        {
            get
            {
                return this._FontColor;
            }
            set
            {
                base.Set<string>(ref _FontColor, value, false, "FontColor");
            }
        }

        /// <summary>
        /// Returns Guid.Empty until SetComponent has stored ComponentData.
        /// </summary>
        public Guid ComponentID
        {
            get
            {
                if (this.ComponentData != null)
                {
                    return this.ComponentData.ID;
                }
                else
                {
                    return Guid.Empty;
                }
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

        /// <summary>
        /// Maps to the last of the six LocalVars slots.
        /// </summary>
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
        /// The getter never returns null. Before a value is assigned it builds a new YPAddressValue
        /// from DefaultValue on every read, so anything written to that temporary object is not
        /// kept; SetValue(int) assigns a real one first for this reason.
        /// </summary>
        protected YPAddressValue YPValue
        {
            get
            {
                return (_YPValue == null ? new YPAddressValue(DefaultValue) : _YPValue);
            }
            set
            {
                _YPValue = value;
            }

        }
        /// <summary>
        /// While no YPAddressValue has been assigned, each read copies slot 0 from the
        /// DefaultValue-based temporary. After assignment, slot 0 holds the scaled number that
        /// UpdateValue wrote.
        /// </summary>
        public virtual double Value
        {
            get
            {
                if (!HasValue)
                {
                    _Values[0]= YPValue.Values[0];
                }
                return _Values[0];
            }
            set
            {
                // Writes straight into the array slot by ref and raises "Value" only when the
                // number changes.
                base.Set<double>(ref _Values[0], value, false, "Value");
            }
        }
        /// <summary>
        /// Tests the backing field, because the YPValue property itself never returns null.
        /// </summary>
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
        public YPAddress Address { get; set; }

        public bool IsTransparent
        {
            get
            {
                return this._IsTransparent;
            }
            set
            {
                if (base.Set<bool>(ref _IsTransparent, value, false, "IsTransparent"))
                {
                    RaisePropertyChanged("BackgroundColor");
                }
            }
        }

        /// <summary>
        /// When transparent, the getter returns a fully transparent ARGB colour but keeps the
        /// stored colour, so clearing IsTransparent brings that colour back. The IsTransparent
        /// setter raises this property for that reason.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                return (!IsTransparent ? _BackgroundColor : "#00000000");
            }
            set
            {
                base.Set<string>(ref _BackgroundColor, value, false, "BackgroundColor");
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
                base.Set<string>(ref _ComponentColor, value, false, "ComponentColor");
            }
        }

        public virtual string Text
        {
            get
            {
                return this._Text;
            }
            set
            {
                base.Set<string>(ref _Text, value, false, "Text");
            }
        }

        /// <summary>
        /// The setter fills Text only when Text is empty or whitespace. So a "text" property wins
        /// over "caption" whichever order they arrive in: caption first is overwritten, and caption
        /// second is ignored.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.Text;
            }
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
            get
            {
                return this._Height;
            }
            set
            {
                base.Set<int>(ref _Height, value, false, "Height");
            }
        }

        public int Width
        {
            get
            {
                return this._Width;
            }
            set
            {
                base.Set<int>(ref _Width, value, false, "Width");
            }
        }

        public int Top
        {
            get
            {
                return this._Top;
            }
            set
            {
                base.Set<int>(ref _Top, value, false, "Top");
            }
        }

        public int Left
        {
            get
            {
                return this._Left;
            }
            set
            {
                base.Set<int>(ref _Left, value, false, "Left");
            }
        }

        public int Index
        {
            get
            {
                return this._Index;

            }
            set
            {
                base.Set<int>(ref _Index, value, false, "Index");
            }
        }


        private bool _IsAddressEnabled = true;
        public bool IsAddressEnabled
        {
            get
            {
                return this._IsAddressEnabled;
            }
            set
            {
                base.Set<bool>(ref _IsAddressEnabled, value, false, "IsAddressEnabled");
            }
        }


        bool _IsVisible = true;
        /// <summary>
        /// With a GroupName set, the getter asks the component of that name (found through
        /// GetPropertyValue, which may climb to the parent) for "visible". A false answer hides
        /// this component even if its own flag is true; a null answer falls back to the own flag.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                var group = GroupName;
                if (string.IsNullOrWhiteSpace(group))
                {
                    return this._IsVisible;
                }
                var groupVisible = GetPropertyValue(group, "visible");
                if (groupVisible != null)
                {
                    if (((bool)groupVisible) == false)
                    {
                        return false;
                    }
                }
                return this._IsVisible;
            }
            set
            {
                if (base.Set<bool>(ref _IsVisible, value, false, "IsVisible"))
                {
                    // Only YPLevel components tell their parent about a visibility change, passing
                    // their Name.
                    if (ParentComponent != null && Type.Equals("YPLevel"))
                    {
                        ParentComponent.ParentPropertyChanged(Name, "IsVisible");
                    }
                }
            }
        }
        /// <summary>
        /// Both bounds clamp the engineering value in GetUncalculatedValue. Nothing here gives them
        /// a default, so they stay 0 until a "min" or "max" property sets them.
        /// </summary>
        public virtual int Min
        {
            get;
            set;
        }
        public virtual int Max
        {
            get;
            set;
        }
        /// <summary>
        /// OnGetValue is run by RunValueScript after value updates, and OnSetValue by GetValue()
        /// before converting back to raw. OnTimerValue and TimerDisabled are only stored and
        /// exposed here.
        /// </summary>
        public string OnGetValue { get; set; }
        public string OnSetValue { get; set; }
        public string OnTimerValue { get; set; }
        public bool TimerDisabled { get; set; }
        /// <summary>
        /// Set by SetDefault so that the next SetValue runs its update branch even when the new
        /// value equals the old one.
        /// </summary>
        bool DefaultSet { get; set; }
        int Format { get; set; }
        protected bool IsInverse { get; set; }
        protected virtual int BitNr { get; set; }
        /// <summary>
        /// The two measured/engineering pairs define the straight line used by GetCalculatedValue
        /// and GetUncalculatedValue; when a pair's two values are equal, that direction skips
        /// scaling.
        /// </summary>
        double MeasuredValue1 { get; set; }
        double MeasuredValue2 { get; set; }
        double EngineeringValue1 { get; set; }
        double EngineeringValue2 { get; set; }
        /// <summary>
        /// Passed together with Format to YPAddressValue.GetValue when the raw number is read.
        /// </summary>
        bool SwapMsbLsb { get; set; }
        /// <summary>
        /// The display mask read by GetCounts: '#' or '*' stand for digits, and any other character
        /// is the separator.
        /// </summary>
        string Masker { get; set; }
        #endregion
        #endregion
        #region Private Properties
        /// <summary>
        /// When true, every UpdateValue also rewrites Text. The constructor argument sets it.
        /// </summary>
        bool UpdateOnSetValue { get; set; }
        /// <summary>
        /// False until the first SetValue or a "value" property arrives. While it is false,
        /// GetComponentValue records other components that read this one.
        /// </summary>
        bool ValueKnown { get; set; }
        /// <summary>
        /// Holds the script components that read this value before it was known. They are re-run
        /// once the first value arrives.
        /// </summary>
        Queue<IScriptComponent> CallWhenValueKnown { get; set; }
        #endregion
        #region Private Fields
        /// <summary>
        /// Each view model has its own interpreter, which executes scripts with this instance as
        /// context.
        /// </summary>
        LuaInterpreter luaInterpreter = new LuaInterpreter();
        #endregion
        #region Constructor
        /// <summary>
        /// IsEnabled = true sets only the stored flag; the effective state still depends on
        /// IsLoading and ReadOnly. In design mode the component shows a sample value and the
        /// loading state, which also disables it.
        /// </summary>
        public YPButtonViewModel(bool updateOnSet = true)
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
        #endregion
        #region Commands
        /// <summary>
        /// Only the YPButton type uses the built-in actions, and any other Action text on it is run
        /// as a Lua script. YPHotImage and YPDemoButton always run Action as a script, and other
        /// types do nothing. RunScript does nothing when the component is disabled.
        /// </summary>
        public void OnClick()
        {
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
                        default:
                            RunScript(Action);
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
        #region Methods
        /// <summary>
        /// Copies Type and Index first, then applies each stored property pair. Unknown names are
        /// skipped because SetProperty just returns false, but parse errors from bad numbers
        /// propagate.
        /// </summary>
        public void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;

            foreach (var parameter in component.Properties)
            {
                SetProperty(parameter.Key, parameter.Value);
            }
        }

        /// <summary>
        /// An exact, case-sensitive name match applies the property here; otherwise the call climbs
        /// the parent chain. Only a component with no parent broadcasts a SetPropertyMessage for
        /// someone else to handle.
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
            Messenger.Default.Send(new SetPropertyMessage(component, element, value));
        }

        /// <summary>
        /// Routes the same way as OnSetProperty, but returns false at the top of the chain instead
        /// of broadcasting.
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

        /// <summary>
        /// Names are matched case-insensitively through ToLower. Int32.Parse and Double.Parse use
        /// the current culture and throw on bad text; only the four scaling values parse with the
        /// invariant culture, so "1.5" always needs a dot there. "color" and "backgroundcolor"
        /// write the same field, as do "action" and "onclick". Unknown names return false.
        /// </summary>
        public bool SetProperty(string name, string value)
        {
            bool result = true;
            switch (name.ToLower())
            {
                case "value":
                    // Only DefaultValue changes here, so Value reflects this number only while no
                    // YPAddressValue has been assigned.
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
                case "onclick":
                    Action = value;
                    break;
                case "form":
                    Form = value;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// A matching Name answers locally; otherwise the parent answers, or null when there is no
        /// parent. IsVisible relies on this to read a group's "visible".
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
        /// Names are matched case-insensitively and the result comes back boxed. Readable names
        /// differ from settable ones: "font.height" is an extra alias for FontSize,
        /// "componentcolor" and "backgroundcolor" are absent, and "color" returns BackgroundColor
        /// as seen through transparency. Unknown names give null.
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
                    // Goes through the Value getter, which can refresh slot 0 from DefaultValue
                    // when no value is assigned.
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
            ReadOnly = value;
        }

        /// <summary>
        /// Does nothing here; virtual so container components can react when a child's property
        /// changes.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName)
        {
            return;
        }
        /// <summary>
        /// Answers nothing itself: it only forwards to the parent and returns null at the top of
        /// the chain.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null)
            {
                return ParentComponent.GetOtherValue(componentName, propertyName);
            }
            return null;
        }
        public int GetValueCnt()
        {
            if (!Type.Equals("YPScript"))
            {
                return 1;
            }
            return ValueCnt;
        }
        /// <summary>
        /// The number is 1-based. Example: a YPScript component with ValueCnt 3 returns Values[1]
        /// for nr 2, but Value for nr 4, 0 or a negative number. Any other type has a count of 1,
        /// so only nr 1 reads the array, from slot 0.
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
            return;
        }
        public void CloseForm(string formName = null)
        {
            Messenger.Default.Send(new CloseFormMessage(formName, false));
            return;
        }
        public void RunValueScript()
        {
            RunScript(OnGetValue);
        }
        /// <summary>
        /// Whitespace scripts and disabled components, including loading ones and read-only send or
        /// reset buttons, are skipped. A script exception is caught and published as a
        /// ServiceScriptExceptionEvent with this component's name, the parent's name and the script
        /// text, so it never reaches the caller.
        /// </summary>
        protected void RunScript(string script)
        {
            if (IsEnabled && !string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    luaInterpreter.Execute(script, this);
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send<DataModel.Data.ServiceEvent>(
                        new ServiceScriptExceptionEvent(ex, Name, ParentComponent?.Name, script));
                }
            }
        }
        public void RequestRefresh()
        {
            Messenger.Default.Send(new RequestRefreshMessage());
        }

        /// <summary>
        /// A YPAddressValue is assigned first because otherwise YPValue would hand out a throwaway
        /// temporary and the number would be lost. Passing update true always runs the full refresh
        /// in SetValue.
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
        /// Needs ComponentData from SetComponent. It zeroes an assigned value, replays the original
        /// properties, restores the base address, then marks the value unknown. That last step
        /// comes after SetProperties on purpose, because a "value" property would otherwise leave
        /// it marked known.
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
        /// Moves the change subscription from the old YPAddressValue to the new one, so only the
        /// current object can trigger UpdateValue. The heavier refresh (script values, OnGetValue
        /// script, display text) runs only when the value is new or different, when SetDefault
        /// forced it, or when the caller asks for it.
        /// </summary>
        public void SetValue(YPAddressValue item, bool update = false)
        {
            // With no earlier value there is nothing to compare, so the update always runs.
            bool doupdate = HasValue ? !item.Equals(YPValue) : true;
            if (DefaultSet)
            {
                DefaultSet = false;
                doupdate = true;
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
            UpdateValue();
            // The queued callers are iterated but never dequeued, so they run again the next time
            // the value goes from unknown to known.
            if (ValueKnown == false)
            {
                ValueKnown = true;
                foreach (SelreRex.ViewModel.IScriptComponent component in CallWhenValueKnown)
                {
                    component.RunValueScript();
                }
            }
            if (doupdate || update)
            {
                switch (Type)
                {
                    case "YPScript":
                        // YPScript components keep every raw value, and the count becomes ValueCnt
                        // for GetValue(nr).
                        this.ValueCnt = item.Values.Count;
                        for (int i = 0; i < item.Values.Count; i++)
                        {
                            _Values[i] = item.Values[i];
                        }
                        break;
                    default:
                        break;
                }
                RunValueScript();
                UpdateDisplayValue();
            }
        }

        /// <summary>
        /// Reads the raw number with Format and SwapMsbLsb, scales it to engineering units, and
        /// refreshes Text only when UpdateOnSetValue is set.
        /// </summary>
        void UpdateValue()
        {
            Value = GetCalculatedValue(YPValue.GetValue(Format, SwapMsbLsb));
            if (UpdateOnSetValue)
            {
                UpdateDisplayValue();
            }
        }

        /// <summary>
        /// Raised by the current YPAddressValue. It rescales and may refresh the text, but unlike
        /// SetValue it does not run OnGetValue.
        /// </summary>
        void YPValue_OnValueChanged()
        {
            UpdateValue();
        }
        /// <summary>
        /// Address is taken from BaseAddress before the properties are applied. Call this before
        /// SetDefault, which relies on ComponentData.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            this.ComponentData = component;
            this.ScreenData = screen;
            this.Address = ComponentData.BaseAddress;
            SetProperties(component);
        }
        /// <summary>
        /// A name match sets the value here; otherwise the call goes to the parent, and with no
        /// parent it is dropped.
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
        /// When this is the target and its value is still unknown, the caller is queued once (never
        /// this component itself) so its OnGetValue script re-runs later. This component reading
        /// itself gets the scaled Value; any other caller gets the raw number from GetValue(),
        /// which first runs OnSetValue. The result is 0 when no component matches.
        /// </summary>
        public double GetComponentValue(string targetName, IScriptComponent caller)
        {
            if (this.Name.Equals(targetName))
            {
                if (ValueKnown == false)
                {
                    if (CallWhenValueKnown.Contains(caller) == false && caller.Equals(this) == false)
                    {
                        CallWhenValueKnown.Enqueue(caller);
                    }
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

        /// <summary>
        /// The listed types keep their Text as a caption; every other type shows the masked value.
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
        /// Runs OnSetValue first so the script can adjust Value, then converts back to the raw
        /// scale and truncates toward zero through the int cast; for example, 2047.5 becomes 2047.
        /// While no value is assigned, the write goes into the DefaultValue-based temporary.
        /// </summary>
        public YPAddressValue GetValue()
        {
            RunScript(OnSetValue);
            var uncalcValue = GetUncalculatedValue(Value);
            var result = YPValue;
            result.SetValue((int)uncalcValue);
            return result;
        }


        /// <summary>
        /// Routes like GetPropertyValue(component, property), returning null when no component in
        /// the chain matches.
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

        /// <summary>
        /// Walks the mask once. Placeholders before the first non-placeholder character count as
        /// integer digits, and those after it as fraction digits; the last non-placeholder
        /// character becomes the separator. Example: "###.##" gives 3, 2 and '.'. An empty mask
        /// gives 0, 0 and '.'.
        /// </summary>
        void GetCounts(out int preCount, out int secCount, out char seperator)
        {
            bool isSecCount = false;
            seperator = '.';
            preCount = 0;
            secCount = 0;
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return;
            }
            for (int i = 0; i < Masker.Length; i++)
            {
                char c = Masker[i];
                if (c == '#' || c == '*')
                {
                    if (isSecCount)
                    {
                        secCount += 1;
                    }
                    else
                    {
                        preCount += 1;
                    }
                }
                else
                {
                    seperator = c;
                    isSecCount = true;
                }
            }
        }
        /// <summary>
        /// With fraction digits in the mask, the value is treated as a fixed-point integer scaled
        /// by 10 to the power of that count. Example: mask "###.##" and 12345 give divider 100,
        /// whole part 123 and fraction floor(12345 - 12300) = 45, so "123.45"; -12345 gives
        /// "-123.45".
        /// </summary>
        string GetDisplayValue(double value)
        {
            if (string.IsNullOrWhiteSpace(Masker))
            {
                return string.Format("{0}", value);
            }
            int preCount, secCount;
            char seperator;
            GetCounts(out preCount, out secCount, out seperator);
            if (secCount > 0)
            {
                double divider = Math.Pow(10, secCount);
                double scaledValue = value / divider;
                bool isNegative = scaledValue < 0;
                if (scaledValue < 0)
                {
                    scaledValue *= -1;
                }
                double prevalue = Math.Floor(scaledValue);
                // The fraction is taken from the absolute value, so the sign appears only once, as
                // the prefix.
                double postvalue = Math.Floor(Math.Abs(value) - (prevalue * divider));

                return (isNegative ? "-" : "") + string.Format("{0" + GetZeros(preCount) + "}{1}{2" + GetZeros(secCount) + "}", prevalue, seperator, postvalue);

            }
            else
            {
                // Without fraction digits the value is only zero-padded; for example, mask "###"
                // turns 7 into "007".
                return string.Format("{0" + GetZeros(preCount) + "}", value);
            }
        }

        /// <summary>
        /// Builds a custom numeric format suffix such as ":000". A count of 0 returns an empty
        /// suffix, which means default formatting.
        /// </summary>
        string GetZeros(int count)
        {
            if (count == 0)
            {
                return "";
            }
            string result = ":";
            for (int i = 0; i < count; i++)
            {
                result += "0";
            }
            return result;
        }
        /// <summary>
        /// Keeps only digits and minus signs, dropping spaces, group separators and mask
        /// characters.
        /// </summary>
        public string StripString(string value)
        {
            return new string(value.Where(c => char.IsDigit(c) || c == '-').ToArray());
        }
        /// <summary>
        /// Reverses GetDisplayValue. The text is split on the mask separator, the first two parts
        /// are stripped and joined with the current culture's decimal separator, and the result is
        /// parsed and scaled back up. Example: "123.4" with mask "###.##" parses as 123.4 and
        /// becomes 12340. Parts after the second are ignored.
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
            bool parsed = double.TryParse(values.Length > 1 ? string.Format("{0}{1}{2}",
                StripString(values[0]),
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                StripString(values[1])) : StripString(value), out newValue);
            if (parsed && secCount > 0)
            {
                double divider = Math.Pow(10, secCount);
                newValue = newValue * divider;
            }
            return parsed;
        }
        /// <summary>
        /// Linear map from the measured range to the engineering range. Example: with measured
        /// 0..4095 and engineering 0..100, a raw 2048 becomes about 50.01. Equal measured points
        /// leave the value unchanged.
        /// </summary>
        private double GetCalculatedValue(double value)
        {
            double CalcValue = value;
            if ((MeasuredValue2 - MeasuredValue1) != 0)
            {
                CalcValue = EngineeringValue1 + ((CalcValue - MeasuredValue1) * ((EngineeringValue2 - EngineeringValue1) / (MeasuredValue2 - MeasuredValue1)));
            }
            return CalcValue;
        }
        /// <summary>
        /// Inverse of GetCalculatedValue, clamping to Min and Max first. Both steps run only when
        /// the engineering points differ; otherwise the input passes through unclamped. Example:
        /// with the ranges above, 50 becomes 2047.5.
        /// </summary>
        private double GetUncalculatedValue(double Input)
        {
            double Result = Input;
            if ((EngineeringValue2 - EngineeringValue1) != 0)
            {
                if (Result > Max)
                {
                    Result = Max;
                }
                if (Result < Min)
                {
                    Result = Min;
                }
                Result = MeasuredValue1 + ((Result - EngineeringValue1) * ((MeasuredValue2 - MeasuredValue1) / (EngineeringValue2 - EngineeringValue1)));
            }
            return Result;
        }
        /// <summary>
        /// When the name matches and the address is new or different, the value is marked unknown
        /// so readers queue again. A missing address is created from the text using
        /// BaseAddress.BaseTypeWord; the result is true when an address was created or changed.
        /// Otherwise the call goes to the parent, or returns false.
        /// </summary>
        public bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component) && (!HasAddress || Address.Equals(newAddress) == false))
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
                bool isChanged = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);
                return isChanged;
            }
            if (ParentComponent != null)
            {
                return ParentComponent.SetComponentAddress(component, newAddress);
            }
            return false;
        }

        /// <summary>
        /// Releases nothing here; virtual so derived components can add their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
