using System;
using System.ComponentModel;
using System.Reflection;

namespace Ionic
{
    /// <summary>
    /// How a criterion compares a value; each description is the operator as it is written.
    /// </summary>
    internal enum ComparisonOperator
    {
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterThanOrEqualTo,
        [Description("<")]
        LesserThan,
        [Description("<=")]
        LesserThanOrEqualTo,
        [Description("=")]
        EqualTo,
        [Description("!=")]
        NotEqualTo
    }

    internal static class EnumUtil
    {
        /// <summary>
        /// The Description attribute of an enum value, or its name when it has none.
        /// </summary>
        internal static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
