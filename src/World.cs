using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The world: a grid of chunks addressed in world block coordinates, the entities in it, and the
/// chunks in view around the local player.
/// </summary>
public static class World
{

	////////////////////////////////////////

	public static Chunk[,] chunks;

	/// <summary>
	/// The game's world is 16x16 chunks, 256 blocks a side.
	/// </summary>
	public readonly static int normalChunksX = 16;
	public readonly static int normalChunksZ = 16;

	public static List<Entity> entities = new List<Entity>();

	/// <summary>
	/// How many chunks the view reaches from the player's chunk on each side.
	/// </summary>
	private readonly static int viewDistance = 4;

	////////////////////////////////////////
	// Getters and Setters

	/// <summary>
	/// Null outside the array, so edge chunks see missing neighbours.
	/// </summary>
	public static Chunk GetChunkAtChunky(int chunkX, int chunkZ)
	{
		if (chunkX < 0 || chunkZ < 0 || chunkX >= chunks.GetLength(0) || chunkZ >= chunks.GetLength(1))
		{
			return null;
		}

		return chunks[chunkX, chunkZ];
	}

	/// <summary>
	/// The chunk holding that block, or null outside the world.
	/// </summary>
	private static Chunk GetChunkAt(int x, int y, int z)
	{
		if (x < 0 || z < 0 || y < 0 || y >= Chunk.chunkHeight)
		{
			return null;
		}

		return GetChunkAtChunky(x / Chunk.chunkWidth, z / Chunk.chunkWidth);
	}

	public static Block GetBlock(int x, int y, int z)
	{
		Chunk chunk = GetChunkAt(x, y, z);

		if (chunk == null)
		{
			return Block.NULLBLOCK;
		}

		return chunk.GetBlock(x - chunk.worldX, y, z - chunk.worldZ);
	}

	public static Block GetBlock(Vector3 pos)
	{
		return GetBlock((int)pos.x, (int)pos.y, (int)pos.z);
	}

	/// <summary>
	/// Whether the block darkens the corners next to it.
	/// </summary>
	public static bool AO(int x, int y, int z)
	{
		return GetBlock(x, y, z).opaque;
	}

	/// <summary>
	/// A rendered chunk gets its faces rebuilt, and so does a rendered neighbour when the block
	/// lies on their shared border; the meshes are combined later by CombineUncombinedChunks.
	/// </summary>
	public static void SetBlock(int x, int y, int z, Block block)
	{
		Chunk chunk = GetChunkAt(x, y, z);

		if (chunk == null)
		{
			return;
		}

		int localX = x - chunk.worldX;
		int localZ = z - chunk.worldZ;

		chunk.blocks[localX, y, localZ] = block.id;
		chunk.OnSetBlockNewHeight(localX, (byte)y, localZ);

		RebuildFaces(chunk);

		if (localX == 0)
		{
			RebuildFaces(GetChunkAtChunky(chunk.chunkX - 1, chunk.chunkZ));
		}
		if (localX == Chunk.chunkWidth - 1)
		{
			RebuildFaces(GetChunkAtChunky(chunk.chunkX + 1, chunk.chunkZ));
		}
		if (localZ == 0)
		{
			RebuildFaces(GetChunkAtChunky(chunk.chunkX, chunk.chunkZ - 1));
		}
		if (localZ == Chunk.chunkWidth - 1)
		{
			RebuildFaces(GetChunkAtChunky(chunk.chunkX, chunk.chunkZ + 1));
		}
	}

	public static void SetBlock(Vector3 pos, Block block)
	{
		SetBlock((int)pos.x, (int)pos.y, (int)pos.z, block);
	}

	private static void RebuildFaces(Chunk chunk)
	{
		if (chunk != null && chunk.isRendered)
		{
			chunk.BuildFaces(false);
		}
	}

	public static int GetHighestBlock(int x, int z)
	{
		Chunk chunk = GetChunkAt(x, 0, z);

		if (chunk == null)
		{
			return 0;
		}

		return chunk.GetHighestBlock(x - chunk.worldX, z - chunk.worldZ);
	}

	////////////////////////////////////////
	// Generation

	/// <summary>
	/// Terrain for every chunk first, so that FinalGenerate finds all eight neighbours generated;
	/// the edge chunks, which lack some, get no trees or ores.
	/// </summary>
	public static void Generate()
	{
		for (int x = 0; x < chunks.GetLength(0); x++)
		{
			for (int z = 0; z < chunks.GetLength(1); z++)
			{
				chunks[x, z] = new Chunk(x, z);
				chunks[x, z].Generate(false);
			}
		}

		for (int x = 0; x < chunks.GetLength(0); x++)
		{
			for (int z = 0; z < chunks.GetLength(1); z++)
			{
				chunks[x, z].TryFinalGenerate();
			}
		}

		for (int x = 0; x < chunks.GetLength(0); x++)
		{
			for (int z = 0; z < chunks.GetLength(1); z++)
			{
				chunks[x, z].CalculateHeightMap();
			}
		}
	}

	/// <summary>
	/// A trunk of five logs with two wide layers of leaves around its top and two narrow ones over
	/// it.
	/// </summary>
	public static void PlaceTree(int x, int y, int z, Block log, Block leaves)
	{
		int height = 5;

		for (int i = 0; i < height; i++)
		{
			PlaceIfFree(x, y + i, z, log);
		}

		PlaceLeafLayer(x, y + height - 2, z, 2, leaves);
		PlaceLeafLayer(x, y + height - 1, z, 2, leaves);
		PlaceLeafLayer(x, y + height, z, 1, leaves);
		PlaceLeafLayer(x, y + height + 1, z, 1, leaves);
	}

