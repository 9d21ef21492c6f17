

namespace GALMEZA.Settings.Models;

/// <summary>
/// An item model designated to store an XmlAttribute and the Node that is holds it.
/// </summary>
public class AttributeItem
{
	public Node SelectedNode { get; set; }
	public string Name { get; set; }
	public object Value { get; set; }

	/// <summary>
	/// A null name becomes empty and a null node becomes Node.DefaultNode; Value may stay null.
	/// </summary>
	public AttributeItem(Node selectedNode, string name, object value)
	{
		Value = value;
		Name = name ?? string.Empty;
		SelectedNode = selectedNode ?? Node.DefaultNode;
	}
}
