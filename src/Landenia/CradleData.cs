/*
 * Editor-created asset naming a cradle and listing the MonsterData assets exposed as its
 * PossibleMonsters, read-only through IReadOnlyList.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Landenia
{
    [CreateAssetMenu(fileName = "CradleData", menuName = "EviLab/Data/Cradle")]
    public class CradleData : ScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private MonsterData[] _possibleMonsters;

        public string DisplayName => _displayName;
        public IReadOnlyList<MonsterData> PossibleMonsters => _possibleMonsters;
    }
}
