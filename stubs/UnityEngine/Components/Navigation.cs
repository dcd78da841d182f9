// Stand-in for Unity navigation (NavMesh, NavMeshObstacle, NavMeshPath, NavMeshHit): no baked mesh here, so all
// ground counts as walkable: a sample lands where it was asked and a path goes straight from start to end.
using UnityEngine;

namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        Vector3 m_Position;
        bool m_Hit;
        internal NavMeshHit(Vector3 position) { m_Position = position; m_Hit = true; }

        public Vector3 position => m_Position;
        public bool hit => m_Hit;
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition);
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        // Unity's built-in areas.
        public static int GetAreaFromName(string areaName) =>
            areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1;
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        [SerializeField] bool m_Carving;
        public bool carving { get => m_Carving; set => m_Carving = value; }
    }
}
