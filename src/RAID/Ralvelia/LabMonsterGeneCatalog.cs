/*
 * Maps MonsterData assets to Inspector rows holding three gene captions, a donor material cost and
 * a research duration. RebuildMap turns the row array into two dictionaries on Awake and
 * OnValidate, and each lookup rebuilds lazily when its dictionary is empty. Monsters without a
 * row, and fields left unset, fall back to numbered placeholder captions or to the serialized
 * defaults.
 */
using System;
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Статические подписи генов 1–3 для каждого монстра.
    /// Настройка в Inspector: цена донора, длительность исследования и какие 3 гена показывать.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabMonsterGeneCatalog : MonoBehaviour
    {
        /// <summary>
        /// Matches the three Gene fields and the length of every array TryGetGenes returns.
        /// </summary>
        public const int GeneCount = 3;

        [Serializable]
        public struct Entry
        {
            public MonsterData Monster;
            public string Gene1;
            public string Gene2;
            public string Gene3;

            [Tooltip("Сколько экземпляров этого монстра нужно, если он выбран донором.")]
            [Min(1)]
            public int DonorMaterialCost;

            [Tooltip("Длительность исследования (сек), если этот монстр — результат селекции.")]
            [Min(0.1f)]
            public float ResearchDurationSeconds;
        }

        [SerializeField]
        private Entry[] _entries;

        [Header("Defaults (если в Entry стоит 0)")]
        [SerializeField]
        private int _defaultDonorMaterialCost = 3;

        [SerializeField]
        private float _defaultResearchDurationSeconds = 8f;

        /// <summary>
        /// Keyed by asset reference. When two rows name the same monster, the later row overwrites
        /// the earlier one in both maps.
        /// </summary>
        private readonly Dictionary<MonsterData, string[]> _genesByMonster = new Dictionary<MonsterData, string[]>();
        private readonly Dictionary<MonsterData, Entry> _entryByMonster = new Dictionary<MonsterData, Entry>();

        private void Awake()
        {
            RebuildMap();
        }

        private void OnValidate()
        {
            RebuildMap();
        }

        private void RebuildMap()
        {
            _genesByMonster.Clear();
            _entryByMonster.Clear();
            if (_entries == null)
            {
                return;
            }

            // Rows with no Monster are skipped, so they never reach either map.
            for (int i = 0; i < _entries.Length; i++)
            {
                Entry e = _entries[i];
                if (e.Monster == null)
                {
                    continue;
                }

                // Blank or whitespace captions are replaced by numbered placeholders, so the
                // stored array always holds three non-blank strings.
                string[] genes =
                {
                    string.IsNullOrWhiteSpace(e.Gene1) ? "Ген 1" : e.Gene1,
                    string.IsNullOrWhiteSpace(e.Gene2) ? "Ген 2" : e.Gene2,
                    string.IsNullOrWhiteSpace(e.Gene3) ? "Ген 3" : e.Gene3
                };
                _genesByMonster[e.Monster] = genes;
                _entryByMonster[e.Monster] = e;
            }
        }

        /// <summary>
        /// Returns false only for a null monster. An unknown monster still gets true with a fresh
        /// placeholder array. When no row has a Monster, the map stays empty and every call
        /// rebuilds it.
        /// </summary>
        public bool TryGetGenes(MonsterData monster, out string[] genes)
        {
            if (monster == null)
            {
                genes = null;
                return false;
            }

            if (_genesByMonster.Count == 0)
            {
                RebuildMap();
            }

            if (_genesByMonster.TryGetValue(monster, out genes))
            {
                return true;
            }

            genes = new[] { "Ген 1", "Ген 2", "Ген 3" };
            return true;
        }

        /// <summary>Цена донора в экземплярах на складе (Entry → значение по умолчанию).</summary>
        public int GetDonorMaterialCost(MonsterData monster)
        {
            if (monster == null)
            {
                return Mathf.Max(1, _defaultDonorMaterialCost);
            }

            if (_entryByMonster.Count == 0)
            {
                RebuildMap();
            }

            if (_entryByMonster.TryGetValue(monster, out Entry e) && e.DonorMaterialCost > 0)
            {
                return e.DonorMaterialCost;
            }

            return Mathf.Max(1, _defaultDonorMaterialCost);
        }

        /// <summary>Длительность исследования результата (Entry → значение по умолчанию).</summary>
        public float GetResearchDurationSeconds(MonsterData resultMonster)
        {
            if (resultMonster == null)
            {
                return Mathf.Max(0.1f, _defaultResearchDurationSeconds);
            }

            if (_entryByMonster.Count == 0)
            {
                RebuildMap();
            }

            if (_entryByMonster.TryGetValue(resultMonster, out Entry e) && e.ResearchDurationSeconds > 0.01f)
            {
                return e.ResearchDurationSeconds;
            }

            return Mathf.Max(0.1f, _defaultResearchDurationSeconds);
        }

        /// <summary>
        /// Yields the raw rows in Inspector order, including rows with no Monster and blank
        /// captions that have not been replaced.
        /// </summary>
        public IEnumerable<Entry> GetEntries()
        {
            if (_entries == null)
            {
                yield break;
            }

            for (int i = 0; i < _entries.Length; i++)
            {
                yield return _entries[i];
            }
        }
    }
}
