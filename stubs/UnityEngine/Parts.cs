// Stand-in for the Unity engine's components without simulation (bodies, colliders, cameras,
// renderers, sound, navigation) and its attributes. Each keeps what it is given; navigation has no
// mesh, so a path is the straight line to its destination.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public enum RigidbodyInterpolation { None, Interpolate }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only these built-in names are known, so any other name gives −1, while Unity also finds
        /// layers named in the project's settings.
        /// </summary>
        public static int NameToLayer(string name) { return Array.IndexOf(names, name); }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class Collision
    {
        public GameObject gameObject { get; private set; }
        public Vector3 relativeVelocity { get; private set; }

        public Collision(GameObject gameObject, Vector3 relativeVelocity)
        {
            this.gameObject = gameObject;
            this.relativeVelocity = relativeVelocity;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth;
        public Vector3[] positions = new Vector3[0];

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// This only logs the clip's name and plays no sound, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { Debug.Log("AudioSource.PlayOneShot: " + clip.name); }
    }

    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        /// <summary>With no mesh, every point is on it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool autoRepath = true;
        public bool updatePosition = true;
        public bool isStopped;
        public Vector3 destination;

        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public Vector3 steeringTarget { get { return destination; } }

        /// <summary>The straight path: the agent's position, then the target.</summary>
        public bool CalculatePath(Vector3 target, NavMeshPath path)
        {
            path.corners = new Vector3[] { transform.position, target };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            // Only the destination is stored and nothing moves the transform, whereas an enabled
            // Unity agent with updatePosition set steers its transform along the path each frame.
            destination = target;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }

        public void Stop() { isStopped = true; }

        public void Resume() { isStopped = false; }
    }
}

namespace UnityEngine.UI
{
    // Named only by a `using` line in the scripts; a namespace needs a type to be seen.
    public static class Namespace { }
}

namespace EasyRoads3Dv3
{
    // The road-building package, named only by a `using` line in the scripts.
    public static class Namespace { }
}