	/// <summary>
	/// A trunk of six logs with layers of leaves that narrow upward to a single leaf over the top.
	/// </summary>
	public static void PlacePineTree(int x, int y, int z)
	{
		int height = 6;

		for (int i = 0; i < height; i++)
		{
			PlaceIfFree(x, y + i, z, Block.PINE_LOG);
		}

		// Radius 2, 2, 1, 1 and 0 from the third log up.
		for (int i = 2; i <= height; i++)
		{
			PlaceLeafLayer(x, y + i, z, (height + 1 - i) / 2, Block.PINE_LEAF);
		}
	}

	/// <summary>
	/// One to three cactus blocks.
	/// </summary>
	public static void PlaceCactus(int x, int y, int z)
	{
		int height = Random.Range(1, 4);

		for (int i = 0; i < height; i++)
		{
			PlaceIfFree(x, y + i, z, Block.CACTUS);
		}
	}

	/// <summary>
	/// A square of leaves around x, z; from radius 2 up the corners are left out.
	/// </summary>
	private static void PlaceLeafLayer(int x, int y, int z, int radius, Block leaves)
	{
		for (int ix = -radius; ix <= radius; ix++)
		{
			for (int iz = -radius; iz <= radius; iz++)
			{
				if (radius < 2 || ix * ix + iz * iz < 2 * radius * radius)
				{
					PlaceIfFree(x + ix, y, z + iz, leaves);
				}
			}
		}
	}

	/// <summary>
	/// Trees and cacti only replace air or a crushable block such as a flower, never ground or a
	/// log.
	/// </summary>
	private static void PlaceIfFree(int x, int y, int z, Block block)
	{
		if (GetBlock(x, y, z).crushable)
		{
			SetBlock(x, y, z, block);
		}
	}

	public static void PlaceOre(int x, int y, int z, Block ore)
	{
		if (GetBlock(x, y, z) == Block.STONE)
		{
			SetBlock(x, y, z, ore);
		}
	}

	////////////////////////////////////////
	// Breaking and placing

	/// <summary>
	/// [0] is the amount dropped. Blocks that can't float and are left with air under them, such
	/// as a flower on the broken block, go too and drop nothing.
	/// </summary>
	public static int[] BreakBlock(int x, int y, int z)
	{
		Block block = GetBlock(x, y, z);

		if (!block.breakable)
		{
			return new int[] { 0 };
		}

		SetBlock(x, y, z, Block.AIR);

		for (int iy = y + 1; !GetBlock(x, iy, z).canFloat; iy++)
		{
			SetBlock(x, iy, z, Block.AIR);
		}

		return new int[] { block.collectable ? 1 : 0 };
	}

	/// <summary>
	/// Places only inside the world over a placeCrushable block, and a block that can't float
	/// only on a solid one.
	/// </summary>
	public static bool PlaceBlock(int x, int y, int z, Block block)
	{
		if (GetChunkAt(x, y, z) == null || !GetBlock(x, y, z).placeCrushable)
		{
			return false;
		}

		if (!block.canFloat && !GetBlock(x, y - 1, z).solid)
		{
			return false;
		}

		SetBlock(x, y, z, block);

		return true;
	}

	////////////////////////////////////////
	// The view around the local player

	public static int GetViewXMin()
	{
		return Mathf.Clamp(GetPlayerChunk(Player.local.pos.x) - viewDistance, 0, chunks.GetLength(0) - 1);
	}

	public static int GetViewXMax()
	{
		return Mathf.Clamp(GetPlayerChunk(Player.local.pos.x) + viewDistance, 0, chunks.GetLength(0) - 1);
	}

	public static int GetViewZMin()
	{
		return Mathf.Clamp(GetPlayerChunk(Player.local.pos.z) - viewDistance, 0, chunks.GetLength(1) - 1);
	}

	public static int GetViewZMax()
	{
		return Mathf.Clamp(GetPlayerChunk(Player.local.pos.z) + viewDistance, 0, chunks.GetLength(1) - 1);
	}

	public static int GetViewXSize()
	{
		return GetViewXMax() - GetViewXMin() + 1;
	}

	private static int GetPlayerChunk(float pos)
	{
		return Mathf.FloorToInt(pos / Chunk.chunkWidth);
	}

	public static void Draw()
	{
		foreach (Chunk chunk in GetChunksInView())
		{
			chunk.Draw();
		}
	}

	/// <summary>
	/// The view's bounds are worked out once, not at every step of the loops.
	/// </summary>
	private static IEnumerable<Chunk> GetChunksInView()
	{
		int xMax = GetViewXMax();
		int zMin = GetViewZMin();
		int zMax = GetViewZMax();

		for (int x = GetViewXMin(); x <= xMax; x++)
		{
			for (int z = zMin; z <= zMax; z++)
			{
				yield return chunks[x, z];
			}
		}
	}

	////////////////////////////////////////
	// Updates

	/// <summary>
	/// Chunks that come into view are queued for Chunk.UpdateBuildFaceProgress, which builds
	/// their faces a piece a frame.
	/// </summary>
	public static void UpdateEveryFrame(float delta)
	{
		Entity.UpdateEveryFrameAllEntities(delta);

		foreach (Chunk chunk in GetChunksInView())
		{
			if (!chunk.isRendered && chunk != Chunk.buildingChunk && !Chunk.chunksToBuildFaces.Contains(chunk) && chunk.CanBuildFaces())
			{
				Chunk.chunksToBuildFaces.Add(chunk);
			}
		}
	}

	public static void CustomUpdate(float delta)
	{
		Entity.CustomUpdateAllEntities(delta);
	}
}
