using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One mesh of flat cloud pieces above the chunks, laid out by noise over an area as wide as the
/// game's world and drawn with the cloud material.
/// </summary>
public class Clouds
{
	static Mesh mesh;

	public static void BuildCloudFaces()
	{
		int pieceSize = 8;
		float y = Chunk.chunkHeight + 16;
		int width = World.normalChunksX * Chunk.chunkWidth;
		int length = World.normalChunksZ * Chunk.chunkWidth;

		List<Vector3> verts = new List<Vector3>();
		List<int> trigs = new List<int>();
		List<Vector2> uv = new List<Vector2>();
		List<Color32> colors = new List<Color32>();

		for (int x = 0; x < width; x += pieceSize)
		{
			for (int z = 0; z < length; z += pieceSize)
			{
				// Low-frequency noise, so the pieces join into clouds with gaps between them.
				if (Mathf.PerlinNoise(x * 0.02f, z * 0.02f) < 0.55f)
				{
					continue;
				}

				int i = verts.Count;
				verts.Add(new Vector3(x, y, z));
				verts.Add(new Vector3(x + pieceSize, y, z));
				verts.Add(new Vector3(x, y, z + pieceSize));
				verts.Add(new Vector3(x + pieceSize, y, z + pieceSize));

				// The texture is stretched over the whole area.
				uv.Add(new Vector2(x / (float)width, z / (float)length));
				uv.Add(new Vector2((x + pieceSize) / (float)width, z / (float)length));
				uv.Add(new Vector2(x / (float)width, (z + pieceSize) / (float)length));
				uv.Add(new Vector2((x + pieceSize) / (float)width, (z + pieceSize) / (float)length));

				for (int j = 0; j < 4; j++)
				{
					colors.Add(Color.white);
				}

				// Facing up, then the same quad wound the other way facing down.
				trigs.AddRange(new int[] { i, i + 2, i + 1, i + 1, i + 2, i + 3 });
				trigs.AddRange(new int[] { i, i + 1, i + 2, i + 1, i + 3, i + 2 });
			}
		}

		mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		mesh.triangles = trigs.ToArray();
		mesh.uv = uv.ToArray();
		mesh.colors32 = colors.ToArray();
	}

	public static void Draw()
	{
		Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
	}
}
