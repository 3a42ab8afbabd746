/*
 * Tests a block world of 5 × 5 chunks, 16 blocks wide, with a flat surface: bedrock at y 0, grass
 * on top at y 9, air from y 10. They cover breaking and placing blocks, trees, cacti and ores,
 * chunk mesh rebuilds, the view range, face building spread over frames, entity movement and the
 * per-frame entity update. The world, the entity list and the chunk queues are static and shared
 * by all tests, so each test starts from the state the constructor rebuilds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules of the world and its entities that the jobs rest on, on small flat worlds.</summary>
public class WorldTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, but static lists outlive it; clearing them here
    /// keeps entities and queued chunks from leaking between tests.
    /// </summary>
    public WorldTests()
    {
        World.entities.Clear();
        Chunk.uncombinedChunks.Clear();
        Chunk.chunksToBuildFaces.Clear();
        Block.Init();
        Session.FlatWorld(5);
    }

    [Fact]
    public void BreakingKeepsBedrockAndTakesAlongWhatCannotFloat()
    {
        // Element 0 of the result is 0 here because bedrock stays, and 1 for the grass below,
        // though the rose above it goes too.
        Assert.Equal(0, World.BreakBlock(20, 0, 20)[0]);
        Assert.Equal(Block.BEDROCK, World.GetBlock(20, 0, 20));

        World.SetBlock(20, 10, 20, Block.ROSE);
        Assert.Equal(1, World.BreakBlock(20, 9, 20)[0]);
        Assert.Equal(Block.AIR, World.GetBlock(20, 9, 20));
        Assert.Equal(Block.AIR, World.GetBlock(20, 10, 20));

        // A cactus column at y 10–12 with a snow sheet on top: breaking the grass at 9 clears all
        // five, y 9 through 13.
        Session.Fill(21, 10, 21, 21, 12, 21, Block.CACTUS);
        World.SetBlock(21, 13, 21, Block.SNOW_SHEET);
        World.BreakBlock(21, 9, 21);
        Assert.All(Enumerable.Range(9, 5), y => Assert.Equal(Block.AIR, World.GetBlock(21, y, 21)));
    }

    [Fact]
    public void PlacingNeedsAFreePlaceInsideTheWorldAndSupportForWhatCannotFloat()
    {
        // The grass already fills this place.
        Assert.False(World.PlaceBlock(20, 9, 20, Block.DIRT));
        Assert.Equal(Block.GRASS, World.GetBlock(20, 9, 20));
        // Fails because nothing is below it: y 10 is air.
        Assert.False(World.PlaceBlock(20, 11, 20, Block.ROSE));
        Assert.Equal(Block.AIR, World.GetBlock(20, 11, 20));
        Assert.False(World.PlaceBlock(-1, 10, 20, Block.DIRT));
        // Heights run from 0 to chunkHeight − 1.
        Assert.False(World.PlaceBlock(20, Chunk.chunkHeight, 20, Block.DIRT));

        Assert.True(World.PlaceBlock(20, 10, 20, Block.ROSE));
        Assert.Equal(Block.ROSE, World.GetBlock(20, 10, 20));
        // A snow sheet may be replaced by a placed block.
        World.SetBlock(21, 10, 21, Block.SNOW_SHEET);
        Assert.True(World.PlaceBlock(21, 10, 21, Block.DIRT));
        Assert.Equal(Block.DIRT, World.GetBlock(21, 10, 21));

        // The height map follows a block built on a column's top, and its breaking.
        World.chunks[1, 1].CalculateHeightMap();
        // World x 22 is local x 6 in chunk [1,1], which starts at x 16.
        World.PlaceBlock(22, 10, 22, Block.DIRT);
        Assert.Equal(10, World.chunks[1, 1].heightMap[6, 6]);
        World.BreakBlock(22, 10, 22);
        Assert.Equal(9, World.chunks[1, 1].heightMap[6, 6]);
    }

    [Fact]
    public void TreesCactiAndOresOnlyReplaceWhatTheyMay()
    {
        World.SetBlock(16, 10, 24, Block.ROSE);
        World.SetBlock(16, 13, 25, Block.STONE);
        // The trunk reaches y 10–14 and replaces the rose, but the crown leaves the stone at y 13
        // in place.
        World.PlaceTree(16, 10, 24, Block.OAK_LOG, Block.OAK_LEAF);
        Assert.All(Enumerable.Range(10, 5), y => Assert.Equal(Block.OAK_LOG, World.GetBlock(16, y, 24)));
        Assert.Equal(Block.STONE, World.GetBlock(16, 13, 25));
        // The crown reaches into the neighbouring chunk, and over the trunk's top.
        Assert.Equal(Block.OAK_LEAF, World.GetBlock(14, 13, 24));
        Assert.Equal(Block.OAK_LEAF, World.GetBlock(16, 16, 24));

        // The pine's leaves keep the oak's leaf at x 17 and narrow to the single trunk column at y
        // 16.
        World.PlacePineTree(18, 10, 24);
        Assert.Equal(Block.OAK_LEAF, World.GetBlock(17, 13, 24));
        Assert.Equal(Block.PINE_LEAF, World.GetBlock(20, 12, 24));
        Assert.Equal(Block.PINE_LEAF, World.GetBlock(18, 16, 24));
        Assert.Equal(Block.AIR, World.GetBlock(19, 16, 24));

        World.PlaceCactus(30, 10, 30);
        Assert.Equal(Block.CACTUS, World.GetBlock(30, 10, 30));
        Assert.Equal(Block.AIR, World.GetBlock(30, 13, 30));

        // Ore replaces the block at y 8 but not the surface grass at y 9.
        World.PlaceOre(30, 9, 31, Block.ORE_IRON);
        World.PlaceOre(30, 8, 31, Block.ORE_IRON);
        Assert.Equal(Block.GRASS, World.GetBlock(30, 9, 31));
        Assert.Equal(Block.ORE_IRON, World.GetBlock(30, 8, 31));
    }

    [Fact]
    public void AChangeRebuildsItsRenderedChunkAndOnABorderItsNeighbour()
    {
        // x 32 is local x 0 of chunk [2,1], next to the last column of chunk [1,1].
        World.SetBlock(32, 10, 20, Block.STONE);
        foreach (Chunk chunk in World.chunks)
        {
            chunk.BuildFaces(true);
        }
        // x 20 lies inside chunk [1,1], away from any border, so only that chunk is queued.
        World.SetBlock(20, 10, 20, Block.STONE);
        Assert.Equal(new[] { World.chunks[1, 1] }, Chunk.uncombinedChunks);

        // The block next to the neighbour's stone hides that stone's face.
        Chunk.uncombinedChunks.Clear();
        // x 31 touches the stone at x 32, so both chunks are queued.
        World.SetBlock(31, 10, 20, Block.STONE);
        Assert.Equal(new[] { World.chunks[1, 1], World.chunks[2, 1] }, Chunk.uncombinedChunks);
        // Counted before combining, because the shorter mesh only appears after
        // CombineUncombinedChunks.
        int triangles = World.chunks[2, 1].mesh.triangles.Length;
        Chunk.CombineUncombinedChunks();
        // One face fewer: two triangles, six indices.
        Assert.Equal(triangles - 6, World.chunks[2, 1].mesh.triangles.Length);
    }

    [Fact]
    public void TheViewReachesFourChunksAndStopsAtTheWorldsEdge()
    {
        World.chunks = new Chunk[16, 16];
        // x 10 is in chunk 0 and z 250 in chunk 15; four chunks each way clamps to 0..4 and
        // 11..15, and the x size is 4 − 0 + 1 = 5.
        Player.local = new Player(new Vector3(10f, 40f, 250f));
        Assert.Equal(new[] { 0, 4, 11, 15, 5 }, new[] { World.GetViewXMin(), World.GetViewXMax(), World.GetViewZMin(), World.GetViewZMax(), World.GetViewXSize() });
        Player.local.pos = new Vector3(130f, 40f, 130f);
        // x 130 is in chunk 8: 8 ± 4 gives 4..12, size 9.
        Assert.Equal(new[] { 4, 12, 9 }, new[] { World.GetViewXMin(), World.GetViewXMax(), World.GetViewXSize() });
    }

    [Fact]
    public void FacesBuiltAPieceAFrameReachTheTopAndGlassIsAWholeCube()
    {
        World.SetBlock(24, 50, 24, Block.STONE);
        World.SetBlock(24, 60, 24, Block.STONE);
        World.SetBlock(20, 10, 20, Block.GLASS);
        Chunk chunk = World.chunks[1, 1];
        Chunk.chunksToBuildFaces.Add(chunk);
        // The 100-frame cap ends the test if building never finishes.
        for (int frame = 0; frame < 100 && !chunk.isRendered; frame++)
        {
            Chunk.UpdateBuildFaceProgress();
        }
        Assert.True(chunk.isRendered);
        // 61 is the top face of the stone at y 60; vertices are local, so glass at world x 20
        // gives x 4.
        Assert.Contains(chunk.mesh.vertices, v => v.y == 61f);
        Assert.Contains(chunk.mesh.vertices, v => v.y == 11f && v.x == 4f);
    }

    [Fact]
    public void EntitiesFallLandAreStoppedByWallsClimbSlabsAndStayInside()
    {
        // It falls onto the grass and stands at y 10, its top face.
        Entity entity = new Entity(new Vector3(40.1f, 12f, 40.1f));
        Step(entity, 50);
        Assert.True(entity.onGround);
        Assert.Equal(10f, entity.pos.y);

        // A block is too high to step onto; a slab is not.
        World.SetBlock(40, 10, 42, Block.STONE);
        entity.movement = new Vector2(0f, 1f);
        Step(entity, 50);
        // The wall at z 42 stops the entity where pos.z + width reaches 42.
        Assert.Equal(42f - entity.width, entity.pos.z, 3);
        Assert.Equal(10f, entity.pos.y);
        World.SetBlock(40, 10, 42, Block.SLAB_STONE);
        Step(entity, 15);
        Assert.True(entity.pos.z > 42f);
        Assert.Equal(10.5f, entity.pos.y);

        entity.movement = new Vector2(-1f, 0f);
        Step(entity, 100);
        // From 40.1 it stops at x 32.1; the other side mirrors it from the world's far edge, 5 ×
        // 16 = 80.
        Assert.Equal(32.1f, entity.pos.x);
        entity.movement = new Vector2(1f, 0f);
        Step(entity, 200);
        Assert.Equal(5 * 16 - 32.1f - entity.width, entity.pos.x, 3);
    }

    [Fact]
    public void EveryFrameEntitiesGetTheFramesDeltaAndRemovedOnesGo()
    {
        Probe probe = new Probe(new Vector3(40f, 10f, 40f));
        // Constructing the probe is enough for the update pass to reach it.
        Entity.UpdateEveryFrameAllEntities(0.05f);
        Assert.Equal(0.05f, probe.delta);
        probe.Remove();
        Entity.UpdateEveryFrameAllEntities(0.05f);
        // Removal takes effect during the next update pass.
        Assert.DoesNotContain(probe, World.entities);
    }

    class Probe : Entity
    {
        public float delta;

        public Probe(Vector3 pos) : base(pos)
        {
        }

        public override void UpdateEveryFrame(float delta)
        {
            this.delta = delta;
        }
    }

    static void Step(Entity entity, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            // Each step advances one fixed Unity physics interval.
            entity.UpdatePosition(Time.fixedDeltaTime);
        }
    }
}
