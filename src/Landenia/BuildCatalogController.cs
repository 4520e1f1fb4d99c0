/*
 * When Initialize receives the economy, this builds one card per configured placeable and keeps
 * each card's button enabled only while money covers its price. A chosen item goes to the
 * placement controller before ItemChosen is raised. Show and Hide drive a static panel along with
 * a local flag, while SetShown changes only the flag.
 */
using System;
using System.Collections.Generic;
using RAID.Ralvelia;
using UnityEngine;

namespace Landenia
{
    public class BuildCatalogController : MonoBehaviour
    {
        public event Action ItemChosen;

        [SerializeField] private PlacementController _placementController;
        [SerializeField] private BuildItemView _itemViewPrefab;
        [SerializeField] private RectTransform _cardsContainer;
        [SerializeField] private List<PlaceableData> _availableItems;

        private readonly List<BuildItemView> _createdItems = new List<BuildItemView>();
        private Economy _economy;

        private bool _shown;
        public bool IsShown => _shown;

        public void Initialize(Economy economy)
        {
            _economy = economy;
            // Subscribing covers later changes, and the direct call below sets the cards for the
            // balance that already exists.
            _economy.MoneyChanged += UpdateMoney;
            FillCatalog();
            UpdateMoney(_economy.Money);
        }

        private void OnDestroy()
        {
            // This check is needed because Initialize may never have run, which leaves the economy
            // null.
            if (_economy != null)
                _economy.MoneyChanged -= UpdateMoney;
        }

        public void Show()
        {
            _shown = true;
            BuildCatalogPanel.ShowStatic();
        }

        public void Hide()
        {
            _shown = false;
            BuildCatalogPanel.HideStatic();
        }

        public void SetShown(bool shown)
        {
            // Unlike Show and Hide, this leaves the static panel untouched.
            _shown = shown;
        }

        private void FillCatalog()
        {
            foreach (PlaceableData placeableData in _availableItems)
            {
                // Null inspector entries are skipped, so there can be fewer cards than list
                // entries.
                if (placeableData == null) continue;

                // Passing false keeps the prefab's local layout when it is parented under the
                // container.
                BuildItemView itemView = Instantiate(_itemViewPrefab, _cardsContainer, false);
                itemView.Bind(placeableData, OnItemSelected);
                _createdItems.Add(itemView);
            }
        }

        private void OnItemSelected(PlaceableData data)
        {
            // Placement starts before ItemChosen fires, so listeners see placement already under
            // way.
            _placementController.StartPlacement(data);
            ItemChosen?.Invoke();
        }

        private void UpdateMoney(double newMoney)
        {
            foreach (BuildItemView itemView in _createdItems)
                itemView.RefreshAvailability(newMoney);
        }
    }
}
