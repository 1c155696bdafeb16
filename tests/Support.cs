using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The services stand-in started once in this process, the host's scene and its commands.</summary>
public abstract class HostTest
{
    static readonly Lazy<string> services = new(() => ServicesApp.Start("http://127.0.0.1:0").Urls.First() + "/");
    protected static string ServicesUrl => services.Value;

    protected HostTest() => ConstantVars.CORS_URL = ServicesUrl;

    /// <summary>Builds the host's scene and runs it until it has started.</summary>
    protected static void Scene(bool editorHost = true, bool dungeon = false)
    {
        WorldScene.Build(editorHost, dungeon);
        Engine.Settle();
    }

    protected static void Do(params string[] commands)
    {
        foreach (var c in commands) Host.Run(c);
    }

    protected static T Get<T>(string path) where T : Component => Host.Find(path).GetComponent<T>();

    protected static string Captured(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>Runs the host as its own process with these arguments and commands; returns what it printed.</summary>
    protected static string RunHost(string args, string commands)
    {
        var start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location + " " + args)
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["CORS_URL"] = ServicesUrl;
        using var host = Process.Start(start);
        host.StandardInput.Write(commands);
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(60000));
        return output;
    }
}
