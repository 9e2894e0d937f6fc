using DataModel.Model;
using System;

namespace SelreRex.ViewModel
{

    /// <summary>
    /// YP Base view model interface
    /// 
    /// </summary>
    public interface IYPBaseViewModel : IBase, IDisposable
    {
        /// <summary>
        /// Parent component
        /// </summary>
        IYPBaseViewModel ParentComponent { get; set; }

        /// <summary>
        /// This is a plain int, not an enum, so the contract itself accepts any integer.
        /// Implementations decide what each value means.
        /// </summary>
        int Orientation { get; set; }
        string Name { get; set; }
        string Type { get; set; }
        string GroupName { get; set; }
        /// <summary>
        /// Size and position are whole numbers. The interface enforces no range or sign, so
        /// negative values are not ruled out here.
        /// </summary>
        int Height { get; set; }
        int Width { get; set; }
        int Top { get; set; }
        int Left { get; set; }
        int Index { get; set; }
        /// <summary>
        /// This can be set independently of Address and HasAddress. The interface does not tie the
        /// three together.
        /// </summary>
        bool IsAddressEnabled { get; set; }
        /// <summary>
        /// Is visible
        /// </summary>
        bool IsVisible { get; set; }
        /// <summary>
        /// Is the component drawn transperrant
        /// </summary>
        bool IsTransparent { get; set; }
        /// <summary>
        /// Is enabled
        /// </summary>
        bool IsEnabled { get; set; }
        /// <summary>
        /// Backgroud color of the component
        /// </summary>
        string BackgroundColor { get; set; }
        /// <summary>
        /// The component color ie the color used as an indicator
        /// </summary>
        string ComponentColor { get; set; }
        /// <summary>
        /// Component text 
        /// </summary>
        string Text { get; set; }
        /// <summary>
        /// Component caption
        /// </summary>
        string Caption { get; set; }
        /// <summary>
        /// This is a whole number, while IScriptComponent.Value is a double, so a fractional
        /// default cannot be expressed through this property.
        /// </summary>
        int DefaultValue { get; set; }
        /// <summary>
        /// Font of text
        /// </summary>
        string Font { get; set; }
        /// <summary>
        /// Fint weight
        /// </summary>
        bool FontWeight { get; set; }
        /// <summary>
        /// Font Size
        /// </summary>
        double FontSize { get; set; }
        /// <summary>
        /// Text Justification
        /// </summary>
        int TextAlignment { get; set; }
        /// <summary>
        /// Font Color
        /// </summary>
        string FontColor { get; set; }
        /// <summary>
        /// Child component
        /// </summary>
        Guid ChildAddress { get; set; }
        /// <summary>
        /// Getter only, so callers holding this interface cannot reassign the component identity.
        /// </summary>
        Guid ComponentID { get; }
        /// <summary>
        /// Read-only, and no member of this interface sets it directly.
        /// </summary>
        bool HasValue { get; }
        /// <summary>
        /// Address of component on lowlevel
        /// </summary>
        YPAddress Address { get; set; }
        /// <summary>
        /// This is read-only while Address has a setter. The interface does not state how the two
        /// relate.
        /// </summary>
        bool HasAddress { get; }
        /// <summary>
        /// Set value form YPAddressValue
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="update">update based on value</param>
        void SetValue(YPAddressValue item, bool update = false);
        /// <summary>
        /// Get YPAddresValue for the component
        /// </summary>
        /// <returns></returns>
        YPAddressValue GetValue();
        /// <summary>
        /// Set component model
        /// </summary>
        /// <param name="screen">YPstation screen (used for retrival of childs)</param>
        /// <param name="component">YPStation Component</param>
        void SetComponent(YPStationScreen screen, YPStationComponent component);
        /// <summary>
        /// Set component properties from YPStationComponent
        /// </summary>
        /// <param name="component">YPStationComponent</param>
        void SetProperties(YPStationComponent component);
        /// <summary>
        /// Set property from parser name/value
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="value">Property value</param>
        bool SetProperty(string name, string value);
        /// <summary>
        /// Execute a call the component scripting
        /// </summary>
        /// <param name="component">Target component</param>
        /// <param name="element">Method name</param>
        /// <param name="value">Parameter</param>
        void OnSetProperty(string component, string element, string value);
        /// <summary>
        /// Set property value
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="value">value</param>
        /// <returns></returns>
        bool SetPropertyValue(string componentName, string propertyName, string value);
        /// <summary>
        /// Parent property changed
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        void ParentPropertyChanged(string componentName, string propertyName);
        /// <summary>
        /// Get component property value
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        /// <returns></returns>
        object GetComponentPropertyValue(string componentName, string propertyName);
        /// <summary>
        /// Get property value 
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns></returns>
        object GetPropertyValue(string propertyName);
        /// <summary>
        /// Get component value for other component
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="component">Requesting component</param>
        /// <returns></returns>
        double GetComponentValue(string componentName, IScriptComponent component);
        /// <summary>
        /// Set component value
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="value">value</param>
        void SetComponentValue(string componentName, int value);
        /// <summary>
        /// This has the same signature as IScriptComponent.GetOtherValue. A class implementing both
        /// interfaces can serve both with one public method, and needs explicit implementation to
        /// give them different behaviour. It also shares parameter types with
        /// GetComponentPropertyValue and GetPropertyValue(string, string), but all three are
        /// distinct members that each need an implementation.
        /// </summary>
        object GetOtherValue(string componentName, string propertyName);
        /// <summary>
        /// Get other component property value
        /// </summary>
        /// <param name="component">Component name</param>
        /// <param name="property">Property name</param>
        /// <returns></returns>
        object GetPropertyValue(string component, string property);
        /// <summary>
        /// Set component address
        /// </summary>
        /// <param name="component">Component name</param>
        /// <param name="newAddress">Address</param>
        /// <returns>Is Set</returns>
        bool SetComponentAddress(string component, string newAddress);
     }
}
