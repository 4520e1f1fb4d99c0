// Stand-in for the engine's API: box colliders, ray casts and layers (no real engine here).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public abstract Bounds bounds { get; }
        internal abstract bool Intersect(Ray ray, out float distance);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The world box: centre and three axes scaled by half the size (rotation and scale of the transform included).
        private void WorldBox(out Vector3 c, out Vector3[] axes)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            c = t.TransformPoint(center);
            axes = new[]
            {
                t.rotation * Vector3.right * Mathf.Abs(size.x * s.x * 0.5f),
                t.rotation * Vector3.up * Mathf.Abs(size.y * s.y * 0.5f),
                t.rotation * Vector3.forward * Mathf.Abs(size.z * s.z * 0.5f),
            };
        }

        public override Bounds bounds
        {
            get
            {
                WorldBox(out Vector3 c, out Vector3[] a);
                var ext = new Vector3(
                    Mathf.Abs(a[0].x) + Mathf.Abs(a[1].x) + Mathf.Abs(a[2].x),
                    Mathf.Abs(a[0].y) + Mathf.Abs(a[1].y) + Mathf.Abs(a[2].y),
                    Mathf.Abs(a[0].z) + Mathf.Abs(a[1].z) + Mathf.Abs(a[2].z));
                return new Bounds(c, ext * 2f);
            }
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            WorldBox(out Vector3 c, out Vector3[] a);
            Vector3 d = c - ray.origin;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            foreach (Vector3 axis in a)
            {
                float half = axis.magnitude;
                if (half < 1e-6f)
                    return false;
                Vector3 n = axis / half;
                float e = Vector3.Dot(n, d), f = Vector3.Dot(n, ray.direction);
                if (Mathf.Abs(f) < 1e-9f)
                {
                    if (Mathf.Abs(e) > half)
                        return false;
                    continue;
                }

                float t1 = (e + half) / f, t2 = (e - half) / f;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }

            // A ray starting inside a collider does not hit it.
            if (tMin < 0f)
                return false;
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            // Only BoxCollider instances are tested, so no other collider kind can be hit here,
            // unlike Unity.
            foreach (BoxCollider col in Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
            {
                if (!col.enabled || !col.gameObject.activeInHierarchy || (layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                if (!col.Intersect(ray, out float t) || t > maxDistance || (found && t >= hitInfo.distance))
                    continue;
                found = true;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = col };
            }

            return found;
        }
    }

    public struct LayerMask
    {
        internal static readonly string[] Names = new string[32];
        private int _mask;

        static LayerMask() => ResetNames();

        public int value { get => _mask; set => _mask = value; }
        public static implicit operator int(LayerMask m) => m._mask;
        public static implicit operator LayerMask(int v) => new LayerMask { _mask = v };

        public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : System.Array.IndexOf(Names, name);

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                    mask |= 1 << layer;
            }

            return mask;
        }

        internal static void ResetNames()
        {
            System.Array.Clear(Names, 0, Names.Length);
            // Only layers 0 and 5 get names, so NameToLayer gives -1 for other layers Unity names
            // by default, such as Water (4) and Ignore Raycast (2).
            Names[0] = "Default";
            Names[5] = "UI";
        }
    }
}
