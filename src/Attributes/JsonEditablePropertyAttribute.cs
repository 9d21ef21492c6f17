/*
 * Marker attribute; JsonAdvConverter skips any property carrying it on both read and write.
 */
using System;

namespace GALMEZA.Settings.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public class JsonEditablePropertyAttribute : Attribute
    {
        public JsonEditablePropertyAttribute()
        {
        }
    }
}
