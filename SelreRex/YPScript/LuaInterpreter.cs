/*
 * One Lua state, created on the first Execute and guarded by a lock, runs every script. The
 * Prelude turns each CLR bridge into a Lua proxy table whose metamethods call the bridge's Get,
 * Set, Call and Length. Bridges are cached per CLR object and proxies per bridge, so the same
 * object keeps the same proxy across runs. Values cross into Lua through Wrap and back through
 * TryConvert, and reflection exceptions are unwrapped so a script's error names the real cause.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using NLua;
using NLua.Exceptions;
using SelreRex.ViewModel;

namespace SelreRex.YPScript
{
    /// <summary>
    /// Runs the Lua scripts of a component (OnGetValue, OnSetValue, a button's action) on NLua.
    /// The script sees the component as the global <c>component</c>: its public properties are read and written as fields
    /// (<c>component.Text = "On"</c>), its public methods are called as <c>component:GetValue(0)</c>; the methods of
    /// IScriptComponent are also global functions (<c>SetPropertyValue("Pump1", "color", "#FF00FF00")</c>).
    /// Arguments are converted to the parameter types (numbers to strings and back); a script error throws from Execute.
    /// </summary>
    public class LuaInterpreter
    {
        #region Lua side

        // Builds the proxy table that stands for a component, and the global functions of IScriptComponent.
        private const string Prelude = @"
local bridges = setmetatable({}, { __mode = 'k' })
local proxies = setmetatable({}, { __mode = 'v' })
local current
local wrap
local function unwrap(v)
    local bridge = bridges[v]
    if bridge ~= nil then return bridge end
    return v
end
local function object(bridge)
    local p = {}
    local methods = {}
    return setmetatable(p, {
        __index = function(_, key)
            if type(key) ~= 'string' then return nil end
            if not bridge:IsMethod(key) then return wrap(bridge:Get(key)) end
            local f = methods[key]
            if f == nil then
                f = function(...)
                    local args = table.pack(...)
                    local first = 1
                    if args.n > 0 and args[1] == p then first = 2 end
                    for i = first, args.n do args[i] = unwrap(args[i]) end
                    return wrap(bridge:Call(key, first, args))
                end
                methods[key] = f
            end
            return f
        end,
        __newindex = function(_, key, value)
            if type(key) ~= 'string' then error('a member name is a string', 2) end
            bridge:Set(key, unwrap(value))
        end,
        __tostring = function() return bridge:ToString() end
    })
end
local function array(bridge)
    return setmetatable({}, {
        __index = function(_, index)
            if type(index) == 'number' then return wrap(bridge:Get(index)) end
            if index == 'Length' then return bridge:Length() end
            return nil
        end,
        __newindex = function(_, index, value)
            if type(index) ~= 'number' then error('an array index is a number', 2) end
            bridge:Set(index, unwrap(value))
        end,
        __len = function() return bridge:Length() end,
        __tostring = function() return bridge:ToString() end
    })
end
wrap = function(v)
    if type(v) ~= 'userdata' then return v end
    local p = proxies[v]
    if p == nil then
        if v:Kind() == 'array' then p = array(v) else p = object(v) end
        bridges[p] = v
        proxies[v] = p
    end
    return p
end
for _, name in ipairs({ ... }) do
    _G[name] = function(...) return current[name](...) end
end
return function(bridge)
    if bridge ~= nil then current = wrap(bridge) end
    component = current
end
";

        #endregion

        /// <summary>
        /// Serialises all runs, since they share the single Lua state below.
        /// </summary>
        private readonly object _Lock = new object();
        /// <summary>
        /// Made on first use and kept: globals a script defines stay visible to later scripts,
        /// those of other components included.
        /// </summary>
        private Lua _Lua;
        /// <summary>
        /// The function the Prelude returns; given a bridge it makes that bridge's proxy current,
        /// and it always sets the global component to the current proxy.
        /// </summary>
        private LuaFunction _SetComponent;
        /// <summary>
        /// The component of the last run, compared by reference so the same component is not
        /// wrapped again.
        /// </summary>
        private object _Component;

        /// <summary>
        /// Run a script with the component visible to it.
        /// </summary>
        /// <param name="script">Lua source</param>
        /// <param name="component">The component whose script it is</param>
        /// <exception cref="LuaScriptException">The script has a syntax error, raised an error or a call of it failed</exception>
        public void Execute(string script, IScriptComponent component)
        {
            // An empty or blank script returns before the null check, so it never throws, whatever
            // the component.
            if (string.IsNullOrWhiteSpace(script))
                return;
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            lock (_Lock)
            {
                if (_Lua == null)
                {
                    _Lua = new Lua();
                    _Lua.State.Encoding = Encoding.UTF8;
                    // Names of the interface's methods without property accessors, once each even
                    // when overloaded; each becomes a global Lua function.
                    string[] globals = typeof(IScriptComponent).GetMethods().Where(m => !m.IsSpecialName).Select(m => m.Name).Distinct().ToArray();
                    var chunk = _Lua.LoadString(Prelude, "prelude");
                    // The Prelude chunk takes these names as its varargs, defines for each a
                    // global that forwards to the current proxy, e.g. SetPropertyValue(...) runs
                    // current.SetPropertyValue(...), and returns the setter function as its first
                    // result. Such a global call passes no self, so the proxy's method function
                    // starts its arguments at 1.
                    _SetComponent = (LuaFunction)chunk.Call(globals.Cast<object>().ToArray())[0];
                }

                bool changed = !ReferenceEquals(_Component, component);
                _Component = component;
                // Null keeps the current proxy but still resets the global component, so a script
                // that reassigned component leaves the next run unaffected.
                _SetComponent.Call(changed ? Bridge.For(component) : null);

                // Used as the chunk name in Lua error messages and as the prefix of rethrown
                // bridge errors.
                string chunkName = (component as IYPBaseViewModel)?.Name ?? component.GetType().Name;
                try
                {
                    _Lua.DoString(script, chunkName);
                }
                catch (LuaScriptException e) when (e.IsNetException && e.InnerException != null)
                {
                    // A .NET exception thrown by a bridge arrives wrapped with an inner exception;
                    // it is rethrown with the chunk name and the inner message, e.g. "[Pump1]
                    // index 5 is outside Double[4] (indexed from 0)". Syntax errors and Lua
                    // error() calls propagate unchanged.
                    throw new LuaScriptException($"[{chunkName}] {e.InnerException.Message}", chunkName);
                }
            }
        }

        #region Bridges

        // What the Lua proxies call. Every parameter is a string, a number or a table and every result is a Lua value or a
        // bridge, so NLua's own argument conversion and reflection (which can fail outside a Lua error) never meet a script's values.
        private abstract class Bridge
        {
            /// <summary>
            /// Keyed by object identity without keeping objects alive; with the Prelude's weak
            /// proxies table this yields one bridge and one proxy per object.
            /// </summary>
            private static readonly ConditionalWeakTable<object, Bridge> Bridges = new ConditionalWeakTable<object, Bridge>();

            public abstract string Kind();

            // A CLR value as Lua sees it: plain values as they are, objects and arrays behind a bridge.
            protected static object Wrap(object value)
            {
                // Values Lua represents itself pass through unchanged, including Lua references
                // NLua already holds.
                if (value == null || value is string || value is bool || value is LuaBase)
                    return value;
                // Enums reach scripts as their integer value, e.g. a member declared as 2 is read
                // as 2.
                if (value is Enum)
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                // Checked before the primitive test: a char such as 'A' becomes the string "A",
                // and decimal, which is not primitive and would otherwise be bridged as an object,
                // becomes a double.
                if (value is char || value is decimal)
                    return value is char c ? c.ToString() : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (value.GetType().IsPrimitive)
                    return value;
                // Anything else is bridged, arrays with ArrayBridge and every other object with
                // ScriptBridge, reusing the bridge already made for that object.
                return Bridges.GetValue(value, v => v is Array array ? new ArrayBridge(array) : (Bridge)new ScriptBridge(v));
            }

            internal static Bridge For(object value)
            {
                // Returns the existing bridge when the object was wrapped before, so the component
                // keeps its proxy in the Prelude.
                return Bridges.GetValue(value, v => new ScriptBridge(v));
            }

            protected static object Invoke(Func<object> call)
            {
                try
                {
                    return call();
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    // Rethrows the exception from inside the invoked member with its stack trace,
                    // so the script error names the real failure instead of the reflection
                    // wrapper.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            protected static string Describe(object value)
            {
                // E.g. null gives nil, the string On gives "On" in quotes, and 2.5 gives 2.5 in
                // invariant culture.
                return value == null ? "nil" : value is string ? $"\"{value}\"" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            protected static bool TryConvert(object value, Type target, out object result)
            {
                result = null;
                // Bridged objects and arrays coming back from Lua convert as the CLR objects they
                // wrap.
                if (value is ScriptBridge bridge)
                    value = bridge.Target;
                else if (value is ArrayBridge array)
                    value = array.Target;

                var underlying = Nullable.GetUnderlyingType(target);
                // Null fits reference types and Nullable<T>, e.g. int? or string, but not int.
                if (value == null)
                    return !target.IsValueType || underlying != null;
                // A Nullable target converts as its underlying type, so 3 into int? goes through
                // the int rules.
                target = underlying ?? target;

                // Values already of the target type, or derived from it, pass unchanged; an object
                // target accepts any value.
                if (target.IsInstanceOfType(value))
                {
                    result = value;
                    return true;
                }
                if (target == typeof(string))
                {
                    // Numbers and booleans become strings in invariant form: true gives "true", 3
                    // gives "3", and a double is written round-trip, e.g. 0.1 as "0.1".
                    if (value is bool b)
                        result = b ? "true" : "false";
                    else if (value is double d)
                        result = d.ToString("R", CultureInfo.InvariantCulture);
                    else if (value is long l)
                        result = l.ToString(CultureInfo.InvariantCulture);
                    return result != null;
                }
                if (target == typeof(bool))
                {
                    // Only numbers convert to bool: zero is false, any other value true, e.g. 2 is
                    // true; strings do not convert.
                    if (value is double || value is long)
                        result = Convert.ToDouble(value) != 0;
                    return result != null;
                }
                if (target.IsEnum)
                {
                    // A number is truncated, e.g. 2.7 selects the member with value 2; a string
                    // matches a member name in any case, so "on" finds On.
                    if (value is double || value is long)
                        result = Enum.ToObject(target, Convert.ToInt64(Math.Truncate(Convert.ToDouble(value))));
                    else if (value is string s && Enum.GetNames(target).Any(n => string.Equals(n, s, StringComparison.OrdinalIgnoreCase)))
                        result = Enum.Parse(target, s, true);
                    return result != null;
                }
                // Numeric targets other than char and the pointer types, plus decimal; a string
                // counts only if it parses in invariant culture, so "1.5" converts and "1,5" does
                // not.
                if ((target.IsPrimitive && target != typeof(char) && target != typeof(IntPtr) && target != typeof(UIntPtr)) || target == typeof(decimal))
                {
                    double number;
                    if (value is double || value is long)
                        number = Convert.ToDouble(value);
                    else if (!(value is string s) || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        return false;
                    try
                    {
                        bool integral = target != typeof(double) && target != typeof(float) && target != typeof(decimal);
                        // Integer targets are truncated first because Convert rounds doubles to
                        // the nearest integer: 2.7 becomes 2 for an int, not 3, and -2.7 becomes
                        // -2.
                        result = Convert.ChangeType(integral ? Math.Truncate(number) : number, target, CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (OverflowException)
                    {
                        // A value outside the target's range, e.g. 300 for a byte, does not fit.
                        return false;
                    }
                }
                // Tables and other values reach no conversion here and fail, unless an earlier
                // instance check accepted them.
                return false;
            }
        }

        // An object (the component first): its public properties and fields by name, its public methods called by name.
        private sealed class ScriptBridge : Bridge
        {
            /// <summary>
            /// Only public instance members are visible to scripts.
            /// </summary>
            private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;
            /// <summary>
            /// Method lookups by name, cached even when empty so repeated property reads do not
            /// search the methods again.
            /// </summary>
            private readonly ConcurrentDictionary<string, MethodInfo[]> _Methods = new ConcurrentDictionary<string, MethodInfo[]>();

            public object Target { get; }

            public ScriptBridge(object target)
            {
                Target = target;
            }

            public override string Kind()
            {
                return "object";
            }

            /// <summary>
            /// A name counts as a method only when no property or field has it, so properties and
            /// fields win a clash.
            /// </summary>
            public bool IsMethod(string name)
            {
                return FindMethods(name).Length > 0 && FindProperty(name) == null && FindField(name) == null;
            }

            public object Get(string name)
            {
                // A property is read before a field of the same name; an unknown name reads as nil
                // because the field lookup then yields null.
                var property = FindProperty(name);
                if (property != null)
                    return Wrap(Invoke(() => property.GetValue(Target)));
                return Wrap(FindField(name)?.GetValue(Target));
            }

            public void Set(string name, object value)
            {
                object converted;
                var property = FindProperty(name);
                // A property needs a public setter; without one the field of that name is tried,
                // then MissingMemberException.
                if (property != null && property.GetSetMethod() != null)
                {
                    // A value that does not convert throws, e.g. the string abc into an Int32
                    // property Level reports "abc" in quotes as not fitting Int32 Level.
                    if (!TryConvert(value, property.PropertyType, out converted))
                        throw new ArgumentException($"{Describe(value)} does not fit {property.PropertyType.Name} {name}");
                    Invoke(() => { property.SetValue(Target, converted); return null; });
                    return;
                }
                var field = FindField(name);
                // Readonly fields cannot be written and fall through to MissingMemberException.
                if (field != null && !field.IsInitOnly)
                {
                    if (!TryConvert(value, field.FieldType, out converted))
                        throw new ArgumentException($"{Describe(value)} does not fit {field.FieldType.Name} {name}");
                    // Set directly, not through Invoke, as a field write raises no
                    // TargetInvocationException.
                    field.SetValue(Target, converted);
                    return;
                }
                throw new MissingMemberException($"{Target.GetType().Name} has no settable member '{name}'");
            }

            public object Call(string name, int first, LuaTable args)
            {
                // Counts the script's arguments after the self slot: component:Add(1, 2) packs n =
                // 3 with first = 2, so count = 3 - 1 = 2; the global call Add(1, 2) packs n = 2
                // with first = 1, also 2.
                int count = Convert.ToInt32(args["n"] ?? 0L) - (first - 1);
                var values = new object[Math.Max(count, 0)];
                for (int i = 0; i < values.Length; i++)
                    values[i] = args[(long)(first + i)];

                // Overloads with exactly as many parameters as arguments are tried first; the
                // ordering is stable, so others follow in reflection order.
                foreach (var method in FindMethods(name).OrderBy(m => m.GetParameters().Length == values.Length ? 0 : 1))
                {
                    var parameters = method.GetParameters();
                    // An overload is skipped when it gets too many arguments or fewer than its
                    // required ones, e.g. (string a, int b = 0) accepts one or two.
                    if (values.Length > parameters.Length || values.Length < parameters.Count(p => !p.IsOptional))
                        continue;
                    var arguments = new object[parameters.Length];
                    bool fits = true;
                    for (int i = 0; i < parameters.Length && fits; i++)
                    {
                        // A value that fails to convert ends this overload's attempt; omitted
                        // optional parameters take their declared defaults.
                        if (i < values.Length)
                            fits = TryConvert(values[i], parameters[i].ParameterType, out arguments[i]);
                        else
                            arguments[i] = parameters[i].DefaultValue;
                    }
                    // The first overload whose every argument converts is called; later overloads
                    // are not tried even if they fit more closely.
                    if (fits)
                        return Wrap(Invoke(() => method.Invoke(Target, arguments)));
                }

                // Lists the script's arguments, e.g. Invalid arguments to Pump.Start("x", nil),
                // when no overload fits.
                throw new ArgumentException($"Invalid arguments to {Target.GetType().Name}.{name}({string.Join(", ", values.Select(Describe))})");
            }

            public override string ToString()
            {
                // Used by the proxies' __tostring; a component shows its type and Name.
                return Target is IYPBaseViewModel component ? $"{Target.GetType().Name} {component.Name}" : Target.ToString();
            }

            private MethodInfo[] FindMethods(string name)
            {
                if (_Methods.TryGetValue(name, out var found))
                    return found;
                // Property accessors, operators and open generic methods are left out, as scripts
                // cannot call them by name.
                var methods = Target.GetType().GetMethods(Members).Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition).ToArray();
                var exact = methods.Where(m => m.Name == name).ToArray();
                // An exact-case match hides case-insensitive ones: getvalue finds GetValue only
                // when no method is named exactly getvalue.
                found = exact.Length > 0 ? exact : methods.Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
                _Methods[name] = found;
                return found;
            }

            private PropertyInfo FindProperty(string name)
            {
                // Indexers and write-only properties are excluded; exact case is preferred over a
                // case-insensitive match. Unlike methods, not cached.
                var properties = Target.GetType().GetProperties(Members).Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null).ToArray();
                return properties.FirstOrDefault(p => p.Name == name)
                    ?? properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            private FieldInfo FindField(string name)
            {
                // Same exact-case-first lookup as for properties, over public instance fields.
                var fields = Target.GetType().GetFields(Members);
                return fields.FirstOrDefault(f => f.Name == name)
                    ?? fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        // An array (Values, LocalVars): indexed from 0 as in C#, # gives its length.
        private sealed class ArrayBridge : Bridge
        {
            public Array Target { get; }

            public ArrayBridge(Array target)
            {
                Target = target;
            }

            public override string Kind()
            {
                return "array";
            }

            /// <summary>
            /// Serves both # and .Length in Lua.
            /// </summary>
            public int Length()
            {
                return Target.Length;
            }

            public object Get(double index)
            {
                // Indexed from 0 as in C#, so a loop covering every element runs for i = 0,
                // #values - 1.
                return Wrap(Target.GetValue(Index(index)));
            }

            public void Set(double index, object value)
            {
                int at = Index(index);
                // The index is checked before the value is converted, so a bad index is reported
                // even when the value would not fit either.
                if (!TryConvert(value, Target.GetType().GetElementType(), out object converted))
                    throw new ArgumentException($"{Describe(value)} does not fit {Target.GetType().GetElementType().Name}[]");
                Target.SetValue(converted, at);
            }

            public override string ToString()
            {
                // E.g. a four-element double array shows as Double[4].
                return $"{Target.GetType().GetElementType().Name}[{Target.Length}]";
            }

            private int Index(double index)
            {
                // For length 4 only 0 to 3 are valid; 4, -1 and 1.5 all throw.
                if (index < 0 || index >= Target.Length || index != Math.Floor(index))
                    throw new IndexOutOfRangeException($"index {Describe(index)} is outside {ToString()} (indexed from 0)");
                return (int)index;
            }
        }

        #endregion
    }
}
