/*
 * Builds and shows a generated chunk with clouds behind the main menu, counts down the play time
 * left before ads stop, and runs the menu and delete-world buttons. It also holds the static save
 * and load code for the classic world. SaveGame runs DoActualSaveGame on its own thread, and that
 * writes the bytes built by Serialize. LoadGame feeds the file to Deserialize, which rebuilds
 * World.chunks, the inventory and Player.local in the same order Serialize wrote them. The menu
 * timer is stored as a four-byte float in a separate general file, read in Start and written on
 * save and on pause.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class MainMenu : MonoBehaviour {

    /// <summary>
    /// Written as the first int of every save; Deserialize compares the value it reads back against
    /// 1 to decide whether each chunk carries a third flag byte.
    /// </summary>
    public static readonly int actualVersion = 1;

    /// <summary>
    /// Set by Deserialize to the version read from the file, so version 0 saves are read with two
    /// flag bytes per chunk instead of three.
    /// </summary>
    public static int readVersion = 0;

    /// <summary>
    /// Built in Start from Application.persistentDataPath, so none of the save paths are valid
    /// before the menu's Start has run.
    /// </summary>
    private static string gamePath;
    private static string filePath;
    private static string file;
    private static string fileName = "world1.dat";

    private static string fileGeneral;
    private static string fileGeneralName = "data.dat";

    //Temporary file name; used for safer saves
    private static string tempFile;
    private static string tempFileName = "tempFile.dat";
    
    public Material TexturesMaterial;
    public Material TexturesClouds;
    public static Material blockTextures;
    public static Material cloudTextures;

    public GameObject MainMenuButtons;
    public GameObject OptionsPanel;
    public GameObject DeleteWorldPanel;
    public GameObject TimeDisplayObject;
    public GameObject CubeRenderLeft;
    public GameObject CubeRenderRight;
    public GameObject CubeRenderTop;
    public GameObject CubeRenderCamera;

    /// <summary>
    /// Play time in seconds left before ads stop, 5400 being 90 minutes; FixedUpdate counts it
    /// down, and ShowAd skips ads once it drops below zero.
    /// </summary>
    public static float timeBeforeAdRemoval = 5400;

    /// <summary>
    /// Guards the check-and-set of savingGame in SaveGame, so two callers cannot both start a save
    /// thread.
    /// </summary>
    private static object saveGameLock = new object();

    /// <summary>
    /// Volatile, so the save thread's reset to false is seen by the threads that call SaveGame.
    /// </summary>
    private static volatile bool savingGame = false;
    
    /// <summary>
    /// The static material fields and Block.Init are set before any chunk is built, and the outer
    /// eight chunks are filled with air so that only the centre chunk (1, 1) gets generated content
    /// and faces.
    /// </summary>
    void Start() {
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        if (Application.platform != RuntimePlatform.WindowsEditor) {
            AppnextVideoAndroid.cacheInterstitial("YOUR_APPNEXT_PLACEMENT_ID", 0);
        }
        // The trailing slash lets the folder and file names below be joined by plain
        // concatenation.
        gamePath = Application.persistentDataPath + "/";
        filePath = gamePath + "worlds/classic/";
        file = filePath + fileName;
        fileGeneral = filePath + fileGeneralName;
        tempFile = filePath + tempFileName;
        long time = TimeMillis();
        blockTextures = TexturesMaterial;
        cloudTextures = TexturesClouds;
        Block.Init();
        Clouds.BuildCloudFaces();
        World.chunks = new Chunk[3, 3];
        FillChunkWithAir(0, 0);
        FillChunkWithAir(0, 1);
        FillChunkWithAir(0, 2);
        FillChunkWithAir(1, 0);
        FillChunkWithAir(1, 2);
        FillChunkWithAir(2, 0);
        FillChunkWithAir(2, 1);
        FillChunkWithAir(2, 2);
        Chunk chunk = new Chunk(1, 1);
        World.chunks[1, 1] = chunk;
        chunk.Generate(true);
        // The tree's x and z are fixed at 24, and y is one above the highest block at that column,
        // so the trunk starts on the surface.
        int x = 24;
        int z = 24;
        int y = World.GetHighestBlock(x, z) + 1;
        World.PlaceTree(x, y, z, Block.OAK_LOG, Block.OAK_LEAF);
        chunk.PopulateOres(Block.ORE_COPPER, 0.001f, 32);
        chunk.PopulateOres(Block.ORE_IRON, 0.001f, 32);
        chunk.PopulateOres(Block.ORE_GOLD, 0.001f, 32);
        chunk.PopulateOres(Block.ORE_DIAMOND, 0.001f, 32);
        // The height map is worked out after the tree and ores are placed, and faces are built
        // after that, so both see the final blocks.
        World.chunks[1, 1].CalculateHeightMap();
        chunk.BuildFaces(true);
        Chunk.CombineUncombinedChunks();
        Debug.Log((TimeMillis() - time) + "ms to prepare main menu chunk.");
        // The general file holds only the countdown, read from its first four bytes as a float;
        // without the file the default of 5400 stays.
        if (File.Exists(fileGeneral)) {
            timeBeforeAdRemoval = BitConverter.ToSingle(File.ReadAllBytes(fileGeneral), 0);
        }

        // Player.local must exist before LoadGame, because Deserialize writes position, velocity,
        // pitch and yaw into this object rather than making a new one.
        Player.local = new Player(Vector3.zero);
    }

    /// <summary>
    /// Each physics step takes the fixed step time off the countdown and shows it as
    /// minutes:seconds; for example, 65.5 seconds gives 1 minute and 5 seconds, shown as "1:05".
    /// </summary>
    void FixedUpdate() {
        timeBeforeAdRemoval -= Time.fixedDeltaTime;

        int minutes = Mathf.FloorToInt(timeBeforeAdRemoval / 60f);
        // Once the timer goes negative, -3 seconds gives floor(-0.05) = -1 minutes and -3 % 60 =
        // -3 seconds, so both are clamped to show "0:00".
        if (minutes < 0) {
            minutes = 0;
        }
        int seconds = Mathf.FloorToInt(timeBeforeAdRemoval % 60f);
        if (seconds < 0) {
            seconds = 0;
        }
        string stringSeconds = seconds.ToString();
        // Pads single-digit seconds, so 5 shows as "05".
        if (stringSeconds.Length <= 1) {
            stringSeconds = "0" + stringSeconds;
        }
        TimeDisplayObject.GetComponent<UnityEngine.UI.Text>().text = minutes + ":" + stringSeconds;
    }

    private static void FillChunkWithAir(int x, int z) {
        Chunk chunk = new Chunk(x, z);
        World.chunks[x, z] = chunk;
    }

    /// <summary>
    /// Only the centre chunk is drawn, and each SetPass picks the material used by the draw that
    /// follows it, so blocks use the block textures and clouds use the cloud textures.
    /// </summary>
    void OnPostRender() {
        blockTextures.SetPass(0);
        World.chunks[1, 1].Draw();
        cloudTextures.SetPass(0);
        Clouds.Draw();
    }

    public void StartGame() {
        // Item icons are rendered from the cube render objects before the loading scene replaces
        // this one.
        Block.GenerateIcons(CubeRenderLeft, CubeRenderRight, CubeRenderTop, CubeRenderCamera);
        Application.LoadLevel("loading");
    }

    /// <summary>
    /// Swaps the main buttons and the options panel, and in both cases hides the delete-world
    /// confirmation.
    /// </summary>
    public void Options(bool open) {
        if (open) {
            MainMenuButtons.SetActive(false);
            OptionsPanel.SetActive(true);
        }
        else {
            MainMenuButtons.SetActive(true);
            OptionsPanel.SetActive(false);
        }
        DeleteWorldPanel.SetActive(false);
    }

    public void DeleteWorld() {
        DeleteWorldPanel.SetActive(true);
    }

    public void CancelDeleteWorld() {
        DeleteWorldPanel.SetActive(false);
    }

    public void ConfirmDeleteWorld() {
        // With no world saved, perhaps not even its folder, there is nothing to delete.
        if (GameExists()) {
            File.Delete(file);
        }
        Debug.Log("World Deleted!!");
        // Closing the options also returns to the main buttons.
        Options(false);
    }
    
    //Returns the number of milliseconds since Jan. 1, 1970 (midnight UTC/GMT).
    public static long TimeMillis() {
        // Used here only to time how long the menu chunk takes to prepare.
        return (long) (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }

    public static bool GameExists() {
        return File.Exists(file);
    }

    public static void LoadGame() {
        Debug.Log("Loading Game");
        Deserialize(File.ReadAllBytes(file));
    }

    //so async saving does not work in local builds (where the user is not signed in, most likely) so we will do it in another thread
    public static bool SaveGame() {
        // Returns true when a save thread was started, and false when a save is already running,
        // in which case nothing new is written.
        lock (saveGameLock) {
            if (!savingGame) {
                savingGame = true;
                Thread thread = new Thread(DoActualSaveGame);
                // Set to the lowest priority so the save thread competes as little as possible
                // with the rest of the game.
                thread.Priority = System.Threading.ThreadPriority.Lowest;
                thread.Start();
                return true;
            } else {
                Debug.Log("Couldn't save game, game already saving!");
                return false;
            }
        }
    }
    
    private static void DoActualSaveGame() {
        // The flag, set by SaveGame, keeps a second save from starting while this one writes the
        // temp file; the lock is not held here, so SaveGame answers at once meanwhile.
        try {
            Debug.Log("Saving Game: " + file);
            if (!Directory.Exists(filePath)) {
                Directory.CreateDirectory(filePath);
            }

            // The world is written to the temp file first and moved over the world file only after
            // the write has finished, so an interrupted write leaves the old world file in place.
            if (File.Exists(tempFile)) {
                File.Delete(tempFile);
            }
            File.WriteAllBytes(tempFile, Serialize());
            File.Delete(file);
            File.Move(tempFile, file);

            // The same temp name is reused for the countdown, which is safe only because the world
            // file's move has already taken the temp file away.
            File.WriteAllBytes(tempFile, BitConverter.GetBytes(timeBeforeAdRemoval));
            File.Delete(fileGeneral);
            File.Move(tempFile, fileGeneral);
            Debug.Log("Game Saved");
        } finally {
            // Cleared even when an exception escapes, so a failed save refuses no later one.
            savingGame = false;
        }
    }
    
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            // Writes the timer straight to the general file without the temp-file step, so the ad
            // countdown survives the app being suspended; the folder is made if no save made it.
            Directory.CreateDirectory(filePath);
            File.WriteAllBytes(fileGeneral, BitConverter.GetBytes(timeBeforeAdRemoval));
        }
    }

    
    /// <summary>
    /// The buffer is sized from the chunk grid: each 3D array needs its bytes plus 12 header bytes
    /// for three int sizes, each 2D array its bytes plus 8 header bytes, the +1 terms cover flag
    /// bytes, and 65536 more is kept for the inventory and player state.
    /// </summary>
    private static Byte[] Serialize() {

        //Size of chunk arrays
        int arraySize = World.chunks.GetLength(0) * World.chunks.GetLength(1) * (Chunk.chunkWidth * Chunk.chunkWidth * Chunk.chunkHeight + 12)
        //2D chunk arrays
        	+ World.chunks.GetLength(0) * World.chunks.GetLength(1) * (Chunk.chunkWidth * Chunk.chunkWidth + 8 + 1)
        //BiomeMaps
            + World.chunks.GetLength(0) * World.chunks.GetLength(1) * (Chunk.chunkWidth * Chunk.chunkWidth + 8 + 1)
        //Block data arrays, and the third flag byte
            + World.chunks.GetLength(0) * World.chunks.GetLength(1) * (Chunk.chunkWidth * Chunk.chunkWidth * Chunk.chunkHeight + 12 + 1)
        //Extra buffer for inventory and other things
            + 65536;
        Byte[] data = new Byte[arraySize];
        int offset = 0;
        
        // The layout is an int version, two int grid sizes and then the chunks, so the first
        // chunk's flags start at offset 12.
        AddToBytesArray(data, BitConverter.GetBytes(actualVersion), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(World.chunks.GetLength(0)), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(World.chunks.GetLength(1)), ref offset);
        for (int x = 0; x < World.chunks.GetLength(0); x++) {
            for (int z = 0; z < World.chunks.GetLength(1); z++) {
                // Each chunk gets three one-byte flags: generated, final-generated, and
                // has-block-data; a null slot writes three false flags so the reader still steps
                // through every slot.
                if (World.chunks[x, z] != null) {
                    AddToBytesArray(data, BitConverter.GetBytes(World.chunks[x, z].isGenerated), ref offset);
                    AddToBytesArray(data, BitConverter.GetBytes(World.chunks[x, z].isFinalGenerated), ref offset);
                    AddToBytesArray(data, BitConverter.GetBytes(World.chunks[x, z].blockData != null), ref offset);
                    // For a generated chunk the blocks, the height map and the biomes follow, and
                    // block data comes after them only when the third flag is true; Deserialize
                    // reads them in exactly this order.
                    if (World.chunks[x, z].isGenerated) {
                        Serialize3DByteArray(data, World.chunks[x, z].blocks, ref offset);
                        Serialize2DByteArray(data, World.chunks[x, z].heightMap, ref offset);
                        Serialize2DByteArray(data, World.chunks[x, z].biomes, ref offset);
                    }
                    if (World.chunks[x, z].blockData != null) {
                        Serialize3DByteArray(data, World.chunks[x, z].blockData, ref offset);
                    }
                } else {
                    AddToBytesArray(data, BitConverter.GetBytes(false), ref offset);
                    AddToBytesArray(data, BitConverter.GetBytes(false), ref offset);
                    AddToBytesArray(data, BitConverter.GetBytes(false), ref offset);
                }
            }
        }

        //Inventory
        List<ItemStack> order = Inventory.GetItems();
        // The inventory is an int count followed by one int id and one int amount per stack.
        AddToBytesArray(data, BitConverter.GetBytes(order.Count), ref offset);
        for (int i = 0; i < order.Count; i++) {
            ItemStack stack = order[i];
            int blockID = stack.type.id;
            int blockQuantity = stack.amount;
            AddToBytesArray(data, BitConverter.GetBytes(blockID), ref offset);
            AddToBytesArray(data, BitConverter.GetBytes(blockQuantity), ref offset);
        }
        
        //Player Coordinates
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.pos.x), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.pos.y), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.pos.z), ref offset);

        //Player Velocity
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.vel.x), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.vel.y), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.vel.z), ref offset);
        
        //Player Pitch and Yaw
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.pitch), ref offset);
        AddToBytesArray(data, BitConverter.GetBytes(Player.local.yaw), ref offset);

        // Trimmed to the bytes actually written, so the file does not carry the unused part of the
        // oversized buffer.
        Byte[] finalData = new Byte[offset];
        Array.Copy(data, finalData, offset);
        return finalData;
    }

    /// <summary>
    /// Reads fields in the same order and with the same sizes Serialize wrote them; any change to
    /// one side has to be made on the other, or every later offset reads the wrong bytes.
    /// </summary>
    private static void Deserialize(Byte[] data) {
        int offset = 0;
        readVersion = BitConverter.ToInt32(data, offset);
        Debug.Log("Loading Game, readVersion: " + readVersion);
        offset += 4;

        int chunkArrayX = BitConverter.ToInt32(data, offset);
        offset += 4;
        int chunkArrayZ = BitConverter.ToInt32(data, offset);
        offset += 4;
        // The grid sizes come from the file rather than from a constant, so the loaded
        // World.chunks takes whatever shape was saved.
        World.chunks = new Chunk[chunkArrayX, chunkArrayZ];
        for (int x = 0; x < chunkArrayX; x++) {
            for (int z = 0; z < chunkArrayZ; z++) {
                Chunk chunk = new Chunk(x, z);
                chunk.isGenerated = BitConverter.ToBoolean(data, offset);
                offset++;
                chunk.isFinalGenerated = BitConverter.ToBoolean(data, offset);
                offset++;
                bool hasBlockData = false;
                if (readVersion >= 1) {
                    hasBlockData = BitConverter.ToBoolean(data, offset);
                    offset++;
                }
                // Only generated chunks are stored in the new grid; the other slots stay null.
                if (chunk.isGenerated) {
                    chunk.blocks = Deserialize3DByteArray(data, ref offset);
                    chunk.heightMap = Deserialize2DByteArray(data, ref offset);
                    chunk.biomes = Deserialize2DByteArray(data, ref offset);
                    World.chunks[x, z] = chunk;
                }
                // Block data is read even for a chunk that was not stored, because its bytes still
                // have to be skipped for the offset to reach the next chunk.
                if (hasBlockData) {
                    chunk.blockData = Deserialize3DByteArray(data, ref offset);
                }
            }
        }

        //Inventory
        int orderSize = BitConverter.ToInt32(data, offset);
        offset += 4;
        // The inventory is reset to empty lists, with quantities sized 256, before each saved
        // stack is set through Block.fromID by its id.
        Inventory.order = new List<Block>();
        Inventory.quantities = new int[256];
        for (int i = 0; i < orderSize; i++) {
            int blockID = BitConverter.ToInt32(data, offset);
            offset += 4;
            int blockQuantity = BitConverter.ToInt32(data, offset);
            offset += 4;

            Inventory.SetAmountRaw(Block.fromID[blockID], blockQuantity);
        }
        
        //Player Coordinates
        float playerX = BitConverter.ToSingle(data, offset);
        offset += 4;
        float playerY = BitConverter.ToSingle(data, offset);
        offset += 4;
        float playerZ = BitConverter.ToSingle(data, offset);
        offset += 4;

        //Player Velocity
        float playerVelX = BitConverter.ToSingle(data, offset);
        offset += 4;
        float playerVelY = BitConverter.ToSingle(data, offset);
        offset += 4;
        float playerVelZ = BitConverter.ToSingle(data, offset);
        offset += 4;
        
        //Player Pitch and Yaw
        float pitch = BitConverter.ToSingle(data, offset);
        offset += 4;
        float yaw = BitConverter.ToSingle(data, offset);
        offset += 4;

        Player.local.pos = new Vector3(playerX, playerY, playerZ);
        Player.local.vel = new Vector3(playerVelX, playerVelY, playerVelZ);
        Player.local.pitch = pitch;
        Player.local.yaw = yaw;
    }

    /// <summary>
    /// Writes the width and length as ints, then one byte per cell with x as the outer loop; a 2 by
    /// 3 array takes 8 + 6 = 14 bytes.
    /// </summary>
    private static void Serialize2DByteArray(Byte[] mainData, byte[,] data, ref int offset) {
        int width = data.GetLength(0);
        int length = data.GetLength(1);
        byte[] widthBytes = BitConverter.GetBytes(width), lengthBytes = BitConverter.GetBytes(length);
        
        AddToBytesArray(mainData, widthBytes, ref offset);
        AddToBytesArray(mainData, lengthBytes, ref offset);

        for (int x = 0; x < width; x++) {
            for (int z = 0; z < length; z++) {
                mainData[offset++] = data[x, z];
            }
        }
    }

    /// <summary>
    /// Writes three int sizes, then the cells in x, y, z order; Deserialize3DByteArray reads them
    /// back in the same nesting.
    /// </summary>
    private static void Serialize3DByteArray(Byte[] mainData, byte[,,] data, ref int offset) {
        int width = data.GetLength(0);
        int height = data.GetLength(1);
        int length = data.GetLength(2);

        byte[] widthBytes = BitConverter.GetBytes(width), heightBytes = BitConverter.GetBytes(height), lengthBytes = BitConverter.GetBytes(length);

        AddToBytesArray(mainData, widthBytes, ref offset);
        AddToBytesArray(mainData, heightBytes, ref offset);
        AddToBytesArray(mainData, lengthBytes, ref offset);

        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < length; z++) {
                    mainData[offset++] = data[x, y, z];
                }
            }
        }
    }

    /// <summary>
    /// Copies newData in at startIndex and moves startIndex past it, which is how every write above
    /// advances the shared offset.
    /// </summary>
    private static void AddToBytesArray(Byte[] mainData, Byte[] newData, ref int startIndex) {
        for (int i = 0; i < newData.Length; i++) {
            mainData[i + startIndex] = newData[i];
        }
        startIndex = startIndex + newData.Length;
    }

    /// <summary>
    /// Reads the two sizes written by Serialize2DByteArray, then fills the cells in the same
    /// x-then-z order, leaving offset just past the array.
    /// </summary>
    private static byte[,] Deserialize2DByteArray(Byte[] mainData, ref int offset) {
        int width = BitConverter.ToInt32(mainData, offset);
        offset = offset + 4;
        int length = BitConverter.ToInt32(mainData, offset);
        offset = offset + 4;

        byte[,] data = new byte[width, length];

        for (int x = 0; x < width; x++) {
            for (int z = 0; z < length; z++) {
                data[x, z] = mainData[offset++];
            }
        }
        return data;
    }

    /// <summary>
    /// Mirrors Serialize3DByteArray: 12 header bytes, then width × height × length cell bytes.
    /// </summary>
    private static byte[,,] Deserialize3DByteArray(Byte[] mainData, ref int offset) {
        int width = BitConverter.ToInt32(mainData, offset);
        offset = offset + 4;
        int height = BitConverter.ToInt32(mainData, offset);
        offset = offset + 4;
        int length = BitConverter.ToInt32(mainData, offset);
        offset = offset + 4;

        byte[,,] data = new byte[width, height, length];

        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < length; z++) {
                    data[x, y, z] = mainData[offset++];
                }
            }
        }
        return data;
    }
    
    public static void ShowAd() {

        // Ads show only while the countdown is zero or above; once the player has used up the play
        // time, the call just logs.
        if (timeBeforeAdRemoval >= 0) {
            ForceShowAd();
        } else {
            Debug.Log("Ads disabled; player played enough");
        }
    }

    public static void ForceShowAd() {
        // Resets Test.timeSinceLastAd before showing the ad, and does so in the editor too, where
        // only a log line stands in for the ad.
        Test.timeSinceLastAd = 0;
        if (Application.platform != RuntimePlatform.WindowsEditor) {
            AppnextVideoAndroid.showInterstitial("YOUR_APPNEXT_PLACEMENT_ID", 0);
        } else {
            Debug.Log("[DISPLAY AD]/Ads disabled in editor.");
        }
    }

    public static void ShowVideoAdRaw() {
        // Shows a Unity Ads ad with no placement and no callbacks, without checking the countdown.
        Advertisement.Show(null, null);
        Debug.Log("Ad shown");
    }
}
