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
    /// <summary>
    /// One temporary folder per test run. It becomes the working folder, so the config lands under
    /// it.
    /// </summary>
    static readonly string _dir = Directory.CreateTempSubdirectory("signstyler").FullName;
    static readonly Sign _sign;

    // One world and one load of the plug-in, as the host makes them.
    static LoadAndConsoleTests()
    {
        // The working folder is set before the plug-in loads because the stub plug-in base builds
        // the config path relative to it. This static constructor runs once, so every test shares
        // one world, sign and dialog and must set what it checks itself.
        Directory.SetCurrentDirectory(_dir);
        _sign = Program.SetUpWorld();
        new GameObject("BepInEx_Manager").AddComponent<SignStylerPlugin>();
    }

    static string RunLine(string line)
    {
        // Console.Out is swapped to collect what the command logs and shows on the HUD. The
        // finally block restores it even when the command throws.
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
        // The newlines on both sides make each assertion match a whole "Key = Value" line.
        Assert.Contains("\nColors = #E5B246,#FF3B30,#4CC94C,#4CA6FF,#FFFFFF,#B04CF0,#FF7A00,#FF6EC7,#2EE6D6,#A8E82A\n", cfg);
        Assert.Contains("\nSizes = 10,15,20,25,30,40,50,100,150,200,300\n", cfg);
        Assert.Contains("\nStamps = 1=|2=|3=|4=|5=|6=\n", cfg);
        Assert.Contains("signtest", Terminal.commands.Keys);
        Assert.Contains("signfonts", Terminal.commands.Keys);
        // Exactly one patch on each dialog method shows the plug-in patched them once.
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "Show")).Postfixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "OnEnter")).Prefixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TextInput), "OnInput")).Prefixes);
    }

    [Fact]
    public void SigntestStylesTheSignUnderTheAim()
    {
        string output = RunLine("signtest Big old forge");
        Assert.Equal("<color=#FF3B30><size=40>Big old forge</size></color>", _sign.GetText());
        Assert.Contains("HUD: [SignStyler] Применено — смотри на табличку", output);
        // With no words, signtest styles a fixed default text instead.
        RunLine("signtest");
        Assert.Equal("<color=#FF3B30><size=40>Кузница</size></color>", _sign.GetText());
    }

    [Fact]
    public void SignfontsLogsEachFont()
    {
        string output = RunLine("signfonts");
        Assert.Contains("[SignStyler] TMP-шрифтов в памяти: 2\n[SignStyler]   font: LiberationSans SDF\n[SignStyler]   font: Serif SDF", output);
    }

    [Fact]
    public void SigntestFindsNoSignAwayFromTheAimPastFiftyUnitsOrOffTheMask()
    {
        _sign.SetText("old");
        Transform camera = GameCamera.instance.transform;
        Collider board = _sign.gameObject.GetComponentsInChildren<Collider>(true).Single();
        Vector3 at = board.transform.position;
        // Each move breaks the aim in only one way: the camera faces away, the board's near
        // surface moves past 50 units (50.5), or the board leaves the piece layer.
        Action[] moves =
        {
            () => camera.forward = new Vector3(0f, 0f, -1f),
            () => board.transform.position = new Vector3(at.x, at.y, 51f),
            () => board.gameObject.layer = Player.PieceLayer + 1,
        };
        foreach (Action move in moves)
        {
            move();
            string output = RunLine("signtest X");
            Assert.Contains("[SignStyler] signtest: знак под прицелом не найден", output);
            Assert.Contains("HUD: [SignStyler] Наведи прицел на знак и повтори signtest", output);
            Assert.Equal("old", _sign.GetText());
            // All three are restored after each move, so the next move is the only cause.
            camera.forward = new Vector3(0f, 0f, 1f);
            board.transform.position = at;
            board.gameObject.layer = Player.PieceLayer;
        }
    }

    [Fact]
    public void OnInputSavesTheStyledText()
    {
        TextInput dialog = TextInput.instance;
        dialog.RequestText(_sign, "Sign", "");
        // Dot 3 is the fourth configured colour, #4CA6FF.
        dialog.m_panel.GetComponentsInChildren<Button>(false).First(b => b.name == "SignStylerDot3").onClick.Invoke();
        dialog.m_inputField.text = "B";
        // OnInput is called directly, without OnEnter, so this checks that path alone also saves
        // the styled text.
        dialog.OnInput();
        Assert.Equal("<color=#4CA6FF>B</color>", _sign.GetText());
    }
}
