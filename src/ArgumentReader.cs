/*
 * Keeps one persistent instance that reads a --port value from the command line at startup; a
 * later duplicate destroys its own GameObject. port stays 0 without the flag, and a later --port
 * overrides an earlier one.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ArgumentReader : MonoBehaviour
{
    public static ArgumentReader getInstance;

    public ushort port { get; private set; }
    
    void Awake()
    {
        if (getInstance)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(this);
            getInstance = this;

            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    // ushort.Parse throws on text that is not a whole number from 0 to 65535.
                    port = ushort.Parse(args[i + 1]);
                    Debug.Log("Port: " + args[i + 1]);
                }
            }
        }
    }
}
