/*
 * Lets a button show or hide an orders panel and hands that panel its service at startup.
 * Unassigned references are looked up on this object or its children in Awake, and the click
 * handler added there is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class BasicOrdersHud : MonoBehaviour
    {
        [SerializeField] private BasicOrdersService _service;
        [SerializeField] private BasicOrdersPanel _panel;
        [SerializeField] private Button _openButton;

        private void Awake()
        {
            if (_service == null) _service = GetComponent<BasicOrdersService>();
            // Passing true also searches inactive children, so a hidden panel is still found.
            if (_panel == null) _panel = GetComponentInChildren<BasicOrdersPanel>(true);

            if (_panel != null && _service != null)
            {
                _panel.BindService(_service);
            }

            if (_openButton != null)
            {
                // Removing before adding keeps this handler registered at most once.
                _openButton.onClick.RemoveListener(OnOpenClicked);
                _openButton.onClick.AddListener(OnOpenClicked);
            }
        }

        private void OnDestroy()
        {
            if (_openButton != null)
            {
                _openButton.onClick.RemoveListener(OnOpenClicked);
            }
        }

        private void OnOpenClicked()
        {
            // Clicks do nothing when no panel was assigned or found.
            _panel?.Toggle();
        }
    }
}
