/*
 * Immutable record that pairs a Type with an XML node name.
 */
using System;

namespace GALMEZA.Settings
{
    public record ExternalDeviceLoader(Type Type, string XmlNodeName);
}
