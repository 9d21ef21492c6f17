/*
 * Carries the optional construction settings for an XmlItem: its initial and default values, a
 * node path that XmlItem normalises, and the attributes that select and mark elements. Every
 * constructor parameter is optional, and a null member means XmlItem uses its own fallback.
 */
using System.Collections.Generic;

namespace GALMEZA.Settings.Models
{
    public class XmlItemProperties<T>
    {
        public T InitialValue { get; set; }

        public T DefaultValue { get; set; }

        public string NodePath { get; set; }
        public List<AttributeItem> DescribedAttributes { get; set; }

        public XmlItemProperties(T defaultValue = default, T initialValue = default, string nodePath = null, List<AttributeItem> describedAttributes = null)
        {
            InitialValue = initialValue;
            NodePath = nodePath;
            DescribedAttributes = describedAttributes;
            DefaultValue = defaultValue;
        }

    }
}
