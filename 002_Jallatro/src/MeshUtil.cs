/*
 * Mesh builders. CreateHorizontalPlane makes a flat plane in the XZ plane, centred on the origin,
 * sizeX by sizeZ, facing up, split into (subdivisions + 1) quads along each side, its UVs spanning 0..1.
 */
using UnityEngine;

public static class MeshUtil
{
	public static Mesh CreateHorizontalPlane(int subdivisions, float sizeX, float sizeZ)
	{
		int quads = Mathf.Max(subdivisions, 0) + 1;
		int side = quads + 1;
		Vector3[] vertices = new Vector3[side * side];
		Vector2[] uvs = new Vector2[side * side];
		int[] triangles = new int[quads * quads * 6];

		for (int z = 0; z < side; z++)
		{
			for (int x = 0; x < side; x++)
			{
				float u = (float)x / quads;
				float v = (float)z / quads;
				vertices[z * side + x] = new Vector3((u - 0.5f) * sizeX, 0f, (v - 0.5f) * sizeZ);
				uvs[z * side + x] = new Vector2(u, v);
			}
		}

		int t = 0;
		for (int z = 0; z < quads; z++)
		{
			for (int x = 0; x < quads; x++)
			{
				int i = z * side + x;
				triangles[t++] = i;
				triangles[t++] = i + side;
				triangles[t++] = i + 1;
				triangles[t++] = i + 1;
				triangles[t++] = i + side;
				triangles[t++] = i + side + 1;
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}
}
