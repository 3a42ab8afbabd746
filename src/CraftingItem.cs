/*
 * Button handler that crafts the recipe whose id its row stored.
 */
using UnityEngine;

public class CraftingItem : MonoBehaviour
{
    public int recipeID;

    public void Craft()
    {
        Crafting.Craft(recipeID);
    }

}
