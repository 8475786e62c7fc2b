// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): storage for view model properties.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Keeps the values of the properties of a <see cref="ViewModelBase"/> by property name (the calling property's name),
    /// and reports a changed value to the view model.
    /// </summary>
    public class PropertyBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Action<string> _propertyChanged;

        internal PropertyBag(Action<string> propertyChanged)
        {
            this._propertyChanged = propertyChanged;
        }

        /// <summary>
        /// The value stored for the calling property, or the default of <typeparamref name="T"/> when none was stored.
        /// </summary>
        public T GetAuto<T>([CallerMemberName] string propertyName = null)
        {
            object value;
            if (propertyName != null && this._values.TryGetValue(propertyName, out value))
            {
                return (T)value;
            }

            return default(T);
        }

        /// <summary>
        /// Stores <paramref name="value"/> for the calling property and reports the property as changed when the value differs.
        /// </summary>
        public void SetAuto<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(this.GetAuto<T>(propertyName), value) && this._values.ContainsKey(propertyName))
            {
                return;
            }

            this._values[propertyName] = value;
            if (this._propertyChanged != null)
            {
                this._propertyChanged(propertyName);
            }
        }
    }
}
