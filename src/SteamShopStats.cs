/*
 * Has an empty Purchased callback that takes the bought item's data.
 */
using UnityEngine;

public class SteamShopStats : MonoBehaviour
{
    public void Purchased(ItemDTO itemData)
    {
    }
}
