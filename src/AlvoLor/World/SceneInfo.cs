using UnityEngine;

namespace AlvoLor.World
{
    /// <summary>
    /// A level's scene file name, its display name and preview image.
    /// </summary>
    public class SceneInfo : ScriptableObject
    {
        public string FileName;
        public string DisplayName;
        public Sprite Image;
    }
}
