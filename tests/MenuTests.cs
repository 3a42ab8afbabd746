/*
 * Checks the menu scene: the small world built and drawn behind it, the ad-removal countdown shown
 * on it, the options and delete-world panels, and what Play prepares before loading. Every Session
 * starts on the menu, so these tests use only frames and clicks and never call StartGame.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The jobs of the scene "menu".</summary>
public class MenuTests
{
    [Fact]
    public void MenuBackdropIsBuiltAndDrawnEveryFrame()
    {
        using Session session = new Session();
        // Each frame is followed by show, giving two mesh counts.
        string shown = session.Run("frames 1", "show", "frames 1", "show");

        Chunk centre = World.chunks[1, 1];
        // The backdrop is a 3 by 3 grid, and only its centre chunk is generated.
        Assert.Equal(9, World.chunks.Length);
        Assert.True(centre.isGenerated);
        Assert.False(World.chunks[0, 0].isGenerated);
        // The highest block at 24,24 is the crown's top leaf, six over the first log.
        int top = World.GetHighestBlock(24, 24);
        Assert.Equal(Block.OAK_LEAF, World.GetBlock(24, top, 24));
        Assert.Equal(Block.OAK_LOG, World.GetBlock(24, top - 6, 24));
        // The centre chunk holds at least one ore of some kind.
        Assert.Contains(centre.blocks.Cast<byte>(), id => id == Block.ORE_COPPER.id || id == Block.ORE_IRON.id || id == Block.ORE_GOLD.id || id == Block.ORE_DIAMOND.id);
        // The centre chunk's mesh has been built, and a player exists even on the menu.
        Assert.True(centre.mesh.triangles.Length > 0);
        Assert.NotNull(Player.local);
        Assert.Equal(2, shown.Split('\n').Count(line => line.StartsWith("drawn 2 meshes")));
    }

    [Fact]
    public void AdRemovalCountdownStartsAtNinetyMinutesOrTheKeptTime()
    {
        using (Session session = new Session())
        {
            session.Run("frames 1");
            // One frame takes 5400 seconds down to 5399.98, which reads 89:59, so the seconds are
            // cut off rather than rounded.
            Assert.Equal("89:59", Session.TextOf("Time"));
        }
        using (Session session = new Session())
        {
            Directory.CreateDirectory(Path.GetDirectoryName(session.worldFile));
            // A kept countdown of 65.5 seconds reads 1:05: one minute and five seconds, with the
            // half dropped.
            File.WriteAllBytes(Path.Combine(session.data, "worlds/classic/data.dat"), BitConverter.GetBytes(65.5f));
            session.Run("frames 1");
            Assert.Equal("1:05", Session.TextOf("Time"));
        }
    }

    [Fact]
    public void OptionsPanelsShowAndHideAndConfirmDeletesTheWorld()
    {
        using Session session = new Session();
        // A world file with any contents stands for a saved world.
        Directory.CreateDirectory(Path.GetDirectoryName(session.worldFile));
        File.WriteAllText(session.worldFile, "a saved world");
        GameObject buttons = Session.Find("MainMenuButtons"), options = Session.Find("OptionsPanel"), delete = Session.Find("DeleteWorldPanel");

        session.Run("frames 1", "click Options");
        Assert.False(buttons.activeSelf);
        Assert.True(options.activeSelf);
        session.Run("click Back");
        Assert.True(buttons.activeSelf);
        Assert.False(options.activeSelf);

        session.Run("click Options", "click Delete World");
        Assert.True(delete.activeSelf);
        session.Run("click Cancel");
        Assert.False(delete.activeSelf);
        // Cancel closes the panel and keeps the file.
        Assert.True(File.Exists(session.worldFile));

        session.Run("click Delete World", "click Confirm");
        Assert.False(File.Exists(session.worldFile));
        Assert.False(delete.activeSelf);
        Assert.True(buttons.activeSelf);
        // With the file gone, Play generates a new world.
        Assert.Contains("Generating World", session.Run("click Play", "frames 1"));
    }

    [Fact]
    public void PlayMakesTheIconsThenLoads()
    {
        using (Session session = new Session())
        {
            session.Run("frames 1", "click Play");
            Assert.Equal("loading", Engine.sceneName);
            // The pickaxe icon draws from the block atlas texture, which uses point filtering.
            Assert.Same(MainMenu.blockTextures.mainTexture, Block.PICK_STONE.iconSprite.texture);
            Assert.Equal(FilterMode.Point, Block.PICK_STONE.iconSprite.texture.filterMode);
            Assert.NotNull(Block.nothingIcon);
        }

        // On WindowsEditor the cube icons are rendered and written under the folder CubeRenderer names.
        string workingDirectory = Directory.GetCurrentDirectory();
        // The working directory is switched to an empty temporary folder so the written icons can
        // be listed, and it is restored in finally.
        string icons = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(icons);
        try
        {
            using Session session = new Session("WindowsEditor");
            session.Run("frames 1", "click Play");
            string[] written = Directory.GetFiles(icons);
            byte[] png = File.ReadAllBytes(written.Single(file => file.EndsWith("Dirt.png")));
            // The file's first four bytes are the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // The pickaxe gets no rendered icon file.
            Assert.DoesNotContain(written, file => file.EndsWith("Stone Pk.png"));
            Assert.Equal("loading", Engine.sceneName);
        }
        finally
        {
            Directory.SetCurrentDirectory(workingDirectory);
            Directory.Delete(icons, true);
        }
    }
}
