/*
 * Describes each block kind as one static instance holding physics flags, a draw method,
 * texture-atlas UV corners for the side, top and bottom faces, ray and collision boxes, and item
 * data. Each constructor registers its block in fromID by id, and chained Set calls then adjust
 * optional traits. Init fills the shared shading table sideColors. GenerateIcons later walks
 * fromID to give each named block an inventory sprite, by loading a prepared image, cutting its
 * atlas cell, or rendering it through CubeRenderer. Subclasses override SpecialDraw for non-cube
 * shapes.
 */
using UnityEngine;

public class Block {

    public readonly byte id;
    public readonly bool solid;
    public readonly bool raycastSolid;
    public readonly bool breakable;
    public readonly bool visible;
    public readonly bool transparent;
    public readonly bool opaque;
    public readonly DrawMethod drawMethod;

    public Vector3[] drawVerticies;
    public int[] drawTrigs;

    /// <summary>
    /// UV corners of the side face's atlas cell: the base corner, then the corners one cell further
    /// along X, along Y, and along both; the atlas is treated as 8 by 8 cells, so each step is 1/8.
    /// </summary>
    public readonly Vector2 texturePos;
    public readonly Vector2 texturePosX;
    public readonly Vector2 texturePosY;
    public readonly Vector2 texturePosXY;

    /// <summary>
    /// The same four corners, taken from the top-face cell.
    /// </summary>
    public readonly Vector2 textureTopPos;
    public readonly Vector2 textureTopPosX;
    public readonly Vector2 textureTopPosY;
    public readonly Vector2 textureTopPosXY;

    /// <summary>
    /// The same four corners, taken from the bottom-face cell.
    /// </summary>
    public readonly Vector2 textureBotPos;
    public readonly Vector2 textureBotPosX;
    public readonly Vector2 textureBotPosY;
    public readonly Vector2 textureBotPosXY;

    public readonly string iconName;

    public bool isPickaxe = false;
    /// <summary>
    /// Set by SetIsPickaxe; the stock pickaxes go 1, 0.5, 0.25 and 0 from stone to diamond.
    /// </summary>
    public float mineSpeed;
    public bool collectable = true;

    public Material icon;
    public Sprite iconSprite;
    public Sprite iconSpriteActive;

    public bool instantBreak = false;

    public bool canFloat = true;
    public bool crushable = false;
    public bool placeCrushable = false;
    
    /// <summary>
    /// Filled by SetChildren; the GENERIC_ blocks list their oak, birch and pine variants here.
    /// </summary>
    public Block[] children = null;

    /// <summary>
    /// Registry indexed by byte id, written by the constructor, so it is declared above the block
    /// instances. A later block with the same id replaces the earlier entry.
    /// </summary>
    public static Block[] fromID = new Block[256];

    /// <summary>
    /// Six rows in bright/dark pairs, each with three shades that darken toward black; filled by
    /// Init, so every entry reads as the zero color until Init runs.
    /// </summary>
    public static Color32[,] sideColors = new Color32[6, 3];
    public static Material[] icons = new Material[256];
    /// <summary>
    /// Loaded by GenerateIcons from Resources "Sprites/empty slot".
    /// </summary>
    public static Sprite nothingIcon;

    /// <summary>
    /// One box for ray hits, given as a corner and a size in block units; it defaults to the full
    /// unit cube.
    /// </summary>
    public Bounds raycastBounds;
    /// <summary>
    /// Zero or more collision boxes; an empty array, as SetCollisionBounds() with no arguments
    /// produces, means the block collides with nothing.
    /// </summary>
    public Bounds[] collisionBounds;

    public bool flatIcon = false;

    /// <summary>
    /// True for opaque blocks and for every Flattened block, so slabs and snow sheets count as
    /// bottom-opaque even though they are transparent.
    /// </summary>
    public readonly bool bottomOpaque;
    /// <summary>
    /// Height in sixteenths of a block; heightDecimal is the fraction, so 8 gives 0.5 for slabs and
    /// 2 gives 0.125 for snow sheets.
    /// </summary>
    public readonly int height;
    public readonly float heightDecimal;

