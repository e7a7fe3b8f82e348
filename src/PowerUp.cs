/*
 * Abstract contract for power-ups: inventory types, Init with a power level, OnRelease teardown
 * and IsActive.
 */
using UnityEngine;

public abstract class PowerUp : RoomBehaviour
{
    public abstract InventoryItemType PowerUpType { get; }
    public abstract InventoryItemType PowerUpBuffType { get; }

    public abstract void Init(int in_powerLevel);
    public abstract void OnRelease();
    public abstract bool IsActive();
}
