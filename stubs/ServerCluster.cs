// Stand-in for the PELDEBEX server cluster behind ServerProvider, which is not in this repository:
// an in-memory store of the two tables and the types that Note.Action uses.
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Call;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster
{
    public class Server
    {
        public ItemRelationDB ItemRelationDB { get; } = new ItemRelationDB();
        public ItemNewDB ItemNewDB { get; } = new ItemNewDB();
    }

    public class ItemRelationDB
    {
        public List<ItemRelation> Rows { get; } = new List<ItemRelation>();

        public bool Contains(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction)
        {
            return Rows.Any(r => r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType
                && r.RightId == rightId && r.Direction == direction);
        }

        public void Insert(ItemRelation itemRelation)
        {
            Rows.Add(itemRelation);
        }
    }

    public class ItemNewDB
    {
        public List<ItemNew> Rows { get; } = new List<ItemNew>();

        public void Update(ItemNew itemNew)
        {
            int index = Rows.FindIndex(r => r.UserId == itemNew.UserId && r.ItemType == itemNew.ItemType
                && r.ItemId == itemNew.ItemId && r.Direction == itemNew.Direction);
            if (index < 0)
                Rows.Add(itemNew);
            else
                Rows[index] = itemNew;
        }
    }
}

namespace PELDEBEX.ServerCluster.Common
{
    public enum EntityType
    {
        Account,
        Contact
    }

    public enum ItemType
    {
        Email
    }

    public class ItemRelation
    {
        public ItemRelation(EntityType leftType, int leftId, ItemType rightType, int rightId, ItemDirection direction)
        {
            LeftType = leftType;
            LeftId = leftId;
            RightType = rightType;
            RightId = rightId;
            Direction = direction;
        }

        public EntityType LeftType { get; }
        public int LeftId { get; }
        public ItemType RightType { get; }
        public int RightId { get; }
        public ItemDirection Direction { get; }
    }

    public class ItemNew
    {
        public ItemNew(int userId, ItemType itemType, int itemId, ItemDirection direction, bool isKnown, bool isRead)
        {
            UserId = userId;
            ItemType = itemType;
            ItemId = itemId;
            Direction = direction;
            IsKnown = isKnown;
            IsRead = isRead;
        }

        public int UserId { get; }
        public ItemType ItemType { get; }
        public int ItemId { get; }
        public ItemDirection Direction { get; }
        public bool IsKnown { get; }
        public bool IsRead { get; }
    }
}

namespace PELDEBEX.ServerCluster.Note
{
    public class Note
    {
        public int Id { get; set; }
        public string Subject { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Call
{
    public enum ItemDirection
    {
        Incoming,
        Outgoing
    }
}
