// Replacement of GalaSoft.MvvmLight.Platform (Android), namespace GalaSoft.MvvmLight.Helpers: Binding, SetBinding, SetCommand.
// A binding follows the source expression (members, indexers, casts; INotifyPropertyChanged / INotifyCollectionChanged at each
// step) and, two-way, the target view's change event (EditText.TextChanged for Text, CompoundButton.CheckedChange for Checked).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Android.Widget;

namespace GalaSoft.MvvmLight.Helpers
{
    public enum BindingMode
    {
        Default = 0,
        OneTime = 1,
        OneWay = 2,
        TwoWay = 3
    }

    public abstract class Binding
    {
        public event EventHandler ValueChanged;

        public BindingMode Mode { get; protected set; }

        public abstract void Detach();

        public abstract void ForceUpdateValueFromSourceToTarget();

        public abstract void ForceUpdateValueFromTargetToSource();

        protected void RaiseValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    public class Binding<TSource, TTarget> : Binding
    {
        /// <summary>
        /// The paths reach their roots through the captured expressions, and the handlers they add
        /// are held strongly, unlike MvvmLight, which keeps source and target through weak
        /// references; here source, target and binding stay reachable from each other until Detach.
        /// </summary>
        private readonly PropertyPath _Source;
        private readonly PropertyPath _Target;
        private readonly TSource _FallbackValue;
        private readonly TSource _TargetNullValue;
        private readonly List<Action> _Detach = new List<Action>();
        private Func<TSource, TTarget> _ToTarget;
        private Func<TTarget, TSource> _ToSource;
        private Action _OnSourceUpdate;
        private bool _Updating;

        public Binding(object source, Expression<Func<TSource>> sourcePropertyExpression, object target, Expression<Func<TTarget>> targetPropertyExpression,
            BindingMode mode = BindingMode.Default, TSource fallbackValue = default(TSource), TSource targetNullValue = default(TSource))
        {
            Mode = mode;
            _FallbackValue = fallbackValue;
            _TargetNullValue = targetNullValue;
            _Source = new PropertyPath(sourcePropertyExpression);
            _Target = targetPropertyExpression == null ? null : new PropertyPath(targetPropertyExpression);
            if (_Target != null)
            {
                ForceUpdateValueFromSourceToTarget();
                if (mode == BindingMode.TwoWay && _Target.TryGetParent(out var view))
                {
                    var name = _Target.LastName;
                    var trigger = view is EditText && name == "Text" ? "TextChanged" : view is CompoundButton && name == "Checked" ? "CheckedChange" : null;
                    if (trigger != null)
                    {
                        _Detach.Add(Events.Subscribe(view, trigger, OnTargetChanged));
                    }
                    else if (view is INotifyPropertyChanged notifying)
                    {
                        PropertyChangedEventHandler handler = (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            {
                                OnTargetChanged();
                            }
                        };
                        notifying.PropertyChanged += handler;
                        _Detach.Add(() => notifying.PropertyChanged -= handler);
                    }
                }
            }
            if (mode != BindingMode.OneTime)
            {
                _Source.Changed += OnSourceChanged;
                _Source.Listen();
            }
        }

        /// <summary>The source's value as the target takes it (the fallback value where the source path is broken).</summary>
        public TTarget Value => ToTarget(_Source.TryGetValue(out var value) ? value : _FallbackValue);

        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> convert)
        {
            _ToTarget = convert;
            ForceUpdateValueFromSourceToTarget();
            return this;
        }

        public Binding<TSource, TTarget> ConvertTargetToSource(Func<TTarget, TSource> convert)
        {
            _ToSource = convert;
            return this;
        }

        /// <summary>Runs the callback now and whenever the source changes.</summary>
        public Binding<TSource, TTarget> WhenSourceChanges(Action callback)
        {
            _OnSourceUpdate = callback;
            callback?.Invoke();
            return this;
        }

        /// <summary>Updates the source when the target object raises this event.</summary>
        public Binding<TSource, TTarget> UpdateSourceTrigger(string eventName)
        {
            if (_Target != null && _Target.TryGetParent(out var target))
            {
                _Detach.Add(Events.Subscribe(target, eventName, OnTargetChanged));
            }
            return this;
        }

        public Binding<TSource, TTarget> UpdateSourceTrigger<TEventArgs>(string eventName) => UpdateSourceTrigger(eventName);

        /// <summary>Updates the target when the source object raises this event.</summary>
        public Binding<TSource, TTarget> UpdateTargetTrigger(string eventName)
        {
            if (_Source.TryGetParent(out var source))
            {
                _Detach.Add(Events.Subscribe(source, eventName, OnSourceChanged));
            }
            return this;
        }

        public override void Detach()
        {
            _Source.Changed -= OnSourceChanged;
            _Source.Stop();
            foreach (var detach in _Detach)
            {
                detach();
            }
            _Detach.Clear();
        }

