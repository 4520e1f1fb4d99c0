/*
 * Card for one offered contract. After Bind it redraws client, monster, reward, penalty and
 * remaining seconds every frame. Its accept button asks the contract system to accept that
 * contract.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Landenia
{
    public class OfferView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _clientNameText;
        [SerializeField] private TMP_Text _monsterNameText;
        [SerializeField] private TMP_Text _rewardText;
        [SerializeField] private TMP_Text _penaltyText;
        [SerializeField] private TMP_Text _remainingTimeText;
        [SerializeField] private Button _acceptButton;

        private Contract _contract;
        private ContractSystem _contractSystem;

        private void Awake()
        {
            _acceptButton.onClick.AddListener(OnAcceptClicked);
        }

        public void Bind(Contract contract, ContractSystem contractSystem)
        {
            _contract = contract;
            _contractSystem = contractSystem;
            Refresh();
        }

        private void Update()
        {
            // A pooled instance can be active before Bind; this guard avoids reading a null
            // contract.
            if (_contract == null) return;

            Refresh();
        }

        private void Refresh()
        {
            _clientNameText.text = _contract.Client.Data.DisplayName;
            _monsterNameText.text = _contract.Monster.DisplayName;
            _rewardText.text = $"+{_contract.Reward:F0}";
            // Values are rounded to whole numbers with a sign prefix, so a penalty of 12.6 shows
            // as "-13".
            _penaltyText.text = $"-{_contract.Penalty:F0}";
            _remainingTimeText.text = $"{_contract.RemainingTime:F0} сек";
        }

        private void OnAcceptClicked()
        {
            if (_contract == null) return;
            // The card does not remove itself; if acceptance takes the contract out of Offers, the
            // list controller releases this card on its next update.
            _contractSystem.TryAccept(_contract);
        }
    }
}
