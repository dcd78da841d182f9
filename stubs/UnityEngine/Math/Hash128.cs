// Stand-in for the Unity engine: Hash128 (a 128-bit value identifying an asset bundle version).
using System;

namespace UnityEngine
{
    public struct Hash128
    {
        uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        // Not used by the game directly; the AssetBundleManifest stand-in builds hashes with them.
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3; }

        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").PadRight(32, '0');
            uint Part(int i) => Convert.ToUInt32(s.Substring(i * 8, 8), 16);
            return new Hash128(Part(0), Part(1), Part(2), Part(3));
        }

        public static bool operator ==(Hash128 a, Hash128 b) => a.m_u32_0 == b.m_u32_0 && a.m_u32_1 == b.m_u32_1 && a.m_u32_2 == b.m_u32_2 && a.m_u32_3 == b.m_u32_3;
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
        public override bool Equals(object obj) => obj is Hash128 h && this == h;
        public override int GetHashCode() => HashCode.Combine(m_u32_0, m_u32_1, m_u32_2, m_u32_3);
        public override string ToString() => $"{m_u32_0:x8}{m_u32_1:x8}{m_u32_2:x8}{m_u32_3:x8}";
    }
}
