/*
 * Newtonsoft.Json converter that maps each public read-write property of a type to a JSON path
 * that may contain dots, so a flat class can read and write a nested document. Reading builds the
 * object with its parameterless constructor and then, for every property, resolves its path,
 * converts the token found there, and falls back to the JsonDefaultValueAttribute value when the
 * lookup or the conversion fails. Writing walks the same property set, creates intermediate
 * objects along dotted paths and serializes the assembled JObject. Because both directions share
 * GetRWProperties and GetJsonPath, a property uses the same path on read and write.
 */
using GALMEZA.Extensions;
using GALMEZA.Settings.Attributes;
using GALMEZA.Utilities.UtilityFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GALMEZA.Settings.Serialization
{
    public class JsonAdvConverter : JsonConverter
    {
        /// <summary>
        /// Separator for path segments; a JsonProperty name such as "Window.Width" is written as
        /// {"Window":{"Width":...}} and read back through SelectToken.
        /// </summary>
        private const char _nodeAppender = '.';
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var jObj = JObject.Load(reader);
            // The target type needs a public parameterless constructor; properties are then set
            // one by one on this instance.
            object? result = Activator.CreateInstance(objectType);
            foreach (var prop in GetRWProperties(objectType))
            {
                object? value = GetReadValue(prop, jObj, serializer);
                // A null result is replaced by a new instance when the type passes the
                // IsOfNullableType check and has a parameterless constructor.
                if (value == null && prop.PropertyType.IsOfNullableType() && prop.PropertyType.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(prop.PropertyType);
                }
                prop.SetValue(result, value);
            }
            return result;
        }
        private static object? GetReadValue(PropertyInfo prop, JObject jObj, JsonSerializer serializer)
        {
            // Fetched before the try block so that the catch can choose between rethrowing and
            // substituting a default.
            var missingAttribute = GetMissingConditions(prop);
            try
            {
                string jsonPath = GetJsonPath(prop, serializer.ContractResolver);

                // JToken properties receive a deep copy of the raw node, so later edits do not
                // alter the loaded document; a missing node yields null without entering the
                // fallback.
                if (prop.PropertyType == typeof(JToken))
                {
                    return jObj.SelectToken(jsonPath)?.DeepClone();
                }

                if (string.IsNullOrWhiteSpace(jsonPath))
                {
                    throw new InvalidOperationException($"Could not generate a valid Json path.");
                }

                // Passing false makes a missing path return null instead of throwing, and the null
                // check below turns it, along with an explicit JSON null, into the fallback case.
                var node = GetNode(jObj, jsonPath, false);
                if (node == null || node.Type == JTokenType.Null)
                {
                    throw new InvalidOperationException($"Could not get a valid node in path \"{jsonPath}\".");
                }
                return node.ToObject(prop.PropertyType, serializer);
            }
            catch (Exception)
            {
                // Every failure lands here, including conversion errors from ToObject, not only
                // missing nodes.
                missingAttribute ??= JsonDefaultValueAttribute.DefaultValueAttribute;
                if (missingAttribute.ThrowErrorWhenMissing)
                {
                    throw;
                }
                var type = prop.PropertyType;
                var value = missingAttribute.DefaultValue;
                // With no usable default, Activator builds a value; for an int property missing
                // from the JSON with no attribute, this yields 0.
                if (value == null && !type.IsOfNullableType())
                {
                    value = Activator.CreateInstance(type);
                }
                // Rejects a configured default that does not fit the property type, for example a
                // string default on an int property.
                if (!type.AcceptsValue(value))
                {
                    throw new InvalidOperationException($"Default value {value?.ToString() ?? "null"} is not accepted for the type {type.FullName}.");
                }
                return value;
            }
        }

        /// <summary>
        /// Only the first JsonDefaultValueAttribute found is used; null means the property has
        /// none.
        /// </summary>
        private static JsonDefaultValueAttribute? GetMissingConditions(PropertyInfo prop)
        {
            return prop.GetCustomAttributes(true)
                       .OfType<JsonDefaultValueAttribute>()
                       .FirstOrDefault();
        }

        /// <summary>
        /// Applies only to types that carry a JsonConverterAttribute naming this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType.GetCustomAttributes(true)
                     .OfType<JsonConverterAttribute>()
                     .Any(x => x.ConverterType == typeof(JsonAdvConverter));
        }
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var baseJObj = new JObject();
            // Iterates the same property set that ReadJson fills, so a round trip covers identical
            // properties.
            foreach (var prop in GetRWProperties(value!.GetType()))
            {
                CreateNode(baseJObj, prop.GetValue(value), serializer, GetJsonPath(prop, serializer.ContractResolver));
            }
            serializer.Serialize(writer, baseJObj);
        }
        /// <summary>
        /// An explicit JsonProperty name overrides the CLR name, and a DefaultContractResolver then
        /// transforms the whole dotted string at once, not each segment separately.
        /// </summary>
        private static string GetJsonPath(PropertyInfo prop, IContractResolver? contractResolver = null)
        {
            string pathName = GetJsonPropertyAttr(prop)?.PropertyName ?? prop.Name;
            if (contractResolver is DefaultContractResolver defaultResolver)
            {
                pathName = defaultResolver.GetResolvedPropertyName(pathName);
            }
            return pathName;
        }
        private static void CreateNode(JToken baseNode, object? value, JsonSerializer serializer, string relativePath)
        {
            if (baseNode == null)
            {
                throw new ArgumentNullException(nameof(baseNode));
            }
            // Null property values produce no node at all, so on reading they follow the
            // missing-value fallback.
            if (value == null)
            {
                return;
            }
            var nodesPath = relativePath.Split(_nodeAppender).ToList();
            var nodeToAdd = baseNode;
            // Every segment except the last names a container, and any that is absent is created
            // as an empty object.
            foreach (string subNodeName in nodesPath.Take(nodesPath.Count - 1))
            {
                if (nodeToAdd[subNodeName] == null)
                {
                    nodeToAdd[subNodeName] = new JObject();
                }
                nodeToAdd = nodeToAdd[subNodeName];
            }
            // The final segment receives the value, serialized with the same serializer so its
            // settings and converters apply.
            nodeToAdd[nodesPath.Last()] = JToken.FromObject(value, serializer);
        }
        private static JToken? GetNode(JToken parent, string? relativePath = null, bool errorWhenNoMatch = true)
        {
            // An empty path addresses the parent itself.
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return parent;
            }
            return parent.SelectToken(relativePath, errorWhenNoMatch);
        }
        private static JsonPropertyAttribute? GetJsonPropertyAttr(PropertyInfo prop)
        {
            return prop.GetCustomAttributes(true)
                     .OfType<JsonPropertyAttribute>()
                     .FirstOrDefault();
        }
        /// <summary>
        /// Public instance properties with both getter and setter, excluding those marked
        /// JsonIgnore or JsonEditableProperty.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetRWProperties(Type objectType)
        {
            return objectType.GetProperties()
                             .Where(p =>
                                    p.CanRead
                                    && p.CanWrite
                                    && !p.IsDefined(typeof(JsonIgnoreAttribute))
                                    && !p.IsDefined(typeof(JsonEditablePropertyAttribute))
                             );
        }
    }
}
