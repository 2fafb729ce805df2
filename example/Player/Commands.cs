using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Player
{
    /// <summary>
    /// The user's input, one command a line: click, set, key, hover, drag, wait, show, quit
    /// (and limit, which caps the frames the next command runs).
    /// A NAME is an active object's name ("(Clone)" may be left off), optionally with parents
    /// before it ("renderingDialog/okButton") and "#N" for the N-th match in screen order;
    /// without "#N" the topmost match is taken (a dialog before what it covers).
    /// After each command frames run until nothing is pending.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Roots lists the active scene first and then these in this order. When a name matches in
        /// several scenes, the scene that comes earlier wins as "topmost".
        /// </summary>
        private static readonly string[] SceneNames = { "ResultScene", "ModelScene", "ListScene", "ManagerScene" };
        /// <summary>
        /// This is kept between commands so that the next hover can send pointer exit to the object
        /// entered last.
        /// </summary>
        private static GameObject _hovered;
        /// <summary>
        /// "limit" sets this and it is cleared after the next command. A word after "limit" that is
        /// not a number leaves it 0, and the line then falls through to the usage message.
        /// </summary>
        private static int _limit;

        public static void Run(string line, TextWriter output)
        {
            // A null line counts as empty. Blank lines and lines starting with "#" do nothing, and
            // no frames run for them.
            var words = (line ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return;
            // "limit N": the next command runs at most N frames (to press Cancel while exporting).
            if (words[0] == "limit" && words.Length > 1 && int.TryParse(words[1], out _limit))
                return;
            try
            {
                // The line is not null here, because a null line gives no words.
                Execute(words, line.Trim(), output);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // Mistakes in the command itself print with "?": a bad number, key or option, or a
                // missing NAME or word. The frames below still run.
                output.WriteLine("? " + e.Message);
            }
            catch (Exception e)
            {
                // Thrown by the project's code under the command, as Unity would log it.
                Debug.LogException(e);
            }
            // Show only reads the screen, so what a "limit" left running stays as it is.
            if (words[0] == "show")
                return;
            // A zero or negative limit means no cap, so frames run until idle.
            if (_limit > 0)
                Engine.RunUntilIdle(_limit);
            else
                Settle();
            // A limit covers only the one command after it.
            _limit = 0;
        }

        /// <summary>Runs frames until nothing is pending, and one more so Update reacts to the command.</summary>
        public static void Settle()
        {
            Engine.RunUntilIdle();
            Engine.Step();
            // The extra frame may start new work, so that work is also run until idle.
            Engine.RunUntilIdle();
        }

        private static void Execute(string[] words, string line, TextWriter output)
        {
            // This is null when the line holds only the command word. Each case decides whether
            // that is allowed.
            var name = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "click":
                    Click(Need(name), output);
                    break;
                case "set":
                    // The value is the rest of the line (a path may hold spaces; none clears an input).
                    var rest = line.Substring(line.IndexOf(name, line.IndexOf(' ')) + name.Length).Trim();
                    SetValue(Need(name), rest, output);
                    break;
                case "key":
                    // Key names are KeyCode members and case is ignored, so "space" works. An
                    // unknown name throws ArgumentException and is reported.
                    var key = Enum.Parse<KeyCode>(name, true);
                    Input.SetKey(key, true);
                    // The key is held for FRAMES frames (1 by default) and released before the
                    // settling frames run.
                    Frames(words.Length > 2 ? int.Parse(words[2]) : 1);
                    Input.SetKey(key, false);
                    break;
                case "hover":
                    // Exit goes to the old object before enter goes to the new one. "hover"
                    // without a NAME only leaves.
                    if (_hovered != null)
                        ExecuteEvents.Execute(_hovered, Pointer(), ExecuteEvents.pointerExitHandler);
                    _hovered = name == null ? null : Need(name);
                    if (_hovered != null)
                        ExecuteEvents.Execute(_hovered, Pointer(), ExecuteEvents.pointerEnterHandler);
                    break;
                case "drag":
                    // All four words are needed; a missing one indexes past the end and is
                    // reported. BUTTON 0, 1 and 2 are left, right and middle.
                    Drag(Need(name), int.Parse(words[2]), Float(words[3]), Float(words[4]));
                    break;
                case "wait":
                    // "wait" alone steps one frame. The settling frames follow either way.
                    Frames(int.Parse(name ?? "1"));
                    break;
                case "show":
                    Show(name == null ? null : Need(name), output);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("? commands: click NAME | set NAME VALUE | key KEY [FRAMES] | hover [NAME] | drag NAME BUTTON DX DY | wait FRAMES | show [NAME] | limit FRAMES | quit");
                    break;
            }
        }

        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                Engine.Step();
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same whatever the machine's locale.
        /// </summary>
        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Each call makes a fresh event, so nothing set by one handler carries into the next.
        /// </summary>
        private static PointerEventData Pointer() => new PointerEventData(EventSystem.current);

        /// <summary>
        /// A missing NAME and a name with no active match are both thrown as ArgumentException,
        /// each with its own message.
        /// </summary>
        private static GameObject Need(string name)
            => Find(name ?? throw new ArgumentException("a NAME is needed")) ?? throw new ArgumentException("no active " + name);

        /// <summary>A press on the object: pointer down (selects it), up and click, if it is interactable.</summary>
        private static void Click(GameObject go, TextWriter output)
        {
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable())
            {
                output.WriteLine(go.name + " is not interactable");
                return;
            }
            // ExecuteEvents.Execute sends only to this object, not to its parents. An object with
            // no click handler of its own would take the click silently, so it is reported
            // instead.
            if (go.GetComponent<IPointerClickHandler>() == null)
            {
                output.WriteLine(go.name + " cannot be clicked");
                return;
            }
            // Down, up and click are sent in the order a real press delivers them.
            ExecuteEvents.Execute(go, Pointer(), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, Pointer(), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, Pointer(), ExecuteEvents.pointerClickHandler);
        }

        private static void SetValue(GameObject go, string value, TextWriter output)
        {
            var selectable = go.GetComponent<Selectable>();
            // A control without a Selectable is a mistake in the command and is thrown. A disabled
            // control is only reported.
            if (selectable == null)
                throw new ArgumentException(go.name + " takes no value");
            if (!selectable.IsInteractable())
            {
                output.WriteLine(go.name + " is not interactable");
                return;
            }
            switch (selectable)
            {
                case Slider slider:
                    // Setting value raises onValueChanged. The pointer up that follows is for
                    // handlers that act only when the slider is released.
                    slider.value = Float(value);
                    ExecuteEvents.Execute(go, Pointer(), ExecuteEvents.pointerUpHandler);
                    break;
                case Dropdown dropdown:
                    // A number is taken as the option index. Any other text is matched against the
                    // option texts, ignoring case, and no match gives -1, which is rejected below.
                    var index = int.TryParse(value, out var i) ? i
                        : dropdown.options.FindIndex(o => string.Equals(o.text, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 || index >= dropdown.options.Count)
                        throw new ArgumentException(go.name + " has no option " + value);
                    dropdown.value = index;
                    break;
                case InputField input:
                    // Setting text does not raise onEndEdit, so it is raised here as if the user
                    // had left the field.
                    input.text = value;
                    input.onEndEdit.Invoke(value);
                    break;
                case Toggle toggle:
                    // Only "on", "true" and "1", exactly as written, turn it on. Anything else
                    // turns it off, including an empty value.
                    toggle.isOn = value == "on" || value == "true" || value == "1";
                    break;
                default:
                    throw new ArgumentException(go.name + " takes no value");
            }
        }

        /// <summary>
        /// Selects the object (the preview turns its camera's mouse control on), holds the mouse
        /// button for one frame with the pointer moving by DX, DY, then releases it over the object.
        /// </summary>
        private static void Drag(GameObject go, int button, float dx, float dy)
        {
            // The object is selected only when it is not already, so a selected object gets no
            // second deselect and select.
            if (EventSystem.current.currentSelectedGameObject != go)
                EventSystem.current.SetSelectedGameObject(go);
            Input.SetMouseButton(button, true);
            Input.SetAxis("Mouse X", dx);
            Input.SetAxis("Mouse Y", dy);
            Engine.Step();
            // The axes go back to zero before the release, so the frames after the command see no
            // movement.
            Input.SetAxis("Mouse X", 0);
            Input.SetAxis("Mouse Y", 0);
            Input.SetMouseButton(button, false);
            var up = Pointer();
            // The pointer up carries the same button that was held.
            up.button = (PointerEventData.InputButton)button;
            ExecuteEvents.Execute(go, up, ExecuteEvents.pointerUpHandler);
        }

        // ---- finding objects ----

        private static IEnumerable<GameObject> Roots()
        {
            var active = SceneManager.GetActiveScene();
            // The active scene comes first, then the named scenes in SceneNames order, without
            // repeating the active one.
            var scenes = new List<Scene> { active };
            scenes.AddRange(SceneNames.Select(SceneManager.GetSceneByName).Where(s => s.isLoaded && s != active));
            return scenes.Where(s => s.isLoaded).SelectMany(s => s.GetRootGameObjects());
        }

        public static GameObject Find(string spec)
        {
            var nth = 0;
            // "hash > 0" keeps a name that starts with "#" whole. Text after "#" that is not a
            // number stays part of the name. "okButton#2" gives the second match, and "#0" or a
            // negative N falls back to topmost.
            var hash = spec.LastIndexOf('#');
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out nth))
                spec = spec.Substring(0, hash);
            var path = spec.Split('/');
            var matches = new List<(GameObject go, Scene scene)>();
            // Matches come in screen order: scene by scene, each hierarchy depth first, a parent
            // before its children and earlier siblings before later ones.
            foreach (var root in Roots())
                foreach (var t in Walk(root.transform))
                    if (Matches(t, path))
                        matches.Add((t.gameObject, root.scene));
            if (matches.Count == 0)
                return null;
            // N counts from 1 across all scenes. An N past the last match finds nothing.
            if (nth > 0)
                return nth <= matches.Count ? matches[nth - 1].go : null;
            // Topmost: the last one drawn in the first scene that has one.
            return matches.Last(m => m.scene == matches[0].scene).go;
        }

        private static IEnumerable<Transform> Walk(Transform t)
        {
            // An inactive object hides its whole subtree, since nothing under it is active in the
            // hierarchy.
            if (!t.gameObject.activeInHierarchy)
                yield break;
            yield return t;
            for (var i = 0; i < t.childCount; i++)
                foreach (var c in Walk(t.GetChild(i)))
                    yield return c;
        }

        private static bool Matches(Transform t, string[] path)
        {
            // The last part names the object itself. The parts before it name ancestors going up,
            // each anywhere above the one before, not only the direct parent.
            // "renderingDialog/okButton" matches an okButton at any depth under renderingDialog.
            if (!SameName(t.name, path[path.Length - 1]))
                return false;
            var p = t.parent;
            for (var i = path.Length - 2; i >= 0; i--)
            {
                while (p != null && !SameName(p.name, path[i]))
                    p = p.parent;
                if (p == null)
                    return false;
                // The next part is searched above the ancestor just matched, so one ancestor never
                // serves two parts.
                p = p.parent;
            }
            return true;
        }

        /// <summary>
        /// The comparison is case-sensitive. "(Clone)" is the suffix Instantiate gives a copy.
        /// </summary>
        private static bool SameName(string name, string wanted)
            => name == wanted || name == wanted + "(Clone)";

        // ---- show ----

        /// <summary>
        /// Prints each active object with a text, control or image (and the objects above it),
        /// indented by depth: its text, value or state, whether it is interactable, image size.
        /// </summary>
        public static void Show(GameObject under, TextWriter output)
        {
            var lines = new List<string>();
            if (under != null)
                Describe(under.transform, 0, lines);
            else
                foreach (var root in Roots())
                {
                    var header = "[" + root.scene.name + "]";
                    var at = lines.Count;
                    // The header goes in only when the root shows something, and only once per
                    // scene name, even when a scene has several roots.
                    if (Describe(root.transform, 0, lines) && !lines.Contains(header))
                        lines.Insert(at, header);
                }
            foreach (var line in lines)
                output.WriteLine(line);
        }

        private static bool Describe(Transform t, int depth, List<string> lines)
        {
            // Returns false when nothing is shown, neither for the object nor for anything below
            // it.
            if (!t.gameObject.activeInHierarchy)
                return false;
            var at = lines.Count;
            // The label that Details puts on the control's own line is not listed again as a
            // child.
            var own = Details(t.gameObject, out var label);
            for (var i = 0; i < t.childCount; i++)
                if (t.GetChild(i) != label)
                    Describe(t.GetChild(i), depth + 1, lines);
            if (own.Length == 0 && lines.Count == at)
                return false;
            // A control's few plain parts (a timeline frame, a thumbnail) go on its own line.
            var parts = lines.GetRange(at, lines.Count - at);
            // Lines of direct children start with exactly this indent, and deeper lines have more
            // spaces. At depth 1 this is 4 spaces, so "    image: image 64x64" is a direct child's
            // line.
            var inner = new string(' ', depth * 2 + 2);
            // A control's children are folded into its line only when the control shows something
            // itself and has one to five children, none of which has visible children of its own.
            if (own.Length > 0 && parts.Count > 0 && parts.Count <= 5 && parts.All(l => l.StartsWith(inner) && l[inner.Length] != ' '))
            {
                lines.RemoveRange(at, parts.Count);
                own += " { " + string.Join("; ", parts.Select(l => l.Trim())) + " }";
            }
            // The children were described first, so the object's own line is put back in front of
            // theirs.
            lines.Insert(at, new string(' ', depth * 2) + t.name + (own.Length > 0 ? ": " + own : ""));
            return true;
        }

        private static string Details(GameObject go, out Transform label)
        {
            label = null;
            var parts = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Toggle toggle:
                        parts.Add("toggle" + Label(go, out label) + (toggle.isOn ? " on" : " off") + State(toggle));
                        break;
                    case Slider slider:
                        parts.Add("slider" + Label(go, out label) + string.Format(CultureInfo.InvariantCulture, " {0:0.###} ({1:0.###}..{2:0.###})",
                            slider.value, slider.minValue, slider.maxValue) + State(slider));
                        break;
                    case Dropdown dropdown:
                        // The caption is already shown as the chosen option here, so it is skipped
                        // as a child.
                        label = dropdown.captionText != null ? dropdown.captionText.transform : null;
                        var options = dropdown.options.Select(o => o.text).ToList();
                        // A value past the last option shows as "".
                        parts.Add("dropdown " + dropdown.value + " " + Quote(options.Count > dropdown.value ? options[dropdown.value] : "")
                            + " of [" + string.Join(" | ", options) + "]" + State(dropdown));
                        break;
                    case InputField input:
                        parts.Add("input" + Label(go, out label) + " = " + Quote(input.text) + State(input));
                        break;
                    case Button button:
                        parts.Add("button" + Label(go, out label) + State(button));
                        break;
                    case Text text:
                        parts.Add(Quote(text.text));
                        break;
                    case Image image:
                        var sprite = image.sprite;
                        parts.Add(sprite != null ? "image " + (int)sprite.rect.width + "x" + (int)sprite.rect.height : "image");
                        // Alpha zero is reported as "hidden" even though the object is active.
                        if (image.color.a == 0)
                            parts.Add("hidden");
                        // The position is printed only when it is off its parent's origin.
                        if (go.transform.localPosition != Vector3.zero)
                            parts.Add("at " + Format(go.transform.localPosition));
                        break;
                    case Camera camera:
                        parts.Add("camera at " + Format(camera.transform.position) + " angles " + Format(camera.transform.rotation.eulerAngles)
                            + " fov " + camera.fieldOfView.ToString("0.#", CultureInfo.InvariantCulture));
                        break;
                }
            }
            return string.Join(", ", parts);
        }

        /// <summary>A control's first child, when it is a plain text, is shown on the control's line.</summary>
        private static string Label(GameObject go, out Transform label)
        {
            label = null;
            if (go.transform.childCount == 0)
                return "";
            var first = go.transform.GetChild(0);
            var text = first.GetComponent<Text>();
            // Only an active first child that has a Text and no children of its own counts as a
            // label.
            if (text == null || first.childCount > 0 || !first.gameObject.activeInHierarchy)
                return "";
            label = first;
            return " " + Quote(text.text);
        }

        private static string Format(Vector3 v)
            => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);

        private static string State(Selectable s) => s.IsInteractable() ? "" : " (disabled)";

        /// <summary>Quoted, with icon-font glyphs and line breaks written as escapes.</summary>
        private static string Quote(string s)
        {
            var b = new StringBuilder("\"");
            foreach (var ch in s ?? "")
            {
                if (ch == '\n')
                    b.Append("\\n");
                else if (ch >= '\uE000' && ch <= '\uF8FF' || char.IsControl(ch))
                    b.Append("\\u").Append(((int)ch).ToString("X4"));
                else
                    b.Append(ch);
            }
            return b.Append('"').ToString();
        }
    }
}
