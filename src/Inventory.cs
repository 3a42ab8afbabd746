/*
 * Tracks held block counts and the order they are shown in. quantities is indexed by Block.id, and
 * order lists the blocks with a positive count, kept in step by SetAmountRaw; GetItems turns order
 * into stacks, and UpdateInvSlots writes them into the slot objects, then refreshes or flags the
 * crafting list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Inventory
{
    /// <summary>
    /// Block ids must be below 256.
    /// </summary>
    public static int[] quantities = new int[256];
    public static List<Block> order = new List<Block>();
    public static GameObject[] invSlots;

    public static List<ItemStack> GetItems()
    {
        List<ItemStack> items = new List<ItemStack>();
        for (int i = 0; i < order.Count; i++)
        {
            Block block = order[i];
            int amount = GetAmount(block);
            if (amount > 0)
            {
                items.Add(new ItemStack(block, amount));
            }
        }
        return items;
    }

    public static int GetAmount(Block type)
    {
        return quantities[type.id];
    }

    /// <summary>
    /// Writes the count without touching the UI, so callers can batch changes before one
    /// UpdateInvSlots. A count of zero or less drops the block from order; a positive one appends
    /// it if new and leaves an existing entry in place.
    /// </summary>
    public static void SetAmountRaw(Block type, int amount)
    {
        quantities[type.id] = amount;
        if (amount <= 0)
        {
            order.Remove(type);
        }
        else
        {
            if (!order.Contains(type))
            {
                order.Add(type);
            }
        }
    }

    public static void SetAmount(Block type, int amount)
    {
        SetAmountRaw(type, amount);
        UpdateInvSlots();
    }

    public static void BringToFront(Block type)
    {
        order.Remove(type);
        if (GetAmount(type) > 0)
        {
            order.Insert(0, type);
        }
        UpdateInvSlots();
    }

    /// <summary>
    /// Moves the block to the second place; as in BringToFront, a block no longer held is only
    /// removed.
    /// </summary>
    public static void BringToSecond(Block type)
    {
        order.Remove(type);
        if (GetAmount(type) > 0)
        {
            // With no other block held, the block goes first.
            order.Insert(order.Count > 0 ? 1 : 0, type);
        }
        UpdateInvSlots();
    }

    /// <summary>
    /// Fills slots in order from the held items; extra slots get the nothing icon with a clear tint
    /// and empty texts, and a count appears only above one. invSlots must be assigned first.
    /// </summary>
    public static void UpdateInvSlots()
    {
        List<ItemStack> items = GetItems();

        for (int i = 0; i < invSlots.Length; i++)
        {
            GameObject invSlot = invSlots[i];

            GameObject Name = invSlot.transform.FindChild("Name").gameObject;
            GameObject Amount = invSlot.transform.FindChild("Amount").gameObject;
            GameObject Image = invSlot.transform.FindChild("Image").gameObject;

            string name = string.Empty;
            string amount = string.Empty;
            Sprite image = Block.nothingIcon;
            Color col = Color.clear;
            if (i < items.Count)
            {
                ItemStack stack = items[i];
                name = stack.type.iconName;
                if (stack.amount > 1)
                {
                    amount = stack.amount.ToString();
                }
                image = stack.type.iconSprite;
                col = Color.white;
            }

            Name.GetComponent<Text>().text = name;
            Amount.GetComponent<Text>().text = amount;

            Image.GetComponent<UnityEngine.UI.Image>().sprite = image;
            Image.GetComponent<UnityEngine.UI.Image>().color = col;

            // With the full inventory open, the recipe list is rebuilt at once; otherwise only
            // requestRefresh is set.
            if(!Controls.fullInvOpen)
            {
                Crafting.requestRefresh = true;
            }
            else
            {
                Crafting.UpdateRecipes();
            }

        }

    }

}
