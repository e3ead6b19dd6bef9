// One run of the game: what the Unity player does between the scenes and the person holding the
// phone. Commands are those of the README; each returns what it prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HostGame
{
    /// <summary>
    /// Sets up a fresh start of the app in a fixed order. The data folder is created before it is
    /// handed to Application.dataFolder. The engine and the statics kept by the game and its SDKs
    /// are reset, PlayerPrefs are reloaded, and the random generator is seeded so that one seed
    /// replays the same run. Scenes are then set up, with the server folder defaulting to the data
    /// folder, and the Start scene gets two frames to run.
    /// </summary>
    public HostGame(string dataFolder = null, string serverFolder = null, int seed = 1, string language = "English", string facebookAccount = null, string wechatAccount = null)
    {
        // Without a folder, each instance gets a new, empty temp folder named by a GUID, so two
        // such runs do not share saved data.
        dataFolder ??= Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Engine.Reset();
        // A start of the app is a new process: the store controller the game keeps in statics is not there yet.
        Purchaser.m_StoreController = null;
        Purchaser.m_StoreExtensionProvider = null;
        // Nor the listener for pushed messages that an earlier start's server client set.
        GameSparks.Api.Messages.ScriptMessage.Listener = null;
        // Nor the server client an earlier start's GameData made, waiting for the connection.
        GameSparks.Core.GS.GameSparksAvailable = null;
        // Nor the sign-in SDKs' state in memory; the device holds the accounts of this start's options.
        Facebook.Unity.FB.NewStart(facebookAccount);
        cn.sharesdk.unity3d.ShareSDK.NewStart(wechatAccount);
        Application.dataFolder = dataFolder;
        PlayerPrefs.Reload();
        UnityEngine.Random.InitState(seed);
        Scenes.Setup(serverFolder ?? dataFolder, language);
        SceneManager.LoadNow("Start");
        Frames(2);
    }

    public void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    /// <summary>
    /// Assumes 60 frames per second and rounds: 0.5 s runs 30 frames, 0.01 s runs 1 (0.6 rounds
    /// up), and 0.005 s runs none.
    /// </summary>
    public void Wait(float seconds) => Frames((int)Math.Round(seconds * 60));

    /// <summary>
    /// OnApplicationQuit is broadcast first and PlayerPrefs are saved after it, so values written
    /// by those handlers are saved too.
    /// </summary>
    public void Quit()
    {
        Engine.Broadcast("OnApplicationQuit");
        PlayerPrefs.Save();
    }

    public string Run(string line)
    {
        // Splitting into at most three parts keeps the rest of the line, spaces included, as the
        // argument of click and input: "input AddFriendView.idNumberInputField 12 34" types "12
        // 34". Empty parts are dropped, so an empty line leaves parts empty; parts[0] then throws
        // IndexOutOfRangeException, which is answered as a bad command.
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (parts[0])
            {
                case "wait": Wait(float.Parse(parts[1], CultureInfo.InvariantCulture)); return "";
                case "click": return Click(parts[1], parts.Length > 2 ? parts[2] : null);
                case "input": return Input(parts[1], parts.Length > 2 ? parts[2] : "");
                // drag and tap split the whole line again on single spaces without dropping
                // empties, so a doubled space gives an empty number and a FormatException. A drag
                // takes four numbers, the column and row of each end. Fewer throw
                // IndexOutOfRangeException once a board exists.
                case "drag": return Drag(line.Split(' ').Skip(1).Select(int.Parse).ToArray());
                case "tap":
                    if (parts.Length == 1) return Press();
                    var c = line.Split(' ').Skip(1).Select(int.Parse).ToArray();
                    // A tap with coordinates is a drag that starts and ends on the same cell.
                    return Drag(new[] { c[0], c[1], c[0], c[1] });
                case "board": return Board();
                case "screen": return Screen();
                default: return "unknown command: " + parts[0];
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            return "bad command: " + line;
        }
    }

    /// The active component of a type, "Type#2" for the second one, "Type#name" for the one on
    /// the object of that name.
    public static Component Find(string spec)
    {
        // Matching is by the simple type name, and enabled is checked only on Behaviours, so other
        // components always count. A numeric suffix is 1-based: "BoosterBtn#2" skips one match and
        // takes the next. A suffix that is not a number must equal the object's name. Null comes
        // back when nothing matches.
        var bits = spec.Split('#');
        var all = Engine.AllComponents(false).Where(c => c.GetType().Name == bits[0] && (!(c is Behaviour b) || b.enabled));
        if (bits.Length > 1 && !int.TryParse(bits[1], out _)) return all.FirstOrDefault(c => c.name == bits[1]);
        return all.Skip(bits.Length > 1 ? int.Parse(bits[1]) - 1 : 0).FirstOrDefault();
    }

    string Click(string target, string arg)
    {
        // The method name follows the last dot, so "BoosterShop#2.Close" looks up "BoosterShop#2"
        // and calls Close.
        int dot = target.LastIndexOf('.');
        var comp = Find(target.Substring(0, dot));
        if (comp == null) return "no active " + target.Substring(0, dot);
        var name = target.Substring(dot + 1);
        if (comp is BuyCoinShopPanel && (name == "BuyProductSucceed" || name == "BuyProductFailed"))
            return "refused: " + target + " is the store's answer to a purchase; only the store calls it";
        // A scene button that calls this method does all that its click does.
        var button = arg == null ? Engine.AllComponents(false).OfType<Button>().FirstOrDefault(b => b.onClick.persistentCalls.Any(p => p.target == comp && p.methodName == name)) : null;
        if (button != null)
        {
            button.onClick.Invoke();
            return "";
        }
        // Otherwise the first public instance method of that name is called, taking no parameter,
        // or one parameter when an argument is given.
        var m = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (arg == null ? 0 : 1));
        if (m == null) return "no method " + target;
        object[] args = null;
        if (arg != null)
        {
            // The argument text becomes one of four things: a string as is, an enum value by name,
            // or a primitive parsed with the invariant culture. Anything else is an object looked
            // up by name, an active one first, and passed either as the GameObject itself or as
            // its component of the parameter type.
            var pt = m.GetParameters()[0].ParameterType;
            object value;
            if (pt == typeof(string)) value = arg;
            else if (pt.IsEnum) value = Enum.Parse(pt, arg);
            else if (pt.IsPrimitive) value = Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture);
            else
            {
                var g = Engine.AllGameObjects().FirstOrDefault(o => o.name == arg && o.activeInHierarchy) ?? Engine.AllGameObjects().FirstOrDefault(o => o.name == arg);
                if (g == null) return "no object " + arg;
                value = pt == typeof(GameObject) ? g : (object)g.GetComponent(pt);
            }
            args = new[] { value };
        }
        // An exception inside the called method is logged through Debug.LogException with its
        // inner exception, and the command still prints nothing.
        try { m.Invoke(comp, args); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        return "";
    }

    string Input(string target, string text)
    {
        int dot = target.LastIndexOf('.');
        var comp = Find(target.Substring(0, dot));
        if (comp == null) return "no active " + target.Substring(0, dot);
        // The field is looked up by name, public or not, and must hold an InputField. Its text is
        // set and onEndEdit is raised with the same text, as when typing ends.
        var f = comp.GetType().GetField(target.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (!(f?.GetValue(comp) is InputField field)) return "no input field " + target;
        field.text = text;
        field.onEndEdit?.Invoke(text);
        return "";
    }

    /// A press anywhere on the screen (its middle) and release, as a tap that turns a page.
    string Press()
    {
        // Holds the button for two frames and gives one more frame after the release.
        UnityEngine.Input.mousePosition = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0);
        UnityEngine.Input.SetButton(0, true);
        Frames(2);
        UnityEngine.Input.SetButton(0, false);
        Frames(1);
        return "";
    }

    /// Screen point of a board cell.
    static Vector3 CellOnScreen(GameController gc, int column, int row)
    {
        // Converts the cell's position, local to the board controller, into world space and then
        // into screen pixels through the main camera.
        var world = gc.transform.TransformPoint(GameController.getBlockRealPosByPos(column, row));
        return Camera.main.WorldToScreenPoint(world);
    }

    string Drag(int[] c)
    {
        // Presses on the start cell for two frames, then moves in 12 equal steps of one frame
        // each, the 12th landing on the end cell, and releases: 15 frames in all. Step 6 is
        // halfway between the two cells' screen points.
        var gc = GameData.Instance ? GameData.Instance.GameController : null;
        if (gc == null) return "no board";
        var from = CellOnScreen(gc, c[0], c[1]);
        var to = CellOnScreen(gc, c[2], c[3]);
        UnityEngine.Input.mousePosition = from;
        UnityEngine.Input.SetButton(0, true);
        Frames(2);
        const int steps = 12;
        for (int i = 1; i <= steps; i++)
        {
            UnityEngine.Input.mousePosition = Vector3.Lerp(from, to, (float)i / steps);
            Frames(1);
        }
        UnityEngine.Input.SetButton(0, false);
        Frames(1);
        return "";
    }

    public static string Code(BlockScript b)
    {
        // Every cell takes two characters, the kind and then the ice. Named kinds are matched
        // before the default. The default writes types below 7 as a digit one higher (type 0 is
        // "1", type 6 is "7") and any other type as the first letter of its name. Unlisted ice is
        // a space, so a type 2 block without ice is "3 ".
        if (b == null) return "..";
        string kind;
        switch (b.Type)
        {
            case BlockType.iceBubble: kind = "o"; break;
            case BlockType.iceStone: kind = "S"; break;
            case BlockType.cloud: kind = "c"; break;
            case BlockType.cloudWithLeft: kind = "C"; break;
            case BlockType.balloon: case BlockType.balloon2: kind = "B"; break;
            case BlockType.boosterBlock: kind = "*"; break;
            default: kind = (int)b.Type < 7 ? ((int)b.Type + 1).ToString() : b.Type.ToString().Substring(0, 1); break;
        }
        string ice;
        switch (b.BlockIceType)
        {
            case IceType.ice: ice = "i"; break;
            case IceType.ice4: ice = "b"; break;
            case IceType.ice5: ice = "s"; break;
            case IceType.ice6: ice = "x"; break;
            case IceType.ice7: ice = "I"; break;
            default: ice = " "; break;
        }
        return kind + ice;
    }

    public string Board()
    {
        var gc = GameData.Instance ? GameData.Instance.GameController : null;
        if (gc == null || gc._blockDic == null) return "no board";
        var size = GameData.SD().maxRowAndColumn;
        // The tile dictionary and the move count are private, so they are read by reflection.
        var tiles = (Dictionary<string, BlockTile>)typeof(GameController).GetField("_tileDic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gc);
        var sb = new StringBuilder();
        // Rows are printed top row first and columns left to right, each cell followed by a space.
        // A none tile with no block prints "##".
        for (int row = size.row - 1; row >= 0; row--)
        {
            for (int col = 0; col < size.column; col++)
            {
                var key = GameController.getBlockPosStr(col, row);
                gc._blockDic.TryGetValue(key, out var b);
                bool none = tiles != null && tiles.TryGetValue(key, out var t) && t.IsNoneTile;
                sb.Append(none && b == null ? "##" : Code(b)).Append(' ');
            }
            sb.AppendLine();
        }
        // The last line holds the move count, score and play state, with no newline after it.
        sb.Append("moves ").Append(typeof(GameController).GetProperty("CurrentPlayerMoveNum", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gc)).Append(" score ").Append(gc.CurrentPlayerScore).Append(" state ").Append(GameData.Instance.gamePlayState);
        return sb.ToString();
    }

    /// <summary>
    /// The game's own assembly, which Walk uses to tell game scripts from engine and UI components.
    /// </summary>
    static readonly Assembly game = typeof(GameData).Assembly;

    /// The scene's name, its active panels (objects that carry a game script) and their visible labels.
    public string Screen()
    {
        var sb = new StringBuilder("scene " + SceneManager.GetActiveScene().name + "\n");
        // Inactive roots and a root named Prefabs are skipped; TrimEnd drops the last newline.
        foreach (var root in Engine.Roots().Where(r => r.activeInHierarchy && r.name != "Prefabs"))
            Walk(root.transform, sb, 0);
        return sb.ToString().TrimEnd();
    }

    /// Scripts that are scenery rather than panels.
    static readonly HashSet<Type> Decoration = new HashSet<Type>
    {
        typeof(BlockScript), typeof(BlockAnimalEyeCloseScript), typeof(BlockTile), typeof(CloudAnim), typeof(CloudParticles), typeof(StarParticles),
        typeof(MapBalloon), typeof(FPSDisplay), typeof(IpadAdjuster), typeof(IpadWinLoseCavansAdjuster), typeof(AudioSourcePlayer)
    };

    static void Walk(Transform t, StringBuilder sb, int depth)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeSelf) return;
        var map = t.GetComponent<LevelsMap>();
        // A LevelsMap is summarized by its level count and last unlocked number, and its children
        // are not walked.
        if (map != null)
        {
            sb.Append(new string(' ', depth * 2)).Append("[LevelsMap] levels ").Append(map.GetComponentsInChildren<MapLevel>().Length)
              .Append(", unlocked up to ").Append(map.lastUnlockedNumber).Append('\n');
            return;
        }
        // The first enabled game script that is not decoration makes the object a panel. Its line
        // is written at the current indent, and everything beneath it goes one step deeper.
        // Objects with no such script add no indent.
        var script = t.GetComponents<MonoBehaviour>().FirstOrDefault(m => m.GetType().Assembly == game && m.enabled && !Decoration.Contains(m.GetType()));
        if (script != null)
        {
            depth++;
            sb.Append(new string(' ', depth * 2 - 2)).Append('[').Append(script.GetType().Name).Append("] ").Append(t.name).Append('\n');
            if (script is FriendAvatar)
            {
                // A friend avatar reports the map level whose position exactly equals its own.
                var at = Engine.AllComponents(false).OfType<MapLevel>().FirstOrDefault(l => l.transform.position == t.position);
                if (at != null) sb.Append(new string(' ', depth * 2)).Append("at level ").Append(at.Number).Append('\n');
            }
        }
        var stars = t.GetComponent<Ricimi.PlayPopup>();
        if (stars != null) sb.Append(new string(' ', depth * 2)).Append("stars: ").Append(stars.stars.Count(s => s.activeSelf)).Append('\n');
        var won = t.GetComponent<WinPopupScript>();
        if (won != null) sb.Append(new string(' ', depth * 2)).Append("stars: ").Append(won.starsArr.Count(s => s.activeSelf)).Append('\n');
        var picture = t.GetComponent<Image>();
        if (picture != null && picture.sprite != null && (t.name == "avatarImg" || t.name == "TargetImg"))
            sb.Append(new string(' ', depth * 2)).Append(t.name).Append(": ").Append(picture.sprite.name).Append('\n');
        var text = t.GetComponent<Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            sb.Append(new string(' ', depth * 2)).Append(t.name).Append(": ").Append(text.text.Replace("\n", " ")).Append('\n');
        else if (script == null && (t.GetComponent<Button>() != null || t.name.EndsWith("Txt") || t.name.EndsWith("Tx") || t.name.EndsWith("Icon") && t.GetComponent<Image>() != null || t.name.Contains("Page")))
            sb.Append(new string(' ', depth * 2)).Append('(').Append(t.name).Append(")\n");
        foreach (Transform c in t) Walk(c, sb, depth);
    }
}
