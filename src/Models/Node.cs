/*
 * Names a path element and can give its depth, counted from 1. The constructor throws on a null,
 * empty or whitespace name, and DefaultNode carries level -1.
 */
using System;

namespace GALMEZA.Settings.Models
{
    public class Node
    {
        public static readonly Node DefaultNode = new Node("Default", level: -1);
        public int? Level { get; set; }
        public string Name { get; set; }

        public Node(string name, int? level = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new Exception("Name of a node cannot be null.");
            }

            Name = name;
            Level = level;
        }
    }
}
