/*
 * Checks play in the game scene on a controlled floor. OnTheFloor flattens the area around the
 * start and lets the player settle. Look sets the angles and runs one frame so the camera follows.
 * Input goes in through Session commands for keys, the mouse and touches, and results are read
 * from the player, the world and the inventory. Times assume fifty frames a second.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of playing: walking, mining, building, the world around the player, and the public calls.</summary>
public class PlayTests
{
    /// <summary>The game on a flat stone floor, the player standing on it looking along +z.</summary>
    static Session OnTheFloor(string platform = "Android")
    {
        Session session = new Session(platform);
        session.StartGame();
        Session.Flatten();
        // Five frames let the player come to rest on the floor.
        session.Run("frames 5");
        return session;
    }

    static void Look(Session session, float pitch, float yaw)
    {
        Player.local.pitch = pitch;
        Player.local.yaw = yaw;
        // One frame applies the new angles to the camera.
        session.Run("frames 1");
    }

    [Fact]
    public void KeysAndTheMouseWalkTurnAndJumpOnWindowsEditor()
    {
        using Session session = OnTheFloor("WindowsEditor");
        Assert.True(Player.local.onGround);
        // The floor's top layer is y 30, so the feet stand at 31.
        Assert.Equal(new Vector3(128.1f, 31f, 128.1f), Player.local.pos);

        session.Run("key W 20");
        // Twenty frames of W with yaw 0 move the player more than a block along +z and not at all
        // along x.
        Assert.True(Player.local.pos.z > 129.1f);
        Assert.Equal(128.1f, Player.local.pos.x, 3);
        Assert.Equal(Player.local.GetCameraPos(), Camera.main.transform.position);

        session.Run("key RightArrow 10", "key DownArrow 5", "frames 1");
        // Ten frames of RightArrow give yaw 0.4, or 0.04 a frame, and five of DownArrow give pitch
        // 0.2 at the same rate; the camera shows pitch and yaw in degrees.
        Assert.Equal(0.4f, Player.local.yaw, 3);
        Assert.Equal(new Vector3(0.2f, 0.4f, 0f) * (180f / Mathf.PI), Camera.main.transform.eulerAngles);

        session.Run("key Space 1", "frames 5");
        // Five frames after a one-frame jump the player is more than half a block up, and sixty
        // frames later it is back on the floor.
        Assert.True(Player.local.pos.y > 31.5f);
        session.Run("frames 60");
        Assert.Equal(31f, Player.local.pos.y);

        // The mouse on the upper edge of the d-pad walks the way the camera faces.
        Player.local.yaw = 0f;
        float z = Player.local.pos.z;
        session.Run("mouse 100 170 20");
        Assert.True(Player.local.pos.z > z + 1f);
    }

    [Fact]
    public void AFingerOnTheDPadWalksOrJumpsAndElsewherePans()
    {
        using Session session = OnTheFloor();
        // A finger on the d-pad's upper edge walks forward without leaving the floor.
        session.Run("touch 100 170 20");
        Assert.True(Player.local.pos.z > 129.1f);
        Assert.Equal(31f, Player.local.pos.y);

        session.Run("touch 100 100 3");
        // This d-pad spot makes the player jump.
        Assert.True(Player.local.pos.y > 31f);

        // A finger away from the d-pad turns yaw by 0.5 and leaves pitch at 0.
        session.Run("touch 600 300 5 10 0");
        Assert.Equal(0.5f, Player.local.yaw, 3);
        Assert.Equal(0f, Player.local.pitch);
    }

    [Fact]
    public void TappingWithAPickaxeMinesTheTargetedBlock()
    {
        using Session session = OnTheFloor();
        Look(session, 1.2f, 0f);
        // Looking down at 1.2 radians, the centre of the screen is on the floor block at 128, 30, 129.
        World.SetBlock(128, 30, 129, Block.OAK_LEAF);
        // A leaf breaks to air but adds nothing to the inventory and starts no cooldown.
        session.Run("touch 400 300 2");
        Assert.Equal(Block.AIR, World.GetBlock(128, 30, 129));
        Assert.Equal(0, Inventory.GetAmount(Block.OAK_LEAF));
        Assert.Equal(0f, Controls.breakBlockCooldown);

        World.SetBlock(128, 30, 129, Block.STONE);
        session.Run("touch 400 300 2");
        Assert.Equal(Block.AIR, World.GetBlock(128, 30, 129));
        // The stone goes into the inventory, appended after the pickaxe.
        Assert.Equal(new[] { Block.PICK_STONE, Block.STONE }, Inventory.order);
        session.Run("frames 10");
        // Ten frames are 0.2 of the one-second cooldown, so 0.8 remains and the meter reads 0.8.
        Assert.Equal(0.8f, Session.Find("CoolDown").GetComponent<Image>().fillAmount, 2);

        // Nothing breaks until the stone pickaxe's second has passed.
        World.SetBlock(128, 30, 129, Block.STONE);
        session.Run("touch 400 300 2");
        // Two frames later the cooldown is still running, so the stone stays.
        Assert.Equal(Block.STONE, World.GetBlock(128, 30, 129));
        // Forty more frames finish the second, so this tap breaks the stone.
        session.Run("frames 40", "touch 400 300 2");
        Assert.Equal(2, Inventory.GetAmount(Block.STONE));

        // Sixty frames clear any cooldown, so bedrock is refused on its own account.
        session.Run("frames 60");
        World.SetBlock(128, 30, 129, Block.BEDROCK);
        session.Run("touch 400 300 2");
        Assert.Equal(Block.BEDROCK, World.GetBlock(128, 30, 129));
    }

    [Fact]
    public void TappingWithABlockHeldBuildsAgainstTheFaceButNotInThePlayer()
    {
        using Session session = OnTheFloor();
        Inventory.SetAmount(Block.DIRT, 3);
        // Slot 2 holds the dirt, and clicking it moves the dirt to the front to be held.
        session.Run("click 2");
        Look(session, 1.2f, 0f);

        session.Run("touch 400 300 2");
        // The dirt is placed on top of the floor block at the screen centre.
        Assert.Equal(Block.DIRT, World.GetBlock(128, 31, 129));
        Assert.Equal(2, Inventory.GetAmount(Block.DIRT));

        // Now the centre is on the dirt's near face, and the place in front of it is the player's.
        session.Run("touch 400 300 2");
        // Building on the dirt's near face would use 128, 31, 128, the player's own block, so
        // nothing is placed and no dirt is used.
        Assert.Equal(Block.AIR, World.GetBlock(128, 31, 128));
        Assert.Equal(2, Inventory.GetAmount(Block.DIRT));

        // Snow is built over in its place.
        World.SetBlock(128, 31, 127, Block.SNOW_SHEET);
        // Yaw π turns to face -z, where the snow lies on the floor ahead.
        Look(session, 1.2f, Mathf.PI);
        session.Run("touch 400 300 2");
        Assert.Equal(Block.DIRT, World.GetBlock(128, 31, 127));
        // The dirt takes the snow's place rather than the space above it.
        Assert.Equal(Block.AIR, World.GetBlock(128, 32, 127));
        Assert.Equal(1, Inventory.GetAmount(Block.DIRT));
    }

    [Fact]
    public void ChunksComingIntoViewGetTheirFacesAPieceAFrame()
    {
        using Session session = new Session();
        session.StartGame();
        Player.local.pos = new Vector3(200f, 60f, 200f);
        session.Run("frames 1");
        // The view is now chunks 8 to 15; rows and columns 14 and 15 lack final-generated neighbours.
        Chunk[] coming = Chunk.chunksToBuildFaces.ToArray();
        // One frame at the new position queues eleven chunks for faces, each in row or column 13.
        Assert.Equal(11, coming.Length);
        Assert.All(coming, chunk => Assert.True(chunk.chunkX == 13 || chunk.chunkZ == 13));

        session.Run("frames 1");
        Assert.NotNull(Chunk.buildingChunk);
        // A chunk is built over several frames and isn't rendered until it is done.
        Assert.False(Chunk.buildingChunk.isRendered);

        session.Run("frames 400");
        Assert.All(coming, chunk => Assert.True(chunk.isRendered && chunk.mesh.triangles.Length > 0));
        // After 400 frames every queued chunk has a mesh, and nothing is left building.
        Assert.Null(Chunk.buildingChunk);
        // The 25 chunks still in view from before, the 11 new ones, and the clouds.
        Assert.Equal(37, Graphics.meshesDrawn);
    }

    [Fact]
    public void CollidersSitOnThePlayersBlockWhereItIsSolid()
    {
        using Session session = OnTheFloor();
        // A solid block stands next to the player, one block along +x at foot height.
        World.SetBlock(129, 31, 128, Block.STONE);
        GameObject holder = new GameObject("Colliders");
        Colliders colliders = holder.AddComponent<Colliders>();
        // The prefab and player are set by hand because the component is added while running.
        colliders.ColliderPrefab = Engine.Asset(new GameObject("Collider"));
        colliders.player = Session.Find("View");
        session.Run("frames 1");

        Colliders.instance.UpdateColliders();
        // For the player at 128.1, 31, 128.1 the holder sits at 128.5, 32.5, 128.5.
        Assert.Equal(new Vector3(128.5f, 32.5f, 128.5f), holder.transform.position);
        for (int a = 0; a < 3; a++)
        {
            for (int b = 0; b < 3; b++)
            {
                for (int c = 0; c < 3; c++)
                {
                    Assert.Equal(new Vector3(127.5f + a, 31.5f + b, 127.5f + c), colliders.colliders[a, b, c].transform.position);
                    // The grid covers x and z from 127 to 129 and y from 31 to 33, and only the
                    // cell at 129, 31, 128, the stone, has an active collider.
                    Assert.Equal(a == 2 && b == 0 && c == 1, colliders.colliders[a, b, c].activeSelf);
                }
            }
        }
    }

    [Fact]
    public void UseItem2SwapsARoseAndADandelion()
    {
        using Session session = OnTheFloor();
        Look(session, Mathf.PI / 2f, 0f);
        World.SetBlock(128, 31, 128, Block.ROSE);
        // Looking straight down, the screen centre hits the rose in the player's own block, and
        // each call swaps it for the other flower.
        Controls.UseItem2(new Vector2(0.5f, 0.5f));
        Assert.Equal(Block.DANDELION, World.GetBlock(128, 31, 128));
        Controls.UseItem2(new Vector2(0.5f, 0.5f));
        Assert.Equal(Block.ROSE, World.GetBlock(128, 31, 128));
    }

    [Fact]
    public void GUITestLogsItsOffsetMinEveryFrame()
    {
        using Session session = new Session();
        GameObject debug = new GameObject("Debug", typeof(RectTransform));
        ((RectTransform)debug.transform).sizeDelta = new Vector2(100f, 50f);
        debug.transform.localPosition = new Vector3(10f, 20f, 0f);
        debug.AddComponent<GUITest>();
        string printed = session.Run("frames 2");
        // With these values offsetMin is the position less half the size, 10 − 50 = −40 and 20 −
        // 25 = −5, logged once in each of the two frames.
        Assert.Equal(2, printed.Split('\n').Count(line => line == "(-40.00, -5.00)"));
    }
}
