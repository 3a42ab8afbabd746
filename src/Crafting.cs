/*
 * Keeps the fixed recipe table and a UI list of the recipes worth showing. Init loads the row
 * prefab and fills recipes, whose ids must equal their list positions because Craft and the row
 * buttons look recipes up by id. UpdateRecipes walks the table, adding a row for each recipe that
 * is persistent or affordable, removing rows that no longer qualify and disabling the button on
 * unaffordable ones, then sizes the list and places and tints the rows. Craft rechecks the
 * inventory, deducts ingredients (spreading a requirement on a block with children across those
 * children) and adds the result.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Crafting
{
    /// <summary>
    /// Row tints: the canCraft pair is used for affordable recipes and the cantCraft pair for the
    /// rest, each pair alternating by row index.
    /// </summary>
    static Color canCraftColor1 = new Color(101f / 255f, 144f / 255f, 188f / 255f);
    static Color canCraftColor2 = new Color(85f / 255f, 122f / 255f, 158f / 255f);
    static Color cantCraftColor1 = new Color(188f / 255f, 101f / 255f, 101f / 255f);
    static Color cantCraftColor2 = new Color(158f / 255f, 85f / 255f, 85f / 255f);
	/// <summary>
	/// Full recipe table; a recipe's id is used both as its index here and as its slot in
	/// displayingRecipesObjects, so ids must run 0, 1, 2 and so on in order and stay below 100.
	/// </summary>
	public static List<Recipe> recipes = new List<Recipe>();
    /// <summary>
    /// Recipes that currently have a row, in the order their rows were added; this order, not the
    /// table's, decides where rows are placed.
    /// </summary>
    static List<Recipe> displayingRecipes = new List<Recipe>();
    static GameObject[] displayingRecipesObjects = new GameObject[100];
    /// <summary>
    /// Set by Inventory.UpdateInvSlots while the full inventory is closed, so the list can be
    /// rebuilt later instead of at once.
    /// </summary>
    public static bool requestRefresh = false;

    static GameObject RecipeObject;
    public static GameObject CraftingList;
    /// <summary>
    /// Height in UI units of one row, and the amount the list grows for each shown recipe.
    /// </summary>
    static int craftingItemSpacing = 100;

    /// <summary>
    /// Must run before UpdateRecipes, which needs RecipeObject; CraftingList must also be assigned
    /// by then.
    /// </summary>
    public static void Init()
    {
        RecipeObject = Resources.Load("Crafting-Item") as GameObject;

        recipes.Add(new Recipe(0, false, false, new ItemStack(Block.OAK_WOOD, 4), new ItemStack(Block.OAK_LOG, 1)));
        recipes.Add(new Recipe(1, false, false, new ItemStack(Block.BIRCH_WOOD, 4), new ItemStack(Block.BIRCH_LOG, 1)));
        recipes.Add(new Recipe(2, false, false, new ItemStack(Block.PINE_WOOD, 4), new ItemStack(Block.PINE_LOG, 1)));
        recipes.Add(new Recipe(3, true, true, new ItemStack(Block.PICK_STONE, 1), new ItemStack(Block.GENERIC_WOOD, 10), new ItemStack(Block.STONE, 15)));
        recipes.Add(new Recipe(4, true, true, new ItemStack(Block.PICK_COPPER, 1), new ItemStack(Block.GENERIC_WOOD, 10), new ItemStack(Block.ORE_COPPER, 15)));
        recipes.Add(new Recipe(5, true, true, new ItemStack(Block.PICK_IRON, 1), new ItemStack(Block.GENERIC_WOOD, 10), new ItemStack(Block.ORE_IRON, 15)));
        recipes.Add(new Recipe(6, true, true, new ItemStack(Block.PICK_DIAMOND, 1), new ItemStack(Block.GENERIC_WOOD, 10), new ItemStack(Block.ORE_DIAMOND, 15)));
        recipes.Add(new Recipe(7, true, false, new ItemStack(Block.GLASS, 1), new ItemStack(Block.SAND, 1)));

        recipes.Add(new Recipe(8, false, false, new ItemStack(Block.SLAB_OAK, 2), new ItemStack(Block.OAK_WOOD, 1)));
        recipes.Add(new Recipe(9, false, false, new ItemStack(Block.SLAB_PINE, 2), new ItemStack(Block.PINE_WOOD, 1)));
        recipes.Add(new Recipe(10, false, false, new ItemStack(Block.SLAB_BIRCH, 2), new ItemStack(Block.BIRCH_WOOD, 1)));
        recipes.Add(new Recipe(11, false, false, new ItemStack(Block.SLAB_STONE, 2), new ItemStack(Block.STONE, 1)));
    }

    /// <summary>
    /// Picks the first color of a pair for even rows and the second for odd rows, e.g. row 3 of an
    /// affordable recipe gets canCraftColor2.
    /// </summary>
    static Color GetCraftColor(bool canCraft, int index)
    {
        if (canCraft)
        {
            if (index % 2 == 0)
            {
                return canCraftColor1;
            }
            else
            {
                return canCraftColor2;
            }
        }
        else
        {
            if (index % 2 == 0)
            {
                return cantCraftColor1;
            }
            else
            {
                return cantCraftColor2;
            }
        }
    }

    /// <summary>
    /// Rebuilds the list in two passes. The first keeps, adds or removes one row per recipe and
    /// adds craftingItemSpacing to offset for each shown row; the second sets the list height to
    /// offset and places and tints every row.
    /// </summary>
    public static void UpdateRecipes()
    {

        int offset = 0;
        int index = 0;
        for (int i = 0; i < recipes.Count; i++)
        {
            Recipe recipe = recipes[i];

            // Membership in displayingRecipes, not the array slot, tells whether a row exists,
            // since a removed row leaves its destroyed object in the array.
            bool hasObj = displayingRecipes.Contains(recipe);
            GameObject obj = null;
            if (hasObj)
            {
                obj = displayingRecipesObjects[recipe.id];
            }

            bool hasIngredients = HasIngredients(recipe);
            // Persistent recipes keep a row even when unaffordable; their button is then made
            // non-interactive.
            bool display = hasIngredients || recipe.persistant;

            if (hasObj)
            {
                if (display)
                {
                    UpdateDisplayingRecipeEnabled(hasIngredients, index, obj);
                    index++;
                    offset += craftingItemSpacing;
                }
                else
                {
                    RemoveDisplayingRecipe(recipe, obj);

                }
            }
            else
            {
                if (display)
                {
                    AddDisplayingRecipe(recipe, hasIngredients, index);
                    offset += craftingItemSpacing;
                    index++;
                }
            }

        }

        // The list's height becomes rows times craftingItemSpacing, e.g. 4 rows give 400.
        RectTransform rtt = CraftingList.transform as RectTransform;
        rtt.sizeDelta = new Vector2(rtt.sizeDelta.x, offset);
        for (int i = 0; i < displayingRecipes.Count; i++)
        {
            Recipe recipe = displayingRecipes[i];
            GameObject obj = displayingRecipesObjects[recipe.id];
            RectTransform rt = obj.transform as RectTransform;
            // Centers the rows on the list: with 3 rows offset is 300, giving y = -100, 0 and 100,
            // so row 0 sits lowest.
            rt.localPosition = new Vector3(0, i * craftingItemSpacing - (offset / 2) + 50, 0);
            // Tints are recomputed here because removing a row shifts the indices of later rows
            // and so their alternating color.
            obj.GetComponent<Image>().color = GetCraftColor(HasIngredients(recipe), i);

        }

    }

    /// <summary>
    /// Switches an existing row's button so its clickability follows the current ingredients.
    /// </summary>
    static void UpdateDisplayingRecipeEnabled(bool canBeCrafted, int index, GameObject displayingRecipesObject)
    {
        GameObject Button = displayingRecipesObject.transform.Find("Button").gameObject;
        Button.GetComponent<UnityEngine.UI.Button>().interactable = canBeCrafted;
    }

    /// <summary>
    /// Drops the row from displayingRecipes and destroys its object; the array slot keeps the
    /// destroyed reference until the recipe is shown again and AddDisplayingRecipe overwrites it.
    /// </summary>
    static void RemoveDisplayingRecipe(Recipe recipe, GameObject displayingRecipesObject)
    {
        displayingRecipes.Remove(recipe);
        MonoBehaviour.Destroy(displayingRecipesObject);
    }

    /// <summary>
    /// Creates one row from the prefab, fills its texts, icon and button, and registers it in
    /// displayingRecipes and displayingRecipesObjects; position and tint are left to UpdateRecipes.
    /// </summary>
    static void AddDisplayingRecipe(Recipe recipe, bool canBeCrafted, int index)
    {
        GameObject ins = MonoBehaviour.Instantiate(RecipeObject, Vector3.zero, Quaternion.identity) as GameObject;
        ins.transform.SetParent(CraftingList.transform);

        RectTransform rt = (RectTransform)ins.transform;
        // SetParent keeps the world transform by default, so scale and offsets are reset to fit
        // the row into the list, with a height of one craftingItemSpacing.
        rt.localScale = new Vector3(1f, 1f, 1f);
        rt.offsetMin = new Vector2(0f, 0f);
        rt.offsetMax = new Vector2(0f, 0f);
        rt.sizeDelta = new Vector2(0, craftingItemSpacing);

        GameObject Item = ins.transform.Find("Item").gameObject;
        string itemText = string.Empty;
        // The count is shown only above one: a result of 4 shows "4 " before the name, a result of
        // 1 shows only the name.
        if(recipe.result.amount > 1)
        {
            itemText = recipe.result.amount + " ";
        }
        itemText += recipe.result.type.iconName;
        Item.GetComponent<Text>().text = itemText;

        GameObject Cost = ins.transform.Find("Cost").gameObject;
        // Builds e.g. "Costs: 10 A, 15 B", with commas only between ingredients.
        string costText = "Costs: ";
        for (int i = 0; i < recipe.ingredients.Length; i++)
        {
            ItemStack stack = recipe.ingredients[i];
            costText += stack.amount + " " + stack.type.iconName;
            if (i < recipe.ingredients.Length - 1)
            {
                costText += ", ";
            }
        }
        Cost.GetComponent<Text>().text = costText;

        GameObject Button = ins.transform.Find("Button").gameObject;
        // The button's CraftingItem passes this id back to Craft when clicked.
        Button.GetComponent<CraftingItem>().recipeID = recipe.id;
        // The button is only switched off here; an affordable row keeps the prefab's own
        // interactable state.
        if (!canBeCrafted)
        {
            Button.GetComponent<UnityEngine.UI.Button>().interactable = canBeCrafted;
        }

        GameObject Image = ins.transform.FindChild("Image").gameObject;
        Image.GetComponent<UnityEngine.UI.Image>().sprite = recipe.result.type.iconSprite;
        Image.GetComponent<UnityEngine.UI.Image>().material = recipe.result.type.icon;

        // Both registrations are needed: UpdateRecipes finds rows through displayingRecipes and
        // their objects through the id slot.
        displayingRecipes.Add(recipe);
        displayingRecipesObjects[recipe.id] = ins;

    }

    /// <summary>
    /// Same rule as the display test in UpdateRecipes: persistent recipes always, others only when
    /// affordable.
    /// </summary>
    static bool ShouldShowRecipe(Recipe recipe)
    {
        if (recipe.persistant)
        {
            return true;
        }

        return HasIngredients(recipe);
    }

    /// <summary>
    /// Checks every ingredient against Inventory. A block with children is met by the total held
    /// across its children, and the block's own count is not consulted: needing 10 with children
    /// held at 4 and 7, left goes 10, 6, -1 and passes; with 4 and 5 it ends at 1 and fails. An
    /// empty children array never passes.
    /// </summary>
    static bool HasIngredients(Recipe recipe)
    {
        for (int i = 0; i < recipe.ingredients.Length; i++)
        {
            ItemStack item = recipe.ingredients[i];
            if (item.type.children == null)
            {
                if (Inventory.GetAmount(item.type) < item.amount)
                {
                    return false;
                }
            }
            else
            {
                Block[] children = item.type.children;
                bool found = false;
                int left = item.amount;

                for (int j = 0; j < children.Length; j++)
                {
                    Block child = children[j];
                    int amount = Inventory.GetAmount(child);
                    left -= amount;
                    if (left <= 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Crafts by table index; rechecking HasIngredients means a click on a row whose ingredients
    /// are gone does nothing. Deductions use SetAmountRaw, and the UI is refreshed once at the end.
    /// </summary>
    public static void Craft(int id)
    {
        Recipe recipe = recipes[id];
        if (HasIngredients(recipe))
        {
            // The ad call comes before any inventory change.
            if (recipe.showAd)
            {
                MainMenu.ShowVideoAdRaw();
            }
            for (int i = 0; i < recipe.ingredients.Length; i++)
            {
                ItemStack stack = recipe.ingredients[i];

                if (stack.type.children != null)
                {
                    // Takes from children in order, each at most what is still owed: needing 10
                    // with children at 4 and 7 removes 4 then 6, leaving the second child at 1.
                    int left = stack.amount;
                    for (int j = 0; j < stack.type.children.Length; j++)
                    {
                        Block type = stack.type.children[j];
                        int amount = Inventory.GetAmount(type);
                        if (amount > left)
                        {
                            amount = left;
                        }
                        if (amount > 0)
                        {
                            left -= amount;
                            Inventory.SetAmountRaw(type, Inventory.GetAmount(type) - amount);
                        }
                        // Stops once nothing is owed; a child that yields nothing is passed over.
                        if (left <= 0)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    // Reaching zero drops the block from Inventory.order through SetAmountRaw.
                    Inventory.SetAmountRaw(stack.type, Inventory.GetAmount(stack.type) - stack.amount);
                }
            }

            // The result is added after all deductions; UpdateInvSlots then redraws the slots and
            // the recipe list.
            Inventory.SetAmountRaw(recipe.result.type, Inventory.GetAmount(recipe.result.type) + recipe.result.amount);
            Inventory.UpdateInvSlots();

        }

    }

}
