// Stand-in for the maker's Obrotro.Console.Common library (Console Common Controls): members named by expressions, the
// objects that hold them, and handlers run when they change (the view-model bases of both assemblies use these).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Obrotro.Console.Common
{
    public static class ReflectionUtilities
    {
        /// <summary>
        /// The name of the property (or field) that <paramref name="property"/> names, e.g. "IsSelected" for <c>() => option.IsSelected</c>.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            return GetMember(property).Member.Name;
        }

        /// <summary>
        /// The property or field that <paramref name="expression"/> names, through conversions.
        /// </summary>
        public static MemberExpression GetMember(LambdaExpression expression)
        {
            var body = expression.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            return (MemberExpression)body;
        }

        /// <summary>
        /// The object that holds the member <paramref name="member"/> names; null for a static member, or when an object
        /// on the way is null.
        /// </summary>
        public static object GetOwner(MemberExpression member)
        {
            return member.Expression == null ? null : Evaluate(member.Expression);
        }

        /// <summary>
        /// Runs <paramref name="handler"/> whenever the object that holds the member named by <paramref name="property"/>
        /// (a view model, or another object such as <c>() => this.DataModel.InstallPath</c>) reports that member as changed.
        /// Nothing is watched when that object is null at registration.
        /// </summary>
        public static void RegisterOnPropertyChangedHandler(LambdaExpression property, Action handler)
        {
            var member = GetMember(property);
            var owner = GetOwner(member);
            if (owner == null)
            {
                return;
            }

            var notifier = (INotifyPropertyChanged)owner;
            string name = member.Member.Name;
            notifier.PropertyChanged += (sender, args) =>
            {
                if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                {
                    handler();
                }
            };
        }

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
    }
}