        public override void ForceUpdateValueFromSourceToTarget()
        {
            if (_Target == null || _Updating)
            {
                return;
            }
            _Updating = true;
            try
            {
                var value = Value;
                if (!_Target.TryGetValue(out var current) || !Equals(current, value))
                {
                    _Target.SetValue(value);
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        public override void ForceUpdateValueFromTargetToSource()
        {
            if (_Target == null || _Updating || !_Target.TryGetValue(out var raw))
            {
                return;
            }
            _Updating = true;
            try
            {
                var value = (TTarget)Events.ChangeType(raw, typeof(TTarget));
                _Source.SetValue(_ToSource != null ? _ToSource(value) : Events.ChangeType(value, typeof(TSource)));
            }
            finally
            {
                _Updating = false;
            }
            RaiseValueChanged();
        }

        private void OnTargetChanged()
        {
            if (Mode == BindingMode.TwoWay)
            {
                ForceUpdateValueFromTargetToSource();
            }
        }

        private void OnSourceChanged()
        {
            if (_Updating)
            {
                return;
            }
            ForceUpdateValueFromSourceToTarget();
            _OnSourceUpdate?.Invoke();
            RaiseValueChanged();
        }

        private TTarget ToTarget(object raw)
        {
            var value = raw == null ? _TargetNullValue : (TSource)Events.ChangeType(raw, typeof(TSource));
            if (_ToTarget != null)
            {
                return _ToTarget(value);
            }
            if (typeof(TTarget) == typeof(string) && value != null && !(value is string))
            {
                return (TTarget)(object)value.ToString();
            }
            return (TTarget)Events.ChangeType(value, typeof(TTarget));
        }
    }

    public static class Extensions
    {
        public static Binding<TSource, TSource> SetBinding<TSource>(this object source, Expression<Func<TSource>> sourcePropertyExpression,
            BindingMode mode = BindingMode.Default, TSource fallbackValue = default(TSource), TSource targetNullValue = default(TSource))
        {
            return new Binding<TSource, TSource>(source, sourcePropertyExpression, null, null, mode, fallbackValue, targetNullValue);
        }

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression,
            object target, Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default,
            TSource fallbackValue = default(TSource), TSource targetNullValue = default(TSource))
        {
            return new Binding<TSource, TTarget>(source, sourcePropertyExpression, target, targetPropertyExpression, mode, fallbackValue, targetNullValue);
        }

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression,
            Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default,
            TSource fallbackValue = default(TSource), TSource targetNullValue = default(TSource))
        {
            return new Binding<TSource, TTarget>(source, sourcePropertyExpression, null, targetPropertyExpression, mode, fallbackValue, targetNullValue);
        }

        /// <summary>Runs the command on the element's event (Click, or CheckedChange for a CompoundButton); the element's Enabled follows CanExecute.</summary>
        public static void SetCommand(this object element, ICommand command) => SetCommand(element, element is CompoundButton ? "CheckedChange" : "Click", command);

        public static void SetCommand(this object element, string eventName, ICommand command) => AttachCommand<object>(element, eventName, command, () => null);

        public static void SetCommand<T>(this object element, string eventName, ICommand command, T commandParameter) =>
            AttachCommand(element, eventName, command, () => commandParameter);

        public static void SetCommand<T>(this object element, string eventName, ICommand command, Binding<T, T> commandParameterBinding) =>
            AttachCommand(element, eventName, command, () => commandParameterBinding.Value);

        private static void AttachCommand<T>(object element, string eventName, ICommand command, Func<T> parameter)
        {
            Events.Subscribe(element, eventName, () =>
            {
                if (command.CanExecute(parameter()))
                {
                    command.Execute(parameter());
                }
            });
            var enabled = element.GetType().GetProperty("Enabled");
            if (enabled != null && enabled.CanWrite && enabled.PropertyType == typeof(bool))
            {
                enabled.SetValue(element, command.CanExecute(parameter()));
                command.CanExecuteChanged += (s, e) => enabled.SetValue(element, command.CanExecute(parameter()));
            }
        }
    }

    internal static class Events
    {
        /// <summary>Runs action on the named event of target, whatever its handler type; returns the unsubscription.</summary>
        public static Action Subscribe(object target, string eventName, Action action)
        {
            var info = target.GetType().GetEvent(eventName) ?? throw new ArgumentException("Event not found: " + target.GetType().Name + "." + eventName);
            var parameters = info.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var handler = Expression.Lambda(info.EventHandlerType, Expression.Invoke(Expression.Constant(action)), parameters).Compile();
            info.AddEventHandler(target, handler);
            return () => info.RemoveEventHandler(target, handler);
        }

        public static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return underlying.IsEnum ? Enum.ToObject(underlying, value) : Convert.ChangeType(value, underlying);
        }
    }

    /// <summary>A path of members, indexers and casts from a root (a closure's constant, a static member) to a value.</summary>
    internal sealed class PropertyPath
    {
        private sealed class Step
        {
            public MemberInfo Member;
            public MethodInfo Indexer;
            public object[] Arguments;
            public Type Cast;
        }

