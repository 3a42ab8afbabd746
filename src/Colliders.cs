/*
 * Keeps a 3 by 3 by 3 grid of collider objects around the player's block. The colliders are
 * created once in Start. Each UpdateColliders call moves the grid to the player's current block
 * and turns each collider on only where the world block it covers is solid.
 */
using UnityEngine;

public class Colliders : MonoBehaviour 
{
    public static Colliders instance;


	public GameObject ColliderPrefab;

	public GameObject player;

	public GameObject[,,] colliders = new GameObject[3, 3, 3];

	// Use this for initialization
	void Start () 
	{
        instance = this;
		for (int a = 0; a < 3; a++)
		{
			for (int b = 0; b < 3; b++)
			{
				for (int c = 0; c < 3; c++)
				{
					colliders[a, b, c] = GameObject.Instantiate(ColliderPrefab, new Vector3(a - 1, b - 1, c - 1), Quaternion.identity) as GameObject;
					colliders[a, b, c].transform.SetParent(transform);
                    
				}
			}
		}
	}


	public void UpdateColliders()
	{
		Vector3 playerPos = player.transform.position;

		int playerFlX = Mathf.FloorToInt(playerPos.x);
		int playerFlY = Mathf.FloorToInt(playerPos.y);
		int playerFlZ = Mathf.FloorToInt(playerPos.z);

		// The offset of 0.5 centres the grid on the player's block, since world blocks span whole
		// units.
		transform.position = new Vector3(playerFlX + 0.5f, playerFlY + 0.5f, playerFlZ + 0.5f);

		for (int a = 0; a < 3; a++)
		{
			for (int b = 0; b < 3; b++)
			{
				for (int c = 0; c < 3; c++)
				{
					GameObject collider = colliders[a, b, c];

					// Index 0..2 maps to the offset -1..+1 from the player's block.
					int x = playerFlX + a - 1;
					int y = playerFlY + b - 1;
					int z = playerFlZ + c - 1;

					collider.SetActive(World.GetBlock(x, y, z).solid);
				}
			}
		}
	}
}
