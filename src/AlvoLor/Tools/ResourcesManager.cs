/*
 * Thin static wrappers that hand a path to Unity's Resources loader and return its result
 * unchanged.
 */
using UnityEngine;

namespace AlvoLor.Tools
{
    /// <summary>
    /// Loads assets from the Resources folders.
    /// </summary>
    public static class ResourcesManager
    {
        public static T Load<T>(string path) where T : Object
        {
            // Unity returns null when no asset of type T exists at the path.
            return Resources.Load<T>(path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Resources.LoadAll<T>(path);
        }
    }
}
