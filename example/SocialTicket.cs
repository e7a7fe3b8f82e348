// The social ticket in the start: the block with a loot spawner in a room of the level that drops a map piece, the
// room's pool of tickets that its destruction draws from, and the ticket prefab, in the table form that Program.cs reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SocialTicket
{
    private static readonly string[] k_lootBlock = { "LootBlock BoxCollider HealthStorage HealthController CollisionHealthAffector SpawnerHealthResponder LootSpawner DestroyHealthResponder" };

    /// <summary>Each room scene's loot block, built under its RoomContainer after the room template; it stands where the wood block does, so the shot that breaks one breaks both.</summary>
    public static readonly Dictionary<string, string[]> k_rooms = new Dictionary<string, string[]>
    {
        { "Level_1_Room1", k_lootBlock },
        // The other levels that the map pieces' data drops the ticket in (each island's highest unlocked level as the ticket is spent): their one room.
        { "Level_3_Room1", k_lootBlock },
        { "PI_Level1_Room1", k_lootBlock },
        { "PI_Level2_Room1", k_lootBlock },
    };

    /// <summary>The ticket that the spawner draws from the room's pool (named after the drop: "SocialTicketPool", object "SocialTicketPoolReward").</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "SocialTicket/SocialTicketPoolReward", new[] { "SocialTicketPoolReward Rigidbody SphereCollider LootCollectable" } },
        // The coin that the block drops once the level drops no map piece (Economy/LootDrops: "Coins").
        { "Loot/CoinsPoolReward", new[] { "CoinsPoolReward Rigidbody SphereCollider LootCollectable" } },
        // The Map ceremony's zip of the ticket to the social button, with its trail.
        { "Map/LevelCompleteResource", new[] { "LevelCompleteResource Image UISpriteSetter" } },
        { "Map/AwardParticleTrail", new[] { "AwardParticleTrail ParticleSystem" } },
    };

    /// <summary>The settings that the room and the prefab give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case RoomPoolsManager room:
                PoolsManagerComponent pools = room.m_poolsManagerComponent;
                pools.m_poolInitialisers = pools.m_poolInitialisers.Concat(new[] { new PoolsManagerComponent.PoolInitialiser
                    { m_name = "SocialTicketPool", m_size = 1, m_population = new[] { Resources.Load<GameObject>("SocialTicket/SocialTicketPoolReward") } },
                    new PoolsManagerComponent.PoolInitialiser { m_name = "CoinsPool", m_size = 1, m_population = new[] { Resources.Load<GameObject>("Loot/CoinsPoolReward") } } }).ToArray();
                break;
            case BoxCollider box when box.name == "LootBlock":
                box.transform.localPosition = new Vector3(0, 0.5f, 6);
                box.size = new Vector3(2, 3, 2);
                break;
            case UISpriteSetter sprite when sprite.name == "LevelCompleteResource":
                sprite.m_atlasFilePath = "InventoryUI/InventoryUI";
                break;
            case LootCollectable ticket when ticket.name == "SocialTicketPoolReward" || ticket.name == "CoinsPoolReward":
                ticket.m_lootType = LootType.INVENTORY;
                ticket.m_inventoryType = ticket.name == "CoinsPoolReward" ? InventoryItemType.GRIND_CURRENCY : InventoryItemType.SOCIAL_CURRENCY;
                ticket.GetComponent<Collider>().isTrigger = true;
                break;
        }
    }

    private static int s_tickets;

    /// <summary>Reports each ticket that the level's inventory takes in, once a frame while a level is up.</summary>
    public static void Play()
    {
        int tickets = StagingInventory.GetInstance() != null ? StagingInventory.GetInstance().GetStorage().GetAmount(InventoryItemType.SOCIAL_CURRENCY) : 0;
        if (tickets > s_tickets) Debug.Log("[host] the loot block broke: the level's social tickets " + s_tickets + " -> " + tickets + ", map pieces dropping in " + MapPiecesSystem.GetInstance().GetNumOfDroppingLevels("BirdIsland") + " level(s)");
        s_tickets = tickets;
    }
}
