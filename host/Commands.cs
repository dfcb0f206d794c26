/*
 * Runs one typed command line against the live scene and returns what it printed. Run swaps
 * Engine.Log for a wrapper that also buffers each line, Execute picks a handler by the first word,
 * and the handlers find classes, members and named objects through reflection and SceneBuilder's
 * lookups. Handlers then invoke public methods, set fields, raise UI events, fake a drag or step
 * the simulated clock. Run puts the previous Engine.Log back whatever happens, so commands may
 * throw freely and the error is printed rather than propagated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs one typed command line against the running scene, as a player or a caller would:
/// call, set, tap, toggle, type, key, drag, push, wait, show, sent. Everything it prints goes through
/// Engine.Log, and Run returns those lines.
/// </summary>
public static class Commands
{
    /// <summary>
    /// One simulated frame at 30 frames per second; Wait and Key advance the clock in steps of this
    /// length.
    /// </summary>
    public const float FrameTime = 1f / 30f;

    public static string Run(string line)
    {
        var printed = new StringBuilder();
        Action<string> outer = Engine.Log;
        // Each line goes both to this command's buffer and to the sink that was installed before,
        // so output still appears live while also being returned.
        Engine.Log = s => { printed.AppendLine(s); outer(s); };
        try
        {
            Execute(line.Trim());
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Failures inside methods called through reflection arrive wrapped in
            // TargetInvocationException; unwrapping them reports the game's own exception type,
            // message and stack.
            Engine.Log("error: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
        finally
        {
            // Restored in finally so that a throwing command does not leave this wrapper in place
            // for the commands that follow.
            Engine.Log = outer;
        }
        return printed.ToString();
    }

    /// <summary>Frames on the simulated clock for that long (at least one).</summary>
    public static void Wait(float seconds)
    {
        // Rounds to whole frames with a floor of one: 0.5 s gives 15 frames, while 0.01 s rounds
        // to 0 and is raised to 1.
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        for (int i = 0; i < frames; i++) Engine.Frame(FrameTime);
    }

    static void Execute(string line)
    {
        // Blank lines and lines starting with # do nothing.
        if (line.Length == 0 || line.StartsWith("#")) return;
        // Splits off the first word only: "tap StartBtn 2" gives the command "tap" and the rest
        // "StartBtn 2".
        string[] head = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = head.Length > 1 ? head[1].Trim() : string.Empty;
        switch (head[0])
        {
            case "call": Call(rest); break;
            case "set": Set(rest); break;
            case "tap": Tap(rest); break;
            case "toggle": Toggle(rest); break;
            case "type": TypeText(rest); break;
            case "key": Key(rest); break;
            case "drag": Drag(rest); break;
            case "push":
                // "push NAME JSON" delivers a message of that name, with "{}" as the body when
                // none is given.
                string[] p = rest.Split(new[] { ' ' }, 2);
                GameSparks.Backend.Deliver(p[0], p.Length > 1 ? p[1] : "{}");
                break;
            // Invariant culture makes "0.5" parse the same on every locale; bad text throws, and
            // Run prints the error.
            case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "show": Show(); break;
            case "sent":
                foreach (string r in GameSparks.Backend.TakeSent()) Engine.Log("sent " + r);
                break;
            default: Engine.Log("unknown command: " + head[0]); break;
        }
    }

    // ---- call COMPONENT METHOD ARGS

    static void Call(string rest)
    {
        string[] parts = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2) { Engine.Log("usage: call COMPONENT METHOD ARGS"); return; }
        Type type = FindType(parts[0]);
        if (type == null) { Engine.Log("no class " + parts[0]); return; }
        string args = parts.Length > 2 ? parts[2] : string.Empty;
        // Every public instance or static overload with that name, sorted so the fewest parameters
        // come first.
        MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == parts[1]).OrderBy(m => m.GetParameters().Length).ToArray();
        if (methods.Length == 0) { Engine.Log("no public method " + parts[0] + "." + parts[1]); return; }
        int given = args.Length == 0 ? 0 : args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        // Overload choice: an exact argument count first, else the largest count not above the
        // given one, else the smallest overload. With overloads of 1 and 3 parameters, 2 words
        // pick the 1-parameter one, and 0 words also pick it.
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == given)
            ?? methods.LastOrDefault(m => m.GetParameters().Length <= given) ?? methods[0];
        ParameterInfo[] ps = method.GetParameters();
        object[] values = new object[ps.Length];
        // The split is capped at the parameter count, so the last parameter takes the rest of the
        // line with its spaces, such as a JSON object.
        string[] words = ps.Length == 0 ? new string[0] : args.Split(new[] { ' ' }, ps.Length, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < ps.Length; i++)
        {
            if (i < words.Length) values[i] = Convert(words[i], ps[i].ParameterType);
            else if (ps[i].HasDefaultValue) values[i] = ps[i].DefaultValue;
            // A reference left out is passed as null, as callers do (DataRequest("getInvites", null)).
            else if (!ps[i].ParameterType.IsValueType) values[i] = null;
            else { Engine.Log("missing argument " + ps[i].Name + " (" + ps[i].ParameterType.Name + ")"); return; }
        }
        MonoBehaviour target = null;
        if (!method.IsStatic)
        {
            // Instance methods run on the scene's component of that class, preferring one on an
            // active object.
            target = SceneBuilder.FindComponent(type) as MonoBehaviour;
            if (target == null) { Engine.Log("no " + type.Name + " in the scene"); return; }
        }
        object result = method.Invoke(target, values);
        // A method that is a coroutine runs as one on its component, as the engine would run it.
        if (result is IEnumerator routine)
        {
            // A coroutine from a static method has no component of its own, so it is started on
            // the APICtrl component.
            if (target == null) target = SceneBuilder.FindComponent(typeof(APICtrl)) as MonoBehaviour;
            target.StartCoroutine(routine);
        }
        else if (method.ReturnType != typeof(void))
        {
            // Void methods print nothing; any other result is printed after "= ".
            Engine.Log("= " + (result == null ? "null" : result.ToString()));
        }
    }

    // ---- set COMPONENT FIELD VALUE: a field the engine's inspector sets

    static void Set(string rest)
    {
        // The value is everything after the field name, so it may contain spaces, as JSON does.
        string[] parts = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3) { Engine.Log("usage: set COMPONENT FIELD VALUE"); return; }
        Type type = FindType(parts[0]);
        // An unknown class leaves the field null and gives the same "no public field" message.
        FieldInfo field = type?.GetField(parts[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        if (field == null) { Engine.Log("no public field " + parts[0] + "." + parts[1]); return; }
        object target = null;
        if (!field.IsStatic)
        {
            target = SceneBuilder.FindComponent(type);
            if (target == null) { Engine.Log("no " + type.Name + " in the scene"); return; }
        }
        field.SetValue(target, Convert(parts[2], field.FieldType));
    }

    /// <summary>A class of the game's scripts or of the engine stand-in.</summary>
    static Type FindType(string name)
    {
        // Matches the simple name only, searching the game's assembly before the engine's, so a
        // game class hides an engine class with the same name.
        return typeof(APICtrl).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).FirstOrDefault(x => x.Name == name);
    }

    /// <summary>
    /// Order matters: strings pass through, objects and components are found by scene name, enums
    /// parse ignoring case, primitives and decimal use invariant culture, and anything else is read
    /// as JSON, e.g. ["a","b"] for a list.
    /// </summary>
    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(GameObject)) return NeedObject(text);
        if (typeof(Component).IsAssignableFrom(type))
        {
            GameObject go = NeedObject(text);
            // If the named object lacks that component, null is passed on.
            return SceneBuilder.ComponentOn(go, type);
        }
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        return JsonConvert.DeserializeObject(text, type);
    }

    static GameObject NeedObject(string name)
    {
        // Prefers an active object but falls back to an inactive one, so hidden pops can still be
        // passed as arguments.
        GameObject go = FindObjects(name).FirstOrDefault() ?? SceneBuilder.AllObjects().FirstOrDefault(o => o.name == name);
        if (go == null) throw new ArgumentException("no object named " + name);
        return go;
    }

    /// <summary>The active scene objects of that name, in scene order.</summary>
    static List<GameObject> FindObjects(string name)
    {
        return SceneBuilder.AllObjects().Where(o => o.name == name && o.activeInHierarchy).ToList();
    }

    /// <summary>NAME or NAME N (1 for the first).</summary>
    static GameObject Nth(string rest, out string after)
    {
        string[] w = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int n = 1;
        after = string.Empty;
        // "Row 2 more" selects the second match and leaves "more"; when the second word is not an
        // integer, it stays part of the rest and the first match is used.
        if (w.Length > 1 && int.TryParse(w[1], out int k)) { n = k; after = string.Join(" ", w.Skip(2)); }
        else after = string.Join(" ", w.Skip(1));
        List<GameObject> found = FindObjects(w[0]);
        if (found.Count < n) { Engine.Log("no active object " + w[0] + (n > 1 ? " #" + n : string.Empty) + " (" + found.Count + " found)"); return null; }
        return found[n - 1];
    }

    // ---- tap, toggle, type, key

    /// <summary>The UI part T of the object named at the start of rest (NAME or NAME N), or null after saying why.</summary>
    static T Part<T>(string rest) where T : Component
    {
        // Only the name and the optional index are used; any further words are ignored.
        GameObject go = Nth(rest, out _);
        if (go == null) return null;
        T part = SceneBuilder.ComponentOn(go, typeof(T)) as T;
        if (part == null) Engine.Log(go.name + " has no " + typeof(T).Name);
        return part;
    }

    static void Tap(string rest)
    {
        Button b = Part<Button>(rest);
        if (b == null) return;
        // A disabled or non-interactable button refuses the tap, as it would for a player.
        if (!b.enabled || !b.interactable) { Engine.Log(b.name + " is not enabled"); return; }
        b.onClick.Invoke();
    }

    static void Toggle(string rest)
    {
        string[] w = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length < 2) { Engine.Log("usage: toggle NAME on|off"); return; }
        // Only the first word names the object, so no index is possible; "on" switches it on and
        // any other word switches it off.
        Toggle t = Part<Toggle>(w[0]);
        if (t != null) t.isOn = w[1] == "on";
    }

    static void TypeText(string rest)
    {
        string[] w = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        InputField f = Part<InputField>(w[0]);
        // Everything after the name becomes the text, spaces included; a bare name empties the
        // field.
        if (f != null) f.text = w.Length > 1 ? w[1] : string.Empty;
    }

    static void Key(string rest)
    {
        // Key names match KeyCode ignoring case; the following one-frame wait lets the press be
        // seen by the frame loop.
        KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
        Engine.PressKey(k);
        Wait(FrameTime);
    }

    // ---- drag SLOT FIELD

    static void Drag(string rest)
    {
        string[] w = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int slot = int.Parse(w[0]);
        int field = int.Parse(w[1]);
        // Hand slots exist only inside a game; a slot past the end of the list is reported instead
        // of indexed.
        if (!APICtrl.Get.insideGame || slot >= BoardCtrl.Get.inventoryFields.Count) { Engine.Log("no hand slot " + slot); return; }
        Transform holder = BoardCtrl.Get.inventoryFields[slot].transform;
        if (holder.childCount == 0) { Engine.Log("hand slot " + slot + " is empty"); return; }
        // The tile is the slot's first child.
        GameObject tile = holder.GetChild(0).gameObject;
        GameObject target = BoardField(field);
        if (target == null) { Engine.Log("no board field " + field); return; }

        // Events are raised in a real drag's order: begin and drag on the tile, drop on the target
        // field, then end on the tile.
        var data = new PointerEventData(null);
        data.pointerDrag = tile;
        data.position = new Vector2(0, 0);
        foreach (IBeginDragHandler h in Handlers<IBeginDragHandler>(tile)) h.OnBeginDrag(data);
        foreach (IDragHandler h in Handlers<IDragHandler>(tile)) h.OnDrag(data);
        foreach (IDropHandler h in Handlers<IDropHandler>(target)) h.OnDrop(data);
        foreach (IEndDragHandler h in Handlers<IEndDragHandler>(tile)) h.OnEndDrag(data);
    }

    static IEnumerable<T> Handlers<T>(GameObject go)
    {
        // Disabled Behaviours are skipped, and components that are not Behaviours always count;
        // the list is a snapshot, so handlers that change components do not disturb the loop.
        return SceneBuilder.Components(go).OfType<T>().Where(c => !(c is Behaviour b) || b.enabled).ToList();
    }

    static GameObject BoardField(int i)
    {
        foreach (Transform child in BoardCtrl.Get.boardGridHolder.transform)
        {
            CtrlField f = SceneBuilder.ComponentOn(child.gameObject, typeof(CtrlField)) as CtrlField;
            // Fields are matched by their placement number, not by their order under the board.
            if (f != null && f.placement == i) return child.gameObject;
        }
        return null;
    }

    // ---- show

    static void Show()
    {
        PopupCtrl popup = PopupCtrl.Get;
        if (popup != null && popup.whatPop != null && popup.whatPop.activeInHierarchy)
            Engine.Log("pop: " + popup.whatPop.name + (popup.currPop != null ? " (" + popup.currPop.id + ")" : string.Empty));
        if (MenuCtrl.Get != null && MenuCtrl.Get.currMenu != null)
        {
            // Lists the open menu's items that are active themselves.
            var items = MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().menuObjects.Where(o => o.activeSelf).Select(o => o.name);
            Engine.Log("menu: " + MenuCtrl.Get.currMenu.name + " (" + string.Join(", ", items) + ")");
        }
        // Prints every active non-empty label with its path, with line breaks shown as " / ".
        foreach (GameObject go in SceneBuilder.AllObjects())
        {
            if (!go.activeInHierarchy) continue;
            Text t = SceneBuilder.ComponentOn(go, typeof(Text)) as Text;
            if (t != null && !string.IsNullOrEmpty(t.text))
                Engine.Log(Path(go.transform) + ": " + t.text.Replace("\n", " / "));
        }
        if (APICtrl.Get != null && APICtrl.Get.insideGame && BoardCtrl.Get != null) ShowBoard();
    }

    static string Path(Transform t)
    {
        string p = t.gameObject.name;
        // Builds the path from the root down, e.g. "Canvas/Pops/basicMenu".
        for (Transform u = t.parent; u != null; u = u.parent) p = u.gameObject.name + "/" + p;
        return p;
    }

    /// <summary>
    /// The board as 10 rows of fields, each colour and number, then the owner (. free, P the player,
    /// O the opponent) and * when locked; then the hand slots.
    /// </summary>
    static void ShowBoard()
    {
        var cells = new Dictionary<int, string>();
        foreach (Transform child in BoardCtrl.Get.boardGridHolder.transform)
        {
            CtrlField f = SceneBuilder.ComponentOn(child.gameObject, typeof(CtrlField)) as CtrlField;
            if (f == null) continue;
            string owner = f.owner == GameCtrl2.Get.player ? "P" : f.owner == GameCtrl2.Get.opponent ? "O" : ".";
            // Each cell is five characters: colour and number padded to three, the owner letter,
            // then * or a space; for example " R5P*". Empty cells print "  -  ", which has the
            // same width.
            cells[f.placement] = (f.color + f.number).PadLeft(3) + owner + (f.isLocked ? "*" : " ");
        }
        Engine.Log("board (" + GameCtrl2.Get.thisGame.oppName + ", turn " + GameCtrl2.Get.thisGame.whosTurn + "):");
        // Cell r, c shows placement r*10+c, so only placements 0 to 99 appear on the grid.
        for (int r = 0; r < 10; r++)
        {
            var row = new StringBuilder(" ");
            for (int c = 0; c < 10; c++)
                row.Append(cells.TryGetValue(r * 10 + c, out string s) ? s : "  -  ").Append(' ');
            Engine.Log(row.ToString().TrimEnd());
        }
        var hand = new StringBuilder("hand:");
        for (int i = 0; i < BoardCtrl.Get.inventoryFields.Count; i++)
        {
            Transform slot = BoardCtrl.Get.inventoryFields[i].transform;
            CtrlTile t = slot.childCount > 0 ? SceneBuilder.ComponentOn(slot.GetChild(0).gameObject, typeof(CtrlTile)) as CtrlTile : null;
            // An empty hand slot shows as "-".
            hand.Append(" ").Append(i).Append("=").Append(t == null ? "-" : t.color + t.number);
        }
        Engine.Log(hand.ToString());
    }
}
