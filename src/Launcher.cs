using Photon.Realtime;
using Photon.Pun;
using UnityEngine;

namespace Com.Norvotec.BioRunner
{  
    /// <summary>
    /// Connects on load, joins or creates a room, then loads the level for the first player in it.
    /// </summary>
    public class Launcher : MonoBehaviourPunCallbacks
    {
        public bool _connected = false;
        public void Awake()
        {
            // With scene sync on, clients that join later follow the scene the master client
            // loads, instead of each loading it themselves.
            PhotonNetwork.AutomaticallySyncScene = true;
            Connect();
        }

        public override void OnConnectedToMaster()
        {
            _connected = true;
            base.OnConnectedToMaster();
        }

        public override void OnJoinedRoom()
        {
            StartGame();
            base.OnJoinedRoom();
        }

        /// <summary>
        /// A random join fails when no open room exists, so a new room is made and this client
        /// becomes its first player.
        /// </summary>
        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            Create();
            base.OnJoinRandomFailed(returnCode, message);
        }

        public void Connect()
        {
            PhotonNetwork.GameVersion = "0.0.0";
            PhotonNetwork.ConnectUsingSettings();
        }

        public void Join()
        {
            PhotonNetwork.JoinRandomRoom();
        }

        public void Create()
        {
            // An empty name lets the server assign a unique room name.
            PhotonNetwork.CreateRoom("");
        }

        //this function loads the scene after pressing 'play' button.
        public void StartGame()
        {
            //this is to prevent starting the level when player (or other players) are in the middle of a match.
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                // Only the first player in the room loads the level; the others arrive through
                // scene sync.
                PhotonNetwork.LoadLevel(1);
            }
        }
    }
}
