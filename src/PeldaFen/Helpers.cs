/*
 * Static helpers shared across the project: existence checks for files and directories that write
 * a Unity error naming the missing path, string-joining extensions over any sequence, an inverted
 * filter for UniRx observables, and a recursive search of a transform hierarchy by name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PeldaFen
{
    public static class Helpers
    {
        /// <summary>
        /// Returns true silently when the file exists; otherwise returns false and logs the path
        /// unless logError is false.
        /// </summary>
        public static Boolean FileExists(String path, Boolean logError = true)
        {
            if (File.Exists(path))
                return true;

            if (logError) Debug.LogError("File doesn't exist!\n" + path);
            return false;
        }
        public static Boolean DirectoryExists(String path, Boolean logError = true)
        {
            if (Directory.Exists(path))
                return true;

            if (logError) Debug.LogError("Path doesn't exist!\n" + path);
            return false;
        }

        public static String JoinToString<T>(this IEnumerable<T> items)
        {
            // Concatenates with no separator, so an empty sequence yields "" and { 1, 2 } yields
            // "12".
            return items.Aggregate("", (text, item) => text + item.ToString());
        }

        public static String JoinToString<T>(this IEnumerable<T> items, char separator)
        {
            return items.JoinToString(separator.ToString());
        }

        public static String JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            // Each item is converted with ToString before joining, so { 1, 2 } with ", " yields
            // "1, 2".
            return string.Join(separator, items.Select(item => item.ToString()).ToArray());
        }

        public static UniRx.IObservable<T> WhereNot<T>(this UniRx.IObservable<T> source, Func<T, Boolean> predicate)
        {
            return source.Where(item => !predicate(item));
        }

        /// <summary>
        /// Depth-first search that checks the parent itself first, then walks children in index
        /// order, exploring each child's whole subtree before its next sibling; returns the first
        /// match or null.
        /// </summary>
        public static Transform FindChildByName(Transform parent, string name)
        {
            if (parent.name == name) return parent;
            for (var index = 0; index < parent.childCount; index++)
            {
                var child = parent.GetChild(index);
                if (child.name == name) return child;
                var found = FindChildByName(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