    public static readonly Color ItemSlotColor = Color.white;
    public static readonly Color ItemSlotActiveColor = new Color(0f, 139f/255f, 1f, 1f);

    /// <summary>
    /// AIR and NULLBLOCK take ids 0 and 1. They have no icon name, so GenerateIcons skips them, and
    /// they get empty collision lists.
    /// </summary>
    public static readonly Block AIR = new Block(0, true, false, false, false, DrawMethod.StandardCube, 0, 0, 0, 0, 0, 0, 0, string.Empty).SetCollectable(false).SetCollisionBounds().SetCrushable(true).SetPlaceCrushable(true);
    public static readonly Block NULLBLOCK = new Block(1, false, false, false, false, DrawMethod.StandardCube, 0, 0, 0, 0, 0, 0, 0, string.Empty).SetCollectable(false).SetCollisionBounds().SetCrushable(true).SetPlaceCrushable(true);

    /// <summary>
    /// After the draw method come the height in sixteenths, then the side, top and bottom atlas
    /// cells as column and row. GRASS, for example, uses side (2,0), top (1,0) and bottom (3,0),
    /// the same cell as DIRT.
    /// </summary>
    public static readonly Block DIRT = new Block(2, false, true, true, true, DrawMethod.StandardCube, 16, 3, 0, 3, 0, 3, 0, "Dirt");
    public static readonly Block STONE = new Block(3, false, true, true, true, DrawMethod.StandardCube, 16, 4, 0, 4, 0, 4, 0, "Stone");
    public static readonly Block GRASS = new Block(4, false, true, true, true, DrawMethod.StandardCube, 16, 2, 0, 1, 0, 3, 0, "Grass");
    public static readonly Block BEDROCK = new Block(5, false, true, true, false, DrawMethod.StandardCube, 16, 5, 0, 5, 0, 5, 0, string.Empty).SetCollectable(false);

    /// <summary>
    /// Pickaxes have height 0 and are neither solid nor breakable. Their cells sit in row 4, and
    /// flatIcon makes GenerateIcons cut their icons straight from the atlas.
    /// </summary>
    public static readonly Block PICK_STONE = new Block(6, false, false, false, false, DrawMethod.StandardCube, 0, 0, 4, 0, 4, 0, 4, "Stone Pk").SetIsPickaxe(1f).SetFlatIcon(true);
    public static readonly Block PICK_COPPER = new Block(7, false, false, false, false, DrawMethod.StandardCube, 0, 1, 4, 1, 4, 1, 4, "Copper Pk").SetIsPickaxe(0.5f).SetFlatIcon(true);
    public static readonly Block PICK_IRON = new Block(8, false, false, false, false, DrawMethod.StandardCube, 0, 2, 4, 2, 4, 2, 4, "Iron Pk").SetIsPickaxe(0.25f).SetFlatIcon(true);
    public static readonly Block PICK_DIAMOND = new Block(9, false, false, false, false, DrawMethod.StandardCube, 0, 3, 4, 3, 4, 3, 4, "Diamond Pk").SetIsPickaxe(0f).SetFlatIcon(true);

    public static readonly Block OAK_LEAF = new Block(10, false, true, true, true, DrawMethod.StandardCube, 16, 6, 0, 6, 0, 6, 0, "Oak Leaf").SetCollectable(false).SetInstantBreak(true);
    public static readonly Block OAK_LOG = new Block(11, false, true, true, true, DrawMethod.StandardCube, 16, 7, 0, 0, 1, 0, 1, "Oak Log");

