/*
 * Exposes a public method that closes the running application.
 */
using UnityEngine;

namespace RAID.Ralvelia {

    public sealed class QuitGameButton : MonoBehaviour {
        public void Quit() {
            Application.Quit();
        }
    }
}
