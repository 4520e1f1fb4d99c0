/*
 * Mirrors the contract system's active list with pooled card views, one card per contract,
 * reconciled every frame. Awake builds the pool, and Update uses it. Update first returns cards
 * whose contracts have left the list, then takes and binds a card for each contract that has none,
 * tracking pairs in a dictionary keyed by contract. Nothing runs until the game manager exposes a
 * contract system.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace Landenia
{
    /// <summary>
    /// Keeps one pooled card per contract in ContractSystem.ActiveContracts, comparing against the
    /// list each frame; each card is bound with the system and GameManager's storage.
    /// </summary>
    public class ActiveContractListController : MonoBehaviour
    {
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private ActiveContractView _prefab;
        [SerializeField] private RectTransform _container;
        [SerializeField] private int _defaultCapacity = 5;
        [SerializeField] private int _maxPoolSize = 20;

        private ObjectPool<ActiveContractView> _pool;
        private readonly Dictionary<Contract, ActiveContractView> _views = new();

        private void Awake()
        {
            // Released cards are deactivated and kept for reuse. Once the pool already holds
            // maxSize cards, further releases destroy their card.
            _pool = new ObjectPool<ActiveContractView>(
                createFunc: () => Instantiate(_prefab, _container, false),
                actionOnGet: view => view.gameObject.SetActive(true),
                actionOnRelease: view => view.gameObject.SetActive(false),
                actionOnDestroy: view => Destroy(view.gameObject),
                collectionCheck: false,
                defaultCapacity: _defaultCapacity,
                maxSize: _maxPoolSize);
        }

        private void Update()
        {
            ContractSystem system = _gameManager.ContractSystem;
            if (system == null) return;

            IReadOnlyList<Contract> contracts = system.ActiveContracts;

            // Delivered, failed and removed contracts release their cards first.
            List<Contract> toRelease = new();
            // Stale keys are gathered first because the dictionary cannot be modified while it is
            // being enumerated.
            foreach (KeyValuePair<Contract, ActiveContractView> pair in _views)
            {
                // Contains scans the list, so this pass costs cards times contracts per frame.
                if (!contracts.Contains(pair.Key))
                    toRelease.Add(pair.Key);
            }

            foreach (Contract contract in toRelease)
            {
                _pool.Release(_views[contract]);
                _views.Remove(contract);
            }

            foreach (Contract contract in contracts)
            {
                // A contract keeps its existing card, so Bind runs once per contract rather than
                // every frame.
                if (_views.ContainsKey(contract)) continue;

                ActiveContractView view = _pool.Get();
                view.Bind(contract, system, _gameManager.Storage);
                _views[contract] = view;
            }
        }
    }
}
