/*
 * A single catalog card. Bind fills in the name, price and footprint text and stores the selection
 * callback. RefreshAvailability compares money to price to toggle the button, and a click passes
 * the bound data back through the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Landenia
{
    public class BuildItemView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _itemName;
        [SerializeField] private TMP_Text _itemPrice;
        [SerializeField] private TMP_Text _itemSize;
        [SerializeField] private Button _selectItem;

        private Action<PlaceableData> _onPlaceableChosen;
        private PlaceableData _currentPlaceableData;

        private void Awake()
        {
            _selectItem.onClick.AddListener(OnSelectClicked);
        }

        public void Bind(PlaceableData currentPlaceableData, Action<PlaceableData> onSelected)
        {
            _currentPlaceableData = currentPlaceableData;
            _onPlaceableChosen = onSelected;

            _itemName.text = _currentPlaceableData.DisplayName;
            _itemPrice.text = _currentPlaceableData.Price.ToString();
            // The footprint reads as x by y; a size of (2, 3) shows "2x3".
            _itemSize.text = $"{_currentPlaceableData.FootprintSize.x}x{_currentPlaceableData.FootprintSize.y}";
        }

        public void RefreshAvailability(double money)
        {
            // Equal money counts as enough, so a price of 100 with 100 money enables the button. A
            // card that was never bound stays disabled.
            _selectItem.interactable = _currentPlaceableData != null && money >= _currentPlaceableData.Price;
        }

        private void OnSelectClicked()
        {
            // This guard handles clicks on a card that was never bound.
            if (_currentPlaceableData == null) return;
            _onPlaceableChosen?.Invoke(_currentPlaceableData);
        }
    }
}
