/*
 * Holds the bindable state of one screen component: layout, text, font, colours, visibility, plus
 * an optional address and value. SetComponent stores the screen and component data, takes the
 * component's base address, then feeds each key/value string through SetProperty, which parses it
 * into the matching property. Layout, text and font setters go through Set, so bindings get
 * notified. Requests naming another component (reading or writing a property, value or address)
 * are handled here when the name equals Name, otherwise passed up ParentComponent; at the root
 * they yield null, 0 or false or do nothing, except OnSetProperty, which broadcasts a
 * SetPropertyMessage.
 */
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using SelreRex.Extensions;
using SelreRex.Messaging;

namespace SelreRex.ViewModel
{
    public class YPBaseViewModel : BaseViewModel, IDisposable, IYPBaseViewModel
    {

        /// <summary>
        /// The next component up; every name-based request that does not match this Name is
        /// forwarded here, and null marks the top of the chain.
        /// </summary>
        public IYPBaseViewModel ParentComponent { get; set; }


        #region YPBaseViewModel Properties 
        public int Orientation { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string GroupName { get; set; }

        private int _Height;
        public int Height { get { return _Height; } set { Set(ref _Height, value); } }

        private int _Width;
        public int Width { get { return _Width; } set { Set(ref _Width, value); } }

        private int _Top;
        public int Top { get { return _Top; } set { Set(ref _Top, value); } }

        private int _Left;
        public int Left { get { return _Left; } set { Set(ref _Left, value); } }

        private int _Index;
        public int Index { get { return _Index; } set { Set(ref _Index, value); } }

        /// <summary>
        /// The component's own visibility, true by default; IsVisible combines it with the group's
        /// visibility.
        /// </summary>
        private bool _IsVisible = true;
        private bool _IsAddressEnabled = true;
        public bool IsAddressEnabled { get { return _IsAddressEnabled; } set { Set(ref _IsAddressEnabled, value); } }
        /// <summary>
        /// The getter looks up the group's "visible" through GetPropertyValue(GroupName,
        /// "visible"), which may resolve on this or any parent. A hidden group wins: group false
        /// and own true gives false; a missing group or null answer falls back to the own flag.
        /// Changes to the group's flag raise no IsVisible change here.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GroupName))
                    return _IsVisible;
                object visible = GetPropertyValue(GroupName, "visible");
                if (visible == null)
                    return _IsVisible;
                if (!(bool)visible)
                    return false;
                else
                    return _IsVisible;
            }
            set
            {
                // Only a real change to the own flag is reported, and only a YPLevel with a parent
                // tells that parent, via ParentPropertyChanged(Name, "IsVisible").
                if (this.Set(ref _IsVisible, value))
                {
                    if (ParentComponent != null && Type.Equals("YPLevel"))
                        ParentComponent.ParentPropertyChanged(Name, "IsVisible");

                }
            }
        }

        private bool _IsTransparent;
        public bool IsTransparent
        {
            get { return _IsTransparent; }
            set
            {
                if (this.Set(ref _IsTransparent, value))
                    this.RaisePropertyChanged("BackgroundColor");
            }
        }

        private bool _IsEnabled;
        public virtual bool IsEnabled { get { return _IsEnabled; } set { Set(ref _IsEnabled, value); } }

        private string _BackgroundColor;
        /// <summary>
        /// While transparent, the getter returns the fully transparent "#00000000" but keeps the
        /// stored colour, so clearing transparency brings it back.
        /// </summary>
        public string BackgroundColor { get { return IsTransparent ? "#00000000" : _BackgroundColor; } set { Set(ref _BackgroundColor, value); } }

        private string _ComponentColor;
        public string ComponentColor { get { return _ComponentColor; } set { Set(ref _ComponentColor, value); } }

        private string _Text;
        public virtual string Text { get { return _Text; } set { Set(ref _Text, value); } }

