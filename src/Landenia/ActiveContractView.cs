/*
 * Displays one accepted contract's client, monster, reward and remaining seconds, redrawing every
 * frame once Bind has supplied the contract, contract system and storage. The deliver button is
 * enabled only while storage holds the contract's monster.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Landenia
{
    public class ActiveContractView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _clientNameText;
        [SerializeField] private TMP_Text _monsterNameText;
        [SerializeField] private TMP_Text _rewardText;
        [SerializeField] private TMP_Text _remainingTimeText;
        [SerializeField] private Button _deliverButton;

        private Contract _contract;
        private ContractSystem _contractSystem;
        private Storage _storage;

        private void Awake()
        {
            _deliverButton.onClick.AddListener(OnDeliverClicked);
        }

        public void Bind(Contract contract, ContractSystem contractSystem, Storage storage)
        {
            _contract = contract;
            _contractSystem = contractSystem;
            _storage = storage;
            Refresh();
        }

        private void Update()
        {
            // Update can run before Bind on a fresh instance; without this guard Refresh would
            // read a null contract.
            if (_contract == null) return;

            Refresh();
        }

        private void Refresh()
        {
            _clientNameText.text = _contract.Client.Data.DisplayName;
            _monsterNameText.text = _contract.Monster.DisplayName;
            _rewardText.text = $"+{_contract.Reward:F0}";
            _remainingTimeText.text = $"{_contract.RemainingTime:F0} сек";
            // This is checked every frame, so the button turns on as soon as the monster reaches
            // storage and off when it leaves.
            _deliverButton.interactable = _storage.Contains(_contract.Monster);
        }

        private void OnDeliverClicked()
        {
            if (_contract == null) return;
            // The return value is not used here; the view keeps polling and shows the contract's
            // new state on later frames.
            _contractSystem.TryDeliver(_contract);
        }
    }
}
