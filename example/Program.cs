/*
 * Runs the game with no editor: Main builds the engine's scene and prefab tables, resets shared
 * state and loads the menu. It then passes each line of standard input to run and prints any text
 * that comes back. run maps each command onto something that would normally come from the player
 * or the network: simulated input, a menu button, a number of engine frames, a hosted room, a
 * level load or a player owned by another client. show reads the current state back as a single
 * line.
 */
using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Com.Norvotec.BioRunner.Example
{
    /// <summary>
    /// The host's part: loads the menu, then takes one command a line from standard input until
    /// it ends or the game quits.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returned for an unknown command, and also for any command whose words fail to parse.
        /// </summary>
        const string USAGE = "usage: click join|create|exit, down|hold|up KEY, mouse DX DY, frames N, show, room PLAYERS, sync LEVEL, remote, bind CONTROL KEY";

        public static void Main()
        {
            // start must come before any command: register fills the scene table that loadScene(0)
            // reads, and reset clears objects, timers, input and network state.
            start();
            string line;
            // quit is tested before each read, so if the game quits during a "frames" command, no
            // further line is read.
            while (!Engine.quit && (line = Console.ReadLine()) != null)
            {
                // A null result means the command succeeded and has nothing to print.
                string output = run(line);
                if (output != null)
                    Console.WriteLine(output);
            }
        }

        public static void start()
        {
            Scenes.register();
            Engine.reset();
            Engine.loadScene(0);
        }

        /// <summary>
        /// Keys take effect on the next frame; "room" adds an open room that other players hold,
        /// "sync" loads the level that such a room's master has loaded, as scene sync would,
        /// "remote" spawns a Player that another client owns.
        /// </summary>
        public static string run(string line)
        {
            // RemoveEmptyEntries lets several spaces separate words. An empty line gives no words,
            // so FirstOrDefault yields null, no case matches and USAGE comes back.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "click":
                        // Engine.all only sees active objects, so this finds the menu only while
                        // the menu scene is loaded.
                        MainMenu menu = Engine.all<MainMenu>().FirstOrDefault();
                        if (menu == null)
                            return "no menu on screen";
                        // A missing second word throws IndexOutOfRangeException, which the filter
                        // below catches, so the result is USAGE.
                        if (words[1] == "join")
                            menu.joinMatch();
                        else if (words[1] == "create")
                            menu.createMatch();
                        else if (words[1] == "exit")
                            menu.exitMatch();
                        else
                            return USAGE;
                        return null;
                    case "down":
                        // Enum.Parse matches the KeyCode name case-sensitively, and an unknown
                        // name throws ArgumentException, which ends in USAGE.
                        Input.press(Enum.Parse<KeyCode>(words[1]));
                        return null;
                    case "hold":
                        // hold also adds the key to the pressed set, so GetKeyDown sees it for one
                        // frame as well as GetKey until "up".
                        Input.hold(Enum.Parse<KeyCode>(words[1]));
                        return null;
                    case "up":
                        Input.release(Enum.Parse<KeyCode>(words[1]));
                        return null;
                    case "mouse":
                        Input.moveMouse(float.Parse(words[1]), float.Parse(words[2]));
                        return null;
                    case "frames":
                        Engine.step(int.Parse(words[1]));
                        return null;
                    case "show":
                        return show();
                    case "room":
                        // JoinRandomRoom takes the first room in the list. A PlayerCount above
                        // zero means whoever joins it is not the master, and "room 0" makes the
                        // joiner the master.
                        PhotonNetwork.Rooms.Add(new Room { Name = "Hosted", PlayerCount = int.Parse(words[1]) });
                        return null;
                    case "sync":
                        Engine.loadScene(int.Parse(words[1]));
                        return null;
                    case "remote":
                        // Single throws InvalidOperationException when there is no Manager or more
                        // than one, as in the menu scene, and the catch turns that into USAGE.
                        // spawnPoint[0] is SpawnA at (-2, 0, 0).
                        Transform spawn = Engine.all<Manager>().Single().spawnPoint[0];
                        // Instantiate marks the copy as this client's, so IsMine is cleared
                        // straight afterwards. Start only runs on the next step, so the player's
                        // scripts already see it as remote there.
                        PhotonNetwork.Instantiate("Player", spawn.position, spawn.rotation).GetComponent<PhotonView>().IsMine = false;
                        return null;
                    case "bind":
                        // The field must be a public static field of Controls. An unknown name
                        // makes GetField return null, and the resulting NullReferenceException
                        // ends in USAGE.
                        typeof(Controls).GetField(words[1]).SetValue(null, Enum.Parse<KeyCode>(words[2]));
                        return null;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is NullReferenceException || e is InvalidOperationException)
            {
            }
            // Reached for an unknown command and after any exception the filter catches.
            return USAGE;
        }

        static string show()
        {
            Room room = PhotonNetwork.CurrentRoom;
            // With no current room, the line reads "room none with 0".
            string text = $"scene {Engine.buildIndex}, room {room?.Name ?? "none"} with {room?.PlayerCount ?? 0}";
            foreach (Launcher launcher in Engine.all<Launcher>())
                text += launcher._connected ? ", connected" : ", connecting";
            foreach (PlayerController p in Engine.all<PlayerController>())
            {
                // The joint may be missing. Object's bool conversion treats null as false, so the
                // swing reads "off".
                SpringJoint joint = p.GetComponent<SpringJoint>();
                LineRenderer rope = p.GetComponent<LineRenderer>();
                text += $"; Player {(p.photonView.IsMine ? "mine" : "remote")} layer {p.gameObject.layer} camera {(p.cameraParent.activeSelf ? "on" : "off")}"
                    + $" at {p.transform.position} velocity {p.GetComponent<Rigidbody>().velocity}"
                    + $" yaw {angle(p.transform.rotation.eulerAngles.y)} pitch {angle(p.povCamTransform.localRotation.eulerAngles.x)} fov {p.povCam.fieldOfView:F1}"
                    + $" weapon pitch {angle(p.weapon.rotation.eulerAngles.x)} bob {p.weaponParent.localPosition} lunge cooldown {p._lungeCooldownTimer:F2}"
                    + $" swing {(joint ? $"max {joint.maxDistance:F2} min {joint.minDistance:F2}" : "off")}"
                    + $" rope [{string.Join(" to ", Enumerable.Range(0, rope.positionCount).Select(rope.GetPosition))}]";
                // includeInactive is true because the gun model hangs under the camera parent, and
                // show reports that parent as off for some players.
                Vector3 sway = p.GetComponentInChildren<Sway>(true).transform.localRotation.eulerAngles;
                text += $" gun ({angle(sway.x)}, {angle(sway.y)}, {angle(sway.z)})";
            }
            // Find matches the path from its last name upwards. The HUD exists only in the level,
            // so the health and ammo text are left out elsewhere.
            GameObject bar = GameObject.Find("HUD/Health/HealthBar");
            if (bar)
                text += $"; health bar {bar.transform.localScale.x:F2}, ammo {GameObject.Find("Ammo/AmmoCount").GetComponent<TextMeshProUGUI>().text}";
            // Engine.objects includes inactive objects, so hidden enemies are counted too.
            return text + $"; enemies {Engine.objects.Count(g => g.name == "Enemy")}";
        }

        /// <summary>
        /// Euler angles come in [0, 360); a small turn reads better signed.
        /// </summary>
        static string angle(float degrees)
        {
            // For example, 350 becomes -10.0, while exactly 180 stays 180.0.
            return (degrees > 180 ? degrees - 360 : degrees).ToString("F1");
        }
    }
}
