/*
 * Editor-created asset holding a client's display name, offer cooldown in seconds, maximum active
 * offer count and a set of MonsterData assets; the array is exposed through IReadOnlyList without
 * being copied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "ClientData", menuName = "EviLab/Data/Client")]
    public class ClientData : ScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private double _offerCooldownSeconds;
        [SerializeField] private int _maxActiveOffers;
        [SerializeField] private MonsterData[] _possibleMonsters;

        public string DisplayName => _displayName;
        public double OfferCooldownSeconds => _offerCooldownSeconds;
        public int MaxActiveOffers => _maxActiveOffers;
        public IReadOnlyList<MonsterData> PossibleMonsters => _possibleMonsters;
    }
}
