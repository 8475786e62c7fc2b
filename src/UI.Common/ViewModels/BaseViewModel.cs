using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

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
            this.RaisePropertyChanged(GetMember(property).Member.Name);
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
            var member = GetMember(target);
            var owner = member.Expression == null ? null : Evaluate(member.Expression);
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
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            var member = GetMember(property);
            var owner = member.Expression == null ? null : Evaluate(member.Expression);
            if (owner == null)
            {
                return;
            }

            var notifier = owner as INotifyPropertyChanged;
            if (notifier == null)
            {
                throw new ArgumentException(
                    "'" + member.Member.Name + "' belongs to " + owner.GetType().FullName + ", which does not report property changes.",
                    "property");
            }

            string name = member.Member.Name;
            notifier.PropertyChanged += (sender, args) =>
            {
                if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                {
                    handler();
                }
            };
        }

        private void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static MemberExpression GetMember(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            var body = expression.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            var member = body as MemberExpression;
            if (member == null || !(member.Member is PropertyInfo || member.Member is FieldInfo))
            {
                throw new ArgumentException("The expression must name a property or a field: " + expression, "expression");
            }

            return member;
        }

        /// <summary>
        /// Evaluates the part of a member expression that gives the object holding the member.
        /// Returns null when an object on the way is null.
        /// </summary>
        private static object Evaluate(Expression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.Constant:
                    return ((ConstantExpression)expression).Value;

                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.TypeAs:
                    var operand = Evaluate(((UnaryExpression)expression).Operand);
                    if (operand == null || expression.Type.IsInstanceOfType(operand))
                    {
                        return operand;
                    }

                    break;

                case ExpressionType.MemberAccess:
                    var member = (MemberExpression)expression;
                    object owner = null;
                    if (member.Expression != null)
                    {
                        owner = Evaluate(member.Expression);
                        if (owner == null)
                        {
                            return null;
                        }
                    }

                    var propertyInfo = member.Member as PropertyInfo;
                    if (propertyInfo != null)
                    {
                        return propertyInfo.GetValue(owner, null);
                    }

                    var fieldInfo = member.Member as FieldInfo;
                    if (fieldInfo != null)
                    {
                        return fieldInfo.GetValue(owner);
                    }

                    break;
            }

            return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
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
