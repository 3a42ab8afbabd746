/*
 * Renders one block into a 128×128 texture for use as an icon. Init sets the camera's viewport and
 * builds a chunk holding stone at (1, 1, 1); after each camera render, OnPostRender puts the
 * static block in that cell, rebuilds the first mini mesh and the combined mesh, draws it and
 * copies the pixels into a new texture. RenderTexture forces that render, then saves the texture
 * as a PNG named after the block's iconName in a fixed folder, creating the folder if absent.
 */
using UnityEngine;
using System.IO;

public class CubeRenderer : MonoBehaviour
{
    public static Block block;
    static Chunk chunk;

    public Texture2D renderedTexture;
    public void Start()
    {
        Init();
    }
    public void Init()
    {
        GetComponent<Camera>().pixelRect = new Rect(0f, 0f, 128f, 128f);
        chunk = new Chunk(100, 100);
        chunk.blocks[1, 1, 1] = Block.STONE.id;
        chunk.BuildFaces(true);
    }
    public void OnPostRender()
    {

        // The static block must be set before each render.
        chunk.blocks[1, 1, 1] = block.id;
        chunk.minis[0].BuildFaces();
        chunk.CombineMeshes();

        MainMenu.blockTextures.SetPass(0);
        Graphics.DrawMeshNow(chunk.mesh, new Vector3(0, 0, -100), Quaternion.identity);


        renderedTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        if (Application.platform != RuntimePlatform.WindowsEditor)
        {
            renderedTexture.ReadPixels(new Rect(0f, 0f, 128f, 128f), 0, 0);
        }
        else
        {
            renderedTexture.ReadPixels(new Rect(0f, 13f, 128f, 128f), 0, 0);
        }
        renderedTexture.Apply();


    }

    public Texture2D RenderTexture()
    {
        this.GetComponent<Camera>().Render();
        byte[] bytes = renderedTexture.EncodeToPNG();
        if(!Directory.Exists("C:\\CubeCraftIcons\\"))
        {
            Directory.CreateDirectory("C:\\CubeCraftIcons\\");
        }
        File.WriteAllBytes("C:\\CubeCraftIcons\\" + block.iconName + ".png", bytes);
        return renderedTexture;

    }
}
