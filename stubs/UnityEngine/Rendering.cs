// Stand-in for the Unity engine (UnityEngine): Camera, LineRenderer and ParticleSystem keep values; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Camera, LineRenderer and ParticleSystem only hold settable values and compute results from
    /// them.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled live camera tagged MainCamera, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                var all = EngineHost.objects.Where(g => !g.destroyed && g.activeInHierarchy)
                    .SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
                // Falls back to the first enabled camera when none is tagged MainCamera, where
                // Unity gives null.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float h = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var t = transform;
            return t.position + t.forward * p.z + t.right * ((p.x - 0.5f) * 2f * h * aspect) + t.up * ((p.y - 0.5f) * 2f * h);
        }
    }

    public class Renderer : Component
    {
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public int positionCount { get { return points.Length; } set { System.Array.Resize(ref points, value); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
    }

    public sealed class ParticleSystem : Component
    {
        float startedAt;
        bool playing;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; }

        /// <summary>Playing while looping, or until its duration has passed.</summary>
        public bool isPlaying { get { return playing && (loop || Time.time - startedAt < duration); } }
        public void Play(bool withChildren = true) { Each(withChildren, p => { p.playing = true; p.startedAt = Time.time; }); }
        public void Stop(bool withChildren = true) { Each(withChildren, p => p.playing = false); }

        void Each(bool withChildren, System.Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
    }
}
