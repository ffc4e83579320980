// Stand-in for DLToolkit.PageFactory (not served by any registry here): the model base class
// with property-changed notification, written from the project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DLToolkit.PageFactory
{
    public abstract class BaseModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetField<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (_fields.TryGetValue(propertyName, out var old) && Equals(old, value))
                return false;
            _fields[propertyName] = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected T GetField<T>([CallerMemberName] string propertyName = null)
        {
            return _fields.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }
    }
}
