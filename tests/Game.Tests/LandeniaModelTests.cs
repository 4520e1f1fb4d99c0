/*
 * Tests the model classes without the scene. Storage counts monsters of each kind against an
 * IStorageCapacitySource. ProductionSystem takes cradles through start, stop, tick and removal.
 * ContractSystem turns client cooldowns into offers and settles acceptance, expiry, failure and
 * delivery against Economy and Storage. RoomRepairService opens a room and charges its price.
 * xUnit creates a new class instance for every fact, so each test starts from its own fields.
 */
using System.Collections.Generic;
using Landenia;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class EconomyAndStorageTests
    {
        /// <summary>
        /// The two monsters have the same numbers and differ only as instances.
        /// </summary>
        private readonly MonsterData _slime = Kit.Monster("Слизень", 10, 20);
        private readonly MonsterData _bat = Kit.Monster("Мышь", 10, 20);

        [Fact]
        public void TryAdd_CountsPerMonsterAndRefusesWhenFull()
        {
            // The capacity counts all monsters together: two slimes fill it, so a bat is refused.
            var storage = new Storage(new FixedCapacity(2));

            Assert.True(storage.TryAdd(_slime));
            Assert.True(storage.TryAdd(_slime));
            Assert.False(storage.TryAdd(_bat));

            Assert.Equal(2, storage.Count);
            Assert.Equal(2, storage.Monsters[_slime]);
            Assert.False(storage.Contains(_bat));
        }

        [Fact]
        public void TryRemove_TakesOneAndForgetsAnEmptyType()
        {
            var storage = new Storage(new FixedCapacity(5));
            storage.TryAdd(_slime);
            storage.TryAdd(_slime);

            // Removing the last copy drops the monster's key from Monsters entirely.
            Assert.True(storage.TryRemove(_slime));
            Assert.Equal(1, storage.Monsters[_slime]);
            Assert.True(storage.TryRemove(_slime));
            Assert.False(storage.TryRemove(_slime));

            Assert.Equal(0, storage.Count);
            Assert.Empty(storage.Monsters);
        }
    }

    [Collection("Engine")]
    public class ProductionTests
    {
        private readonly MonsterData _slime = Kit.Monster("Слизень", 10, 20);
        private readonly MonsterData _bat = Kit.Monster("Мышь", 10, 20);
        /// <summary>
        /// Storage holds this same object, so a test can change the capacity partway through.
        /// </summary>
        private readonly FixedCapacity _capacity = new FixedCapacity(5);
        private readonly Storage _storage;
        private readonly Cradle _cradle;

        public ProductionTests()
        {
            _storage = new Storage(_capacity);
            _cradle = new Cradle(Kit.CradleData(_slime, _bat));
        }

        /// <summary>
        /// The default null unlock source still lets both monsters start, as the first test's bat
        /// start shows.
        /// </summary>
        private ProductionSystem SystemWithCradle(IMonsterUnlockSource unlockSource = null)
        {
            var system = new ProductionSystem(_storage, unlockSource);
            system.TryAddCradle(_cradle);
            return system;
        }

        [Fact]
        public void StoppedCradle_CannotStopAgain_AndRestartsFromZeroWithAnotherMonster()
        {
            ProductionSystem system = SystemWithCradle();
            system.TryStart(_cradle, _slime);
            // The slime grows for 4 of its 10 seconds. Once it is stopped, a second stop is
            // refused, and starting the bat resets progress to 0.
            system.Tick(4);

            Assert.True(system.TryStop(_cradle));
            Assert.False(system.CanStop(_cradle));
            Assert.True(system.TryStart(_cradle, _bat));
            Assert.Equal(0, _cradle.Progress);
            Assert.Same(_bat, _cradle.SelectedMonster);
        }

        [Fact]
        public void ReadyCradle_CannotBeRemovedUntilItsMonsterIsStored()
        {
            ProductionSystem system = SystemWithCradle();
            // With capacity 0, the slime finished after 10 seconds has nowhere to go, and a cradle
            // holding a ready monster cannot be removed.
            _capacity.Capacity = 0;
            system.TryStart(_cradle, _slime);
            system.Tick(10);
            Assert.False(system.TryRemoveCradle(_cradle));

            _capacity.Capacity = 1;
            // Tick(0) advances no time, yet it stores the waiting slime now that there is room,
            // and then removal is allowed.
            system.Tick(0);
            Assert.True(system.TryRemoveCradle(_cradle));
        }

        [Fact]
        public void Start_RefusedForLockedMonsterForeignCradleOrWhileGrowing()
        {
            // Only the slime is unlocked. The bat is refused, as is a cradle the system never
            // added, which stays idle; a second start while growing is refused too.
            ProductionSystem system = SystemWithCradle(new UnlockSet(_slime));
            var foreign = new Cradle(Kit.CradleData(_slime));

            Assert.False(system.TryStart(_cradle, _bat));
            Assert.False(system.TryStart(foreign, _slime));
            Assert.True(foreign.IsIdle);

            Assert.True(system.TryStart(_cradle, _slime));
            Assert.False(system.CanStart(_cradle, _slime));
        }
    }

    [Collection("Engine")]
    public class ContractTests
    {
        // Growth 10 and cost 20 give offer time 20, delivery time 30, reward 60 and penalty 20.
        private readonly MonsterData _slime = Kit.Monster("Слизень", 10, 20);
        /// <summary>
        /// Money starts at 100.
        /// </summary>
        private readonly Economy _economy = new Economy(100);
        private readonly Storage _storage = new Storage(new FixedCapacity(5));

        private ContractSystem SystemWithOneOffer(out Contract offer)
        {
            // One client with a 100-second cooldown and a limit of one open offer.
            var clients = new List<Client> { new Client(Kit.ClientData(100, 1, _slime)) };
            var system = new ContractSystem(clients, _economy, _storage);
            // At 99.5 seconds there is no offer yet. The last 0.5 seconds reaches the cooldown and
            // yields exactly one.
            system.Tick(99.5f);
            Assert.Empty(system.Offers);
            system.Tick(0.5f);
            offer = Assert.Single(system.Offers);
            return system;
        }

        [Fact]
        public void UnacceptedOffer_ExpiresWithoutCost()
        {
            ContractSystem system = SystemWithOneOffer(out Contract offer);

            // Running out the offer's whole remaining time of 20 seconds expires it, and the money
            // stays at 100.
            system.Tick((float)offer.RemainingTime);

            Assert.Equal(ContractState.Expired, offer.State);
            Assert.Empty(system.Offers);
            Assert.Equal(100, _economy.Money);
        }

        [Fact]
        public void ActiveContract_FailsAndCostsThePenaltyWhenTimeRunsOut()
        {
            ContractSystem system = SystemWithOneOffer(out Contract contract);

            Assert.True(system.TryAccept(contract));
            // Accepting resets the timer to the delivery time of 30. After 29 seconds the contract
            // is still active and cannot be accepted again; the last second fails it and charges
            // the 20 penalty, leaving 80.
            Assert.Equal(30, contract.RemainingTime);
            Assert.DoesNotContain(contract, system.Offers);
            system.Tick((float)contract.RemainingTime - 1);
            Assert.Equal(ContractState.Active, contract.State);
            Assert.False(system.TryAccept(contract));

            system.Tick(1);
            Assert.Equal(ContractState.Failed, contract.State);
            Assert.Empty(system.ActiveContracts);
            Assert.Equal(100 - contract.Penalty, _economy.Money);
        }

        [Fact]
        public void Deliver_NeedsAnActiveContractAndTheMonster()
        {
            ContractSystem system = SystemWithOneOffer(out Contract contract);
            // A stored slime is not enough while the contract is unaccepted, and the refusal
            // leaves the slime in storage. After acceptance, delivery needs a slime in storage
            // again.
            _storage.TryAdd(_slime);

            Assert.False(system.TryDeliver(contract));
            Assert.True(_storage.Contains(_slime));

            system.TryAccept(contract);
            _storage.TryRemove(_slime);
            Assert.False(system.TryDeliver(contract));

            _storage.TryAdd(_slime);
            Assert.True(system.TryDeliver(contract));
        }

        [Fact]
        public void EachClient_OffersUntilItsOwnOpenOfferLimit()
        {
            // Both clients have a one-second cooldown, with limits of 1 and 2. After five ticks
            // each client is at its own limit.
            var one = new Client(Kit.ClientData(1, 1, _slime));
            var two = new Client(Kit.ClientData(1, 2, _slime));
            var system = new ContractSystem(new List<Client> { one, two }, _economy, _storage);

            for (int i = 0; i < 5; i++)
                system.Tick(1);

            Assert.Single(system.Offers, c => c.Client == one);
            Assert.Equal(2, CountOffers(system, two));

            // Accepting one of the second client's offers frees a slot, which the next tick fills
            // again.
            system.TryAccept(FirstOffer(system, two));
            system.Tick(1);
            Assert.Equal(2, CountOffers(system, two));
        }

        private static int CountOffers(ContractSystem system, Client client)
        {
            int count = 0;
            foreach (Contract offer in system.Offers)
                if (offer.Client == client) count++;
            return count;
        }

        private static Contract FirstOffer(ContractSystem system, Client client)
        {
            foreach (Contract offer in system.Offers)
                if (offer.Client == client) return offer;
            return null;
        }
    }

    [Collection("Engine")]
    public class RoomRepairTests
    {
        private readonly Economy _economy = new Economy(100);

        [Fact]
        public void Repair_OpensTheRoomThenPaysItsPriceOnce()
        {
            var service = new RoomRepairService(_economy);
            // The price of 100 equals the money, so the repair is allowed.
            var room = new Room(Kit.RoomData(100), RoomAccessState.AvailableForRepair);
            var stateWhenPaid = new List<RoomAccessState>();
            // The handler records the access state at the moment of payment. It is already Open,
            // so the room opens before it is paid for.
            _economy.MoneyChanged += _ => stateWhenPaid.Add(room.AccessState);

            Assert.True(service.TryRepair(room));
            Assert.Equal(new[] { RoomAccessState.Open }, stateWhenPaid);
            Assert.Equal(0, _economy.Money);

            _economy.Receive(100);
            // Even with money restored, the room is no longer awaiting repair, so a second repair
            // is refused and nothing is charged.
            Assert.False(service.TryRepair(room));
            Assert.Equal(100, _economy.Money);
        }

        [Fact]
        public void Repair_RefusedForLockedRoomMissingDataOrTooLittleMoney()
        {
            var service = new RoomRepairService(_economy);
            var locked = new Room(Kit.RoomData(10), RoomAccessState.LockedByProgression);
            var noData = new Room(null, RoomAccessState.AvailableForRepair);
            // A price of 101 is one more than the 100 on hand.
            var dear = new Room(Kit.RoomData(101), RoomAccessState.AvailableForRepair);

            Assert.False(service.TryRepair(locked));
            Assert.False(service.TryRepair(noData));
            Assert.False(service.TryRepair(dear));

            Assert.Equal(RoomAccessState.AvailableForRepair, dear.AccessState);
            Assert.Equal(RoomAccessState.LockedByProgression, locked.AccessState);
            Assert.Equal(100, _economy.Money);
        }
    }
}
