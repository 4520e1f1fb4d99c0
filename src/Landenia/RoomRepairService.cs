/*
 * Checks and pays for repairing rooms. CanRepair requires a room in the AvailableForRepair state
 * with data and enough money, and TryRepair opens the room and then charges the price.
 */
namespace Landenia
{
    public class RoomRepairService
    {
        private readonly Economy _economy;

        public RoomRepairService(Economy economy)
        {
            _economy = economy;
        }

        public bool CanRepair(Room room)
        {
            if (room == null)
                return false;

            if (room.AccessState != RoomAccessState.AvailableForRepair)
                return false;

            if (room.RoomData == null)
                return false;

            // Money equal to the price is enough; for example, a price of 200 with 200 money
            // passes.
            if (_economy.Money < room.RoomData.RepairPrice)
                return false;

            return true;
        }

        public bool TryRepair(Room room)
        {
            if (!CanRepair(room))
                return false;

            // The price is read before opening, and money is taken only after TryOpen succeeds, so
            // a failed opening costs nothing.
            var repairPrice = room.RoomData.RepairPrice;

            if (!room.TryOpen())
                return false;

            _economy.Pay(repairPrice);
            return true;
        }
    }
}
