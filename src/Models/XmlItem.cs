/*
 * Binds one typed value to one element of an XML settings file. The constructor normalises the
 * node path, splits it into element names ending with the item's own name, and checks the declared
 * attributes against those names. ReadFromFile and WriteFile load the whole file and build an
 * XPath from the path, the name and the attribute predicates. They then locate the element and,
 * when creation applies, append the missing elements and save the file. Three flags decide whether
 * errors are logged, rethrown or answered by creating the elements. Element text becomes U through
 * a TypeDescriptor converter, with an integer fallback for bool.
 */
using GALMEZA.Settings.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace GALMEZA.Settings.Models
{
    public class XmlItem<U> : IXmlItem<U>
    {
        /// <summary>
        /// When true, a load or lookup failure while reading or writing is rethrown after optional
        /// logging; without error settings it is true.
        /// </summary>
        private bool ThrowExceptionWhenError { get; set; }

        private bool LogWhenError { get; set; }
        /// <summary>
        /// When true, a read that finds no element creates the missing elements and saves the file;
        /// writes create them whatever this says.
        /// </summary>
        public bool CreateOnError { get; set; }

        /// <summary>
        /// If no node path is given, this will be the starting point.
        /// </summary>
        protected string DefaultNodePath { get; set; }

        /// <summary>
        /// The path segments followed by NodeName, e.g. path "/A/B/" and name "C" give [A, B, C];
        /// this list is used only to validate the attributes.
        /// </summary>
        private List<string> NodeNames { get; set; }

        public string NodeName { get; private set; }
        public U Value { get; set; }
        public U DefaultValue { get; set; }
        public string NodePath { get; set; }
        public List<AttributeItem> Attributes { get; set; }
        public string FilePath { get; private set; }

        public XmlItem(string nodeName, string filenamePath, XmlItemProperties<U> properties = null, XmlErrorSettings errorSettings = null)
        {
            InitializeXmlItem(nodeName, filenamePath, properties, errorSettings);
        }

        private void InitializeXmlItem(string nodeName, string filenamePath, XmlItemProperties<U> properties, XmlErrorSettings errorSettings)
        {
            DefaultNodePath = "/";
            NodeName = nodeName;
            FilePath = filenamePath;

            if (properties == null)
            {
                Value = default;
                DefaultValue = default;
                NodePath = string.Empty;
                Attributes = new List<AttributeItem>();
            }
            else
            {
                // ValidatePath turns "A//B" into "/A/B/"; a blank path becomes empty, and GetNode
                // later replaces an empty path with DefaultNodePath "/".
                NodePath = ValidatePath(properties.NodePath) ?? string.Empty;
                Attributes = properties.DescribedAttributes ?? new List<AttributeItem>();
                DefaultValue = properties.DefaultValue ?? default;
                // For value types InitialValue can't be null, so it is used as given even when it
                // is 0; only a null reference falls back to DefaultValue.
                Value = properties.InitialValue ?? DefaultValue;
            }

            // Without error settings, errors are logged and rethrown, and nothing is created on a
            // read.
            if (errorSettings == null)
            {
                CreateOnError = false;
                LogWhenError = true;
                ThrowExceptionWhenError = true;
            }
            else
            {
                CreateOnError = errorSettings.CreateOnError;
                LogWhenError = errorSettings.LogWhenError;
                ThrowExceptionWhenError = errorSettings.ThrowExceptionOnError;
            }

            // Splitting "/A/B/" yields empty strings at both ends, which the filter drops.
            NodeNames = Regex.Split(NodePath, "/").Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            NodeNames.Add(nodeName);

            // With an empty path the attributes are not checked here, even though they still shape
            // the XPath later.
            if (!string.IsNullOrWhiteSpace(NodePath) && Attributes.Count > 0)
            {
                ValidateDeclaredAttributes(NodeNames, Attributes);
            }
        }

        /// <summary>
        /// Throws if an attribute names a node that is not in the path. If it also gives a Level,
        /// the node at that level, counted from 1 as BuildFullNodePath does, must bear that name.
        /// </summary>
        private void ValidateDeclaredAttributes(List<string> nodeNames, List<AttributeItem> describedAttributes)
        {
            var nodeNameLookup = nodeNames.ToLookup(x => x);

            foreach (var attribute in describedAttributes)
            {
                var hasNode = nodeNameLookup[attribute.SelectedNode.Name].ToList();
                if (hasNode.Count == 0)
                {
                    throw new Exception($"Could not find any node named \"{attribute.SelectedNode.Name}\" in described path \"{NodePath}\"");
                }

                var nodeLevelnDeclaredAttribute = attribute.SelectedNode.Level;
                if (nodeLevelnDeclaredAttribute != null)
                {
                    // With nodeNames [A, B, C], Level 2 compares against "B"; a level of 0 or
                    // less, or one past the end, makes ElementAtOrDefault return null and the
                    // check fails.
                    var levelExists = nodeNames.ElementAtOrDefault(nodeLevelnDeclaredAttribute.Value - 1) == attribute.SelectedNode.Name;
                    if (!levelExists)
                    {
                        throw new Exception($"Any node named \"{attribute.SelectedNode.Name}\" has level {nodeLevelnDeclaredAttribute.Value} in described path \"{NodePath}\"");
                    }
                }
            }
        }

        /// <summary>
        /// Writes Value's text into the element, creating the element and its parents when they are
        /// missing.
        /// </summary>
        public void WriteFile()
        {
            if (string.IsNullOrEmpty(NodeName))
            {
                throw new Exception("Name field is empty");
            }            

            TryXmlWrite(this);
        }
        
        public bool ReadFromFile()
        {
            if (string.IsNullOrEmpty(NodeName))
            {
                throw new Exception("Name field is empty");
            }

            var result = TryXmlRead(this, out U value);
            // Any failed read resets Value to DefaultValue rather than keeping its previous
            // content.
            Value = result ? value : DefaultValue;
            return result;
        }

        /// <summary>
        /// Reports whether the element exists and parses, with creation, logging and throwing all
        /// switched off; the finally block puts back Value and the three flags, so the item is left
        /// as it was.
        /// </summary>
        public bool NodeExistsAndContainsValidValue()
        {
            var result = false;

            var backup = Value;
            var backupCreateOnError = CreateOnError;
            var backupLogWhenError = LogWhenError;
            var backupThrowExceptionWhenError = ThrowExceptionWhenError;
            try
            {
                CreateOnError = false;
                LogWhenError = false;
                ThrowExceptionWhenError = false;

                // The finally block still runs after this return and restores the Value that
                // ReadFromFile overwrote.
                return ReadFromFile();
            }
            catch (Exception)
            {
                // Reached only by the empty-name exception from ReadFromFile, since the flags
                // above stop TryXmlRead from rethrowing.
                result = false;
            }
            finally
            {
                Value = backup;
                LogWhenError = backupLogWhenError;
                CreateOnError = backupCreateOnError;
                ThrowExceptionWhenError = backupThrowExceptionWhenError;
            }

            return result;
        }

        private static void TryXmlWrite<T>(XmlItem<T> setting)
        {
            var value = setting.Value;

            // The shallow copy lets NodePath be cleared without touching the item; the Attributes
            // list stays shared.
            var settingClone = setting.MemberwiseClone() as XmlItem<T>;
            if (settingClone.NodeName == null)
            {
                throw new Exception($"Value is null.");
            }

            if (string.IsNullOrWhiteSpace(settingClone.NodePath))
            {
                settingClone.NodePath = string.Empty;
            }

            try
            {
                // A missing or malformed file throws here and is handled by the catch below
                // according to the item's flags.
                var root = XElement.Load(settingClone.FilePath);
                if (root == null)
                {
                    throw new Exception($"Could not find settings file.");
                }

                // Passing true means missing elements are always created on write.
                // AddNodesToDescribedFile already saves once with the default value, and the save
                // below then stores the real value. A null Value throws at ToString and goes to
                // the catch.
                GetNode(settingClone, root, true).Value = value.ToString();
                root.Save(setting.FilePath);
            }
            catch (Exception ex)
            {
                if (setting.LogWhenError)
                {
                    Log.Error(ex, "An error occured writing over XML file for field \"{NodeName}\". {Message}", settingClone.NodeName, ex.Message);
                }

                if (setting.ThrowExceptionWhenError)
                {
                    throw;
                }
            }
        }

        private static bool TryXmlRead<T>(XmlItem<T> setting, out T value)
        {
            value = default;
            var settingClone = setting.MemberwiseClone() as XmlItem<T>;
            if (string.IsNullOrWhiteSpace(settingClone.NodePath))
            {
                settingClone.NodePath = string.Empty;
            }

            try
            {
                var root = XElement.Load(settingClone.FilePath);
                if (root == null)
                {
                    throw new Exception($"Could not find settings file.");
                }
                
                // With creation off, a missing element throws inside GetNode and reaches the outer
                // catch, which rethrows only if ThrowExceptionWhenError is set.
                var node = GetNode(settingClone, root, settingClone.CreateOnError);
                var newValue = node?.Value;
                // An element with no text counts as a failed read and returns false without
                // logging.
                if (string.IsNullOrEmpty(newValue))
                {
                    return false;
                }

                newValue = newValue.Trim();

                // Parse failures are logged according to LogWhenError but never rethrown, whatever
                // ThrowExceptionWhenError says.
                try
                {
                    value = GenericParse<T>(newValue);
                }
                catch (Exception ex)
                {
                    if (settingClone.LogWhenError)
                    {
                        Log.Error(ex, "An error occured parsing node value. {Message}", ex.Message);
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                if (setting.LogWhenError)
                {
                    Log.Error(ex, "An error occured reading XML file. {Message}", ex.Message);
                }

                if (setting.ThrowExceptionWhenError)
                {
                    throw;
                }

                return false;
            }
        }

        private static XElement GetNode<T>(XmlItem<T> setting, XElement doc, bool createOnError = false)
        {
            // An empty NodePath is replaced by "/", so a name "Port" with no attributes gives the
            // XPath "/Port".
            var nodeFilter = BuildFullNodePath(string.IsNullOrEmpty(setting.NodePath) ? setting.DefaultNodePath : setting.NodePath, setting.NodeName, setting.Attributes);

            var foundNode = doc.XPathSelectElement(nodeFilter);
            if (foundNode == null || foundNode?.Value == null)
            {
                if (createOnError)
                {
                    AddNodesToDescribedFile(doc, nodeFilter, setting);
                    Log.Error("Added missing node in: {FullNodePath}.", nodeFilter);

                    // The lookup runs again because AddNodesToDescribedFile appends the elements
                    // to doc but does not return the new node.
                    foundNode = doc.XPathSelectElement(nodeFilter);
                }
                else
                {
                    throw new Exception("Could not find described node in settings file: " + nodeFilter);
                }
            }

            return foundNode;
        }

        private static string BuildFullNodePath(string nodePath, string name, List<AttributeItem> describedAttributes)
        {
            StringBuilder resultBuilder = new StringBuilder();

            if (describedAttributes == null || describedAttributes.Count == 0)
            {
                return nodePath + name;
            }

            var pathNodes = Regex.Split(nodePath, "/").Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            pathNodes.Add(name);
            var attributeNodeLookup = describedAttributes.ToLookup(x => x.SelectedNode.Name);

            // Levels count from 1, matching the Level values that ValidateDeclaredAttributes
            // checks.
            int nodeLevel = 1;
            foreach (var nodeName in pathNodes)
            {
                resultBuilder.Append(GetNodeStringWithAttributes(nodeName, attributeNodeLookup, nodeLevel));
                nodeLevel += 1;
            }

            return resultBuilder.ToString();
        }

        private static string GetNodeStringWithAttributes(string nodeName, ILookup<string, AttributeItem> attributeNodeLookup, int nodeLevel)
        {
            StringBuilder resultNode = new StringBuilder();
            resultNode.Append($"/{nodeName}");

            // An attribute without a Level applies to every segment with that name; one with a
            // Level applies only at that position.
            List<AttributeItem> filteredAttributesOnNode = attributeNodeLookup[nodeName].Where(x =>
                    {
                        if (x.SelectedNode.Level is int level)
                        {
                            return level == nodeLevel;
                        }

                        return true;
                    }).ToList();

            if (filteredAttributesOnNode.Count == 0)
            {
                return resultNode.ToString();
            }

            foreach (var matchingAttribute in filteredAttributesOnNode)
            {
                // The value goes into the predicate as a quoted literal, which also matches
                // numeric attribute values.
                resultNode.Append($"[@{matchingAttribute.Name}='{matchingAttribute.Value}']");
            }

            return resultNode.ToString();
        }

        private static void AddNodesToDescribedFile<T>(XElement xelem, string nodePath, XmlItem<T> item)
        {
            // nodePath here is the built XPath, so segments can include predicates such as
            // "B[@id='1']". The whole segment is used in the XPath, and the name before the
            // predicate as the element name.
            var nodeNames = Regex.Split(nodePath, "/").ToList();

            var fullPath = string.Empty;
            int nodeLevel = 0;
            foreach (var nodeName in nodeNames)
            {
                // The empty leading segment is skipped before counting, so levels count from 1
                // as in BuildFullNodePath.
                if (string.IsNullOrEmpty(nodeName))
                {
                    continue;
                }
                nodeLevel += 1;
                // Drops the predicate, e.g. "Device[@id='3']" becomes "Device".
                var elementName = nodeName.Split('[')[0];

                var parentPath = fullPath;
                fullPath = fullPath + "/" + nodeName;

                var partialPathMatch = xelem.XPathSelectElement(fullPath ?? "");
                if (partialPathMatch != null)
                {
                    continue;
                }

                // The parent is found through the previous segments including their predicates, so
                // the new element goes under the matching parent; the first segment attaches to
                // xelem itself.
                var parentElement = !string.IsNullOrEmpty(parentPath) ? xelem.XPathSelectElement(parentPath) : xelem;
                XElement node = new XElement(elementName);

                // The match is by name alone, so any created element named like NodeName receives
                // the default value.
                if (string.Compare(elementName, item.NodeName) == 0)
                {
                    if (typeof(T) == typeof(string) && item.DefaultValue == null)
                    {
                        // Hotfix, changing this as to not cause issues with xmlitems declared as strings but without default values
                        // Initializing with empty string instead of using the default value.
                        node.SetValue(string.Empty);
                    }
                    else
                    {
                        // XElement.SetValue rejects null, so a non-string item with a null
                        // DefaultValue makes creation throw.
                        node.SetValue(item.DefaultValue);
                    }
                }

                if (item.Attributes != null && item.Attributes.Count > 0)
                {
                    foreach (var attribute in item.Attributes
                        .Where(x => string.Compare(x.SelectedNode.Name, elementName) == 0)
                        .ToList())
                    {
                        if (attribute.SelectedNode.Level is int level)
                        {
                            if (level != nodeLevel)
                            {
                                continue;
                            }
                        }

                        var attributeValue = attribute.Value?.ToString();
                        // A null or blank value throws before the save below, so the elements
                        // appended so far are not written to the file.
                        if (string.IsNullOrWhiteSpace(attributeValue))
                        {
                            throw new Exception("Value cannot be empty.");
                        }

                        // This gives the created element the same attribute that the XPath
                        // predicate asks for, so the lookup that follows finds it.
                        node.Add(new XAttribute(attribute.Name, attributeValue));
                    }
                }

                parentElement.Add(node);
            }

            // Saving after cycling through all nodes
            xelem.Save(item.FilePath);
        }

        /// <summary>
        /// E.g. "A//B" becomes "/A/B/", "/" stays "/", and a blank string gives null.
        /// </summary>
        private static string ValidatePath(string validatedDescribedPath)
        {
            if (string.IsNullOrWhiteSpace(validatedDescribedPath))
            {
                return null;
            }

            if (validatedDescribedPath.Length == 1 && string.Compare(validatedDescribedPath, "/") == 0)
            {
                return validatedDescribedPath;
            }

            // Runs of two or more slashes collapse into one before the leading and trailing
            // slashes are added.
            validatedDescribedPath = Regex.Replace(validatedDescribedPath, @"\/{2,}", "/");

            if (!validatedDescribedPath.StartsWith("/"))
            {
                validatedDescribedPath = "/" + validatedDescribedPath;
            }

            if (!validatedDescribedPath.EndsWith("/"))
            {
                validatedDescribedPath = validatedDescribedPath + "/";
            }

            return validatedDescribedPath;
        }

        private static T GenericParse<T>(string newValue)
        {
            return Parse<T>(newValue);
        }
        //<summary>
        //Parse a string into the specified type.
        //</summary>
        //<param name="value">The value to parse.</param> 
        private static T Parse<T>(string value)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter == null)
            {
                throw new Exception($"Could not get a valid converter for data type: {typeof(T)}");
            }

            try
            {
                // A null converted value is treated as a failure and goes through the catch below,
                // like any converter exception.
                var convertedValue = (T)converter.ConvertFromString(value);
                if (convertedValue == null)
                {
                    throw new Exception($"Could not convert read value with data type: {typeof(T)}");
                }

                return convertedValue;
            }
            catch (Exception)
            {
                // For bool, text the converter rejects is read as an integer, so "0" gives false
                // and "1" or "-5" give true; text that is not a number rethrows from the inner
                // Parse<int>.
                if (typeof(T) == typeof(bool))
                {
                    var parsedInt = Parse<int>(value);
                    return (T)(object)(parsedInt != 0);
                }

                throw;
            }
        }

    }
}