        /// <summary>
        /// Caption only fills Text while Text is blank, so the order of properties matters:
        /// "caption" then "text" ends with the text value, while "text" then "caption" ignores the
        /// caption.
        /// </summary>
        public string Caption { get { return Text; } set { if (string.IsNullOrWhiteSpace(Text)) Text = value; } }

        /// <summary>
        /// Fallback value used when no YPValue has been assigned; the "value" property sets it.
        /// </summary>
        public int DefaultValue { get; set; }

        private string _Font;
        public string Font { get { return _Font; } set { Set(ref _Font, value); } }

        private bool _FontWeight;
        public bool FontWeight { get { return _FontWeight; } set { Set(ref _FontWeight, value); } }

        private double _FontSize;
        public double FontSize { get { return _FontSize; } set { Set(ref _FontSize, value); } }

        private int _TextAlignment;
        public int TextAlignment { get { return _TextAlignment; } set { Set(ref _TextAlignment, value); } }

        private string _FontColor;
        public string FontColor { get { return _FontColor; } set { Set(ref _FontColor, value); } }
        #endregion

        /// <summary>
        /// Screen and component data are both stored by SetComponent and stay null until it runs.
        /// </summary>
        protected YPStationScreen ScreenData;
        protected YPStationComponent ComponentData;
        public Guid ChildAddress { get; set; }
        /// <summary>
        /// Guid.Empty until SetComponent has stored component data.
        /// </summary>
        public Guid ComponentID { get { return ComponentData == null ? Guid.Empty : ComponentData.ID; } }

        private YPAddressValue _YPValue;
        /// <summary>
        /// True only after a value has been assigned; the getter's fallback below does not count.
        /// </summary>
        public bool HasValue { get { return _YPValue != null; } }
        /// <summary>
        /// With nothing stored, each read builds a new YPAddressValue from DefaultValue and does
        /// not keep it, so changes made to that returned object are lost.
        /// </summary>
        protected YPAddressValue YPValue { get { return _YPValue ?? new YPAddressValue(DefaultValue); } set { _YPValue = value; } }

        public YPAddress Address { get; set; }
        public bool HasAddress { get { return Address != null; } }


        public YPBaseViewModel()
        {
            DefaultValue = 0;
            // In the designer, sample values fill the component; Caption runs first while Text is
            // still empty, so Text briefly becomes "DesigntimeCaption" before being overwritten.
            if (IsInDesignMode)
            {
                Type = "YPLabel";
                Height = 50;
                Width = 200;
                Top = 0;
                Left = 50;
                Name = "DesignTime Component";
                Caption = "DesigntimeCaption";
                Index = 1000;
                BackgroundColor = "#FFFF00";
                ComponentColor = "#0000FF";
                Text = "DesignTimetext";
                FontColor = "#00FF00";
                FontSize = 12;
                Font = "Arial";
                FontWeight = true;
            }
        }


        #region YPBaseViewModel Members

        /// <summary>
        /// Set the input value to this component - overwrites the YPValue! Don't call this from anywhere else than derived components!
        /// </summary>
        public virtual void SetValue(YPAddressValue item, bool update = false) { YPValue = item; }

        /// <summary>
        /// Get the value from the YPValue - doesn't contain the address! For casting reasons
        /// </summary>
        public virtual YPAddressValue GetValue() { return YPValue; }


        /// <summary>
        /// The address is taken from BaseAddress before the properties are applied, and component
        /// must not be null because its members are read straight away.
        /// </summary>
        public virtual void SetComponent(YPStationScreen screen, YPStationComponent component)
        {
            ComponentData = component;
            ScreenData = screen;
            Address = ComponentData.BaseAddress;
            SetProperties(ComponentData);
        }

        /// <summary>
        /// Type and Index come from the component first; a later "type" or "index" entry in
        /// Properties overrides them, and among entries the last one wins.
        /// </summary>
        public virtual void SetProperties(YPStationComponent component)
        {
            Type = component.Type;
            Index = component.Index;
            foreach (var p in component.Properties)
                SetProperty(p.Key, p.Value);
        }

