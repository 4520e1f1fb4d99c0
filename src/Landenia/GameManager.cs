/*
 * Acts as the composition root. Start builds economy, prestige, storage, production and contract
 * systems in dependency order, injects them into the scene controllers, and registers the
 * serialized cradles and clients. Update then advances production and contracts by frame time and
 * rewrites the storage summary. Placement events toggle camera interaction, apply prestige, and
 * register newly placed cradles. Money and prestige labels follow their change events.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Landenia
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// These properties return null until Start has run, so polling readers such as the offer
        /// list must check for null first.
        /// </summary>
        public ContractSystem ContractSystem => _contractSystem;
        public Economy Economy => _economy;
        public Prestige Prestige => _prestige;
        public Storage Storage => _storage;
        public ProductionSystem ProductionSystem => _productionSystem;

        [SerializeField] private TMP_Text _moneyText;
        [SerializeField] private TMP_Text _prestigeText;
        [SerializeField] private TMP_Text _storageText;

        [SerializeField] private ClientData[] _clientDatas;
        [SerializeField] private CradleView[] _cradleViews;

        [SerializeField, Tooltip("Начальные деньги"), Min(0)]
        private double _startingMoney = 50;

        [SerializeField, Tooltip("Начальные ОП"), Min(0)]
        private int _startingPrestigePoints = 0;

        [SerializeField, Tooltip("Коэффициент продажи"), Min(0)]
        private double _saleCoefficient = 0.5;

        [SerializeField] private PlacementController _placementController;
        [SerializeField] private BuildCatalogController _buildCatalogController;
        [SerializeField] private CameraController _cameraController;
        [SerializeField] private SelectionController _selectionController;
        [SerializeField] private PlaceItemMenuController _placeItemMenuController;
        [SerializeField] private RoomRepairController _roomRepairController;

        [SerializeField, Tooltip("Вместимость склада"), Min(0)]
        [FormerlySerializedAs("_storageCapacity")]
        private int _baseStorageCapacity = 10;

        private List<Client> _clients = new();
        
        private Economy _economy;
        private Prestige _prestige;
        private Storage _storage;
        private ProductionSystem _productionSystem;
        private ContractSystem _contractSystem;
        private PlacedItemSaleService _placedItemSaleService;
        private PlacedItemPrestigeService _placedItemPrestigeService;
        private PlacedItemMoveService _placedItemMoveService;
        private RoomRepairService _roomRepairService;
        private RoomStorageCapacitySource _roomStorageCapacitySource;

        private void OnEnable()
        {
            // OnEnable runs before Start, so the placement controller must already be assigned in
            // the inspector.
            _placementController.PlacementActiveChanged += OnPlacementActiveChanged;
            _placementController.ItemPlaced += OnItemPlaced;
        }

        private void OnDisable()
        {
            _placementController.PlacementActiveChanged -= OnPlacementActiveChanged;
            _placementController.ItemPlaced -= OnItemPlaced;
        }

        private void Start()
        {
            _economy = new Economy(_startingMoney);
            _economy.MoneyChanged += OnMoneyChanged;
            // This direct call shows the starting amount, since no change event has fired yet.
            OnMoneyChanged(_economy.Money);

            _prestige = new Prestige(_startingPrestigePoints);
            _prestige.PointsChanged += OnPointsChanged;
            OnPointsChanged(_prestige.Points);
            _placedItemPrestigeService = new PlacedItemPrestigeService(_prestige);
            _placedItemMoveService = new PlacedItemMoveService();
            _placementController.Initialize(_economy, _placedItemMoveService);
            _buildCatalogController.Initialize(_economy);
            _roomRepairService = new RoomRepairService(_economy);
            _roomRepairController.Initialize(_roomRepairService);

            // Rooms that are inactive at startup are still passed to the capacity source.
            RoomGrid[] roomGrids = FindObjectsByType<RoomGrid>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _roomStorageCapacitySource = new RoomStorageCapacitySource(_baseStorageCapacity, roomGrids);
            // Storage reads its capacity through this source instead of the fixed base number.
            _storage = new Storage(_roomStorageCapacitySource);
            // FindUnlockSource returns null when no active behaviour implements the interface, and
            // that null is passed on unchanged.
            _productionSystem = new ProductionSystem(_storage, FindUnlockSource());
            _placedItemSaleService = new PlacedItemSaleService(_economy, _storage, _productionSystem, _saleCoefficient,
                _placedItemPrestigeService);
            _placeItemMenuController.Initialize(_placedItemSaleService);

            // Null slots are skipped. Each cradle is initialized before being added because its
            // Cradle property is null until then.
            foreach (var view in _cradleViews)
            {
                if (view == null) continue;
                view.Initialize();
                _productionSystem.TryAddCradle(view.Cradle);
            }

            foreach (var data in _clientDatas)
            {
                if (data == null) continue;
                _clients.Add(new Client(data));
            }

            // This is created last because it needs the filled client list, the economy and the
            // storage.
            _contractSystem = new ContractSystem(_clients, _economy, _storage);
        }

        private void OnDestroy()
        {
            if (_economy != null)
                _economy.MoneyChanged -= OnMoneyChanged;

            if (_prestige != null)
                _prestige.PointsChanged -= OnPointsChanged;
        }

        private void Update()
        {
            // In each frame, production advances before contracts.
            _productionSystem.Tick(Time.deltaTime);
            _contractSystem.Tick(Time.deltaTime);

            // Each entry becomes a line like "Name × 3", under a header of count over capacity
            // such as 4/10.
            var monsterParts = _storage.Monsters
                .Select(monsterCount => $"{monsterCount.Key.DisplayName} × {monsterCount.Value}");

            string monsters = string.Join("\n", monsterParts);
            _storageText.text = $"Склад: {_storage.Count}/{_storage.Capacity}\n{monsters}";
        }

        private void OnPlacementActiveChanged(bool isPlacementActive)
        {
            // Camera interaction is off while placing and comes back when placement ends. Starting
            // placement also clears the current selection.
            _cameraController.SetInteractionState(!isPlacementActive);

            if (isPlacementActive)
                _selectionController.ClearSelection();
        }

        private void OnItemPlaced(PlacedItem item)
        {
            if (item == null)
            {
                return;
            }

            // Prestige is offered for every placed item before the cradle check, so items that are
            // not cradles are included.
            _placedItemPrestigeService.TryApplyOnPlacement(item);

            if (!item.TryGetComponent<CradleView>(out CradleView view))
                return;

            // Placed cradles get their model and join production here, the same way scene cradles
            // do in Start.
            view.Initialize();
            _productionSystem.TryAddCradle(view.Cradle);
        }

        private static IMonsterUnlockSource FindUnlockSource()
        {
            // Only active objects are searched, and with SortMode.None the first match comes in no
            // defined order.
            MonoBehaviour[] monoBehaviours =
                FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);

            foreach (MonoBehaviour behaviour in monoBehaviours)
            {
                if (behaviour is IMonsterUnlockSource unlockSource)
                {
                    return unlockSource;
                }
            }

            return null;
        }

        private void OnMoneyChanged(double money)
        {
            // F0 rounds to a whole number, so 49.6 shows as "50".
            _moneyText.text = $"{money:F0}";
        }

        private void OnPointsChanged(int points)
        {
            _prestigeText.text = points.ToString();
        }
    }
}
