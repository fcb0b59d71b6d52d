// Stand-in for the Unity engine: colliders, raycasts, overlap boxes, meshes and cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        /// <summary>
        /// The stub always returns the collider's own transform, while Unity returns the transform
        /// of the attached Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray, out _, maxDistance, layerMask);
        }

        /// <summary>
        /// The nearest enabled box collider of an active scene object in the mask. A collider the
        /// ray starts inside, or only grazes, is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            // Only BoxCollider components are tested, so this stub never hits mesh or other
            // colliders, while Unity casts against every collider type.
            foreach (var box in Colliders(layerMask))
            {
                Bounds bounds = box.bounds;
                if (Intersect(ray, bounds.min, bounds.max, out float distance, out Vector3 normal) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = box, distance = distance, point = ray.GetPoint(distance), normal = normal };
                }
            }
            return found;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            // The rotated box is widened to its axis-aligned bounds and then compared with each
            // collider's bounds, so a rotated box can report colliders that Unity's exact oriented
            // test would miss.
            var box = WorldBox(center, halfExtents * 2f, orientation, v => v);
            return Colliders(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                return b.min.x < box.max.x && b.max.x > box.min.x && b.min.y < box.max.y && b.max.y > box.min.y && b.min.z < box.max.z && b.max.z > box.min.z;
            }).ToArray<Collider>();
        }

        private static IEnumerable<BoxCollider> Colliders(int layerMask)
        {
            return Engine.objects
                .Where(go => go.inScene && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.components.OfType<BoxCollider>())
                .Where(c => c.enabled && !c.destroyed)
                .ToList();
        }

        internal static Bounds WorldBox(Vector3 center, Vector3 size, Quaternion rotation, Func<Vector3, Vector3> toWorld)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 world = toWorld(center + rotation * Vector3.Scale(corner, size));
                min = Vector3.Min(min, world);
                max = Vector3.Max(max, world);
            }
            return new Bounds((min + max) / 2f, max - min);
        }

        private static bool Intersect(Ray ray, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            double enter = double.NegativeInfinity, exit = double.PositiveInfinity;
            distance = 0;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                double o = ray.origin[axis], d = ray.direction[axis], lo = min[axis], hi = max[axis];
                if (Math.Abs(d) < 1e-9)
                {
                    if (!(lo < o && o < hi))
                    {
                        return false;
                    }
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                double near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    normal = Vector3.zero;
                    normal[axis] = d > 0 ? -1 : 1;
                }
                exit = Math.Min(exit, far);
            }
            if (enter < 0 || enter >= exit)
            {
                return false;
            }
            distance = (float)enter;
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The stub gives a zero-size box at the transform's position, while Unity gives the bounds
        /// of the collider's actual shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// The world-space box around the collider, from its center, size and the transform.
        /// </summary>
        public override Bounds bounds => Physics.WorldBox(center, size, Quaternion.identity, transform.TransformPoint);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The stub returns the shared mesh itself, while Unity's mesh getter makes and assigns a
        /// per-object copy on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => m_Mesh = value; }

        /// <summary>
        /// Casts the ray against this collider's triangles alone, both faces.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Mesh mesh = sharedMesh;
            if (!enabled || mesh == null)
            {
                return false;
            }
            bool found = false;
            for (int i = 0; i + 2 < mesh.triangles.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(mesh.vertices[mesh.triangles[i]]);
                Vector3 b = transform.TransformPoint(mesh.vertices[mesh.triangles[i + 1]]);
                Vector3 c = transform.TransformPoint(mesh.vertices[mesh.triangles[i + 2]]);
                if (Triangle(ray, a, b, c, out float t) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = this, distance = t, point = ray.GetPoint(t), normal = Vector3.Cross(b - a, c - a).normalized };
                }
            }
            return found;
        }

        private static bool Triangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-9f)
            {
                return false;
            }
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) / det;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) / det;
            t = Vector3.Dot(e2, q) / det;
            // Front and back faces both count here, while Unity's mesh raycasts skip back faces
            // unless queriesHitBackfaces is set.
            return u >= 0 && v >= 0 && u + v <= 1 && t >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public DepthTextureMode depthTextureMode { get; set; } = DepthTextureMode.None;

        /// <summary>
        /// The first enabled camera tagged "MainCamera" on an active scene object.
        /// </summary>
        public static Camera main => Engine.objects
            .Where(go => go.inScene && go.activeInHierarchy && go.tag == "MainCamera")
            .Select(go => go.GetComponent<Camera>())
            .FirstOrDefault(c => c != null && c.enabled);

        /// <summary>
        /// A perspective ray from the camera through a screen point, from the vertical field of
        /// view and the screen's aspect.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            double tan = Math.Tan(fieldOfView * Math.PI / 360.0);
            double aspect = (double)Screen.width / Screen.height;
            var local = new Vector3((float)((pos.x / Screen.width * 2.0 - 1.0) * tan * aspect), (float)((pos.y / Screen.height * 2.0 - 1.0) * tan), 1f);
            // The ray starts at the camera's position and spans the full screen, while Unity
            // starts it on the near clip plane and uses the camera's pixel rect.
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            double tan = Math.Tan(fieldOfView * Math.PI / 360.0);
            double aspect = (double)Screen.width / Screen.height;
            return new Vector3((float)((local.x / local.z / (tan * aspect) + 1.0) / 2.0 * Screen.width), (float)((local.y / local.z / tan + 1.0) / 2.0 * Screen.height), local.z);
        }
    }
}
