/*
 * Holds one 16 by 64 by 16 column of the voxel world as byte block ids and moves it through three
 * stages. Generate fills terrain, biomes and plants from noise. FinalGenerate adds trees and ores
 * through World, but only once TryFinalGenerate finds all eight neighbours generated. Face
 * building then turns the blocks into MiniChunk meshes merged into one chunk mesh, either all at
 * once in BuildFaces or one step per call through the static queue read by
 * UpdateBuildFaceProgress. The isGenerated, isFinalGenerated and isRendered flags record how far
 * each chunk has got.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chunk 
{

	////////////////////////////////////////

	public readonly static int chunkWidth = 16;
	public readonly static int chunkHeight = 64;
	/// <summary>
	/// 16 * 16 * 64 = 16384 cells; PopulateOres scales its ore counts by this.
	/// </summary>
	public readonly static int volume = chunkWidth * chunkWidth * chunkHeight;

	/// <summary>
	/// Indexed [x, y, z] with height in the middle; each byte is an id resolved through
	/// Block.fromID.
	/// </summary>
	public byte[,,] blocks = new byte[chunkWidth, chunkHeight, chunkWidth];

	////////////////////////////////////////

	public readonly int chunkX;
	public readonly int chunkZ;
	
	/// <summary>
	/// World block coordinates of local cell (0, 0), fixed at construction.
	/// </summary>
	public readonly int worldX;
	public readonly int worldZ;

	/// <summary>
	/// Extra per-block byte, left null until the first SetBlockData call allocates it.
	/// </summary>
	public byte[,,] blockData;

	public Mesh mesh;

	/// <summary>
	/// y of the topmost solid block per column, or 0 when the column has none; a byte suffices
	/// because y stays below 64.
	/// </summary>
	public byte[,] heightMap = new byte[chunkWidth, chunkWidth];

	////////////////////////////////////////

	public bool isGenerated;
	public bool isFinalGenerated;
	public bool isRendered;

	////////////////////////////////////////

	public byte[,] biomes = new byte[chunkWidth, chunkWidth];

	////////////////////////////////////////

	public List<MiniChunk> minis = new List<MiniChunk>();

	////////////////////////////////////////

	public static List<Chunk> uncombinedChunks = new List<Chunk>();

	/// <summary>
	/// Chunks waiting to be meshed a step at a time; UpdateBuildFaceProgress takes them from the
	/// front, one at a time.
	/// </summary>
	public static List<Chunk> chunksToBuildFaces = new List<Chunk>();

	/// <summary>
	/// Progress of that single in-progress chunk: the chunk, the mini column index, and the next
	/// mini y to try in that column.
	/// </summary>
	public static Chunk buildingChunk = null;
	public static int buildChunkPhase = 0;
	public static int buildChunkPhaseY = 0;
	/// <summary>
	/// Minis built so far for buildingChunk; they replace its minis only when the whole chunk is
	/// done.
	/// </summary>
	private static List<MiniChunk> buildChunkMinis = new List<MiniChunk>();

	////////////////////////////////////////

	public Chunk(int x, int z)
	{
		chunkX = x;
		chunkZ = z;

		// Chunk indices times 16; e.g. chunk (-2, 3) starts at world block x -32, z 48.
		worldX = x * chunkWidth;
		worldZ = z * chunkWidth;
	}



	////////////////////////////////////////

	private static float PerlinNoise(float x, float z, float seed)
	{
		// The seed is added to both coordinates, so each seed samples a different region of the
		// same deterministic noise field: 0 for terrain, 10000 for biomes, 733 for tree species.
		return Mathf.PerlinNoise(x + seed, z + seed);
	}

	////////////////////////////////////////

	public void Generate(bool forceDefaultBiome)
	{
		Biome b = Biome.FOREST;

		// Set block data
		for (int x = 0; x < chunkWidth; x++)
		{
			for (int z = 0; z < chunkWidth; z++)
			{
				float noise = PerlinNoise((worldX + x) * 0.1f, (worldZ + z) * 0.1f, 0f);

				float scale = 0.5f;
				float toScale = 0.9f;
				// Lerp toward 0.5 by 0.9 gives 0.45 + 0.1 * noise, squashing the terrain into a
				// narrow band; noise 0.3 becomes 0.48.
				float scaledNoise = Mathf.Lerp(noise, scale, toScale);

				// For noise 0..1 this gives heights 28..35 (0.45 * 64 = 28.8, 0.55 * 64 = 35.2),
				// so height + 1 always fits under 64.
				int height = (int)(scaledNoise * chunkHeight);

				if (!forceDefaultBiome)
				{
					// Biomes vary 10 times more slowly than terrain. With forceDefaultBiome the
					// loop keeps FOREST for every column.
					float biomeVal = PerlinNoise((worldX + x) * 0.01f, (worldZ + z) * 0.01f, 10000f);
					b = Biome.GetBiomeFromVal(biomeVal);
				}

				biomes[x, z] = b.id;

				blocks[x, 0, z] = Block.BEDROCK.id;

				// Column layout, e.g. for height 30: bedrock at 0, stone 1..25, under block
				// 26..29, surface block at 30, and any snow or plant at 31.
				for (int y = 1; y < height - 4; y++)
				{
					blocks[x, y, z] = Block.STONE.id;
				}
				for (int y = height - 4; y < height; y++)
				{
					blocks[x, y, z] = b.underBlock.id;
				}

				blocks[x, height, z] = b.surfaceBlock.id;

				if (b == Biome.FROZEN)
				{
					blocks[x, height + 1, z] = Block.SNOW_SHEET.id;
				}
				else
				{
					float plantVal = Random.value;
					if (forceDefaultBiome)
					{
						// Dividing by 5 leaves values in 0..0.2, so the chance of passing the 0.01
						// test below rises from 1% to 5%.
						plantVal /= 5f;
					}

					if (plantVal < 0.01f)
					{
						if (b == Biome.FOREST)
						{
							// Forest plants split the 1% evenly: values in (0.005, 0.01) give a
							// dandelion, 0.005 and below a rose.
							if (plantVal > 0.005f)
							{
								blocks[x, height + 1, z] = Block.DANDELION.id;
							}
							else
							{
								blocks[x, height + 1, z] = Block.ROSE.id;
							}
						}
						else
						{
							blocks[x, height + 1, z] = Block.DEAD_BUSH.id;
						}
					}
				}
			}
		}
		isGenerated = true;
	}

	public void FinalGenerate()
	{
		

		for (int x = 0; x < chunkWidth; x++)
		{
			for (int z = 0; z < chunkWidth; z++)
			{
				// Trees
				if (Random.value < 0.005f)
				{
					int worldBlockX = worldX + x;
					int worldBlockZ = worldZ + z;

					float shouldPlant = Mathf.PerlinNoise(worldBlockX * 0.02f, worldBlockZ * 0.02f);

					if (shouldPlant < 0.7f)
					{
						// try plant tree


						int highest = GetHighestBlock(x, z);

						// The top solid block must be the biome's surface block or crushable; when
						// crushable, highest is lowered so the tree starts in that block's own
						// cell.
						if (Block.fromID[blocks[x, highest, z]] == Biome.fromID[biomes[x, z]].surfaceBlock ||
							Block.fromID[blocks[x, highest, z]].crushable)
						{
							if (Block.fromID[blocks[x, highest, z]].crushable)
							{
								highest--;
							}

							// Biome id 1 picks oak or birch by a separate noise, id 2 places a
							// pine and id 0 a cactus; any other id places nothing. The placement
							// calls take world coordinates.
							switch (biomes[x, z])
							{
								case 1:
									float choice = PerlinNoise(worldBlockX * 0.02f, worldBlockZ * 0.02f, 733f);
									Block log, leaves;
									if (choice > 0.5f)
									{
										log = Block.OAK_LOG;
										leaves = Block.OAK_LEAF;
									}
									else
									{
										log = Block.BIRCH_LOG;
										leaves = Block.BIRCH_LEAF;
									}
									World.PlaceTree(worldBlockX, highest + 1, worldBlockZ, log, leaves);
									break;

								case 2:
									World.PlacePineTree(worldBlockX, highest + 1, worldBlockZ);
									break;

								case 0:
									World.PlaceCactus(worldBlockX, highest + 1, worldBlockZ);
									break;
							}
						}
					}
				}
			}
		}

		// Every ore uses maxY 38; e.g. copper gives (int)(16384 * 0.03 * 38 / 64) = 291 placement
		// attempts, diamond (int)(16384 * 0.001 * 38 / 64) = 9.
		PopulateOres(Block.ORE_COPPER, 0.03f, 38);
		PopulateOres(Block.ORE_IRON, 0.006f, 38);
		PopulateOres(Block.ORE_GOLD, 0.003f, 38);
		PopulateOres(Block.ORE_DIAMOND, 0.001f, 38);


		isFinalGenerated = true;
	}

	////////////////////////////////////////

	public void PopulateOres(Block ore, float density, int maxY)
	{
		// maxY is clamped into 0..40; negative values become 40.
		if (maxY < 0)
		{
			maxY = 40;
		}
		if (maxY > 40)
		{
			maxY = 40;
		}

		// Ore count is proportional to the share of the chunk's height below maxY.
		int numOre = (int)(volume * density * ((float)maxY / chunkHeight));

		for (int i = 0; i < numOre; i++)
		{
			int x = Mathf.FloorToInt(Random.value * Chunk.chunkWidth);
			int z = Mathf.FloorToInt(Random.value * Chunk.chunkWidth);

			// Integer Random.Range excludes its upper bound, so y falls in 0..maxY - 3; for 38
			// that is 0..35.
			int y = Random.Range(2, maxY) - 2;
			
			if (y <= maxY || maxY == -1)
			{
				World.PlaceOre(worldX + x, y, worldZ + z, ore);
			}
		}
	}

	////////////////////////////////////////
	// Getters and Setters

	public Block GetBlock(int localX, int localY, int localZ)
	{
		// Only y is range-checked; out-of-range y yields NULLBLOCK, while x and z must already be
		// 0..15.
		if (localY < 0 || localY >= chunkHeight)
		{
			return Block.NULLBLOCK;
		}

		return Block.fromID[blocks[localX, localY, localZ]];
	}

	/// <summary>
	/// Recalculates the column only when y lies at or above the recorded height; a block set below
	/// it leaves the map unchanged.
	/// </summary>
	public void OnSetBlockNewHeight(int x, byte y, int z)
	{
		if (y >= heightMap[x, z])
		{
			CalculateHeightColumn(x, z);
		}
	}

	public void CalculateHeightColumn(int x, int z)
	{
		// Scans downward and stores the first solid y, so a column whose only solid block is at y
		// 0 and an empty column both store 0.
		for (int y = chunkHeight - 1; y >= 0; y--)
		{
			if (Block.fromID[blocks[x, y, z]].solid)
			{
				heightMap[x, z] = (byte)y;
				return;
			}
		}
		heightMap[x, z] = 0;
	}

	/// <summary>
	/// Same downward scan as CalculateHeightColumn but returns the y without touching heightMap.
	/// </summary>
	public int GetHighestBlock(int x, int z)
	{
		for (int y = chunkHeight - 1; y >= 0; y--)
		{
			if (Block.fromID[blocks[x, y, z]].solid)
			{
				return y;
			}
		}
		return 0;
	}

	public void CalculateHeightMap()
	{
		for (int x = 0; x < chunkWidth; x++)
		{
			for (int z = 0; z < chunkWidth; z++)
			{
				CalculateHeightColumn(x, z);
			}
		}
	}
	
	////////////////////////////////////////
	
	public void BuildFaces(bool combineNow)
	{
		// A fresh list, so minis from an earlier build are dropped; only minis whose BuildFaces
		// returns true are kept.
		minis = new List<MiniChunk>();

		for (int miniY = 0; miniY < MiniChunk.miniVertmax; miniY++)
		{
			int localBlockY = miniY * MiniChunk.miniChunkSize;

			for (int miniX = 0; miniX < MiniChunk.miniHorzmax; miniX++)
			{
				int worldBlockX = worldX + miniX * MiniChunk.miniChunkSize;

				for (int miniZ = 0; miniZ < MiniChunk.miniHorzmax; miniZ++)
				{
					int worldBlockZ = worldZ + miniZ * MiniChunk.miniChunkSize;

					MiniChunk mini = new MiniChunk(worldBlockX, localBlockY, worldBlockZ, miniX, miniY, miniZ, this);

					bool exists = mini.BuildFaces();

					if (exists)
					{
						minis.Add(mini);
					}
				}
			}
		}

		if (combineNow)
		{
			CombineMeshes();
		}
		else
		{
			// The Contains check keeps a chunk queued at most once until CombineUncombinedChunks
			// merges it.
			if (!uncombinedChunks.Contains(this))
			{
				uncombinedChunks.Add(this);
			}
		}

		// Set even when merging is deferred, so the chunk counts as rendered before its combined
		// mesh exists.
		isRendered = true;
	}

	public void CombineMeshes()
	{
		// The old combined mesh is a Unity object, so it is destroyed explicitly before being
		// replaced.
		if (mesh != null)
		{
			Object.Destroy(mesh);
		}
		mesh = new Mesh();

		CombineInstance[] combine = new CombineInstance[minis.Count];

		for (int i = 0; i < combine.Length; i++)
		{
			combine[i].mesh = minis[i].mesh;

			Matrix4x4 transform = Matrix4x4.identity;

			// Each mini's mesh is shifted by its mini index times miniChunkSize, making the
			// combined mesh chunk-local; Draw adds the chunk's world offset.
			transform.m03 = minis[i].miniX * MiniChunk.miniChunkSize;
			transform.m13 = minis[i].miniY * MiniChunk.miniChunkSize;
			transform.m23 = minis[i].miniZ * MiniChunk.miniChunkSize;

			combine[i].transform = transform;
		}

		mesh.CombineMeshes(combine);
	}

	public void Draw()
	{
		if (mesh != null)
		{
			// Vertices are chunk-local, so the chunk's world corner is the draw position; nothing
			// is drawn before the first merge.
			Graphics.DrawMeshNow(mesh, new Vector3(worldX, 0, worldZ), Quaternion.identity);
		}
	}

	////////////////////////////////////////

	public void CustomUpdate()
	{

	}

	////////////////////////////////////////
	// Static

	public static void CombineUncombinedChunks()
	{
		// Locks the list while merging every queued chunk, then empties it so none is merged
		// twice.
		lock (uncombinedChunks)
		{
			for (int i = 0; i < uncombinedChunks.Count; i++)
			{
				uncombinedChunks[i].CombineMeshes();
			}


			uncombinedChunks.Clear();
		}
	}
	
	////////////////////////////////////////
	
	public static void UpdateBuildFaceProgress()
	{
		// Takes the next chunk from the queue only when none is in progress.
		if (buildingChunk == null)
		{
			if (chunksToBuildFaces.Count >= 1)
			{
				buildingChunk = chunksToBuildFaces[0];
				chunksToBuildFaces.RemoveAt(0);
			}
		}

		if (buildingChunk != null)
		{
			if (buildChunkPhase == 0)
			{
				if (buildChunkPhaseY == 0)
				{
					buildChunkMinis = new List<MiniChunk>();
				}
			}

			// The phase numbers mini columns as miniZ * miniHorzmax + miniX.
			int miniX = buildChunkPhase % MiniChunk.miniHorzmax;
			int worldBlockX = buildingChunk.worldX + miniX * MiniChunk.miniChunkSize;

			int miniZ = buildChunkPhase / MiniChunk.miniHorzmax;
			int worldBlockZ = buildingChunk.worldZ + miniZ * MiniChunk.miniChunkSize;

			int i = buildChunkPhaseY;
			// Builds upward from the saved y, skipping empty minis within this call and stopping
			// after the first mini that has faces, so each call adds at most one mini.
			for (; i < MiniChunk.miniVertmax; i++)
			{
				int miniY = i;

				int localBlockY = miniY * MiniChunk.miniChunkSize;

				MiniChunk mini = new MiniChunk(worldBlockX, localBlockY, worldBlockZ, miniX, miniY, miniZ, buildingChunk);

				bool exists = mini.BuildFaces();

				if (exists)
				{
					buildChunkMinis.Add(mini);

					// Advancing past the mini just built lets the next call resume above it;
					// without it the same mini would be built again on every call.
					i++;

					break;
				}
			}

			buildChunkPhaseY = i;
			
			// The chunk is finished when the last column is past its top mini; it then gets
			// the collected minis, combined, and the state is reset for the next queued chunk.
			if (buildChunkPhase >= MiniChunk.miniChunkColumnsPerChunk - 1)
			{
				if (i >= MiniChunk.miniVertmax)
				{
					buildingChunk.minis = buildChunkMinis;
					buildingChunk.CombineMeshes();
					buildingChunk.isRendered = true;
					buildChunkPhase = 0;
					buildChunkPhaseY = 0;
					buildingChunk = null;
				}
			}
			else
			{
				// Once a column is exhausted, the next column starts from its bottom mini.
				if (i >= MiniChunk.miniVertmax)
				{
					buildChunkPhase++;
					buildChunkPhaseY = 0;
				}
			}
		}
	}

	public void TryFinalGenerate()
	{
		// Returns without doing anything unless all eight surrounding chunks exist and are
		// generated, so a later call is needed once they are.
		Chunk a = World.GetChunkAtChunky(chunkX - 1, chunkZ - 1);

		if (a == null)
		{
			return;
		}
		if (!a.isGenerated)
		{
			return;
		}

		Chunk b = World.GetChunkAtChunky(chunkX - 1, chunkZ + 0);

		if (b == null)
		{
			return;
		}
		if (!b.isGenerated)
		{
			return;
		}

		Chunk c = World.GetChunkAtChunky(chunkX - 1, chunkZ + 1);

		if (c == null)
		{
			return;
		}
		if (!c.isGenerated)
		{
			return;
		}

		Chunk d = World.GetChunkAtChunky(chunkX + 0, chunkZ - 1);

		if (d == null)
		{
			return;
		}
		if (!d.isGenerated)
		{
			return;
		}

		Chunk f = World.GetChunkAtChunky(chunkX + 0, chunkZ + 1);

		if (f == null)
		{
			return;
		}
		if (!f.isGenerated)
		{
			return;
		}

		Chunk g = World.GetChunkAtChunky(chunkX + 1, chunkZ - 1);

		if (g == null)
		{
			return;
		}
		if (!g.isGenerated)
		{
			return;
		}

		Chunk h = World.GetChunkAtChunky(chunkX + 1, chunkZ + 0);

		if (h == null)
		{
			return;
		}
		if (!h.isGenerated)
		{
			return;
		}

		Chunk i = World.GetChunkAtChunky(chunkX + 1, chunkZ + 1);

		if (i == null)
		{
			return;
		}
		if (!i.isGenerated)
		{
			return;
		}

		this.FinalGenerate();

		return;
	}

	/// <summary>
	/// True only when all eight surrounding chunks exist and are final-generated; this chunk's own
	/// flags are not checked.
	/// </summary>
	public bool CanBuildFaces()
	{
		Chunk a = World.GetChunkAtChunky(chunkX - 1, chunkZ - 1);

		if (a == null)
		{
			return false;
		}
		if (!a.isFinalGenerated)
		{
			return false;
		}

		Chunk b = World.GetChunkAtChunky(chunkX - 1, chunkZ + 0);

		if (b == null)
		{
			return false;
		}
		if (!b.isFinalGenerated)
		{
			return false;
		}

		Chunk c = World.GetChunkAtChunky(chunkX - 1, chunkZ + 1);

		if (c == null)
		{
			return false;
		}
		if (!c.isFinalGenerated)
		{
			return false;
		}

		Chunk d = World.GetChunkAtChunky(chunkX + 0, chunkZ - 1);

		if (d == null)
		{
			return false;
		}
		if (!d.isFinalGenerated)
		{
			return false;
		}

		Chunk f = World.GetChunkAtChunky(chunkX + 0, chunkZ + 1);

		if (f == null)
		{
			return false;
		}
		if (!f.isFinalGenerated)
		{
			return false;
		}

		Chunk g = World.GetChunkAtChunky(chunkX + 1, chunkZ - 1);

		if (g == null)
		{
			return false;
		}
		if (!g.isFinalGenerated)
		{
			return false;
		}

		Chunk h = World.GetChunkAtChunky(chunkX + 1, chunkZ + 0);

		if (h == null)
		{
			return false;
		}
		if (!h.isFinalGenerated)
		{
			return false;
		}

		Chunk i = World.GetChunkAtChunky(chunkX + 1, chunkZ + 1);

		if (i == null)
		{
			return false;
		}
		if (!i.isFinalGenerated)
		{
			return false;
		}

		return true;
	}

	////////////////////////////////////////

	public void SetBlockData(int x, int y, int z, byte value)
	{
		// The array is allocated on the first write, so chunks whose data is never set pay
		// nothing.
		if (blockData == null)
		{
			blockData = new byte[chunkWidth, chunkHeight, chunkWidth];
		}

		blockData[x, y, z] = value;
	}

	public byte GetBlockData(int x, int y, int z)
	{
		// Before any write, every cell reads as 0 and nothing is allocated.
		if (blockData == null)
		{
			return 0;
		}

		return blockData[x, y, z];
	}
}
