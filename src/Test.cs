/*
 * Connects the scene to the game's static systems: Start copies inspector objects into static
 * fields read elsewhere, such as by Player, builds the inventory slot grid, then starts inventory
 * and crafting. Update advances chunk face building and world logic, OnPostRender draws chunks and
 * clouds with their materials after the camera renders, and FixedUpdate counts time toward ads and
 * autosaves and steps the world.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
	public GameObject CraftingList;
	public GameObject SlotsContainerObject;
	public GameObject SlotsInnerObject;
	public GameObject SlotPrefab;
	public GameObject view;
	public GameObject DPadBackround;
	public GameObject[] OtherUISolids;
	public static GameObject sView;
	public static GameObject sDPadBackground;
	public static GameObject[] sOtherUISolids;

	public readonly static float timeBetweenAds = 2 * 60;
	public static float timeSinceLastAd = 0;

	public readonly static float timeBetweenAutosaves = 45;
	public static float timeSinceLastAutosave = 0;

	public GameObject[] HotbarObjects;

	/// <summary>
	/// The first five inventory slots belong to the hotbar; Start increments this as it makes grid
	/// slots, so afterwards it equals the total slot count. minSlots asks for at least 28 grid
	/// slots.
	/// </summary>
	static int slotIDOffset = 5;
	static int minSlots = 33 - slotIDOffset;

	void Start ()
	{
		sView = view;
		sDPadBackground = DPadBackround;
		sOtherUISolids = OtherUISolids;

		RectTransform parentRT = (RectTransform)SlotsContainerObject.transform;
		RectTransform innerRT = (RectTransform)SlotsInnerObject.transform;
		RectTransform slotRT = (RectTransform)SlotPrefab.transform;

		float parentWidth = parentRT.rect.width + 2 - 1; //+2 for reduced width of scrollbar by ~1 unit, -1 for width of 1 pixel border

		float slotWidth = slotRT.sizeDelta.x + 1; //+1 for border
		float slotHeight = slotRT.sizeDelta.y + 1; //+1 for border
		// A 300-wide container and 50-wide slots give parentWidth 301 and slotWidth 51, so 5
		// columns; spaceToUse = 301 - 5 - 254 = 42, shared as 10.5 across the 4 gaps, and ceil(28
		// / 5) = 6 rows make 30 grid slots.
		int slotsHorizontal = Mathf.FloorToInt (parentWidth / slotWidth);
		float spaceToUse = parentWidth - 5 - ((slotsHorizontal * slotWidth) - 1); //-5 to provide some padding, -1 to remove border padding for last slot
		float spacingPerSlot = spaceToUse / (slotsHorizontal - 1);
		float totalWidthSlot = slotWidth + spacingPerSlot;

		int slotsVertical = Mathf.CeilToInt (minSlots / (float)slotsHorizontal);

		int gridSlots = slotsHorizontal * slotsVertical;

		Inventory.invSlots = new GameObject[slotIDOffset + gridSlots];
		for (int i = 0; i < HotbarObjects.Length; i++) {
			Inventory.invSlots [i] = HotbarObjects [i];
		}

		float inventoryTop = 4f + slotsVertical * slotHeight;
		for (int y = 0; y < slotsVertical; y++) {
			// Rows run downward from the top of the content area.
			float yOffset = inventoryTop - (y * slotHeight) - slotHeight - 4f;
			for (int x = 0; x < slotsHorizontal; x++) {
				GameObject invSlot = (GameObject)Instantiate (SlotPrefab, new Vector3 (0, 0, 0), Quaternion.identity);
				invSlot.transform.SetParent (SlotsInnerObject.transform);
				float xOffset = 2f + x * totalWidthSlot - (parentWidth / 2) + slotWidth / 2;
				invSlot.transform.localPosition = new Vector3 (xOffset, yOffset, 0);
				invSlot.transform.localScale = new Vector3 (1, 1, 1);
				slotIDOffset++;
				// A grid slot at index i is named i + 1, so the first, at index 5, is named "6".
				Inventory.invSlots [slotIDOffset - 1] = invSlot;
				invSlot.name = slotIDOffset.ToString ();
			}
		}

		// Content height matches the rows so the container can scroll through all of them.
		innerRT.sizeDelta = new Vector2 (innerRT.sizeDelta.x, inventoryTop);

		Crafting.CraftingList = CraftingList;

		// Runs only after invSlots and Crafting.CraftingList are set above.
		Inventory.UpdateInvSlots ();
		Crafting.Init ();
		Crafting.UpdateRecipes ();

		MainMenu.ForceShowAd ();
	}

	void OnPostRender ()
	{
		Chunk.CombineUncombinedChunks ();
		// SetPass(0) makes the block material active for World.Draw, and the cloud material below
		// for Clouds.Draw.
		MainMenu.blockTextures.SetPass (0);
		World.Draw ();

		MainMenu.cloudTextures.SetPass (0);
		Clouds.Draw ();
	}

	void Update ()
	{
		Chunk.UpdateBuildFaceProgress ();

		World.UpdateEveryFrame (Time.deltaTime);
	}

	void FixedUpdate ()
	{
		timeSinceLastAd += Time.fixedDeltaTime;
		// The timer resets to 0 rather than carrying the excess, so each ad comes just over 120
		// seconds after the last; autosaves work the same way every 45 seconds.
		if (timeSinceLastAd > timeBetweenAds) {
			timeSinceLastAd = 0;
			MainMenu.ShowAd ();
		}

		timeSinceLastAutosave += Time.fixedDeltaTime;
		if (timeSinceLastAutosave > timeBetweenAutosaves) {
			timeSinceLastAutosave = 0;
			MainMenu.SaveGame ();
		}
		
		World.CustomUpdate (Time.fixedDeltaTime);
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// Saves when the app is paused, not when it resumes.
		if (pauseStatus) {
			MainMenu.SaveGame ();
		}
	}
}
