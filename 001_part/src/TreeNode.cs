/*
 * A generic tree node holds a value, a connection kind and a child list that starts empty.
 * AddChild appends without checking for duplicates.
 */
using System.Collections.Generic;

public class TreeNode<T>
{

    public T Value { get; set; }
    public List<TreeNode<T>> Children { get; set; }

    public ConnectionType connection { get; set; }

    public enum ConnectionType
    {
        Upgrade,
        Shop,
        Cards,
        Trinket
    }

    public TreeNode(T value)
    {
        Value = value;
        Children = new List<TreeNode<T>>();
    }

    public void AddChild(TreeNode<T> child)
    {
        Children.Add(child);
    }

}
