/*
 * Maps enum members to and from the text given by StringValueAttribute, read through reflection.
 * Both directions share GetStringValueFrom, which returns null for a member without the attribute.
 */
using System;
using System.Reflection;

namespace Infrastructure.Core.SharedDomain.StringEnum
{
    public static class GetStringValueExtension
    {
        public static string GetStringValue(this Enum value)
        {
            return GetStringValueFrom(value);
        }

        public static Enum GetEnumValue(this Type enumType, string value)
        {
            var enumValues = Enum.GetValues(enumType);
            foreach (var enumValue in enumValues)
            {
                // The scan runs in declaration order and the first member whose attribute text
                // equals value wins. A null value therefore matches the first member that lacks
                // the attribute.
                if (value == GetStringValueFrom(enumValue))
                {
                    return (Enum) enumValue;
                }
            }

            throw new ArgumentOutOfRangeException($"Non defined enumValue for stringValue {value}");
        }

        private static string GetStringValueFrom(object enumValue)
        {
            var type = enumValue.GetType();
            // The value must be a single defined member, because its name is used to look up the
            // field.
            var field = type.GetField(enumValue.ToString());

            var attributes =
                field.GetCustomAttributes(typeof (StringValueAttribute), false) as StringValueAttribute[];

            if (attributes.Length <= 0) return null;

            return attributes[0].StringValue;
        }
    }
}
