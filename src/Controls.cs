/*
 * Handles the player's in-game input and inventory UI. FixedUpdate runs down a shared break
 * cooldown and shows it as an image fill. UseItem raycasts from a viewport point and either mines
 * with a held pickaxe or places the held block, treating the first entry of Inventory.order as the
 * held item. The remaining button handlers open, close and switch the inventory tabs, grant a
 * reward and save the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class Controls : MonoBehaviour 
{
	////////////////////////////////////////
	// UI Elems

	public GameObject FullInventoryObject;

	public GameObject InventoryInventoryObject;
	public GameObject InventoryCraftingObject;
	public GameObject InventoryRewardsObject;

	public GameObject ButtonSelectInventoryObject;
	public GameObject ButtonSelectCraftingObject;
	public GameObject ButtonSelectRewardsObject;

	public static bool fullInvOpen;
	
	public GameObject CoolDownObject;
	
	/// <summary>
	/// Static copy of CoolDownObject, filled in by Start; FixedUpdate reads it, so Start must have
	/// run first.
	/// </summary>
	private static GameObject CoolDownObjectStatic;

	////////////////////////////////////////


	public static float lookSensitivity = 10;

	/// <summary>
	/// Seconds left before another block can be broken; breakBlockCooldownMax is the full length,
	/// used for the fill ratio.
	/// </summary>
	public static float breakBlockCooldown = 0.0f;
	public static float breakBlockCooldownMax = 1f;

	////////////////////////////////////////

	//////////////////
	// Buttons to Direction

	public static string dir = string.Empty;

	public void ButtonDown(string button)
    {       
    }
	public void ButtonUp(string button)
    {
        // Clears dir only if the released button is the one currently held, so releasing another
        // button leaves it set.
        if (dir == button)
		{
			dir = string.Empty;
		}
	}

	////////////////////////////////////////

	// Use this for initialization
	void Start()
	{
		Debug.Log(this.gameObject.name);
		Inventory.UpdateInvSlots();
		CoolDownObjectStatic = CoolDownObject;
	}

	// Update is called once per frame
	void Update() 
	{
		
	}

	void FixedUpdate()
	{
		breakBlockCooldown -= Time.fixedDeltaTime;

		if (breakBlockCooldown < 0)
		{
			breakBlockCooldown = 0;
		}

		Image image = CoolDownObjectStatic.GetComponent<Image>();

		// For example, 0.25 s left of a 1 s cooldown gives a fill of 0.25.
		image.fillAmount = breakBlockCooldown / breakBlockCooldownMax;

		// A zero max makes the division above NaN or infinite, so the fill is overwritten with 0.
		if (breakBlockCooldownMax <= 0)
		{
			image.fillAmount = 0f;
		}
	}

	public static void UseItem2(Vector2 touchPos)
	{
		Ray ray = Camera.main.ViewportPointToRay(touchPos);

		Raycast rc = Raycast.Cast(ray.origin, ray.direction, Player.local.reach);

		if (rc.hit)
		{
			// Swaps a rose and a dandelion into each other; any other hit block is left alone.
			if (World.GetBlock(rc.block) == Block.ROSE)
			{
				World.SetBlock(rc.block, Block.DANDELION);
			}
			else if (World.GetBlock(rc.block) == Block.DANDELION)
			{
				World.SetBlock(rc.block, Block.ROSE);
			}
		}
	}


	public static void UseItem(Vector2 touchPos)
	{
		Ray ray = Camera.main.ViewportPointToRay(touchPos);

		Raycast rc = Raycast.Cast(ray.origin, ray.direction, Player.local.reach);

		if (rc.hit)
		{
			int blockX = (int)rc.block.x;
			int blockY = (int)rc.block.y;
			int blockZ = (int)rc.block.z;

			// The cell next to the hit face, where a block would be placed; e.g. hit block (3, 10,
			// 5) with face (0, 1, 0) gives (3, 11, 5).
			int blockAtX = blockX + (int)rc.face.x;
			int blockAtY = blockY + (int)rc.face.y;
			int blockAtZ = blockZ + (int)rc.face.z;

			Block block = World.GetBlock(blockX, blockY, blockZ);

			Block holdItem = null;
			
			if (Inventory.order.Count > 0)
			{
				holdItem = Inventory.order[0];
			}

			if (holdItem != null)
			{
				if (holdItem.isPickaxe)
				{
					// Mining only happens when the cooldown has reached 0.
					if (breakBlockCooldown <= 0)
					{

						// Element 0 of the result is the number of items dropped. The inventory
						// and cooldown change only when it is above 0.
						int[] worldData = World.BreakBlock(blockX, blockY, blockZ);

						int amountDropped = worldData[0];

						if (amountDropped > 0)
						{
							int existingAmount = Inventory.GetAmount(block);
							
							Inventory.SetAmount(block, existingAmount  + amountDropped);

                            // A block that was not held before is moved with BringToSecond rather
                            // than BringToFront, so order[0], the held item, stays in place.
                            if (existingAmount <= 0)
                            {
                                Inventory.BringToSecond(block); 
                            }
							
							// Instant-break blocks leave the cooldown at 0; anything else starts a
							// cooldown of the pickaxe's mineSpeed.
							if (!block.instantBreak)
							{
								breakBlockCooldown = holdItem.mineSpeed;
								breakBlockCooldownMax = holdItem.mineSpeed;
							}
						}
					}
				}
				else
				{
					// A placeCrushable target is replaced in its own cell instead of the cell
					// beyond the hit face.
					if (block.placeCrushable)
					{
						blockAtX = blockX;
						blockAtY = blockY;
						blockAtZ = blockZ;
					}

					bool blockInsidePlayer = false;

					// Only solid items are checked against the player's bounding box, so non-solid
					// items can be placed where the player stands.
					if (holdItem.solid)
					{
						blockInsidePlayer = Entity.AABB(Player.local.pos.x, Player.local.pos.y, Player.local.pos.z,
			            Player.local.width, Player.local.height, Player.local.width, blockAtX, blockAtY, blockAtZ, holdItem);
					}

					if (!blockInsidePlayer)
					{
						var blockAt = World.GetBlock(blockAtX, blockAtY, blockAtZ);

						if (blockAt.placeCrushable)
						{
							// The target cell must itself be placeCrushable, and one item is taken
							// only if World.PlaceBlock reports success.
							if (World.PlaceBlock(blockAtX, blockAtY, blockAtZ, holdItem))
							{
								Inventory.SetAmount(holdItem, Inventory.GetAmount(holdItem) - 1);
							}
						}
					}
				}
			}
		}
	}

	public void InventorySelectLocal(int index)
	{
		InventorySelect(index);
	}

	public static void InventorySelect(int index)
	{
		// index is 1-based: 1 selects Inventory.order[0].
		index--;

		if (Inventory.order.Count > index)
		{
			var item = Inventory.order[index];

			Inventory.BringToFront(item);
		}
	}

	////////////////////////////////////////
	// Button

	public void OpenFullInventory()
	{
		// The recipe list is rebuilt only when a refresh has been requested.
		if (Crafting.requestRefresh)
		{
			Crafting.UpdateRecipes();
		}
		FullInventoryObject.SetActive(true);
		fullInvOpen = true;
	}
	public void CloseFullInventory()
	{
		FullInventoryObject.SetActive(false);
		fullInvOpen = false;
	}
	public void ToggleFullInventory()
	{
		if (fullInvOpen)
		{
			CloseFullInventory();
		}
		else
		{
			OpenFullInventory();
		}
	}


	public void SelectInventory()
	{
		InventoryInventoryObject.SetActive(true);
		InventoryCraftingObject.SetActive(false);
		InventoryRewardsObject.SetActive(false);

		// The button of the visible tab is disabled and the other two enabled; the two methods
		// below follow the same pattern.
		ButtonSelectInventoryObject.GetComponent<Button>().interactable = false;
		ButtonSelectCraftingObject.GetComponent<Button>().interactable = true;
		ButtonSelectRewardsObject.GetComponent<Button>().interactable = true;
    }
	public void SelectCrafting()
	{
		InventoryInventoryObject.SetActive(false);
		InventoryCraftingObject.SetActive(true);
		InventoryRewardsObject.SetActive(false);

		ButtonSelectInventoryObject.GetComponent<Button>().interactable = true;
		ButtonSelectCraftingObject.GetComponent<Button>().interactable = false;
		ButtonSelectRewardsObject.GetComponent<Button>().interactable = true;
    }
	public void SelectRewards()
	{
		InventoryInventoryObject.SetActive(false);
		InventoryCraftingObject.SetActive(false);
		InventoryRewardsObject.SetActive(true);

		ButtonSelectInventoryObject.GetComponent<Button>().interactable = true;
		ButtonSelectCraftingObject.GetComponent<Button>().interactable = true;
		ButtonSelectRewardsObject.GetComponent<Button>().interactable = false;
	}


	public void ClaimReward()
	{
		// After the ad call, one ORE_DIAMOND is added and the block is moved with BringToSecond.
		MainMenu.ShowVideoAdRaw();
		Inventory.SetAmount(Block.ORE_DIAMOND, Inventory.GetAmount(Block.ORE_DIAMOND) + 1);
		Inventory.BringToSecond(Block.ORE_DIAMOND);
	}
	public void Save()
	{
		MainMenu.SaveGame();
	}
}
