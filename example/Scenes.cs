/*
 * Builds the menu, the level and the Player and Enemy prefabs in code, and stores the builders in
 * Engine's tables, so that loading a build index or instantiating a prefab name runs one of them.
 * The level provides what the game and show look up: a Manager with two spawn points, a ground
 * box, a grappleable wall and the HUD objects reached by path. player attaches the player's
 * components first and sets their fields afterwards. Because Awake runs as each component is added
 * to an active object, Awake never sees those fields; only Start, on the next step, does.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Com.Norvotec.BioRunner.Example
{
    /// <summary>
    /// What the editor's scene and prefab files would hold, built in code: build index 0 is the
    /// menu, 1 the level, and the Resources folder holds "Player" and "Enemy".
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The physics code tests a box's layer against a mask as mask &amp; 1 &lt;&lt; layer, so
        /// the masks below are 256 for the ground and 512 for the wall.
        /// </summary>
        const int GROUND_LAYER = 8;
        const int GRAPPLEABLE_LAYER = 9;

        public static void register()
        {
            // The keys are build indexes: loadScene, LoadLevel and Program's "sync" all look up
            // these numbers, and an index with no entry throws.
            Engine.scenes[0] = menu;
            Engine.scenes[1] = level;
            Engine.prefabs["Player"] = player;
            Engine.prefabs["Enemy"] = enemy;
        }

        static void menu()
        {
            // The MainCamera tag lets Camera.main find this camera while the menu is up.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Launcher launcher = new GameObject("Launcher").AddComponent<Launcher>();
            // The launcher is assigned after MainMenu's Awake has already run, so only later calls
            // such as the menu buttons see it.
            new GameObject("MainMenu").AddComponent<MainMenu>().launcher = launcher;
        }

        static void level()
        {
            Manager manager = new GameObject("Manager").AddComponent<Manager>();
            manager.playerPrefabName = "Player";
            manager.enemyPrefabName = "Enemy";
            // The Manager sits at the origin, so SpawnA is at (-2, 0, 0) and SpawnB at (2, 0, 0).
            manager.spawnPoint = new[] { child("SpawnA", manager.gameObject, new Vector3(-2, 0, 0)).transform, child("SpawnB", manager.gameObject, new Vector3(2, 0, 0)).transform };
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // Centre y -0.5 and height 1 put the top face at y 0, so a falling body comes to rest
            // at y 0 anywhere within 50 of the origin in x and z.
            box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), GROUND_LAYER);
            // The wall spans x -5 to 5, y 0 to 6 and z 11.5 to 12.5. Its layer is only in the
            // Grappleable mask, so ground checks ignore it.
            box("Wall", new Vector3(0, 3, 12), new Vector3(10, 6, 1), GRAPPLEABLE_LAYER);
            GameObject hud = new GameObject("HUD");
            child("HealthBar", child("Health", hud));
            child("AmmoCount", child("Ammo", hud)).AddComponent<TextMeshProUGUI>();
        }

        static GameObject player()
        {
            GameObject root = new GameObject("Player");
            root.AddComponent<PhotonView>();
            // With mass 2, an impulse of 40 changes the velocity by 20.
            root.AddComponent<Rigidbody>().mass = 2;
            root.AddComponent<LineRenderer>();
            PlayerController controller = root.AddComponent<PlayerController>();
            Weapon weapon = root.AddComponent<Weapon>();

            controller.movementSpeed = 500;
            controller._lungeForce = 40;
            controller.mouseSensitivity = 50;
            controller.ground = 1 << GROUND_LAYER;
            controller.Grappleable = 1 << GRAPPLEABLE_LAYER;
            controller.player = root.transform;
            // The ground detector sits 0.05 above the player's origin.
            controller.groundDetector = child("GroundDetector", root, new Vector3(0, 0.05f, 0)).transform;
            controller.cameraParent = child("CameraParent", root, new Vector3(0, 1.6f, 0));
            controller.povCam = child("Camera", controller.cameraParent).AddComponent<Camera>();
            // The same transform serves as both povCamTransform and grappleCamera.
            controller.povCamTransform = controller.grappleCamera = controller.povCam.transform;
            controller.weaponParent = child("WeaponParent", controller.cameraParent, new Vector3(0.3f, -0.3f, 0.5f)).transform;
            controller.weapon = child("Weapon", controller.weaponParent.gameObject).transform;
            GameObject model = child("GunModel", controller.weapon.gameObject);
            model.AddComponent<Sway>();
            // The release point is 0.5 ahead of the gun model, so it follows the model's sway.
            controller.releasePoint = child("ReleasePoint", model, new Vector3(0, 0, 0.5f)).transform;
            controller._damageNumbers = child("DamageNumbers", root);
            // Inactive from the start, so Engine.all and Find skip it and anything beneath it
            // until it is activated.
            controller._damageNumbers.SetActive(false);

            // The gun data is its own object, and the Weapon's Start initialises it before the
            // ammo count is read.
            Gun gun = ScriptableObject.CreateInstance<Gun>();
            gun.name = "Rifle";
            gun.ammo = 30;
            gun._adsFOVMultiplier = 0.8f;
            weapon._weaponData = gun;
            return root;
        }

        static GameObject enemy()
        {
            GameObject root = new GameObject("Enemy");
            root.AddComponent<PhotonView>();
            return root;
        }

        /// <summary>
        /// The parent is set before localPosition, so the offset is relative to the parent.
        /// </summary>
        static GameObject child(string name, GameObject parent, Vector3 localPosition = default)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent.transform;
            g.transform.localPosition = localPosition;
            return g;
        }

        static void box(string name, Vector3 centre, Vector3 size, int layer)
        {
            // Boxes keep the identity rotation, so their size is measured along the world axes.
            GameObject g = new GameObject(name) { layer = layer };
            g.transform.position = centre;
            g.AddComponent<BoxCollider>().size = size;
        }
    }
}
