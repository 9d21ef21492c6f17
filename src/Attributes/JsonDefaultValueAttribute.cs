/*
 * Property attribute that JsonAdvConverter consults when a property's value cannot be read: it
 * supplies the fallback value, or with ThrowErrorWhenMissing set it lets the read error propagate.
 */
using System;

namespace GALMEZA.Settings.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public class JsonDefaultValueAttribute : Attribute
    {
        public object? DefaultValue { get; }
        public bool ThrowErrorWhenMissing { get; set; }

        public JsonDefaultValueAttribute(object? defaultValue, bool throwErrorWhenMissing = false)
        {
            ThrowErrorWhenMissing = throwErrorWhenMissing;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// A new instance on every access, with a null default and no throwing; JsonAdvConverter
        /// uses it for properties that carry no JsonDefaultValueAttribute.
        /// </summary>
        public static JsonDefaultValueAttribute DefaultValueAttribute => new JsonDefaultValueAttribute(null, false);
    }
}
