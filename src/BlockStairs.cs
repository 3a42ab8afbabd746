/// <summary>
/// Block subclass that forwards all constructor arguments to Block unchanged and overrides
/// SpecialDraw with an empty body, so it adds no extra drawing.
/// </summary>
public class BlockStairs : Block {

    public BlockStairs(int id, bool transparent, bool solid, bool raycastSolid, bool breakable, DrawMethod drawMethod, int height, int textureX, int textureY, int textureTopX, int textureTopY, int textureBotX, int textureBotY, string iconName) : base(id, transparent, solid, raycastSolid, breakable, drawMethod, height, textureX, textureY, textureTopX, textureTopY, textureBotX, textureBotY, iconName) {
    }

    public override void SpecialDraw() {

    }
}
