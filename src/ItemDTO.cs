/// <summary>
/// An inventory item held in InventoryDTO.items, with an id and a name.
/// </summary>
public class ItemDTO
{
    public long id;
    public string name;
}
