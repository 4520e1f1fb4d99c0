/*
 * Drives the cradle panel for one cradle at a time: ShowPanel binds a cradle and a production
 * system, Update polls them every frame to refresh the dropdown, buttons, slider and status line,
 * and HidePanel unbinds both, which stops the polling. The dropdown's entries mirror the
 * _growOptions list index for index, so a dropdown value maps straight to a MonsterData. Starting
 * and stopping go through the production system rather than the cradle itself.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using RAID.Ralvelia;

namespace Landenia
{
    public class CradleMenuView : MonoBehaviour
    {
        [SerializeField] private GameObject _cradlePanel;
        [SerializeField] private TMP_Dropdown _monsterDropdown;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Button _growButton;
        [SerializeField] private Button _stopButton;
        
        /// <summary>
        /// Same order as the dropdown entries; GetSelectedMonster depends on this index match.
        /// </summary>
        private readonly List<MonsterData> _growOptions = new();
        private Cradle _currentCradle;
        private ProductionSystem _productionSystem;

        private void Awake()
        {
            _growButton.onClick.AddListener(OnGrowClicked);
            _stopButton.onClick.AddListener(OnStopClicked);
            // Starts hidden with no cradle bound, so Update returns early until ShowPanel runs.
            HidePanel();
        }

        private void Update()
        {
            if (_currentCradle == null || _productionSystem == null)
                return;

            // if monster count changed - update options
            if (_productionSystem.GetGrowableMonsters(_currentCradle).Count != _growOptions.Count)
                RefreshGrowOptions(); 
            
            MonsterData selectedMonster = GetSelectedMonster();
            // Buttons and dropdown are re-evaluated every frame, and the dropdown is locked
            // whenever the cradle can be stopped.
            _growButton.interactable = _productionSystem.CanStart(_currentCradle, selectedMonster);
            _stopButton.interactable = _productionSystem.CanStop(_currentCradle);
            _monsterDropdown.interactable = !_productionSystem.CanStop(_currentCradle);
            // Progress is divided by the selected monster's GrowthDuration; for example 30 of 120
            // gives 0.25, shown as 25% in the status text.
            _progressSlider.value = _currentCradle.IsIdle ? 0.0f : (float)(_currentCradle.Progress / _currentCradle.SelectedMonster.GrowthDuration);

            // Checks run idle, stopped, ready, growing, and the first match sets the text.
            if (_currentCradle.IsIdle)
            {
                _statusText.text = "Простаивает";
                return;
            }

            if (_currentCradle.IsStopped)
            {
                _statusText.text = $"{_currentCradle.SelectedMonster.DisplayName} - остановлено: {_progressSlider.value * 100f:F0}%";
                return;
            }

            if (_currentCradle.IsReady)
            {
                _statusText.text = "Готов - ждет место на складе";
                return;
            }

            if (_currentCradle.IsGrowing)
            {
                _statusText.text = $"{_currentCradle.SelectedMonster.DisplayName} растет: {_progressSlider.value * 100f:F0}%";
            }
        }

        public void ShowPanel(Cradle cradle, ProductionSystem productionSystem)
        {
            // Announces a Cradle-kind panel to UiExclusiveHub before binding the new cradle.
            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.Cradle);
            _currentCradle = cradle;
            _productionSystem = productionSystem;
            _cradlePanel.SetActive(true);
            RefreshGrowOptions();
            
            // Placeholder text; the next Update replaces it with a status line.
            _statusText.text = cradle.Progress.ToString();
            _nameText.text = cradle.Data.DisplayName;
        }
        
        public void HidePanel()
        {
            // Clearing both references stops Update and makes the button handlers return without
            // calling the production system.
            _currentCradle = null;
            _productionSystem = null;
            _growOptions.Clear();
            _cradlePanel.SetActive(false);
        }
        
        private void RefreshGrowOptions()
        {
            // Both lists are cleared before the null check, so an unbound panel ends with an empty
            // dropdown.
            _growOptions.Clear();
            _monsterDropdown.ClearOptions();
            
            if (_productionSystem == null || _currentCradle == null)
                return;
            
            List<MonsterData> monsters = _productionSystem.GetGrowableMonsters(_currentCradle);
            for (int i = 0; i < monsters.Count; i++) 
                _growOptions.Add(monsters[i]);
            
            _monsterDropdown.AddOptions(_growOptions.Select(m => m.DisplayName).ToList());
            if (_currentCradle.SelectedMonster == null)
                return;

            // Restores the cradle's current monster in the dropdown; if that monster is no longer
            // growable, the selection is left unchanged.
            int selectedMonsterIndex = _growOptions.IndexOf(_currentCradle.SelectedMonster);
            if (selectedMonsterIndex < 0)
                return;

            _monsterDropdown.value = selectedMonsterIndex;
            _monsterDropdown.RefreshShownValue();
        }

        private void OnGrowClicked()
        {
            if (_productionSystem == null)
                return;

            _productionSystem.TryStart(_currentCradle, GetSelectedMonster());
        }

        private void OnStopClicked()
        {
            if (_productionSystem == null)
                return;

            _productionSystem.TryStop(_currentCradle);
        }

        /// <summary>
        /// Returns null for an empty list or an out-of-range dropdown value, and that null is
        /// passed on to CanStart and TryStart.
        /// </summary>
        private MonsterData GetSelectedMonster()
        {
            if (_growOptions.Count <= 0)
                return null;

            if (_monsterDropdown.value < 0 || _monsterDropdown.value >= _growOptions.Count)
                return null;

            return _growOptions[_monsterDropdown.value];
        }
    }
}
