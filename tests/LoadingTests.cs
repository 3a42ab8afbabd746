/*
 * Checks the loading scene. With no world file, Play generates a new world; with a saved one, Play
 * loads it. The scene then fills one progress dot per row of chunks before handing over to the
 * game. World shape is checked column by column in the chunk arrays. Saving is checked by writing
 * in one Session and reading back in a second that shares the data folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the scene "loading".</summary>
public class LoadingTests
{
    /// <summary>
    /// These are the ores a column may hold between its bedrock and the top of its stone.
    /// </summary>
    static readonly Block[] ores = { Block.ORE_COPPER, Block.ORE_IRON, Block.ORE_GOLD, Block.ORE_DIAMOND };
    /// <summary>
    /// Blocks that may sit above the surface; scanning down past them reaches the surface block.
    /// </summary>
    static readonly Block[] overGround = { Block.AIR, Block.OAK_LOG, Block.OAK_LEAF, Block.BIRCH_LOG, Block.BIRCH_LEAF, Block.PINE_LOG, Block.PINE_LEAF, Block.CACTUS, Block.SNOW_SHEET, Block.DANDELION, Block.ROSE, Block.DEAD_BUSH };

    [Fact]
    public void NewWorldIsGeneratedGivenAPickaxeAndSaved()
    {
        using Session session = new Session();
        // One frame builds the menu, Play leaves it, and the next frame generates the world.
        Assert.Contains("Generating World", session.Run("frames 1", "click Play", "frames 1"));

        Assert.Equal(new[] { 16, 16 }, new[] { World.chunks.GetLength(0), World.chunks.GetLength(1) });
        foreach (Chunk chunk in World.chunks)
        {
            // Chunks on the border of the 16 by 16 grid are generated but not final-generated,
            // while every inner chunk is both.
            bool edge = chunk.chunkX == 0 || chunk.chunkZ == 0 || chunk.chunkX == 15 || chunk.chunkZ == 15;
            Assert.True(chunk.isGenerated);
            Assert.Equal(!edge, chunk.isFinalGenerated);
            for (int x = 0; x < Chunk.chunkWidth; x++)
            {
                for (int z = 0; z < Chunk.chunkWidth; z++)
                {
                    Assert.Equal(Block.BEDROCK, chunk.GetBlock(x, 0, z));
                    // Starts at the top layer and walks down past air, plants, leaves and logs to
                    // the first ground block.
                    int y = Chunk.chunkHeight - 1;
                    while (overGround.Contains(chunk.GetBlock(x, y, z)))
                    {
                        y--;
                    }
                    Assert.Equal(Biome.fromID[chunk.biomes[x, z]].surfaceBlock, chunk.GetBlock(x, y, z));
                    // Ores replace stone only, and stone runs unbroken up from y 1.
                    for (y = 1; ores.Contains(chunk.GetBlock(x, y, z)) || chunk.GetBlock(x, y, z) == Block.STONE; y++)
                    {
                    }
                    // y is now the first layer that is neither stone nor ore, and no ore may
                    // appear from there up to the top.
                    Assert.DoesNotContain(Enumerable.Range(y, Chunk.chunkHeight - y), above => ores.Contains(chunk.GetBlock(x, above, z)));
                }
            }
        }
        // All chunks' block ids are flattened into one byte array.
        byte[] all = World.chunks.Cast<Chunk>().SelectMany(chunk => chunk.blocks.Cast<byte>()).ToArray();
        // Trees, and copper the commonest ore, come in every world; cacti and pines are rarer.
        Assert.All(new[] { Block.OAK_LOG, Block.BIRCH_LOG, Block.ORE_COPPER }, block => Assert.Contains(block.id, all));
        // Exactly three distinct biome ids appear across the whole world.
        Assert.Equal(3, World.chunks.Cast<Chunk>().SelectMany(chunk => chunk.biomes.Cast<byte>()).Distinct().Count());
        Assert.Equal(1, Inventory.GetAmount(Block.PICK_STONE));
        // The save after generation runs on another thread, so Run waits for it before the file is
        // checked.
        session.Run();
        Assert.True(File.Exists(session.worldFile));
    }

    [Fact]
    public void SavedWorldComesBackWithItsInventoryAndPlayer()
    {
        // Both sessions share this folder; a Session that is given a folder doesn't delete it, so
        // the test deletes it at the end.
        string data = Directory.CreateTempSubdirectory().FullName;
        byte[,,] blocks;
        using (Session session = new Session(data: data))
        {
            session.StartGame();
            World.SetBlock(130, 40, 131, Block.GLASS);
            // The blocks are copied after the glass is placed, so later changes can't alter the
            // expected blocks.
            blocks = (byte[,,])World.chunks[8, 8].blocks.Clone();
            Inventory.SetAmount(Block.SAND, 7);
            Player.local.pos = new Vector3(100.5f, 50f, 90.25f);
            Player.local.vel = new Vector3(1f, 2f, 3f);
            Player.local.pitch = 0.5f;
            Player.local.yaw = 1.5f;
            // Chunks that carry block data keep it.
            for (int x = 0; x < 4; x++)
            {
                // Block data set in four chunks along one row must survive the save and load.
                World.chunks[x, 8].SetBlockData(1, 2, 3, 7);
            }
            // Saved straight away, with no frame to move the player while the save thread reads it.
            Assert.True(MainMenu.SaveGame());
            Assert.Contains("Game Saved", session.Run());
        }
        using (Session session = new Session(data: data))
        {
            // With a world file present, Play loads the world instead of generating one.
            Assert.Contains("Loading Game", session.Run("frames 1", "click Play", "frames 1"));
            Assert.Equal(blocks, World.chunks[8, 8].blocks);
            Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(7, World.chunks[x, 8].GetBlockData(1, 2, 3)));
            // The inventory order comes back as saved, with the pickaxe first.
            Assert.Equal(new[] { Block.PICK_STONE, Block.SAND }, Inventory.order);
            Assert.Equal(7, Inventory.GetAmount(Block.SAND));
            Assert.Equal(new Vector3(100.5f, 50f, 90.25f), Player.local.pos);
            Assert.Equal(new Vector3(1f, 2f, 3f), Player.local.vel);
            Assert.Equal(0.5f, Player.local.pitch);
            Assert.Equal(1.5f, Player.local.yaw);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void EachRowOfChunksFinishesADotThenThePlayerStandsOnTheGround()
    {
        using Session session = new Session();
        session.Run("frames 1", "click Play");
        Image[] dots = Engine.sceneObjects.Where(o => o.name == "LoadingDot(Clone)").Select(o => o.GetComponent<Image>()).ToArray();
        // There are nine dots, one per row of chunks, and all are blank at first.
        Assert.Equal(9, dots.Length);
        Assert.All(dots, dot => Assert.Null(dot.sprite));

        Sprite finished = Session.Find("Main Camera").GetComponent<Loading>().DotFinishedSprite;
        for (int row = 1; row <= 9; row++)
        {
            session.Run("frames 1");
            // Each frame renders one more row, chunks x = 3 + row across z 4 to 12, and fills one
            // more dot, while the next row stays unrendered.
            Assert.Equal(row, dots.Count(dot => dot.sprite == finished));
            Assert.All(Enumerable.Range(4, 9), z => Assert.True(World.chunks[3 + row, z].isRendered));
            Assert.False(World.chunks[4 + row, 8].isRendered);
        }
        // After the ninth row, the player is placed one block above the highest block at 128, 128.
        Assert.Equal(World.GetHighestBlock(128, 128) + 1, Player.local.pos.y);
        Assert.Equal("loading", Engine.sceneName);
        // The switch to the game scene comes one frame later.
        session.Run("frames 1");
        Assert.Equal("game", Engine.sceneName);
    }
}