    public static readonly Block ORE_COPPER = new Block(12, false, true, true, true, DrawMethod.StandardCube, 16, 2, 1, 2, 1, 2, 1, "Copper");
    public static readonly Block ORE_IRON = new Block(13, false, true, true, true, DrawMethod.StandardCube, 16, 3, 1, 3, 1, 3, 1, "Iron");
    public static readonly Block ORE_DIAMOND = new Block(14, false, true, true, true, DrawMethod.StandardCube, 16, 4, 1, 4, 1, 4, 1, "Diamond");
    public static readonly Block ORE_COAL = new Block(15, false, true, true, true, DrawMethod.StandardCube, 16, 5, 1, 5, 1, 5, 1, "Coal");
    public static readonly Block ORE_GOLD = new Block(16, false, true, true, true, DrawMethod.StandardCube, 16, 6, 1, 6, 1, 6, 1, "Gold");

    public static readonly Block OAK_WOOD = new Block(17, false, true, true, true, DrawMethod.StandardCube, 16, 1, 1, 1, 1, 1, 1, "Oak Wood");

    public static readonly Block SAND = new Block(18, false, true, true, true, DrawMethod.StandardCube, 16, 7, 1, 7, 1, 7, 1, "Sand");

    public static readonly Block CACTUS = new Block(19, false, true, true, true, DrawMethod.StandardCube, 16, 0, 2, 1, 2, 1, 2, "Cactus").SetCanFloat(false);

    public static readonly Block SNOW_BLOCK = new Block(20, false, true, true, true, DrawMethod.StandardCube, 16, 3, 2, 2, 2, 3, 0, "Snow Block");

    public static readonly Block PINE_LEAF = new Block(21, false, true, true, true, DrawMethod.StandardCube, 16, 5, 2, 5, 2, 5, 2, "Pine Leaf").SetCollectable(false).SetInstantBreak(true);
    public static readonly Block PINE_LOG = new Block(22, false, true, true, true, DrawMethod.StandardCube, 16, 4, 2, 0, 3, 0, 3, "Pine Log");
    public static readonly Block PINE_WOOD = new Block(23, false, true, true, true, DrawMethod.StandardCube, 16, 1, 3, 1, 3, 1, 3, "Pine Wood");

    public static readonly Block BIRCH_LEAF = new Block(24, false, true, true, true, DrawMethod.StandardCube, 16, 7, 2, 7, 2, 7, 2, "Birch Leaf").SetCollectable(false).SetInstantBreak(true);
    public static readonly Block BIRCH_LOG = new Block(25, false, true, true, true, DrawMethod.StandardCube, 16, 6, 2, 2, 3, 2, 3, "Birch Log");
    public static readonly Block BIRCH_WOOD = new Block(26, false, true, true, true, DrawMethod.StandardCube, 16, 3, 3, 3, 3, 3, 3, "Birch Wood");

    /// <summary>
    /// The generic group blocks use atlas cell (0,0), which leaves them not visible, and they list
    /// their concrete variants as children.
    /// </summary>
    public static readonly Block GENERIC_LEAF = new Block(27, false, false, false, false, DrawMethod.StandardCube, 16, 0, 0, 0, 0, 0, 0, "Leaf").SetChildren(OAK_LEAF, BIRCH_LEAF, PINE_LEAF);
    public static readonly Block GENERIC_LOG = new Block(28, false, false, false, false, DrawMethod.StandardCube, 16, 0, 0, 0, 0, 0, 0, "Log").SetChildren(OAK_LOG, BIRCH_LOG, PINE_LOG);
    public static readonly Block GENERIC_WOOD = new Block(29, false, false, false, false, DrawMethod.StandardCube, 16, 0, 0, 0, 0, 0, 0, "Wood").SetChildren(OAK_WOOD, BIRCH_WOOD, PINE_WOOD);

    public static readonly Block GLASS = new Block(30, true, true, true, true, DrawMethod.StandardCube, 0, 4, 3, 4, 3, 4, 3, "Glass");

