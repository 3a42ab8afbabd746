/// <summary>
/// How MiniChunk meshes a block. Normal is StandardCube under another name: both are unit cubes,
/// so glass, with height 0, is still drawn whole.
/// </summary>
public enum DrawMethod
{
    StandardCube,
    Normal = StandardCube,
    Flattened,
    Special
}
