/*
 * Runs one lab research at a time from two colbs' assigned donor monsters to a predicted result. A
 * start checks the warehouse's free stock against per-monster donor costs, then a coroutine takes
 * one unit of each donor per tick through TryConsume until both costs are met. After that it fills
 * a progress slider over the research duration, adds one result unit to the warehouse, unlocks it,
 * reports it to the period stats and shows a toast. The start check reserves nothing, so delivery
 * can stall if stock is taken meanwhile; the optional no-material timeout covers that stall.
 * Aborts, including disabling the component, return already delivered donors to the warehouse;
 * both ending paths reset the selection controller.
 */
using System.Collections;
using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class LabProductionController : MonoBehaviour
    {
        [Header("Warehouse")]
        [SerializeField] private LabMonsterWarehouse _warehouse;

        [Header("Unlocked")]
        [SerializeField] private LabMonsterUnlockRegistry _unlockRegistry;

        [Header("Catalog")]
        [SerializeField] private LabMonsterGeneCatalog _geneCatalog;

        /// <summary>
        /// Used only when no gene catalog is found; both resolvers also floor whatever the catalog
        /// returns.
        /// </summary>
        [Header("Fallback (если у монстра в каталоге 0)")]
        [SerializeField] private int _fallbackDonorCost = 3;
        [SerializeField] private float _fallbackResearchDurationSeconds = 8f;
        /// <summary>
        /// Floored at 0.05 seconds wherever it is read.
        /// </summary>
        [Tooltip("Как часто пытаемся доставлять 1 образец в селекционную.")]
        [SerializeField] private float _deliveryTickSeconds = 0.6f;

        [Header("Material")]
        [Tooltip("Если на складе не хватает доноров на весь цикл — исследование не стартует.")]
        [SerializeField] private bool _requireFullMaterialsToStart = true;

        /// <summary>
        /// Stalled time is counted in whole ticks. With a 0.6 s tick and a 2 s limit, the fourth
        /// tick with no delivery (2.4 s) cancels.
        /// </summary>
        [Tooltip("Пока ждём доставку: если материала нет дольше N сек — авто-отмена (0 = выкл).")]
        [SerializeField] private float _noMaterialCancelSeconds = 0f;

        [Header("UI")]
        [SerializeField] private Text _sourceDeliveredText;
        [SerializeField] private Text _antipodeDeliveredText;
        [SerializeField] private Slider _progressSlider;

        [SerializeField] private LabResearchToast _researchToast;

        private Coroutine _routine;
        private LabSelectionController _selection;

        /// <summary>
        /// The donors of the running research; RefundDelivered needs them to know which monsters
        /// get their units back.
        /// </summary>
        private MonsterData _activeSource;
        private MonsterData _activeAntipode;
        private int _requiredSource;
        private int _requiredAntipode;
        private float _researchDuration;

        /// <summary>
        /// Units already taken from the warehouse; these are what an abort refunds.
        /// </summary>
        private int _deliveredSource;
        private int _deliveredAntipode;

        public bool IsRunning { get; private set; }

        private void Awake()
        {
            if (_warehouse == null) _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            if (_unlockRegistry == null) _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
            if (_geneCatalog == null) _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();
            if (_researchToast == null) _researchToast = FindFirstObjectByType<LabResearchToast>();

            ResetProgressUi();
            SetProgressVisible(false);
        }

        private void OnDisable()
        {
            // Abort with refund returns delivered donors and shows no toast; when idle, it only
            // makes sure no routine or running flag is left.
            if (IsRunning) AbortResearch(refund: true, notifyMessage: null);
            else StopRunningRoutine();
        }

        /// <summary>
        /// Запускает производство, если на складе хватает доноров.
        /// Доноры доставляются со склада по одному уже после старта.
        /// </summary>
        public bool StartProductionIfPossible(
            MonsterData predictedResult,
            ColbSelectable sourceColb,
            ColbSelectable antipodeColb,
            LabSelectionController selection)
        {
            if (predictedResult == null || sourceColb == null || antipodeColb == null || selection == null) return false;

            // Уже идёт исследование: повторный клик PUSH ничего не запускает.
            if (IsRunning) return false;

            MonsterData source = sourceColb.AssignedMonster;
            MonsterData antipode = antipodeColb.AssignedMonster;
            if (source == null || antipode == null) return false;

            if (_warehouse == null) _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            if (_warehouse == null) return false;
            if (_geneCatalog == null) _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();

            // Costs are resolved before the materials check because HasEnoughMaterials reads these
            // fields.
            _requiredSource = ResolveDonorCost(source);
            _requiredAntipode = ResolveDonorCost(antipode);
            _researchDuration = ResolveResearchDuration(predictedResult);

            if (_requireFullMaterialsToStart && !HasEnoughMaterials(source, antipode))
            {
                Notify("Недостаточно материала для исследования");
                Debug.LogWarning(
                    $"[Lab] Отмена старта: нужно {source.DisplayName} x{_requiredSource} (свободно {_warehouse.GetFreeStock(source)}), " +
                    $"{antipode.DisplayName} x{_requiredAntipode} (свободно {_warehouse.GetFreeStock(antipode)})", this);
                return false;
            }

            // Kept so an abort or a finish can tell the selection controller to reset.
            _selection = selection;
            _activeSource = source;
            _activeAntipode = antipode;
            _deliveredSource = 0;
            _deliveredAntipode = 0;

            ResetProgressUi();
            SetProgressVisible(false);
            UpdateCountsUi();

            // Set before StartCoroutine because Unity runs the coroutine up to its first yield
            // inside this call, so the first delivery tick happens here.
            IsRunning = true;
            _routine = StartCoroutine(Run(predictedResult, source, antipode));
            return true;
        }

        private void AbortResearch(bool refund, string notifyMessage)
        {
            if (!IsRunning && _routine == null) return;

            // Refund must come before ResetProgressUi, which zeroes the delivered counts the
            // refund reads.
            if (refund) RefundDelivered();

            // When reached from inside Run, this stops Run itself; Run then ends with yield break.
            StopRunningRoutine();
            ResetProgressUi();
            SetProgressVisible(false);
            UpdateCountsUi();

            _activeSource = null;
            _activeAntipode = null;

            if (!string.IsNullOrWhiteSpace(notifyMessage))
            {
                Notify(notifyMessage);
            }

            _selection?.ResetResearchAfterProduction();
            _selection = null;
        }

        private bool HasEnoughMaterials(MonsterData source, MonsterData antipode)
        {
            if (_warehouse == null) return false;
            int freeSource = _warehouse.GetFreeStock(source);
            int freeAntipode = _warehouse.GetFreeStock(antipode);
            return freeSource >= _requiredSource && freeAntipode >= _requiredAntipode;
        }

        private void RefundDelivered()
        {
            if (_warehouse == null) return;
            if (_activeSource != null && _deliveredSource > 0)
            {
                // Goes through AddStock, so the units go back into free stock and StockChanged
                // fires. Example: 2 of 3 source donors delivered returns 2.
                _warehouse.AddStock(_activeSource, _deliveredSource);
            }
            if (_activeAntipode != null && _deliveredAntipode > 0)
            {
                _warehouse.AddStock(_activeAntipode, _deliveredAntipode);
            }
            _deliveredSource = 0;
            _deliveredAntipode = 0;
        }

        private int ResolveDonorCost(MonsterData monster)
        {
            if (_geneCatalog != null)
            {
                // Floored at 1, so a catalog value of 0 still needs one donor.
                return Mathf.Max(1, _geneCatalog.GetDonorMaterialCost(monster));
            }
            return Mathf.Max(1, _fallbackDonorCost);
        }

        private float ResolveResearchDuration(MonsterData result)
        {
            if (_geneCatalog != null)
            {
                // Floored at 0.1 seconds so the progress phase always lasts at least briefly.
                return Mathf.Max(0.1f, _geneCatalog.GetResearchDurationSeconds(result));
            }
            return Mathf.Max(0.1f, _fallbackResearchDurationSeconds);
        }

        private IEnumerator Run(MonsterData predictedResult, MonsterData sourceMonster, MonsterData antipodeMonster)
        {
            SetProgressVisible(false);

            float noMaterialTimer = 0f;

            // Delivery phase: each tick takes at most one unit of each donor still short. With
            // costs 3 and 2 and enough stock, ticks deliver 1/1, 2/2, then 3/2, and the loop exits
            // after that third tick's wait.
            while (_deliveredSource < _requiredSource || _deliveredAntipode < _requiredAntipode)
            {
                bool progressed = false;

                if (_deliveredSource < _requiredSource && _warehouse != null)
                {
                    if (_warehouse.TryConsume(sourceMonster, 1))
                    {
                        _deliveredSource++;
                        progressed = true;
                    }
                }

                if (_deliveredAntipode < _requiredAntipode && _warehouse != null)
                {
                    if (_warehouse.TryConsume(antipodeMonster, 1))
                    {
                        _deliveredAntipode++;
                        progressed = true;
                    }
                }

                UpdateCountsUi();

                if (!progressed)
                {
                    // Advances by the tick length rather than real time, matching the wait at the
                    // end of each pass.
                    noMaterialTimer += Mathf.Max(0.05f, _deliveryTickSeconds);
                    if (_noMaterialCancelSeconds > 0.01f && noMaterialTimer >= _noMaterialCancelSeconds)
                    {
                        AbortResearch(refund: true, notifyMessage: "Недостаточно материала — исследование отменено");
                        yield break;
                    }
                }
                else
                {
                    noMaterialTimer = 0f;
                }

                // This wait runs even after the last delivery, so research starts one tick after
                // the final donor arrives.
                yield return new WaitForSeconds(Mathf.Max(0.05f, _deliveryTickSeconds));
            }

            if (_progressSlider != null) _progressSlider.value = 0f;
            SetProgressVisible(true);

            float t = 0f;
            float duration = Mathf.Max(0.01f, _researchDuration);

            // Advances by Time.deltaTime, so the research follows scaled game time and pauses when
            // timeScale is 0.
            while (t < duration)
            {
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / duration);

                if (_progressSlider != null) _progressSlider.value = p;
                yield return null;
            }

            if (_progressSlider != null) _progressSlider.value = 1f;

            // Donors are not refunded on success; their units were already taken by TryConsume
            // during delivery.
            _warehouse?.AddStock(predictedResult, 1);

            if (_unlockRegistry == null) _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
            _unlockRegistry?.Unlock(predictedResult);
            PeriodStatsTracker.Resolve()?.NotifyMonstersProduced(1);

            Debug.Log($"[Lab] Изучен {predictedResult.DisplayName} за {duration:0.#}с (доноры {_requiredSource}/{_requiredAntipode})", this);

            NotifyResearchCompleted(predictedResult.DisplayName);
            FinishAndResetResearch();
        }

        private void FinishAndResetResearch()
        {
            // Stops the coroutine that is calling this, as the last step of Run, and clears
            // IsRunning.
            StopRunningRoutine();
            ResetProgressUi();
            SetProgressVisible(false);
            UpdateCountsUi();

            _activeSource = null;
            _activeAntipode = null;

            _selection?.ResetResearchAfterProduction();
            _selection = null;
        }

        private void StopRunningRoutine()
        {
            if (_routine != null)
            {
                StopCoroutine(_routine);
                _routine = null;
            }
            // Cleared even with no stored routine, so the running flag cannot outlive it.
            IsRunning = false;
        }

        private void ResetProgressUi()
        {
            // Zeroes the delivered counts too; callers that refund must do so first.
            _deliveredSource = 0;
            _deliveredAntipode = 0;
            if (_progressSlider != null) _progressSlider.value = 0f;
        }

        private void SetProgressVisible(bool visible)
        {
            if (_progressSlider == null) return;
            if (_progressSlider.gameObject.activeSelf != visible)
            {
                _progressSlider.gameObject.SetActive(visible);
            }
        }

        private void UpdateCountsUi()
        {
            if (_sourceDeliveredText != null)
            {
                // The denominator is floored at 1, so with no research started yet it reads "0/1".
                _sourceDeliveredText.text = $"{_deliveredSource}/{Mathf.Max(1, _requiredSource)}";
            }

            if (_antipodeDeliveredText != null)
            {
                _antipodeDeliveredText.text = $"{_deliveredAntipode}/{Mathf.Max(1, _requiredAntipode)}";
            }
        }

        private void NotifyResearchCompleted(string monsterName)
        {
            // Looked up lazily in case the toast was missing in Awake.
            if (_researchToast == null) _researchToast = FindFirstObjectByType<LabResearchToast>();
            _researchToast?.ShowResearchCompleted(monsterName);
        }

        private void Notify(string message)
        {
            if (_researchToast == null) _researchToast = FindFirstObjectByType<LabResearchToast>();
            _researchToast?.ShowMessage(message);
        }
    }
}
