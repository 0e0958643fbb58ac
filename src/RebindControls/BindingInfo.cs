/*
 * Holds one InControl player action together with the TextMeshPro labels listed for its bindings.
 */
using TMPro;
using UnityEngine;

namespace RebindControls
{
    public class BindingInfo : MonoBehaviour
    {
        public InControl.PlayerAction action;

        public System.Collections.Generic.List<TextMeshProUGUI> bindingKeys = new System.Collections.Generic.List<TextMeshProUGUI>();
    }
}
