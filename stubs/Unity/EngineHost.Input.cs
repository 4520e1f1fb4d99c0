// Stand-in for the engine's API: the host's handle on the input devices (not engine API).
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static void SetMousePosition(Vector2 screenPixel)
        {
            Mouse m = Mouse.current;
            m.delta.value += screenPixel - m.position.value;
            m.position.value = screenPixel;
        }

        public static void SetMouseDelta(Vector2 delta) => Mouse.current.delta.value += delta;

        // "left", "right", "middle" or a key name as in binding paths: "escape", "r", "q", "upArrow" ...
        public static void SetButton(string name, bool pressed)
        {
            Mouse m = Mouse.current;
            ButtonControl b = name switch
            {
                "left" => m.leftButton, "right" => m.rightButton, "middle" => m.middleButton,
                _ => Keyboard.current.Key(name),
            };
            b.Set(pressed);
        }

        public static void AddScroll(float dy) => Mouse.current.scroll.value += new Vector2(0f, dy);

        static partial void OnFrameEnd()
        {
            // The canvases are laid out before the frame is shown, so what opened this frame stands in place.
            LayOut();
            Mouse m = Mouse.current;
            m.delta.value = Vector2.zero;
            m.scroll.value = Vector2.zero;
            m.leftButton.wasPressedThisFrame = m.rightButton.wasPressedThisFrame = m.middleButton.wasPressedThisFrame = false;
            foreach (KeyControl k in Keyboard.current.AllKeys)
                k.wasPressedThisFrame = false;
        }
    }
}
