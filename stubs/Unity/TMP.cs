// Stand-in for the engine's API: the text-mesh UI texts and dropdown (no real engine here).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        private int _value;

        public int value
        {
            get => _value;
            // Clamps into the option range as TextMeshPro's dropdown does, but this stub has no
            // onValueChanged event, so a new value notifies no listener.
            set
            {
                int v = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1));
                if (v == _value)
                    return;
                _value = v;
                RefreshShownValue();
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> names)
        {
            foreach (string n in names)
                options.Add(new OptionData(n));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = _value < options.Count ? options[_value].text : "";
        }
    }
}
