/// <summary>
/// Block subclass for the plant blocks; it passes every constructor argument to Block unchanged and
/// overrides SpecialDraw to hand itself to MiniChunk.DrawCross.
/// </summary>
public class BlockDandelion : Block {

    public BlockDandelion(int id, bool transparent, bool solid, bool raycastSolid, bool breakable, DrawMethod drawMethod, int height, int textureX, int textureY, int textureTopX, int textureTopY, int textureBotX, int textureBotY, string iconName) : base(id, transparent, solid, raycastSolid, breakable, drawMethod, height, textureX, textureY, textureTopX, textureTopY, textureBotX, textureBotY, iconName) {
    }

    public override void SpecialDraw() {
        MiniChunk.DrawCross(this);
    }
}
