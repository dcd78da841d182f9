// Stand-in for the Unity engine: LayerMask (a bit mask of layers) with a fixed layer-name table, the project's
// layers as the game's Layers.cs numbers them (no tag manager asset here).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly Dictionary<int, string> s_names = new Dictionary<int, string>
        {
            { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
            { 8, "Ground" }, { 16, "Heroes" }, { 17, "Guardians" }, { 18, "Structures" }, { 19, "Billboard" },
            { 20, "Environment" }, { 22, "Weapons" }, { 25, "Units" }, { 26, "IgnoreProjectile" },
            { 27, "Projectile" }, { 31, "IgnoreUnits" },
        };

        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => s_names.TryGetValue(layer, out string name) ? name : "";

        public static int NameToLayer(string layerName)
        {
            foreach (var kv in s_names) if (kv.Value == layerName) return kv.Key;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
