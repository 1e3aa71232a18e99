/*
 * Reads and writes a public property of an Asset by name through reflection, resolving it on the
 * runtime type so properties of derived types are found too.
 */
using System.Data;
using NormeTix.Models;
using System.Linq.Expressions;
using System.Reflection;

namespace NormeTix.Extensions
{
    public static class AssetExtensions
    {
        public static T GetValueForField<T>(this Asset asset, string fieldName)
        {
            var fieldValue = asset.GetType().GetProperty(fieldName)?.GetValue(asset, null);

            // There is no conversion here: a boxed int read as long fails this test, so a missing
            // property, a null value or a mismatched type all give default(T).
            if (fieldValue is T result)
            {
                return result;
            }

            return default(T);
        }

        public static void SetValueForField<T>(this Asset asset, string fieldName, T value)
        {
            PropertyInfo propertyInfo = asset.GetType().GetProperty(fieldName,
                BindingFlags.Instance | BindingFlags.Public);

            // A missing or read-only property is ignored silently, with no error.
            if (propertyInfo != null && propertyInfo.CanWrite)
                propertyInfo.SetValue(asset, value, null);
        }
    }
}
