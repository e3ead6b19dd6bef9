// What the Unity scenes Start, Map and GamePlay hold: their objects, components, prefabs and the
// values serialized into them, built when SceneManager loads the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    static JObject settings;
    static string levelJson;

    public static string AssetPath(string file)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var p = Path.Combine(dir.FullName, "Assets", file);
            if (File.Exists(p)) return p;
        }
        throw new FileNotFoundException("Assets/" + file);
    }

    public static void Setup(string serverFolder, string language)
    {
        settings = JObject.Parse(File.ReadAllText(AssetPath("SceneSettings.json")));
        levelJson = File.ReadAllText(AssetPath(Path.GetFileName(GameData.LEVEL_ASSET_PATH)));
        LocalizationManager.Translations = settings["translations"].ToObject<Dictionary<string, Dictionary<string, string>>>();
        LocalizationManager.CurrentLanguage = language == "Chinese" ? "Chinese (Simplified)" : language;
        GameSparks.Core.GameServer.Folder = serverFolder;
        UnityEngine.SceneManagement.SceneManager.Register("Start", BuildStart);
        UnityEngine.SceneManagement.SceneManager.Register("Map", BuildMap);
        UnityEngine.SceneManagement.SceneManager.Register("GamePlay", BuildGamePlay);
    }

    /// The values a scene serialized into its scripts, kept in Assets/SceneSettings.json by type
    /// (an array holds one entry for each script of that type, in scene order), and the starting
    /// text of labels that the code formats, in the current language.
    static void Apply(Component c, int index)
    {
        var values = settings[c.GetType().Name] is JArray list ? (index < list.Count ? list[index] : null) : settings[c.GetType().Name];
        if (values is JObject) JsonConvert.PopulateObject(values.ToString(), c);
        if (!(settings["labels"]?[c.GetType().Name] is JObject labels)) return;
        foreach (var label in labels.Properties())
        {
            var path = label.Name.Split('/');
            var field = c.GetType().GetField(path[0]);
            var targets = field?.GetValue(c) is Array a ? a.Cast<object>() : new[] { field?.GetValue(c) };
            foreach (var t in targets.OfType<Component>().Select(x => x.transform).Concat(targets.OfType<GameObject>().Select(g => g.transform)))
            {
                var text = (path.Length > 1 ? t.FindDeepChild(path[1]) : t)?.GetComponent<Text>();
                if (text != null) text.text = new LocalizedString((string)label.Value);
            }
        }
    }

    /// Starts a scene: a root holding its objects while they are put together, and its prefabs.
    static GameObject Begin(string name)
    {
        Kit.SceneScripts.Clear();
        var root = Kit.Go(name, null, false);
        Kit.Prefabs = Kit.Go("Prefabs", root.transform, false).transform;
        var cam = Kit.Add<Camera>("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        return root;
    }

    /// Fills what the scene's scripts still lack, applies their serialized values and wakes them.
    static void Finish(params GameObject[] roots)
    {
        foreach (var c in Kit.SceneScripts.ToList()) Kit.Fill(c);
        foreach (var root in roots)
            foreach (var group in root.GetComponentsInChildren<MonoBehaviour>(true).GroupBy(c => c.GetType()))
            {
                int i = 0;
                foreach (var c in group) Apply(c, i++);
            }
        foreach (var root in roots) root.SetActive(true);
    }

    static T Panel<T>(string name, Transform parent, bool active = false) where T : Component => Kit.Add<T>(name, parent, active);

    /// A button as the scene wires it: a click calls each target's method in turn.
    static GameObject Btn(Transform parent, string name, params (Object target, string method)[] calls)
    {
        var button = Kit.Go(name, parent).AddComponent<Button>();
        foreach (var (target, method) in calls) button.onClick.AddPersistentListener(target, method);
        return button.gameObject;
    }

    /// A sign-in panel (connecting, success, failed): a popup that its OK button closes.
    static void ConnectPanel(string name, Transform parent)
    {
        var panel = Panel<ConnectFacebookPanel>(name, parent);
        panel.okBtn = Btn(panel.transform, "okBtn", (panel.gameObject.AddComponent<Ricimi.Popup>(), "Close"));
    }

    static Text Label(Component parent, string name, string text = "") => Kit.Label(parent, name, text);

    static Text Label(GameObject parent, string name, string text = "") => Kit.Label(parent.transform, name, text);

    static Sprite[] Sprites(string name, int count) => Enumerable.Range(0, count).Select(i => Sprite.Blank(name + i)).ToArray();
}
