using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
	private const int DragFrames = 10;
	private const string PointPattern = @"-?[\d.]+,-?[\d.]+$";

	public static int Main(string[] args)
	{
		string scene = "GameLauncher";
		int frames = 600;
		List<string[]> actions = new List<string[]>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--scene": scene = args[++i]; break;
				case "--frames": frames = int.Parse(args[++i]); break;
				case "--click": actions.Add(new[] { "click", args[++i] }); break;
				case "--key": actions.Add(new[] { "key", args[++i] }); break;
				case "--type": actions.Add(new[] { "type", args[++i] + " " + args[++i] }); break;
				case "--drag": actions.Add(new[] { "drag", args[++i] + " " + args[++i] }); break;
				case "--swipe": actions.Add(new[] { "swipe", args[++i] + " " + args[++i] }); break;
				case "--gui": actions.Add(new[] { "gui", args[++i] }); break;
				default:
					Console.Error.WriteLine("usage: player [--scene Name] [--frames N] [--click Path/To/Button[ x,y]] [--key Escape] [--type Path/To/InputField text] [--drag Path/To/Object x,y|Path/To/Target] [--swipe x,y x,y] [--gui Label] ...");
					return 2;
			}
		}
		if (Console.IsInputRedirected)
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] parts = line.Trim().Split(new[] { ' ' }, 2);
				if (parts.Length == 2)
				{
					actions.Add(parts);
				}
			}
		}

		Engine.LoadFirstScene(scene);
		Engine.RunFrames(frames);
		foreach (string[] action in actions)
		{
			if (Engine.HasQuit)
			{
				break;
			}
			if (action[0] == "frames")
			{
				frames = int.Parse(action[1]);
				continue;
			}
			if (action[0] == "click")
			{
				Match at = Regex.Match(action[1], " " + PointPattern);
				GameObject target = Find(at.Success ? action[1].Substring(0, at.Index) : action[1], "Nothing to click at ");
				if (target != null)
				{
					Click(target, at.Success ? Point(at.Value) : (Vector2)target.transform.position);
				}
			}
			else if (action[0] == "drag")
			{
				int split = action[1].LastIndexOf(' ');
				string to = action[1].Substring(split + 1);
				GameObject target = Find(action[1].Substring(0, Math.Max(split, 0)), "Nothing to drag at ");
				bool toPoint = Regex.IsMatch(to, "^" + PointPattern);
				GameObject onto = toPoint ? null : Find(to, "Nothing to drag onto at ");
				if (target != null && (toPoint || onto != null))
				{
					Drag(target, onto, toPoint ? Point(to) : Vector2.zero);
				}
			}
			else if (action[0] == "swipe")
			{
				string[] points = action[1].Split(' ');
				Swipe(Point(points[0]), Point(points[1]));
			}
			else if (action[0] == "gui")
			{
				if (!GUILayout.Drawn.Exists(control => control.EndsWith("]") ? control == "[" + action[1] + "]" : control.Substring(4) == action[1]))
				{
					Console.Error.WriteLine("No OnGUI control " + action[1]);
				}
				GUILayout.Press(action[1]);
			}
			else if (action[0] == "key")
			{
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), action[1]));
			}
			else if (action[0] == "type")
			{
				string[] pathAndText = action[1].Split(new[] { ' ' }, 2);
				string text = pathAndText.Length > 1 ? pathAndText[1] : string.Empty;
				GameObject field = Find(pathAndText[0], "Nothing to type into at ");
				UnityEngine.UI.InputField input = field != null ? field.GetComponent<UnityEngine.UI.InputField>() : null;
				if (input != null)
				{
					input.ActivateInputField();
					input.text = text;
					input.DeactivateInputField();
				}
				else if (field != null && TouchScreenKeyboard.visible)
				{
					TouchScreenKeyboard.Submit(text);
				}
				else if (field != null)
				{
					Console.Error.WriteLine("No input field at " + pathAndText[0]);
				}
			}
			Engine.RunFrames(frames);
		}
		Console.WriteLine(Engine.HasQuit ? "The game quit." : PrintScreen());
		Engine.Quit();
		return 0;
	}

	// An active object by its path; a name may take [n] for the n-th active sibling of that name. A path without [n] is looked up as GameObject.Find does.
	public static GameObject Find(string path, string missing)
	{
		bool indexed = Regex.IsMatch(path, @"\[\d+\](/|$)");
		Transform found = indexed ? Find(Engine.RootObjects().Select(go => go.transform), path.Trim('/').Split('/'), 0) : null;
		GameObject target = !indexed ? GameObject.Find(path) : found != null ? found.gameObject : null;
		if (target == null)
		{
			Console.Error.WriteLine(missing + path);
		}
		return target;
	}

	private static Transform Find(IEnumerable<Transform> candidates, string[] names, int depth)
	{
		Match indexed = Regex.Match(names[depth], @"^(.*)\[(\d+)\]$");
		string name = indexed.Success ? indexed.Groups[1].Value : names[depth];
		int skip = indexed.Success ? int.Parse(indexed.Groups[2].Value) - 1 : 0;
		foreach (Transform t in candidates)
		{
			if (t.name != name || !t.gameObject.activeSelf || skip-- > 0)
			{
				continue;
			}
			Transform found = depth == names.Length - 1 ? t : Find(t.Cast<Transform>(), names, depth + 1);
			if (found != null || indexed.Success)
			{
				return found;
			}
		}
		return null;
	}

	private static Vector2 Point(string xy)
	{
		string[] parts = xy.Split(',');
		return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
	}

	// A tap at a point of the screen on the object: the pointer goes down, up and clicks there; a world object's collider is tapped too.
	public static void Click(GameObject target, Vector2 at)
	{
		PointerEventData tap = new PointerEventData(EventSystem.current);
		tap.position = at;
		Input.mousePosition = at;
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerClickHandler);

		Input.Tap(target);
	}

	// Where an object stands on the screen: a UI object's position is in screen pixels, a world object's (one under a collider) goes through the camera.
	private static Vector2 ScreenPoint(GameObject go)
	{
		bool world = go.GetComponentInParent<Collider>() != null && Camera.main != null;
		return world ? (Vector2)Camera.main.WorldToScreenPoint(go.transform.position) : (Vector2)go.transform.position;
	}

	// A drag from the object's point to another point, or onto another object where it stands when the move begins: down there,
	// then a begin and a move a frame over DragFrames frames, the mouse following; then the drag ends and the pointer goes up. On a
	// world object the mouse button is pressed there (OnMouseDown) and held in place for DragFrames frames, a press and hold, before
	// it moves; it is let go at the end.
	public static void Drag(GameObject target, GameObject onto, Vector2 to)
	{
		PointerEventData pointer = new PointerEventData(EventSystem.current);
		Vector2 from = ScreenPoint(target);
		pointer.position = from;
		Input.mousePosition = from;
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerDownHandler);
		bool held = Input.Press(target);
		Engine.RunFrames(held ? DragFrames + 1 : 1);
		if (onto != null)
		{
			to = ScreenPoint(onto);
		}
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.beginDragHandler);
		for (int i = 1; i <= DragFrames; i++)
		{
			Vector2 at = Vector3.Lerp(from, to, (float)i / DragFrames);
			pointer.delta = at - pointer.position;
			pointer.position = at;
			Input.mousePosition = at;
			ExecuteEvents.Execute(target, pointer, ExecuteEvents.dragHandler);
			Engine.RunFrame();
		}
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.endDragHandler);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerUpHandler);
		if (held)
		{
			Input.Release();
		}
	}

	// Two fingers side by side, their middle going from one point to another over DragFrames frames, then lifted.
	public static void Swipe(Vector2 from, Vector2 to)
	{
		for (int i = 0; i <= DragFrames; i++)
		{
			Vector2 at = Vector3.Lerp(from, to, (float)i / DragFrames);
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == DragFrames ? TouchPhase.Ended : TouchPhase.Moved;
			Input.SetTouches(new Touch { position = at - new Vector2(100f, 0f), phase = phase }, new Touch { position = at + new Vector2(100f, 0f), phase = phase });
			Engine.RunFrame();
		}
		Input.SetTouches();
	}

	public static string PrintScreen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("== " + Engine.ActiveSceneName + " ==");
		foreach (GameObject go in Engine.RootObjects())
		{
			Print(go.transform, 0, sb);
		}
		if (GUILayout.Drawn.Count > 0)
		{
			sb.AppendLine("OnGUI");
			GUILayout.Drawn.ForEach(control => sb.AppendLine("  " + control));
		}
		return sb.ToString();
	}

	private static void Print(Transform t, int depth, StringBuilder sb)
	{
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		sb.Append(new string(' ', depth * 2)).Append(t.name);
		string text = TextOf(t.gameObject);
		if (!string.IsNullOrEmpty(text))
		{
			sb.Append(": ").Append(text.Replace("\n", " / "));
		}
		sb.AppendLine();
		foreach (Transform child in t)
		{
			Print(child, depth + 1, sb);
		}
	}

	private static string TextOf(GameObject go)
	{
		UnityEngine.UI.Text text = go.GetComponent<UnityEngine.UI.Text>();
		if (text != null)
		{
			return text.text;
		}
		TextMesh mesh = go.GetComponent<TextMesh>();
		if (mesh != null)
		{
			return mesh.text;
		}
		TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
		return tmp != null ? tmp.text : null;
	}
}
