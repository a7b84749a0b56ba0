using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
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
				default:
					Console.Error.WriteLine("usage: player [--scene Name] [--frames N] [--click Path/To/Button] [--key Escape] [--type Path/To/InputField text] ...");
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
			if (action[0] == "click")
			{
				Click(action[1]);
			}
			else if (action[0] == "key")
			{
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), action[1]));
			}
			else if (action[0] == "type")
			{
				string[] pathAndText = action[1].Split(new[] { ' ' }, 2);
				GameObject field = GameObject.Find(pathAndText[0]);
				if (field == null || field.GetComponent<UnityEngine.UI.InputField>() == null)
				{
					Console.Error.WriteLine("No input field at " + pathAndText[0]);
				}
				else
				{
					field.GetComponent<UnityEngine.UI.InputField>().text = pathAndText[1];
					field.GetComponent<UnityEngine.UI.InputField>().DeactivateInputField();
				}
			}
			Engine.RunFrames(frames);
		}
		Console.WriteLine(PrintScreen());
		return 0;
	}

	public static void Click(string path)
	{
		GameObject target = GameObject.Find(path);
		if (target == null)
		{
			Console.Error.WriteLine("Nothing to click at " + path);
			return;
		}
		PointerEventData tap = new PointerEventData(EventSystem.current);
		tap.position = new Vector2(Screen.width * 0.5f + target.transform.position.x, Screen.height * 0.5f + target.transform.position.y);
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(target, tap, ExecuteEvents.pointerClickHandler);

		Input.Tap(target);
	}

	public static string PrintScreen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("== " + Engine.ActiveSceneName + " ==");
		foreach (GameObject go in Engine.RootObjects())
		{
			Print(go.transform, 0, sb);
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
