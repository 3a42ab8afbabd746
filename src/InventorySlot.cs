/*
 * Slot click handler; the GameObject's name must be the slot index, or int.Parse throws.
 */
using UnityEngine;

public class InventorySlot : MonoBehaviour
{
    public void SlotSelected()
    {
        Controls.InventorySelect(int.Parse(this.name));

    }
}