    /// <summary>
    /// The plant blocks use BlockDandelion so that SpecialDraw draws a cross. The dandelion and
    /// rose ray box spans 0.25 to 0.75 across and up to 0.625 high, and none of the plants has
    /// collision boxes.
    /// </summary>
    public static readonly Block DANDELION = new BlockDandelion(31, true, false, true, true, DrawMethod.Special, 0, 5, 3, 5, 3, 5, 3, "Dandelion").SetInstantBreak(true).SetRaycastBounds(new Vector3(0.25f, 0f, 0.25f), new Vector3(0.5f, 0.625f, 0.5f)).SetCrushable(true).SetCanFloat(false).SetFlatIcon(true).SetCollisionBounds();
    public static readonly Block ROSE = new BlockDandelion(32, true, false, true, true, DrawMethod.Special, 0, 6, 3, 6, 3, 6, 3, "Rose").SetInstantBreak(true).SetRaycastBounds(new Vector3(0.25f, 0f, 0.25f), new Vector3(0.5f, 0.625f, 0.5f)).SetCrushable(true).SetCanFloat(false).SetFlatIcon(true).SetCollisionBounds();
    public static readonly Block DEAD_BUSH = new BlockDandelion(33, true, false, true, true, DrawMethod.Special, 16, 7, 3, 7, 3, 7, 3, "Dead Bush").SetInstantBreak(true).SetCrushable(true).SetCanFloat(false).SetFlatIcon(true).SetCollisionBounds();