        /// <summary>
        /// Names match case-insensitively. Numbers go through int.Parse or double.Parse, which
        /// throw on non-numeric text, and flags go through the string Parse extension ("0", "false"
        /// or blank mean false). "color" and "backgroundcolor" both set BackgroundColor. Unknown
        /// names return false, so an override can tell whether the base handled one.
        /// </summary>
        public virtual bool SetProperty(string name, string value)
        {
            switch (name.ToLower())
            {
                case "value":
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
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike SetPropertyValue, a request that reaches the top of the chain unmatched is not
        /// dropped but broadcast through Messenger.Default for other listeners to apply.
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
        /// Returns true whenever the name matches, whether or not SetProperty recognised the
        /// property; false when no component up the chain has that name.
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

        /// <summary>
        /// Hook called by a YPLevel child's IsVisible setter; the base class does nothing.
        /// </summary>
        public virtual void ParentPropertyChanged(string componentName, string propertyName) { }

        /// <summary>
        /// Reads this component's property when the name matches, otherwise asks the parent; null
        /// when the chain ends without a match.
        /// </summary>
        public virtual object GetComponentPropertyValue(string componentName, string propertyName)
        {
            if (componentName.Equals(Name))
                return GetPropertyValue(propertyName);
            if (ParentComponent != null)
                return ParentComponent.GetComponentPropertyValue(componentName, propertyName);

            return null;
        }

        /// <summary>
        /// Names match case-insensitively, and results come back boxed. "font.height" is another
        /// name for FontSize, and "color" returns the transparency-aware BackgroundColor.
        /// "componentcolor", "backgroundcolor", "value", "orientation" and unknown names give null,
        /// which the IsVisible getter treats as no group information.
        /// </summary>
        public virtual object GetPropertyValue(string propertyName)
        {
            switch (propertyName.ToLower())
            {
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// The base only forwards to the parent; the root answers 0.
        /// </summary>
        public virtual double GetComponentValue(string componentName, IScriptComponent component)
        {
            if (ParentComponent != null) return ParentComponent.GetComponentValue(componentName, component);
            return 0;
        }

        /// <summary>
        /// Forwarded up the chain; with no parent the value is discarded.
        /// </summary>
        public virtual void SetComponentValue(string componentName, int value)
        {
            if (ParentComponent != null)
            {
                ParentComponent.SetComponentValue(componentName, value);
            }
        }


        /// <summary>
        /// Forwarded up the chain; the root answers null.
        /// </summary>
        public virtual object GetOtherValue(string componentName, string propertyName)
        {
            if (ParentComponent != null) return ParentComponent.GetOtherValue(componentName, propertyName);
            return null;
        }

        /// <summary>
        /// Used by the IsVisible getter for group lookups; the null-conditional call yields null at
        /// the root.
        /// </summary>
        public virtual object GetPropertyValue(string component, string property)
        {
            if (Name.Equals(component))
                return GetPropertyValue(property);
            return ParentComponent?.GetPropertyValue(component, property);
        }

        /// <summary>
        /// A component without an address gets a new one and reports a change. Otherwise changed is
        /// computed before SetAddress, so it compares against the address as it was before the
        /// update.
        /// </summary>
        public virtual bool SetComponentAddress(string component, string newAddress)
        {
            if (Name.Equals(component))
            {
                if (!HasAddress)
                {
                    Address = new YPAddress(newAddress);
                    return true;
                }
                var changed = !Address.Equals(newAddress);
                Address.SetAddress(newAddress);
                return changed;
            }

            // Comparing with true turns the null from a missing parent into false.
            return ParentComponent?.SetComponentAddress(component, newAddress) == true;
        }

        /// <summary>
        /// Empty, so subclasses can override it to release what they hold.
        /// </summary>
        public virtual void Dispose() { }
        #endregion

    }

}
