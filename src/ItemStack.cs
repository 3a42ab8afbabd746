/*
 * A block type with a count; blockData stays zero unless set afterwards.
 */
using UnityEngine;

public class ItemStack
{
    public Block type;
    public int amount;
    public byte blockData;

    public ItemStack(Block type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }

}
