// Stand-in for the Unity engine's navigation (UnityEngine.AI): the NavMesh is the walkable floor
// areas that the scene registers in place of baked data; paths are straight lines between points on
// it, and an agent walks straight toward its destination.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus { PathComplete, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        const float OnMesh = 0.5f;

        /// <summary>Walkable areas: boxes whose top face is walked on.</summary>
        internal static readonly List<(Vector3 center, Vector3 size)> areas = new List<(Vector3, Vector3)>();

        /// <summary>The nearest walkable point within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var area in areas)
            {
                Vector3 p = Clamp(area, sourcePosition);
                float d = Vector3.Distance(p, sourcePosition);
                if (d < best)
                {
                    best = d;
                    hit.position = p;
                }
            }
            return best <= maxDistance;
        }

        /// <summary>The point of the area's top face nearest to the position.</summary>
        internal static Vector3 Clamp((Vector3 center, Vector3 size) area, Vector3 position)
        {
            Vector3 half = area.size * 0.5f;
            return new Vector3(Mathf.Clamp(position.x, area.center.x - half.x, area.center.x + half.x), area.center.y + half.y,
                Mathf.Clamp(position.z, area.center.z - half.z, area.center.z + half.z));
        }

        /// <summary>Whether the position lies on the area; areas are not joined, so an agent stays on its own.</summary>
        internal static bool On((Vector3 center, Vector3 size) area, Vector3 position) =>
            Vector3.Distance(Clamp(area, position), position) <= OnMesh;

        /// <summary>A complete straight path when both ends lie on the mesh, else false.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            bool complete = SamplePosition(sourcePosition, out _, OnMesh, areaMask) && SamplePosition(targetPosition, out _, OnMesh, areaMask);
            path.status = complete ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            path.corners = complete ? new[] { sourcePosition, targetPosition } : new Vector3[0];
            return complete;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        public bool isStopped;
        [System.NonSerialized] Vector3 destination, moved;
        [System.NonSerialized] bool path;

        public bool hasPath => path;
        public bool pathPending => false;
        public float remainingDistance => path ? Vector3.Distance(transform.position, destination) : 0f;
        public Vector3 velocity => moved;

        /// <summary>Heads for the nearest point to the target on the area it stands on (else on any area).</summary>
        public bool SetDestination(Vector3 target)
        {
            foreach (var area in NavMesh.areas)
                if (NavMesh.On(area, transform.position))
                    return Head(NavMesh.Clamp(area, target));
            return NavMesh.SamplePosition(target, out NavMeshHit hit, float.MaxValue, NavMesh.AllAreas) && Head(hit.position);
        }

        bool Head(Vector3 point)
        {
            destination = point;
            path = true;
            return true;
        }

        public void ResetPath() => path = false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            path = false;
            return true;
        }

        /// <summary>Walks straight toward the destination at speed, facing the way it goes; the path ends on arrival.</summary>
        internal void Step(float dt)
        {
            moved = Vector3.zero;
            if (!path || isStopped) return;
            Vector3 to = destination - transform.position;
            float distance = to.magnitude;
            if (distance > stoppingDistance)
            {
                float step = Mathf.Min(speed * dt, distance - stoppingDistance);
                Vector3 dir = to / distance;
                transform.position += dir * step;
                moved = dir * (step / dt);
                var flat = new Vector3(dir.x, 0f, dir.z);
                if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
                distance -= step;
            }
            if (distance <= stoppingDistance + 1e-4f) path = false;
        }
    }
}
