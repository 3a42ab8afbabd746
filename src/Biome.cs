/// <summary>
/// Defines terrain biomes, each with a threshold value and the blocks used for its surface and the
/// layer beneath. Each constructor registers its instance in fromID by id. GetBiomeFromVal picks
/// the first registered biome, in id order, whose minVal exceeds a given value.
/// </summary>
public class Biome {
    public readonly byte id;
    public readonly float minVal;
    public readonly Block surfaceBlock;
    public readonly Block underBlock;

    public Biome(int id, float minVal, Block surfaceBlock, Block underBlock) {
        this.id = (byte) id;
        this.minVal = minVal;
        this.surfaceBlock = surfaceBlock;
        this.underBlock = underBlock;
        fromID[this.id] = this;
    }
    
    /// <summary>
    /// Declared above the biome instances so the array exists when their constructors write into
    /// it, since static initializers run in text order.
    /// </summary>
    public static Biome[] fromID = new Biome[256];
    
    public static readonly Biome DESERT = new Biome(0, 0.2f, Block.SAND, Block.SAND);
    public static readonly Biome FOREST = new Biome(1, 0.8f, Block.GRASS, Block.DIRT);
    public static readonly Biome FROZEN = new Biome(2, 1.0f, Block.SNOW_BLOCK, Block.DIRT);

    /// <summary>
    /// Relies on ids rising with minVal: 0.5 passes DESERT (0.2) and returns FOREST (0.8), while
    /// 1.0 or more matches nothing and falls back to FOREST.
    /// </summary>
    public static Biome GetBiomeFromVal(float val) {
        for (int i = 0; i < fromID.Length; i++) {
            if (fromID[i] != null && val < fromID[i].minVal)
                return fromID[i];
        }
        return FOREST;
    }
}
