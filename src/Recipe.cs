/*
 * Crafting recipe data: an id, the result stack, the ingredient stacks and the persistant and
 * showAd flags, all set once at construction.
 */
using UnityEngine;

public class Recipe
{
	public readonly int id;
	public readonly ItemStack result;
	public readonly ItemStack[] ingredients;
	public readonly bool persistant;
	public readonly bool showAd;

	public Recipe (int id, bool persistant, bool showAd, ItemStack result, params ItemStack[] ingredients)
	{
		this.id = id;
		this.result = result;
		this.ingredients = ingredients;
		this.persistant = persistant;
		this.showAd = showAd;
	}
}
