/*
 * Attribute carrying a text value, which the enum string-value extensions read from enum fields.
 */
using System;

namespace Infrastructure.Core.SharedDomain.StringEnum
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }
}
