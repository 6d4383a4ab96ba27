// Stand-in for Photon PUN and Photon Realtime: a game's server, not rebuilt here. One client in
// this process; calls answer through the callbacks on the next frame, the open rooms are a list,
// and an RPC runs its [PunRPC] method on the view's object here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Room
    {
        public string Name;
        public int PlayerCount;
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All }

    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>
        /// Instantiate sets it for this client's objects; the host clears it for another client's.
        /// </summary>
        public bool IsMine;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component c in gameObject.components.ToArray())
            {
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.IsDefined(typeof(PunRPC)))
                    m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();

        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
    }

    public static class PhotonNetwork
    {
        /// <summary>
        /// The server's rooms; the host may add one that another client holds.
        /// </summary>
        public static readonly List<Room> Rooms = new List<Room>();
        public static bool AutomaticallySyncScene;
        public static string GameVersion;
        public static Room CurrentRoom;
        /// <summary>
        /// The client that found its room empty is its master; one that joins a held room is not.
        /// </summary>
        public static bool IsMasterClient { get; private set; }
        static int _roomsMade;

        public static bool ConnectUsingSettings()
        {
            answer(b => b.OnConnectedToMaster());
            return true;
        }

        public static bool JoinRandomRoom()
        {
            Room room = Rooms.FirstOrDefault();
            if (room == null)
                answer(b => b.OnJoinRandomFailed(32760, "No match found"));
            else
                join(room);
            return true;
        }

        public static bool CreateRoom(string roomName)
        {
            Room room = new Room { Name = roomName == "" ? "Room" + ++_roomsMade : roomName };
            Rooms.Add(room);
            join(room);
            return true;
        }

        static void join(Room room)
        {
            IsMasterClient = room.PlayerCount == 0;
            room.PlayerCount++;
            CurrentRoom = room;
            answer(b => b.OnJoinedRoom());
        }

        static void answer(Action<MonoBehaviourPunCallbacks> callback)
        {
            Engine.later(() =>
            {
                foreach (MonoBehaviourPunCallbacks b in Engine.all<MonoBehaviourPunCallbacks>())
                    if (b && b.enabled)
                        callback(b);
            });
        }

        public static void LoadLevel(int levelNumber) => Engine.loadScene(levelNumber);

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            GameObject g = Engine.prefabs[prefabName]();
            g.transform.position = position;
            g.transform.rotation = rotation;
            g.GetComponent<PhotonView>().IsMine = true;
            return g;
        }

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

        internal static void reset()
        {
            Rooms.Clear();
            CurrentRoom = null;
            IsMasterClient = false;
            _roomsMade = 0;
        }
    }
}
