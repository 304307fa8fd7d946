using UnityEngine;

/// <summary>
/// Component and transform helpers, in the global namespace so every script sees them.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// Returns the component of type T on the same GameObject, adding one if there is none.
    /// </summary>
    public static T TryAddComponent<T>(this Component component) where T : Component
    {
        var existing = component.GetComponent<T>();
        return existing != null ? existing : component.gameObject.AddComponent<T>();
    }

    public static void DestroyChildren(this Transform transform)
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
            Object.Destroy(transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Makes the rect fill its parent: anchors 0..1 and zero offsets.
    /// </summary>
    public static void FullStretch(this RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }
}
