using System;
using System.Linq.Expressions;

namespace Common
{
    /// <summary>
    /// Reads a property's name from a lambda such as () => this.ActiveItem.
    /// </summary>
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
