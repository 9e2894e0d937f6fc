namespace SelreRex.ViewModel
{
    using System;
    using System.Linq;
    /// <summary>
    /// Interface on component to be exposed to Lua scripting
    /// </summary>
    public interface IScriptComponent
    {
        /// <summary>
        /// Get number of values
        /// </summary>
        /// <returns>Number of values</returns>
        int GetValueCnt();
        /// <summary>
        /// Get value base 0
        /// </summary>
        /// <param name="nr">value nr</param>
        /// <returns>Value if in range o.w 0</returns>
        double GetValue(int nr);

        /// <summary>
        /// Get component value on component
        /// </summary>
        /// <param name="targetName">Component name</param>
        /// <param name="caller">Called component</param>
        /// <returns>Value</returns>
        double GetComponentValue(string targetName, IScriptComponent caller);
        /// <summary>
        /// Set component value
        /// </summary>
        /// <param name="targetName">Component name</param>
        /// <param name="value">value</param>
        void SetComponentValue(string targetName, int value);
        /// <summary>
        /// Number of values
        /// </summary>
        int ValueCnt { get; set; }
        /// <summary>
        /// Array of values
        /// </summary>
        double[] Values { get; }
        /// <summary>
        /// Value as double
        /// </summary>
        double Value { get; set; }
        /// <summary>
        /// Set component address
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="newAddress">New address</param>
        /// <returns>True if set</returns>
        bool SetComponentAddress(string componentName, string newAddress);
        /// <summary>
        /// Request a refresh of value
        /// </summary>
        void RequestRefresh();
        /// <summary>
        /// Gets value from another component
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        /// <returns>Value</returns>
        object GetOtherValue(string componentName, string propertyName);
        /// <summary>
        /// Get component property value
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>Value</returns>
        object GetPropertyValue(string propertyName);
        /// <summary>
        /// Set property value
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="value">value</param>
        /// <returns>True if set</returns>
        bool SetPropertyValue(string componentName, string propertyName, string value);
        /// <summary>
        /// Get other component propoerty value
        /// </summary>
        /// <param name="componentName">Component name</param>
        /// <param name="propertyName">Property name</param>
        /// <returns>Value</returns>
        object GetComponentPropertyValue(string componentName, string propertyName);
        /// <summary>
        /// Execute a call the component scripting
        /// </summary>
        /// <param name="component">Target component</param>
        /// <param name="element">Method name</param>
        /// <param name="value">Parameter</param>
        void OnSetProperty(string component, string element, string value);
        /// <summary>
        /// Show a new windows form
        /// </summary>
        /// <param name="formName">Form name</param>
        void ShowForm(string formName);
        /// <summary>
        /// Close a yp windows form
        /// </summary>
        /// <param name="formName">Name of form (null if the calling form)</param>
        void CloseForm(string formName=null);
        /// <summary>
        /// This overload of GetPropertyValue(string) has the same parameter types as
        /// GetComponentPropertyValue, but it is a separate member, so implementers must supply
        /// both. IYPBaseViewModel declares the same signature. A class implementing both interfaces
        /// therefore satisfies both with one public method, unless it uses explicit interface
        /// implementation to keep them apart.
        /// </summary>
        object GetPropertyValue(string component, string property);
        /// <summary>
        /// Run value script
        /// </summary>
        void RunValueScript();
    }
}
