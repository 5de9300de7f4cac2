// Tests of loading the plug-in, its console commands and OnInput, in the example's world inside this process.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using SignStyler;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadAndConsoleTests
{
    static readonly string _dir = Directory.CreateTempSubdirectory("signstyler").FullName;
    static readonly Sign _sign;

    // One world and one load of the plug-in, as the host makes them.
    static LoadAndConsoleTests()
    {
        Directory.SetCurrentDirectory(_dir);
        _sign = Program.SetUpWorld();
        new GameObject("BepInEx_Manager").AddComponent<SignStylerPlugin>();
    }

    static string RunLine(string line)
    {
        var output = new StringWriter();
        TextWriter stdout = System.Console.Out;
        System.Console.SetOut(output);
        try { Terminal.RunLine(line); }
        finally { System.Console.SetOut(stdout); }
        return output.ToString();
    }

    [Fact]
    public void LoadingWritesConfigRegistersCommandsAndPatchesDialog()
    {
        string cfg = File.ReadAllText(Path.Combine(_dir, "BepInEx", "config", "SYVALIX.SignStyler.cfg"));
        Assert.Contains("[Style]", cfg);
        Assert.Contains("\nColors = #E5B246,#FF3B30,#4CC94C,#4CA6FF,#FFFFFF,#B04CF0,#FF7A00,#FF6EC7,#2EE6D6,#A8E82A\n", cfg);
        Assert.Contains("\nSizes = 10,15,20,25,30,40,50,100,150,200,300\n", cfg);
        Assert.Contains("\nStamps = 1=|2=|3=|4=|5=|6=\n", cfg);
        Assert.Contains("signtest", Terminal.commands.Keys);
        Assert.Contains("signfonts", Terminal.commands.Keys);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "Show")).Postfixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "OnEnter")).Prefixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "OnInput")).Prefixes);
    }
}
