using System.Collections.Generic;

namespace Landenia
{
    /// <summary>
    /// Makes the clients' offers, counts offers and accepted contracts down, and settles them:
    /// an unaccepted offer expires for free, an active contract pays its reward on delivery or
    /// costs its penalty when its time runs out.
    /// </summary>
    public class ContractSystem
    {
        /// <summary>Reward = IngredientsCost × this. Example: cost 20 pays 60.</summary>
        private const double RewardPerIngredientsCost = 3.0;

        /// <summary>Penalty = IngredientsCost × this. Example: cost 20 costs 20.</summary>
        private const double PenaltyPerIngredientsCost = 1.0;

        /// <summary>Time to accept an offer = GrowthDuration × this.</summary>
        private const double OfferTimePerGrowthDuration = 2.0;

        /// <summary>Time to deliver an accepted contract = GrowthDuration × this.</summary>
        private const double DeliveryTimePerGrowthDuration = 3.0;

        private readonly List<Client> _clients;
        private readonly Economy _economy;
        private readonly Storage _storage;
        private readonly List<Contract> _offers = new();
        private readonly List<Contract> _activeContracts = new();

        public ContractSystem(List<Client> clients, Economy economy, Storage storage)
        {
            _clients = clients;
            _economy = economy;
            _storage = storage;
        }

        public IReadOnlyList<Contract> Offers => _offers;
        public IReadOnlyList<Contract> ActiveContracts => _activeContracts;

        /// <summary>
        /// Existing offers and contracts count down before new offers are made, so a new offer
        /// starts with its full time.
        /// </summary>
        public void Tick(float deltaTime)
        {
            for (int i = _offers.Count - 1; i >= 0; i--)
            {
                Contract offer = _offers[i];
                offer.RemainingTime -= deltaTime;
                if (offer.RemainingTime > 0)
                    continue;

                offer.RemainingTime = 0;
                offer.State = ContractState.Expired;
                _offers.RemoveAt(i);
            }

            for (int i = _activeContracts.Count - 1; i >= 0; i--)
            {
                Contract contract = _activeContracts[i];
                contract.RemainingTime -= deltaTime;
                if (contract.RemainingTime > 0)
                    continue;

                contract.RemainingTime = 0;
                contract.State = ContractState.Failed;
                _activeContracts.RemoveAt(i);
                _economy.Pay(contract.Penalty);
            }

            foreach (Client client in _clients)
                TickClient(client, deltaTime);
        }

        public bool TryAccept(Contract contract)
        {
            if (contract == null || !_offers.Remove(contract))
                return false;

            contract.State = ContractState.Active;
            contract.RemainingTime = contract.Monster.GrowthDuration * DeliveryTimePerGrowthDuration;
            _activeContracts.Add(contract);
            return true;
        }

        /// <summary>
        /// Refused unless the contract is active and storage gives up the monster.
        /// </summary>
        public bool TryDeliver(Contract contract)
        {
            if (contract == null || !_activeContracts.Contains(contract))
                return false;

            if (!_storage.TryRemove(contract.Monster))
                return false;

            _activeContracts.Remove(contract);
            contract.State = ContractState.Delivered;
            _economy.Receive(contract.Reward);
            return true;
        }

        /// <summary>
        /// The cooldown runs only while the client has fewer open offers than MaxActiveOffers.
        /// </summary>
        private void TickClient(Client client, float deltaTime)
        {
            int openOffers = 0;
            foreach (Contract offer in _offers)
            {
                if (offer.Client == client)
                    openOffers++;
            }

            if (openOffers >= client.Data.MaxActiveOffers)
                return;

            client.TimeToNextOffer -= deltaTime;
            if (client.TimeToNextOffer > 0)
                return;

            client.TimeToNextOffer = client.Data.OfferCooldownSeconds;
            MonsterData monster = PickMonster(client.Data);
            if (monster == null)
                return;

            _offers.Add(new Contract(client, monster,
                monster.IngredientsCost * RewardPerIngredientsCost,
                monster.IngredientsCost * PenaltyPerIngredientsCost,
                monster.GrowthDuration * OfferTimePerGrowthDuration));
        }

        private static MonsterData PickMonster(ClientData data)
        {
            var monsters = new List<MonsterData>();
            if (data.PossibleMonsters != null)
            {
                foreach (MonsterData monster in data.PossibleMonsters)
                {
                    if (monster != null)
                        monsters.Add(monster);
                }
            }

            return monsters.Count > 0 ? monsters[UnityEngine.Random.Range(0, monsters.Count)] : null;
        }
    }
}