        private readonly Func<object> _Root;
        private readonly List<Step> _Steps = new List<Step>();
        private readonly List<Action> _Unsubscribe = new List<Action>();

        public PropertyPath(LambdaExpression expression)
        {
            var node = expression.Body;
            while (true)
            {
                if (node is MemberExpression member && member.Expression != null)
                {
                    _Steps.Insert(0, new Step { Member = member.Member });
                    node = member.Expression;
                }
                else if (node is MethodCallExpression call && call.Object != null && call.Method.Name == "get_Item")
                {
                    _Steps.Insert(0, new Step { Indexer = call.Method, Arguments = call.Arguments.Select(Evaluate).ToArray() });
                    node = call.Object;
                }
                else if (node is BinaryExpression binary && binary.NodeType == ExpressionType.ArrayIndex)
                {
                    _Steps.Insert(0, new Step { Arguments = new[] { Evaluate(binary.Right) } });
                    node = binary.Left;
                }
                else if (node is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.TypeAs))
                {
                    _Steps.Insert(0, new Step { Cast = unary.Type });
                    node = unary.Operand;
                }
                else
                {
                    break;
                }
            }
            var root = node;
            _Root = root is ConstantExpression constant ? () => constant.Value : Expression.Lambda<Func<object>>(Expression.Convert(root, typeof(object))).Compile();
        }

        public event Action Changed;

        public string LastName => _Steps.LastOrDefault(s => s.Cast == null)?.Member?.Name ?? "Item";

        public bool TryGetValue(out object value) => Walk(_Steps.Count, out value);

        /// <summary>The object the last member or indexer is read from.</summary>
        public bool TryGetParent(out object parent) => Walk(_Steps.FindLastIndex(s => s.Cast == null), out parent);

        public void SetValue(object value)
        {
            var index = _Steps.FindLastIndex(s => s.Cast == null);
            if (index < 0 || !Walk(index, out var parent))
            {
                return;
            }
            var step = _Steps[index];
            if (step.Member is PropertyInfo property)
            {
                property.SetValue(parent, Events.ChangeType(value, property.PropertyType));
            }
            else if (step.Member is FieldInfo field)
            {
                field.SetValue(parent, Events.ChangeType(value, field.FieldType));
            }
            else if (step.Indexer != null)
            {
                parent.GetType().GetMethod("set_Item")?.Invoke(parent, step.Arguments.Concat(new[] { value }).ToArray());
            }
            else
            {
                ((Array)parent).SetValue(value, (int)step.Arguments[0]);
            }
        }

        /// <summary>(Re)subscribes to the change events along the path; Changed is raised when any step changes.</summary>
        public void Listen()
        {
            Stop();
            object current;
            try
            {
                current = _Root();
            }
            catch (Exception)
            {
                return;
            }
            foreach (var step in _Steps)
            {
                if (current == null)
                {
                    return;
                }
                if (step.Member != null && current is INotifyPropertyChanged notifying)
                {
                    var name = step.Member.Name;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            OnChanged();
                        }
                    };
                    notifying.PropertyChanged += handler;
                    _Unsubscribe.Add(() => notifying.PropertyChanged -= handler);
                }
                else if (step.Cast == null && step.Member == null && current is INotifyCollectionChanged collection)
                {
                    NotifyCollectionChangedEventHandler handler = (s, e) => OnChanged();
                    collection.CollectionChanged += handler;
                    _Unsubscribe.Add(() => collection.CollectionChanged -= handler);
                }
                current = Apply(step, current);
            }
        }

        public void Stop()
        {
            foreach (var unsubscribe in _Unsubscribe)
            {
                unsubscribe();
            }
            _Unsubscribe.Clear();
        }

        private void OnChanged()
        {
            Listen();
            Changed?.Invoke();
        }

        private bool Walk(int steps, out object value)
        {
            value = null;
            if (steps < 0)
            {
                return false;
            }
            try
            {
                value = _Root();
                for (var i = 0; i < steps; i++)
                {
                    if (value == null)
                    {
                        return false;
                    }
                    value = Apply(_Steps[i], value);
                }
                return true;
            }
            catch (Exception e) when (e is TargetInvocationException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                value = null;
                return false;
            }
        }

        private static object Apply(Step step, object value)
        {
            if (step.Cast != null)
            {
                return value == null || step.Cast.IsInstanceOfType(value) ? value : step.Cast.IsValueType ? Events.ChangeType(value, step.Cast) : null;
            }
            if (step.Member is PropertyInfo property)
            {
                return property.GetValue(value);
            }
            if (step.Member is FieldInfo field)
            {
                return field.GetValue(value);
            }
            return step.Indexer != null ? step.Indexer.Invoke(value, step.Arguments) : ((Array)value).GetValue((int)step.Arguments[0]);
        }

        private static object Evaluate(Expression expression) =>
            expression is ConstantExpression constant ? constant.Value : Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
    }
}
