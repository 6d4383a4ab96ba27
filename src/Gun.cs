/*
 * Describes one weapon as an asset made from the Create menu, holding tuning numbers for damage,
 * sound, recoil and aiming, plus a small ammo counter. The counter fields are private and not
 * serialized, so they start at zero. initialise must run first; after that, canFire spends one
 * round on each true result, and reload refills to the magazine size. With ammo = 30, thirty calls
 * to canFire return true and the thirty-first returns false until reload.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    [CreateAssetMenu(fileName = "New Gun", menuName = "Gun")]
    public class Gun : ScriptableObject
    {
        /// <summary>
        /// 'new' hides Object.name, so this serialized field is a display name separate from the
        /// asset's own name.
        /// </summary>
        public new string name;

        [SerializeField] public float damage;
        [SerializeField] public float fireRate;
        /// <summary>
        /// Range only limits the Inspector slider to 0–100; code can still store any float here.
        /// </summary>
        [Range(0f, 100f)]
        [SerializeField] public float _critChance;
        [SerializeField] public float _critMultiplier;
        [SerializeField] public float _adsFOVMultiplier;

        [Header("SOUND")]
        [SerializeField] public AudioClip _gunshotAudio;
        [SerializeField] public float _pitch;

        [Header("RECOIL")]
        [SerializeField] public float _recoilX;
        [SerializeField] public float _recoilY;
        [SerializeField] public float _recoilZ;
        [SerializeField] public float _adsRecoilX;
        [SerializeField] public float _adsRecoilY;
        [SerializeField] public float _adsRecoilZ;
        [SerializeField] public float _snap;
        [SerializeField] public float _returnSpeed;

        [SerializeField] public int ammo;
        [SerializeField] public float reloadSpeed;
        [SerializeField] public float headShotMultiplier;
        [SerializeField] public float bloom;
        [SerializeField] public float kickBack;
        [SerializeField] public float adsSpeed;

        [SerializeField] public GameObject prefab;

        int _ammoCount;
        int _magSize;

        public void initialise()
        {
            _ammoCount = ammo;
            _magSize = ammo;
        }

        public bool canFire()
        {
            if(_ammoCount > 0)
            {
                _ammoCount--;
                return true;
            }else
            {
                return false;
            }
        }

        public void reload()
        {
            _ammoCount = _magSize;
        }

        public int getAmmoCount()
        {
            return _ammoCount;
        }

        public int getMagSize()
        {
            return _magSize;
        }
    }
}
