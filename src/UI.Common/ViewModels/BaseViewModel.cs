using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Obrotro.Console.Common;

namespace Obrotro.MetaInstaller.UI.Common.ViewModels
{
    /// <summary>
    /// Base of the view models and data models: raises <see cref="PropertyChanged"/> for members named by expressions
    /// (<c>() => Prop</c>) and lets a derived class react when a watched member changes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the member that <paramref name="property"/> names.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            this.RaisePropertyChanged(ReflectionUtilities.GetPropertyName(property));
        }

        /// <summary>
        /// Stores <paramref name="value"/> in <paramref name="field"/> and raises <see cref="PropertyChanged"/> for
        /// <paramref name="property"/>, but only when the value differs from the one stored.
        /// </summary>
        protected void OnPropertyChanged<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(property);
        }

        /// <summary>
        /// Writes <paramref name="value"/> into the property or field that <paramref name="target"/> names
        /// (e.g. <c>() => this.DataModel.UserPrefs.X</c>) and raises <see cref="PropertyChanged"/> for <paramref name="property"/>,
        /// only when the value changes (as the field form does), so that two members kept in step do not call each other forever.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> target, T value, Expression<Func<T>> property)
        {
            var member = ReflectionUtilities.GetMember(target);
            var owner = ReflectionUtilities.GetOwner(member);
            if (owner == null && !IsStatic(member.Member))
            {
                throw new InvalidOperationException(
                    "Cannot set '" + member.Member.Name + "': the object that holds it is null.");
            }

            var propertyInfo = member.Member as PropertyInfo;
            var current = propertyInfo != null ? propertyInfo.GetValue(owner, null) : ((FieldInfo)member.Member).GetValue(owner);
            if (EqualityComparer<T>.Default.Equals((T)current, value))
            {
                return;
            }

            if (propertyInfo != null)
            {
                propertyInfo.SetValue(owner, value, null);
            }
            else
            {
                ((FieldInfo)member.Member).SetValue(owner, value);
            }

            this.OnPropertyChanged(property);
        }

        /// <summary>
        /// Runs <paramref name="handler"/> whenever the object that holds the member named by <paramref name="property"/>
        /// (this view model, or another object such as <c>() => this.DataModel.InstallPath</c>) reports that member as changed.
        /// Nothing is watched when that object is null at registration.
        /// </summary>
        protected void RegisterOnPropertyChangedHandler<T>(Expression<Func<T>> property, Action handler)
        {
            ReflectionUtilities.RegisterOnPropertyChangedHandler(property, handler);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static bool IsStatic(MemberInfo member)
        {
            var propertyInfo = member as PropertyInfo;
            if (propertyInfo != null)
            {
                var setter = propertyInfo.GetSetMethod(true);
                return setter != null && setter.IsStatic;
            }

            return ((FieldInfo)member).IsStatic;
        }
    }
}
