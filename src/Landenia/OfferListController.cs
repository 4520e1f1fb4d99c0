/*
 * Mirrors the contract system's current offers as pooled OfferView cards kept in a dictionary
 * keyed by contract. Each frame it releases cards whose contract has left the offer list and binds
 * pooled cards to offers that lack one. Nothing happens until the game manager has built its
 * contract system.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace Landenia
{
    public class OfferListController : MonoBehaviour
    {
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private OfferView _prefab;
        [SerializeField] private RectTransform _container;
        [SerializeField] private int _defaultCapacity = 5;
        [SerializeField] private int _maxPoolSize = 20;

        private ObjectPool<OfferView> _pool;
        private readonly Dictionary<Contract, OfferView> _views = new();

        private void Awake()
        {
            // Released cards are deactivated rather than destroyed, and returns beyond maxSize are
            // destroyed. With collectionCheck off, double releases are not detected; removing the
            // dictionary entry right after release keeps each card released once.
            _pool = new ObjectPool<OfferView>(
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
            // The contract system stays null until GameManager.Start has run.
            if (system == null) return;

            IReadOnlyList<Contract> offers = system.Offers;

            // убираем устаревшие
            List<Contract> toRelease = new();
            foreach (KeyValuePair<Contract, OfferView> pair in _views)
            {
                // List.Contains is a linear scan, so this loop costs cards times offers.
                if (!offers.Contains(pair.Key))
                    toRelease.Add(pair.Key);
            }

            foreach (Contract contract in toRelease)
            {
                _pool.Release(_views[contract]);
                _views.Remove(contract);
            }

            // добавляем новые
            foreach (Contract contract in offers)
            {
                // An offer that already has a card keeps it without re-binding, since the card
                // refreshes itself.
                if (_views.ContainsKey(contract)) continue;

                OfferView view = _pool.Get();
                // Bind refreshes immediately, so a reused card never shows the previous contract's
                // text.
                view.Bind(contract, system);
                _views[contract] = view;
            }
        }
    }
}
