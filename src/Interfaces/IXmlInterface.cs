using GALMEZA.Settings.Models;
using System.Collections.Generic;

namespace GALMEZA.Settings.Interfaces
{
    /// <summary>
    /// Interface base of <see cref="IXmlItem{T}"/>
    /// </summary>
    public interface IXmlItemBase
    {
        /// <summary>
        /// Persists the item's value to its file.
        /// </summary>
        void WriteFile();
        /// <summary>
        /// Returns whether the value could be loaded from the file.
        /// </summary>
        bool ReadFromFile();

    }

    /// <summary>
    /// Interface that represents a setting item with the value of type T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IXmlItem<T> : IXmlItemBase
    {
        /// <summary>
        /// True if the file or node should be created if it doesn't exists. False if not.
        /// </summary>
        public bool CreateOnError { get; set; }

        /// <summary>
        /// Path to the file
        /// </summary>
        public string FilePath { get; }
        /// <summary>
        /// List of attribtutes required to identify the node holding the value
        /// </summary>
        public List<AttributeItem> Attributes { get; set; }
        /// <summary>
        /// Settings value
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// XPath-Path to command holding the value
        /// </summary>
        public string NodePath { get; set; }

        /// <summary>
        /// Checks if the value node exists and if its value can be read
        /// </summary>
        /// <returns>True if node exists and can be read. False if not</returns>
        public bool NodeExistsAndContainsValidValue();
    }
}
