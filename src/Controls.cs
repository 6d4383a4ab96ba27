/*
 * Holds the key bindings as static fields that PlayerController and Sway read directly each frame,
 * so changing a field at runtime changes the binding for every reader at once.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{  
    public class Controls : MonoBehaviour
    {
        public static KeyCode jumpKey = KeyCode.Space;
        public static KeyCode sprintKey = KeyCode.LeftShift;
        public static KeyCode lungeKey = KeyCode.LeftControl;
        public static KeyCode swingKey = KeyCode.E;

        /// <summary>
        /// Mouse buttons are KeyCode values too, so Input.GetKey works on them like keyboard keys.
        /// </summary>
        public static KeyCode fireKey = KeyCode.Mouse0;
        public static KeyCode aimDownSightKey = KeyCode.Mouse1;
        public static KeyCode reloadKey = KeyCode.R;

        public static KeyCode equipWeapon1 = KeyCode.Alpha1;
        public static KeyCode equipWeapon2 = KeyCode.Alpha2;
        public static KeyCode equipWeapon3 = KeyCode.Alpha3;

        public static KeyCode spectateWeapon = KeyCode.T;
    }
}
