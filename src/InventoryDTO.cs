/*
 * A player's credits and items; both lists start empty, not null.
 */
using System.Collections.Generic;

public class InventoryDTO
{
    public List<CreditDTO> credits = new List<CreditDTO>();
    public List<ItemDTO> items = new List<ItemDTO>();
}
