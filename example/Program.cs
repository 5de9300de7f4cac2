// Example host: sets up a small world, loads SignStyler as BepInEx does, then plays console lines and dialog input from standard input.
using System;
using System.Linq;
using SignStyler;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The one sign that SetUpWorld makes; :use opens the dialog on it and :screen prints its saved
    /// text.
    /// </summary>
    static Sign _sign;

    public static void Main()
    {
        // The world is built before the plug-in component is added, and the stub AddComponent runs
        // Awake at once, so the camera, player, sign, dialog and fonts already exist when the
        // plug-in loads.
        SetUpWorld();
        new GameObject("BepInEx_Manager").AddComponent<SignStylerPlugin>();
        // ReadLine gives null at the end of standard input, which ends the loop and the program.
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
    }

    // A camera, the local player, one sign 4 units ahead of the camera, the HUD, the text dialog and two fonts.
    public static Sign SetUpWorld()
    {
        var camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0f, 1.6f, 0f);
        camera.AddComponent<GameCamera>();
        new GameObject("Player").AddComponent<Player>();
        _sign = new GameObject("sign").AddComponent<Sign>();
        _sign.transform.position = new Vector3(0f, 1.6f, 4f);
        // The board's collider sits at the sign's place on the piece layer. A ray from the camera
        // along its default forward (0,0,1) meets it about 4 units out, and the Sign is its
        // parent.
        var board = new GameObject("board", typeof(Collider)) { layer = Player.PieceLayer };
        board.transform.position = _sign.transform.position;
        // The stub SetParent leaves positions alone, so the board keeps the sign's position set on
        // the line above.
        board.transform.SetParent(_sign.transform, false);
        new GameObject("Hud").AddComponent<MessageHud>();
        new GameObject("TextInput").AddComponent<TextInput>();
        // These fonts need only exist: the stub Object constructor records them, and
        // Resources.FindObjectsOfTypeAll can find them.
        new TMP_FontAsset { name = "LiberationSans SDF" };
        new TMP_FontAsset { name = "Serif SDF" };
        return _sign;
    }

    static void Run(string line)
    {
        // Lines without a leading colon go to the game console as typed. Colon lines act on the
        // dialog as a player would.
        if (!line.StartsWith(":"))
        {
            Terminal.RunLine(line);
            return;
        }
        // The line splits once, at the first space: ":prompt <b>x</b>" gives ":prompt" and
        // "<b>x</b>", and a bare ":type" gives an empty argument.
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? "" : line.Substring(space + 1);
        TextInput dialog = TextInput.instance;
        switch (command)
        {
            case ":turn":
                Transform cam = GameCamera.instance.transform;
                // Negating forward turns the camera to face away from the sign. A second :turn
                // turns it back.
                cam.forward = new Vector3(-cam.forward.x, -cam.forward.y, -cam.forward.z);
                break;
            // The dialog opens for the sign with its current text, as using the sign would.
            case ":use": dialog.RequestText(_sign, "Sign", _sign.GetText()); break;
            case ":prompt": dialog.RequestText(null, "Name", arg); break;
            // In the stub, setting the field's text fires onValueChanged as typing would. Setting
            // the same text again fires nothing.
            case ":type": dialog.m_inputField.text = arg; break;
            case ":enter": dialog.OnEnter(); break;
            case ":click":
                // A button matches by its object name or by the text of any active label under it,
                // such as "›" or "1". Only active buttons under the panel count.
                Button button = dialog.m_panel.GetComponentsInChildren<Button>(false).FirstOrDefault(b => b.name == arg
                    || b.gameObject.GetComponentsInChildren<TMP_Text>(false).Any(t => t.text == arg));
                if (button) button.onClick.Invoke();
                else Console.WriteLine("No active button " + arg);
                break;
            case ":screen":
                Console.WriteLine("-- screen --");
                foreach (TMP_Text t in dialog.m_panel.GetComponentsInChildren<TMP_Text>(false))
                    Console.WriteLine($"{t.name}: {t.text} ({t.fontSize})");
                // A button counts as enlarged when its x scale is above 1.
                foreach (Button b in dialog.m_panel.GetComponentsInChildren<Button>(false).Where(b => b.transform.localScale.x > 1f))
                    Console.WriteLine($"{b.name}: enlarged");
                Console.WriteLine("field: " + dialog.m_inputField.text);
                Console.WriteLine("sign: " + _sign.GetText());
                break;
            default: Console.WriteLine("Unknown: " + command); break;
        }
    }
}
