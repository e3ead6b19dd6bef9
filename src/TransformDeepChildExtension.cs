/*
 * Finds a descendant by name: direct children first, then each child's subtree in order, depth
 * first; returns null when none matches.
 */
using UnityEngine;


public static class TransformDeepChildExtension
{
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        var result = aParent.Find(aName);
        if (result != null)
            return result;
        foreach (Transform child in aParent)
        {
            result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }
}
