/*
 * Panel that lists the monster kinds a chosen Colb may receive. ShowFor remembers the target Colb,
 * shows the root and rebuilds one row per entry of the warehouse's GetFreeFor result. Clicking a
 * row assigns that monster to the target unless another known Colb already holds it, then hides
 * the panel and notifies LabSelectionController and the start button. ShowFor and Hide also
 * refresh every persistent gene picker through a static LabSelectionController call.
 */
using System.Collections.Generic;
using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Mouse-mode panel: a scrollable list of free monster types from the lab warehouse.
    ///
    /// Layout in Inspector:
    ///   LabObjectList_MonsterList
    ///     └ Image  (panel background)
    ///       └ Scroll View
    ///         └ Viewport
    ///           └ Content   ← _content
    ///     └ ExitButton       ← _closeButton
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabMonsterListController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _listRoot;
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private LabMonsterWarehouse _warehouse;
        [SerializeField]
        private LabSelectionController _selection;
        [SerializeField]
        private LabSelectionStartButton _startButton;
        /// <summary>
        /// Passed to GetFreeFor and scanned for duplicate assignments. When left empty, Awake fills
        /// it with every active ColbSelectable in the scene.
        /// </summary>
        [SerializeField]
        private ColbSelectable[] _colbs;

        private readonly List<LabMonsterListItemView> _items = new List<LabMonsterListItemView>();
        [SerializeField]
        private Vector2 _monsterCellSize = new Vector2(65f, 65f);
        /// <summary>
        /// While null, no row is marked current and row clicks are ignored.
        /// </summary>
        private ColbSelectable _targetColb;
        /// <summary>
        /// Ensures the children that Content holds in the scene are destroyed only once, on the
        /// first Refresh.
        /// </summary>
        private bool _placeholdersCleared;

        public bool IsVisible => _listRoot != null && _listRoot.activeSelf;

        private void OnValidate()
        {
            if (_listRoot == null)
            {
                _listRoot = gameObject;
            }

            // Content and the close button are looked up by path only here. Awake does not search
            // for them, so at runtime they must already be serialized.
            if (_content == null)
            {
                Transform t = transform.Find("Image/Scroll View/Viewport/Content");
                if (t != null)
                {
                    _content = t as RectTransform;
                }
            }

            if (_closeButton == null)
            {
                Transform t = transform.Find("ExitButton");
                if (t != null)
                {
                    _closeButton = t.GetComponent<Button>();
                }
            }

            if (_warehouse == null)
            {
                _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            }

            if (_selection == null)
            {
                _selection = FindFirstObjectByType<LabSelectionController>();
            }

            if (_startButton == null)
            {
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            }

            if (_colbs == null || _colbs.Length == 0)
            {
                _colbs = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
            }
        }

        private void Awake()
        {
            if (_listRoot == null)
            {
                _listRoot = gameObject;
            }

            if (_warehouse == null)
            {
                _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            }

            if (_selection == null)
            {
                _selection = FindFirstObjectByType<LabSelectionController>();
            }

            if (_startButton == null)
            {
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            }

            if (_colbs == null || _colbs.Length == 0)
            {
                _colbs = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
            }

            if (_closeButton != null)
            {
                // RemoveAllListeners drops only listeners added from script, not ones wired in the
                // Inspector, so a second Awake-time registration cannot double the handler.
                _closeButton.onClick.RemoveAllListeners();
                _closeButton.onClick.AddListener(OnCloseClicked);
            }

            // The panel starts hidden, and the gene pickers and start button are refreshed to
            // match.
            Hide(refreshPersistentGenes: true);
        }

        private void OnDestroy()
        {
            if (_closeButton != null)
            {
                _closeButton.onClick.RemoveListener(OnCloseClicked);
            }
        }

        private void OnCloseClicked()
        {
            Hide();
        }

        public void ShowFor(ColbSelectable colb)
        {
            _targetColb = colb;
            if (_listRoot != null)
            {
                _listRoot.SetActive(true);
            }

            // Gene pickers are refreshed before the rows are rebuilt for the new target.
            LabSelectionController.RefreshAllPersistentGenePickers();
            Refresh();
        }

        /// <summary>
        /// All callers here pass true or use the default. Passing false only skips the gene picker
        /// refresh; the start button is always refreshed.
        /// </summary>
        public void Hide(bool refreshPersistentGenes = true)
        {
            if (_listRoot != null)
            {
                _listRoot.SetActive(false);
            }

            if (refreshPersistentGenes)
            {
                LabSelectionController.RefreshAllPersistentGenePickers();
            }

            _startButton?.RefreshVisibility();
        }

        /// <summary>
        /// Back-button handler. Closes this list panel (mouse mode).
        /// Returns true if panel was visible and was closed.
        /// </summary>
        public bool TryHandleBack()
        {
            if (!IsVisible)
            {
                return false;
            }

            Hide();
            return true;
        }

        /// <summary>
        /// Does nothing without Content or a warehouse, leaving the previous rows in place.
        /// Otherwise every row is destroyed and recreated on each call. A row is marked current
        /// when its monster equals the target's AssignedMonster.
        /// </summary>
        public void Refresh()
        {
            if (_content == null || _warehouse == null)
            {
                return;
            }

            EnsurePlaceholdersCleared();
            ClearItems();

            List<(MonsterData monster, int count)> free = _warehouse.GetFreeFor(_targetColb, _colbs);
            for (int i = 0; i < free.Count; i++)
            {
                (MonsterData monster, int count) = free[i];
                bool isCurrent = _targetColb != null && _targetColb.AssignedMonster == monster;
                LabMonsterListItemView view = LabMonsterListItemView.Create(_content, _monsterCellSize);
                view.Bind(monster, count, OnMonsterChosen, isCurrent);
                _items.Add(view);
            }
        }

        /// <summary>
        /// After assigning, Hide refreshes the pickers and the start button. LabSelectionController
        /// is notified next, and the start button is refreshed again after it has reacted.
        /// </summary>
        private void OnMonsterChosen(MonsterData monster)
        {
            if (_targetColb == null || monster == null)
            {
                return;
            }

            // Защита: тот же вид уже назначен другой Колбе → не принимаем дубликат.
            if (_colbs != null)
            {
                for (int i = 0; i < _colbs.Length; i++)
                {
                    ColbSelectable other = _colbs[i];
                    if (other == null || other == _targetColb)
                    {
                        continue;
                    }

                    // The duplicate is rejected without feedback, and the panel stays open.
                    if (other.AssignedMonster == monster)
                    {
                        return;
                    }
                }
            }

            _targetColb.AssignMonster(monster);
            Hide();
            _selection?.OnMonsterPickedForColb(_targetColb, monster);
            _startButton?.RefreshVisibility();
        }

        /// <summary>
        /// Walks backwards over the children. Destroy only takes effect at the end of the frame, so
        /// the children still count during the loop.
        /// </summary>
        private void EnsurePlaceholdersCleared()
        {
            if (_placeholdersCleared || _content == null)
            {
                return;
            }

            for (int i = _content.childCount - 1; i >= 0; i--)
            {
                Destroy(_content.GetChild(i).gameObject);
            }

            _placeholdersCleared = true;
        }

        /// <summary>
        /// The null check uses Unity's overload, so rows already destroyed elsewhere are skipped.
        /// </summary>
        private void ClearItems()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] != null)
                {
                    Destroy(_items[i].gameObject);
                }
            }

            _items.Clear();
        }
    }
}
