using Photon.Realtime;
using Photon.Pun;
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    /// <summary>
    /// Spawns networked players and enemies at a random spawn point when the scene starts: a
    /// player for each client, the enemy once, by the master client.
    /// </summary>
    public class Manager : MonoBehaviourPunCallbacks
    {
        public string playerPrefabName;
        public string enemyPrefabName;
        public Transform[] spawnPoint;

        void Start()
        {
            spawnPlayer();
            if (PhotonNetwork.IsMasterClient)
                spawnEnemy();
        }

        public void spawnPlayer()
        {
            // Random.Range with ints excludes the upper bound, so the index is always valid; an
            // empty array throws here.
            Transform spawn = spawnPoint[Random.Range(0, spawnPoint.Length)];
            // The prefab name must match a prefab under a Resources folder for
            // PhotonNetwork.Instantiate to find it.
            PhotonNetwork.Instantiate(playerPrefabName, spawn.position, spawn.rotation);
        }

        public void spawnEnemy()
        {
            Transform spawn = spawnPoint[Random.Range(0, spawnPoint.Length)];
            PhotonNetwork.Instantiate(enemyPrefabName, spawn.position, spawn.rotation);
        }
    }
}
