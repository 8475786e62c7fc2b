// Stand-in for the maker's Obrotro.Console.Common library (Console Common Controls): names of members from expressions.
using System;
using System.Linq.Expressions;

namespace Obrotro.Console.Common
{
    public static class ReflectionUtilities
    {
        /// <summary>
        /// The name of the property (or field) that <paramref name="property"/> names, e.g. "IsSelected" for <c>() => option.IsSelected</c>.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            var body = property.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }

            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property or a field: " + property, "property");
            }

            return member.Member.Name;
        }
    }
}