    /// <summary>
    /// Slabs are Flattened with height 8 and use a half-height box, from the corner up to 0.5, for
    /// both ray hits and collision.
    /// </summary>
    public static readonly Block SLAB_OAK = new BlockSlab(34, true, true, true, true, DrawMethod.Flattened, 8, 1, 1, 1, 1, 1, 1, "Oak Slab").SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f)).SetCollisionBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f));
    public static readonly Block SLAB_PINE = new BlockSlab(35, true, true, true, true, DrawMethod.Flattened, 8, 1, 3, 1, 3, 1, 3, "Pine Slab").SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f)).SetCollisionBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f));
    public static readonly Block SLAB_BIRCH = new BlockSlab(36, true, true, true, true, DrawMethod.Flattened, 8, 3, 3, 3, 3, 3, 3, "Birch Slab").SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f)).SetCollisionBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f));
    public static readonly Block SLAB_STONE = new BlockSlab(37, true, true, true, true, DrawMethod.Flattened, 8, 4, 0, 4, 0, 4, 0, "Stone Slab").SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f)).SetCollisionBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 1f));

    /// <summary>
    /// The snow sheet stays a plain Block. It is 2 sixteenths high, has a matching 0.125-high ray
    /// box, and has no collision boxes.
    /// </summary>
    public static readonly Block SNOW_SHEET = new Block(38, true, false, true, true, DrawMethod.Flattened, 2, 2, 2, 2, 2, 2, 2, "Snow").SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 0.125f, 1f)).SetCrushable(true).SetPlaceCrushable(true).SetInstantBreak(true).SetCanFloat(false).SetCollisionBounds();


    public Block(int id, bool transparent, bool solid, bool raycastSolid, bool breakable, DrawMethod drawMethod, int height, int textureX, int textureY, int textureTopX, int textureTopY, int textureBotX, int textureBotY, string iconName) {
        this.id = (byte)id;
        this.solid = solid;
        this.raycastSolid = raycastSolid;
        this.breakable = breakable;
        this.iconName = iconName;
        // A side cell of (0,0) marks the block as not visible; AIR and the generic group blocks
        // are built this way.
        if (textureX == 0 && textureY == 0 && this != NULLBLOCK) {
            visible = false;
        }
        else {
            visible = true;
        }
        this.transparent = transparent;
        opaque = !transparent;
        this.drawMethod = drawMethod;
        this.height = height;
        heightDecimal = this.height / 16f;
        bottomOpaque = opaque || drawMethod == DrawMethod.Flattened;
        // Flattened blocks take only the lower half of the side cell in V. Cell (1,1), for
        // example, spans V 0.125 to 0.1875 instead of 0.125 to 0.25.
        if (this.drawMethod != DrawMethod.Flattened) {
            texturePos = new Vector2(textureX / 8f, textureY / 8f);
            texturePosX = new Vector2((textureX + 1) / 8f, textureY / 8f);
            texturePosY = new Vector2(textureX / 8f, (textureY + 1) / 8f);
            texturePosXY = new Vector2((textureX + 1) / 8f, (textureY + 1) / 8f);
        }
        else {
            texturePos = new Vector2(textureX / 8f, textureY / 8f);
            texturePosX = new Vector2((textureX + 1) / 8f, textureY / 8f);
            texturePosY = new Vector2(textureX / 8f, (textureY + 0.5f) / 8f);
            texturePosXY = new Vector2((textureX + 1) / 8f, (textureY + 0.5f) / 8f);
        }

        textureTopPos = new Vector2(textureTopX / 8f, textureTopY / 8f); 
        textureTopPosX = new Vector2((textureTopX + 1) / 8f, textureTopY / 8f);
        textureTopPosY = new Vector2(textureTopX / 8f, (textureTopY + 1) / 8f);
        textureTopPosXY = new Vector2((textureTopX + 1) / 8f, (textureTopY + 1) / 8f);

        textureBotPos = new Vector2(textureBotX / 8f, textureBotY / 8f); 
        textureBotPosX = new Vector2((textureBotX + 1) / 8f, textureBotY / 8f);
        textureBotPosY = new Vector2(textureBotX / 8f, (textureBotY + 1) / 8f);
        textureBotPosXY = new Vector2((textureBotX + 1) / 8f, (textureBotY + 1) / 8f);

        // Full unit-cube defaults; any chained Set calls made after construction replace them.
        this.SetRaycastBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
        this.SetCollisionBounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f));

        // Registered last, once every field is set; the id is cast to byte, so values above 255
        // wrap around.
        fromID[this.id] = this;
    }

    /// <summary>
    /// Must run before sideColors is read. Each drop gives one bright/dark row pair, shifted so the
    /// largest drop reaches full brightness. With drops 0.3, 0.5 and 0.15, the largest is 0.5, so
    /// the pairs are 0.8/0.5, 1.0/0.5 and 0.65/0.5, and every dark shade lands at 1 minus the
    /// largest drop.
    /// </summary>
    public static void Init() {
        float[] targetedSideBrightnessPercent = new float[]{0.3f, 0.5f, 0.15f};
        float largestDrop = targetedSideBrightnessPercent[0];
        for (int i = 1; i < targetedSideBrightnessPercent.Length; i++){
            if (targetedSideBrightnessPercent[i] > largestDrop)
            {
                largestDrop = targetedSideBrightnessPercent[i];
            }
        }
        for (int i = 0; i < targetedSideBrightnessPercent.Length; i++) {

            float bright = 1 - largestDrop + targetedSideBrightnessPercent[i];
            float dark = bright - targetedSideBrightnessPercent[i];

            sideColors[i * 2, 0] = new Color(bright, bright, bright);
            sideColors[i * 2 + 1, 0] = new Color(dark, dark, dark);
            // Columns 1 and 2 darken the same shade 40% and 80% toward black, so 0.8 becomes 0.48
            // and 0.16.
            sideColors[i * 2, 1] = Color.Lerp(sideColors[i * 2, 0], Color.black, 0.4f);
            sideColors[i * 2 + 1, 1] = Color.Lerp(sideColors[i * 2 + 1, 0], Color.black, 0.4f);
            sideColors[i * 2, 2] = Color.Lerp(sideColors[i * 2, 0], Color.black, 0.8f);
            sideColors[i * 2 + 1, 2] = Color.Lerp(sideColors[i * 2 + 1, 0], Color.black, 0.8f);
        }
    }
    
    /// <summary>
    /// Reads MainMenu.blockTextures.mainTexture, so that material must already be set, and it only
    /// sees blocks already registered in fromID.
    /// </summary>
    public static void GenerateIcons(GameObject renderLeft, GameObject renderRight, GameObject renderTop, GameObject renderCamera) {
        CubeRenderer renders = renderCamera.GetComponent<CubeRenderer>();
        renders.Init();

        int textureSize = MainMenu.blockTextures.mainTexture.width;
        // Pixel size of one atlas cell, the atlas being 8 cells wide; a 128-pixel texture gives
        // 16.
        int textureBlockSize = Mathf.RoundToInt(textureSize / 8f);

        nothingIcon = Resources.Load<Sprite>("Sprites/empty slot");

        for (int i = 0; i < fromID.Length; i++) {
            Block block = fromID[i];
            if (block == null) continue;
            string iconName = block.iconName;
            if (iconName == string.Empty || iconName == null) continue;
            // Turns the side UV back into a cell index and then into pixels. PICK_COPPER at
            // (0.125, 0.5) is cell (1,4), so with 16-pixel cells its rectangle starts at (16,64).
            float cellX = block.texturePos.x * 8;
            float cellY = block.texturePos.y * 8;
            int x = Mathf.RoundToInt(cellX * textureBlockSize);
            int y = Mathf.RoundToInt(cellY * textureBlockSize);
            Sprite sprite;
            // A prepared image under Resources/Sprites/Blocks named after iconName takes priority;
            // it sets only iconSprite and leaves iconSpriteActive untouched.
            Texture2D tex = Resources.Load("Sprites/Blocks/" + iconName) as Texture2D;
            if (tex != null) {
                sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0f, 0f));
                block.iconSprite = sprite;
            }
            else if (block.flatIcon) {
                sprite = Sprite.Create((Texture2D)MainMenu.blockTextures.mainTexture, new Rect(x, y, textureBlockSize, textureBlockSize), new Vector2(0f, 0f));
                block.iconSprite = sprite;
                block.iconSpriteActive = sprite;
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor) {
                CubeRenderer.block = block;
                renders.RenderTexture();
            }
			
			// Point filtering keeps the icon's pixels sharp when it is scaled.
			if (block.iconSprite != null)
				block.iconSprite.texture.filterMode = FilterMode.Point;
        }
    }

    /// <summary>
    /// Each Set method returns this, so traits can be chained onto a constructor call inside a
    /// static initializer.
    /// </summary>
    public Block SetIsPickaxe(float speed) {
        isPickaxe = true;
        mineSpeed = speed;
        return this;
    }

    public Block SetCollectable(bool collectable) {
        this.collectable = collectable;
        return this;
    }

    public Block SetInstantBreak(bool instantBreak) {
        this.instantBreak = instantBreak;
        return this;
    }

    public Block SetCanFloat(bool canFloat) {
        this.canFloat = canFloat;
        return this;
    }

    public Block SetChildren(params Block[] children) {
        this.children = children;
        return this;
    }

    /// <summary>
    /// Takes the box's corner and size, not its center, because Bounds here is the project's own
    /// class.
    /// </summary>
    public Block SetRaycastBounds(Vector3 pos, Vector3 size) {
        raycastBounds = new Bounds(pos, size);
        return this;
    }

    /// <summary>
    /// Arguments are read as position and size pairs, so the count must be even; no arguments
    /// yields an empty array.
    /// </summary>
    public Block SetCollisionBounds(params Vector3[] vars) {
        collisionBounds = new Bounds[vars.Length / 2];
        for (int i = 0; i < vars.Length; i += 2) {
            collisionBounds[i/2] = new Bounds(vars[i], vars[i + 1]);
        }
        return this;
    }

    public Block SetCrushable(bool crushable) {
        this.crushable = crushable;
        return this;
    }

    public Block SetPlaceCrushable(bool placeCrushable) {
        this.placeCrushable = placeCrushable;
        return this;
    }

    public Block SetFlatIcon(bool flatIcon) {
        this.flatIcon = flatIcon;
        return this;
    }

    /// <summary>
    /// Hook for blocks drawn with a custom shape; the base version does nothing.
    /// </summary>
    public virtual void SpecialDraw() {
    }
}
