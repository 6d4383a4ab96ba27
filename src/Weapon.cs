using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    /// <summary>
    /// Holds the equipped gun, whose magazine only counts once initialised, and tells the gun
    /// model's sway whether this client owns it.
    /// </summary>
    public class Weapon : MonoBehaviourPunCallbacks
    {
        public Gun _weaponData;

        void Start()
        {
            _weaponData.initialise();

            // The camera parent may already be off on a remote copy, so inactive children count.
            GetComponentInChildren<Sway>(true).isMine = photonView.IsMine;
        }

        public void refreshAmmo(TextMeshProUGUI ammoCountUI)
        {
            ammoCountUI.text = _weaponData.getAmmoCount() + " / " + _weaponData.getMagSize();
        }
    }
}
