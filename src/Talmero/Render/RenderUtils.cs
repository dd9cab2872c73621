/*
 * Resolves slash-separated node paths against a set of root nodes or a start node, and enumerates
 * subtrees. Path lookup splits the path into names with ParseFullPath, finds the first segment
 * among the given nodes, then descends one child level per remaining segment with GetNode; each
 * step takes the first non-disposed node with that name. TraverseNode yields subtrees
 * children-first, ending with the node itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Talmero.Render;

public enum NodeNotification : int
{
    None,

    Add,

    Replace,

    Remove,
}

public static class RenderUtils
{
    public const string Delimiter = "/";

    internal static RenderObject FindNode(IEnumerable<RenderObject> nodes, string nodePath)
    {
        // Parse the full path
        string[] nodePathArray = ParseFullPath(nodePath);
        return FindNode(nodes, nodePathArray);
    }

    /// <summary>
    /// Follows only the first non-disposed node named like the first segment; if the rest of the
    /// path exists only under a later node of the same name, the result is null. Example: A/B/C
    /// finds A here, then B and C below it.
    /// </summary>
    internal static RenderObject FindNode(IEnumerable<RenderObject> nodes, string[] pathArray)
    {
        RenderObject found = null;

        foreach (var node in nodes)
        {
            if (node.Disposed)
                continue;

            if (node.Name == pathArray[0])
            {
                found = node;
                break;
            }
        }

        // If current path was not found, return null
        if (found == null)
        {
            return null;
        }

        // If pathArray contained only the found node, return it.
        if (pathArray.Length == 1)
        {
            return found;
        }

        // Otherwise, get the remainder of the path and recursively call this function
        return FindNode(found, pathArray[1..]);
    }

    internal static RenderObject FindNode(RenderObject startNode, string[] relativePath)
    {
        // A null or disposed start gives null, and an empty path returns the start node itself.
        if (startNode == null || startNode.Disposed)
            return null;

        RenderObject currentNode = startNode;

        // Navigate through the relative path
        for (int i = 0; i < relativePath.Length; i++)
        {
            RenderObject childNode = GetNode(currentNode.EnumerateChildren(), relativePath[i]);
            if (childNode == null)
            {
                return null; // Path not found
            }
            currentNode = childNode;
        }

        return currentNode;
    }

    internal static RenderObject GetNode(IEnumerable<RenderObject> nodes, string name)
    {
        foreach (RenderObject node in nodes)
        {
            if (node.Disposed)
                continue;

            if (node.Name == name)
            {
                return node;
            }
        }

        return null;
    }

    internal static RenderObject FindNode(RenderObject startNode, string relativePath)
    {
        if (startNode == null) return null;
        // Parse the full path
        string[] nodePathArray = ParseFullPath(relativePath);
        return FindNode(startNode, nodePathArray);
    }

    /// <summary>
    /// Empty segments are dropped, so /A//B/ yields [A, B], and a path made only of delimiters
    /// throws like an empty one.
    /// </summary>
    internal static string[] ParseFullPath(string nodePath, string delimiter = "/")
    {
        if (string.IsNullOrEmpty(nodePath))
        {
            throw new ArgumentException("Full path cannot be null or empty.", nameof(nodePath));
        }

        // Split path by delimiters and remove empty entries
        string[] parts = nodePath.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
        if (parts == null || parts.Length == 0)
        {
            throw new ArgumentException("Full path cannot be null or empty.", "parts");
        }

        return parts;
    }

    /// <summary>
    /// Visits each given node's subtree in the order of nodeIter, passing includeSelf through to
    /// each top node.
    /// </summary>
    public static IEnumerable<RenderObject> TraverseNode(IEnumerable<RenderObject> nodeIter, bool includeSelf = true)
    {
        foreach (var node in nodeIter)
        {
            foreach(var childNode in TraverseNode(node, includeSelf))
            {
                if (childNode.Disposed)
                    continue;
                yield return childNode;
            }
        }
    }

    /// <summary>
    /// Yields in post-order, with every child's subtree before the node. Nested calls use the
    /// default includeSelf, so the flag affects only this top node; a disposed node is skipped, but
    /// its children are still visited.
    /// </summary>
    public static IEnumerable<RenderObject> TraverseNode(RenderObject node, bool includeSelf = true)
    {
        foreach (var child in node.EnumerateChildren())
        {
            foreach(var childNode in TraverseNode(child))
            {
                yield return childNode;
            }
        }

        if (includeSelf && !node.Disposed)
            yield return node;
    }
}
