// Replacement of GalaSoft.MvvmLight (not served by any registry): ObservableObject and ViewModelBase,
// only the members the VASP parts call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(GetPropertyName(propertyExpression));
        }

        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return (body as MemberExpression)?.Member.Name;
        }

        protected bool Set<T>(string propertyName, ref T field, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }
            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
        {
            return Set(GetPropertyName(propertyExpression), ref field, newValue);
        }

        protected bool Set<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, newValue);
        }
    }

    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Both design-mode flags are fixed to false in this stub, unlike MvvmLight, which reports
        /// whether the code is running inside a designer.
        /// </summary>
        public bool IsInDesignMode => false;

        public static bool IsInDesignModeStatic => false;

        // broadcast: MvvmLight would also send a PropertyChangedMessage; no part listens for one (every caller passes false).
        protected bool Set<T>(string propertyName, ref T field, T newValue, bool broadcast)
        {
            return Set(propertyName, ref field, newValue);
        }

        protected bool Set<T>(ref T field, T newValue, bool broadcast, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, newValue);
        }
    }
}
