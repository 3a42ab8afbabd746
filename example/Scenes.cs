/*
 * Builds the game's scenes and shared objects in code. Register stores a blank sprite and a
 * crafting row as resources and gives Engine one builder per scene name, which Engine.LoadScene
 * runs after clearing the old scene. Each builder makes the objects that carry the scene's
 * scripts, then a canvas of UI objects, and stores them in those scripts' public fields. UI makes
 * a sized and positioned RectTransform object, Button adds an Image and a Button to one, and Slot
 * resizes a Button and adds Name, Amount and Image children. Objects meant as prefabs pass through
 * Engine.Asset, which takes them out of the scene's lists.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine data that is not in the files, built in code: the three scenes and the two
/// resources, with what the scripts' public fields name. Positions are screen pixels, and the art
/// is blank.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Resources.Register("Sprites/empty slot", BlankSprite());
        // Asset takes the row out of the scene's object list, so the LoadScene that follows, which
        // destroys only listed objects, leaves it intact.
        Resources.Register("Crafting-Item", Engine.Asset(CraftingRow()));
        Engine.RegisterScene("menu", BuildMenu);
        Engine.RegisterScene("loading", BuildLoading);
        Engine.RegisterScene("game", BuildGame);
    }

    static void BuildMenu()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        // Every field below is set inside LoadScene, before the next Engine.Frame sends MainMenu
        // its Start.
        MainMenu menu = camera.AddComponent<MainMenu>();
        // The block atlas is 256 pixels wide, so an icon cell is 32.
        menu.TexturesMaterial = new Material { mainTexture = new Texture2D(256, 256) };
        menu.TexturesClouds = new Material { mainTexture = new Texture2D(256, 256) };

        GameObject canvas = UI("Canvas", null, 400, 300, 800, 600);
        menu.MainMenuButtons = UI("MainMenuButtons", canvas, 400, 300, 200, 120);
        Button("Play", menu.MainMenuButtons, 400, 330, menu.StartGame);
        Button("Options", menu.MainMenuButtons, 400, 270, () => menu.Options(true));
        menu.OptionsPanel = UI("OptionsPanel", canvas, 400, 300, 200, 120);
        Button("Back", menu.OptionsPanel, 400, 330, () => menu.Options(false));
        Button("Delete World", menu.OptionsPanel, 400, 270, menu.DeleteWorld);
        // The panels are deactivated after their buttons are made, so Back, Confirm and Cancel
        // start out unclickable; the click command skips buttons that are not active in the
        // hierarchy.
        menu.OptionsPanel.SetActive(false);
        menu.DeleteWorldPanel = UI("DeleteWorldPanel", canvas, 400, 150, 300, 60);
        Button("Confirm", menu.DeleteWorldPanel, 330, 150, menu.ConfirmDeleteWorld);
        Button("Cancel", menu.DeleteWorldPanel, 470, 150, menu.CancelDeleteWorld);
        menu.DeleteWorldPanel.SetActive(false);
        menu.TimeDisplayObject = UI("Time", canvas, 400, 40, 200, 30);
        menu.TimeDisplayObject.AddComponent<Text>();

        menu.CubeRenderLeft = new GameObject("CubeRenderLeft");
        menu.CubeRenderRight = new GameObject("CubeRenderRight");
        menu.CubeRenderTop = new GameObject("CubeRenderTop");
        // Disabled: it renders only when CubeRenderer calls Render().
        menu.CubeRenderCamera = new GameObject("CubeRenderCamera", typeof(Camera));
        menu.CubeRenderCamera.GetComponent<Camera>().enabled = false;
        menu.CubeRenderCamera.AddComponent<CubeRenderer>();
    }

    static void BuildLoading()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        Loading loading = camera.AddComponent<Loading>();
        GameObject canvas = UI("Canvas", null, 400, 300, 800, 600);
        loading.LoadingDotsObject = UI("LoadingDots", canvas, 400, 230, 0, 0);
        GameObject dot = UI("LoadingDot", null, 0, 0, 20, 20);
        dot.AddComponent<Image>();
        // The dot is taken out of the scene to serve as a prefab, so it is not among the objects
        // that show lists or click searches.
        loading.LoadingDotPrefab = Engine.Asset(dot);
        loading.DotFinishedSprite = BlankSprite();
    }

    static void BuildGame()
    {
        // The view comes first: Test.Start lays out the slots that Controls.Start fills.
        GameObject view = new GameObject("View", typeof(Camera));
        Test test = view.AddComponent<Test>();
        test.view = view;

        GameObject canvas = UI("Canvas", null, 400, 300, 800, 600);
        Controls controls = canvas.AddComponent<Controls>();

        test.HotbarObjects = new GameObject[5];
        for (int i = 1; i <= 5; i++)
        {
            // Each iteration gets its own copy, because a for loop's variable is shared: lambdas
            // capturing i would all see 6, its value after the loop.
            int slot = i;
            // Five slots named 1 to 5 sit at x 280, 340, 400, 460 and 520, centred on the
            // 800-pixel screen.
            test.HotbarObjects[i - 1] = Slot(i.ToString(), canvas, 220 + i * 60, 40, () => controls.InventorySelectLocal(slot));
        }
        // No click is passed here, because the listener is added on the next line to an
        // InventorySlot on the same object.
        GameObject slotPrefab = Engine.Asset(Slot("Slot", null, 0, 0, null));
        // Asset has already run, so the InventorySlot joins an object that is out of the scene;
        // Engine.Add lists a behaviour for messages only while its object is in the scene.
        slotPrefab.GetComponent<Button>().onClick.AddListener(slotPrefab.AddComponent<InventorySlot>().SlotSelected);
        test.SlotPrefab = slotPrefab;

        GameObject fullInventory = UI("FullInventory", canvas, 400, 320, 500, 480);
        controls.FullInventoryObject = fullInventory;
        controls.InventoryInventoryObject = UI("InventoryItems", fullInventory, 400, 300, 480, 400);
        test.SlotsContainerObject = UI("SlotsContainer", controls.InventoryInventoryObject, 400, 300, 400, 380);
        test.SlotsInnerObject = UI("SlotsInner", test.SlotsContainerObject, 400, 300, 400, 0);
        controls.InventoryCraftingObject = UI("InventoryCrafting", fullInventory, 400, 300, 480, 400);
        test.CraftingList = UI("CraftingList", controls.InventoryCraftingObject, 400, 300, 460, 0);
        controls.InventoryCraftingObject.SetActive(false);
        controls.InventoryRewardsObject = UI("InventoryRewards", fullInventory, 400, 300, 480, 400);
        Button("Claim", controls.InventoryRewardsObject, 400, 300, controls.ClaimReward);
        controls.InventoryRewardsObject.SetActive(false);
        controls.ButtonSelectInventoryObject = Button("Items", fullInventory, 250, 530, controls.SelectInventory);
        // The Items panel starts shown and its tab button starts not interactable, while Crafting
        // and Rewards stay clickable.
        controls.ButtonSelectInventoryObject.GetComponent<Button>().interactable = false;
        controls.ButtonSelectCraftingObject = Button("Crafting", fullInventory, 370, 530, controls.SelectCrafting);
        controls.ButtonSelectRewardsObject = Button("Rewards", fullInventory, 490, 530, controls.SelectRewards);
        Button("Close", fullInventory, 610, 530, controls.CloseFullInventory);
        // This is deactivated last, once all its children exist; from here on nothing inside it is
        // active in the hierarchy, so click cannot reach Close or the tabs until it is activated
        // again.
        fullInventory.SetActive(false);

        GameObject inventoryButton = Button("Inventory", canvas, 740, 570, controls.ToggleFullInventory);
        GameObject saveButton = Button("Save", canvas, 740, 520, controls.Save);
        // The d-pad's position is its centre in screen pixels, which Player reads as such.
        test.DPadBackround = UI("DPadBackround", canvas, 100, 100, 150, 150);
        // This holds the inventory and save buttons and the five hotbar slots, but not the d-pad
        // background, which has its own field.
        test.OtherUISolids = new GameObject[] { inventoryButton, saveButton, test.HotbarObjects[0], test.HotbarObjects[1], test.HotbarObjects[2], test.HotbarObjects[3], test.HotbarObjects[4] };
        controls.CoolDownObject = UI("CoolDown", canvas, 400, 300, 32, 32);
        controls.CoolDownObject.AddComponent<Image>();
    }

    /// <summary>A recipe row of the crafting list, whose Button crafts it.</summary>
    static GameObject CraftingRow()
    {
        // The row is built at the origin, so its children's positions below are offsets from the
        // row's centre.
        GameObject row = UI("Crafting-Item", null, 0, 0, 460, 100);
        row.AddComponent<Image>();
        UI("Item", row, -100, 20, 200, 30).AddComponent<Text>();
        UI("Cost", row, -100, -20, 200, 30).AddComponent<Text>();
        GameObject button = UI("Button", row, 170, 0, 100, 60);
        // The Button sits on the child named Button, not on the row, and calls Craft on a
        // CraftingItem on that same child.
        button.AddComponent<Button>().onClick.AddListener(button.AddComponent<CraftingItem>().Craft);
        UI("Image", row, -200, 0, 60, 60).AddComponent<Image>();
        return row;
    }

    /// <summary>An inventory slot: its name is its number, with a Name, an Amount and an Image.</summary>
    static GameObject Slot(string name, GameObject parent, float x, float y, UnityEngine.Events.UnityAction click)
    {
        GameObject slot = Button(name, parent, x, y, click);
        ((RectTransform)slot.transform).sizeDelta = new Vector2(60, 60);
        // Children are placed around x, y: the name 20 pixels above the centre, the amount 20
        // right and 20 down, and the 40-pixel image centred.
        UI("Name", slot, x, y + 20, 60, 15).AddComponent<Text>();
        UI("Amount", slot, x + 20, y - 20, 20, 15).AddComponent<Text>();
        UI("Image", slot, x, y, 40, 40).AddComponent<Image>();
        return slot;
    }

    static GameObject Button(string name, GameObject parent, float x, float y, UnityEngine.Events.UnityAction click)
    {
        GameObject button = UI(name, parent, x, y, 110, 40);
        button.AddComponent<Image>();
        Button component = button.AddComponent<Button>();
        if (click != null)
        {
            component.onClick.AddListener(click);
        }
        return button;
    }

    static GameObject UI(string name, GameObject parent, float x, float y, float width, float height)
    {
        GameObject ui = new GameObject(name, typeof(RectTransform));
        RectTransform rect = (RectTransform)ui.transform;
        rect.sizeDelta = new Vector2(width, height);
        if (parent != null)
        {
            // The parent is set first and the position after, so the x and y given are the
            // object's final position rather than an offset from the parent.
            rect.SetParent(parent.transform);
        }
        rect.position = new Vector3(x, y, 0);
        return ui;
    }

    static Sprite BlankSprite()
    {
        // A blank 32-pixel texture is used whole as the sprite, with the pivot at its bottom-left
        // corner.
        return Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero);
    }
}
