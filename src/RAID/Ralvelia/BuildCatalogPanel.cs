using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Окно каталога строительства: корень с карточками BuildCatalogController и кнопка
    /// «СТРОИТЬ». Открытие и закрытие идут через контроллер, чтобы его флаг не расходился с окном.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BuildCatalogPanel : MonoBehaviour
    {
        [SerializeField] private BuildCatalogController _controller;
        [Tooltip("Корень каталога; внутри — контейнер карточек контроллера.")]
        [SerializeField] private GameObject _catalogRoot;
        [SerializeField] private Button _openButton;
        [SerializeField] private bool _buildIfMissing = true;

        /// <summary>
        /// The last panel to wake serves ShowStatic and HideStatic.
        /// </summary>
        private static BuildCatalogPanel _instance;

        public bool IsShown => _catalogRoot != null && _catalogRoot.activeSelf;

        public static void ShowStatic() => Resolve()?.Show();

        public static void HideStatic() => Resolve()?.Hide();

        private static BuildCatalogPanel Resolve()
        {
            if (_instance == null)
                _instance = FindFirstObjectByType<BuildCatalogPanel>();
            return _instance;
        }

        private void Awake()
        {
            _instance = this;
            if (_controller == null)
                _controller = FindFirstObjectByType<BuildCatalogController>();

            if (_buildIfMissing)
                BuildMissing();

            if (_openButton != null)
            {
                _openButton.onClick.RemoveListener(OnOpenClicked);
                _openButton.onClick.AddListener(OnOpenClicked);
            }

            if (_controller != null)
                _controller.ItemChosen += OnItemChosen;

            HideImmediate();
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
            if (_openButton != null)
                _openButton.onClick.RemoveListener(OnOpenClicked);
            if (_controller != null)
                _controller.ItemChosen -= OnItemChosen;
        }

        private void OnOpenClicked()
        {
            if (_controller.IsShown)
                _controller.Hide();
            else
                _controller.Show();
        }

        /// <summary>
        /// Placement starts on a chosen card, so the catalog gets out of the way.
        /// </summary>
        private void OnItemChosen() => _controller.Hide();

        private void Show()
        {
            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.Build);
            if (_catalogRoot != null)
                _catalogRoot.SetActive(true);
        }

        private void Hide()
        {
            if (_catalogRoot != null)
                _catalogRoot.SetActive(false);
        }

        /// <summary>Закрыть без запроса к контроллеру, но с его флагом в такт.</summary>
        public void HideImmediate()
        {
            Hide();
            _controller?.SetShown(false);
        }

        /// <summary>
        /// The scene gives the catalog's root; a missing open button is built.
        /// </summary>
        private void BuildMissing()
        {
            if (_openButton == null)
            {
                _openButton = UiPanelBuilder.Button("BuildOpenButton", transform, "СТРОИТЬ",
                    UiChrome.AccentDark, UiChrome.OnAccent, 15);
                UiPanelBuilder.Place((RectTransform)_openButton.transform, new Vector2(0.5f, 0f),
                    new Vector2(-272f, 18f), new Vector2(120f, 36f));
            }
        }
    }
}
