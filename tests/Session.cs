using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example host started in this process as a player starts it, with the scripts' statics as a
/// new process has them and a save folder of its own; it keeps what the game prints.
/// </summary>
public sealed class Session : IDisposable
{
    public readonly string data;
    readonly bool ownsData;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Session(string platform = "Android", string data = null)
    {
        World.entities = new List<Entity>();
        Chunk.uncombinedChunks.Clear();
        Chunk.chunksToBuildFaces.Clear();
        Chunk.buildingChunk = null;
        Chunk.buildChunkPhase = 0;
        Chunk.buildChunkPhaseY = 0;
        Inventory.quantities = new int[256];
        Inventory.order = new List<Block>();
        Crafting.recipes.Clear();
        Crafting.requestRefresh = false;
        Controls.fullInvOpen = false;
        Controls.breakBlockCooldown = 0f;
        Controls.breakBlockCooldownMax = 1f;
        MainMenu.timeBeforeAdRemoval = 5400f;
        Test.timeSinceLastAd = 0f;
        Test.timeSinceLastAutosave = 0f;
        SetPrivate(typeof(Test), "slotIDOffset", 5);
        SetPrivate(typeof(Crafting), "displayingRecipes", new List<Recipe>());
        SetPrivate(typeof(Crafting), "displayingRecipesObjects", new GameObject[100]);
        ownsData = data == null;
        this.data = data ?? Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(TextWriter.Synchronized(output));
        Program.Start(new[] { "--platform", platform, "--data", this.data });
    }

    static void SetPrivate(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>Runs the host's commands and returns what they printed, a save included.</summary>
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands)
        {
            Program.Command(command);
        }
        WaitForSave();
        return output.ToString().Substring(start);
    }

    /// <summary>From the menu through Play and the loading scene into the game.</summary>
    public string StartGame() => Run("frames 1", "click Play", "frames 11");

    public string worldFile => Path.Combine(data, "worlds/classic/world1.dat");

    /// <summary>All that the game has printed so far.</summary>
    public string printed => output.ToString();

    public static GameObject Find(string name) => Engine.sceneObjects.First(o => o.name == name);
    public static string TextOf(string name) => Find(name).GetComponent<Text>().text;

    /// <summary>
    /// Writes blocks straight into the chunks, as a world editor would, with no faces rebuilt.
    /// </summary>
    public static void Fill(int x0, int y0, int z0, int x1, int y1, int z1, Block block)
    {
        for (int x = x0; x <= x1; x++)
        {
            for (int y = y0; y <= y1; y++)
            {
                for (int z = z0; z <= z1; z++)
                {
                    World.chunks[x / Chunk.chunkWidth, z / Chunk.chunkWidth].blocks[x % Chunk.chunkWidth, y, z % Chunk.chunkWidth] = block.id;
                }
            }
        }
    }

    /// <summary>
    /// A stone floor at y 30 around the player's start, with air above, and the player standing on
    /// it at 128.1, 31, 128.1, looking along +z.
    /// </summary>
    public static void Flatten()
    {
        Fill(116, 1, 116, 140, 30, 140, Block.STONE);
        Fill(116, 31, 116, 140, 63, 140, Block.AIR);
        Player.local.pos = new Vector3(128.1f, 31f, 128.1f);
        Player.local.vel = Vector3.zero;
        Player.local.yaw = 0f;
        Player.local.pitch = 0f;
    }

    /// <summary>size x size chunks, all final-generated: bedrock at y 0, stone to 8, grass at 9.</summary>
    public static void FlatWorld(int size)
    {
        World.chunks = new Chunk[size, size];
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                World.chunks[x, z] = new Chunk(x, z) { isGenerated = true, isFinalGenerated = true };
            }
        }
        int end = size * Chunk.chunkWidth - 1;
        Fill(0, 0, 0, end, 0, end, Block.BEDROCK);
        Fill(0, 1, 0, end, 8, end, Block.STONE);
        Fill(0, 9, 0, end, 9, end, Block.GRASS);
    }

    /// <summary>Waits for a save in progress to end, ten seconds at most.</summary>
    static void WaitForSave()
    {
        FieldInfo saving = typeof(MainMenu).GetField("savingGame", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True(SpinWait.SpinUntil(() => !(bool)saving.GetValue(null), 10000), "the save never ended");
    }

    public void Dispose()
    {
        WaitForSave();
        Console.SetOut(console);
        if (ownsData)
        {
            Directory.Delete(data, true);
        }
    }
}
