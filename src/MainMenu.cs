/*
 * Button handlers for the menu. Join and create do nothing until the Launcher has reported a
 * master-server connection, and exit quits the application.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{  
    public class MainMenu : MonoBehaviour
    {
        public Launcher launcher;

        public void joinMatch()
        {
            if (launcher._connected)
                launcher.Join();
        }

        public void createMatch()
        {
            if (launcher._connected)
                launcher.Create();
        }

        public void exitMatch()
        {
            Application.Quit();
        }
    }
}
