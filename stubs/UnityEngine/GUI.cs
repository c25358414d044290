// Plain stand-in of the game engine, not the engine itself: input, time and screen as the start
// sets them for each frame, GUI controls that record what they draw and answer the frame's click,
// and resources read from the Resources folder beside the build. There is no renderer and no
// physics simulation.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode { Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Q, Delete, Return, Space }

	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();
		public static readonly HashSet<int> mouseButtonsHeld = new HashSet<int>();
		public static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }
		public static bool GetMouseButton(int button) { return mouseButtonsHeld.Contains(button); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

		public static float GetAxis(string axisName)
		{
			float value;
			axes.TryGetValue(axisName, out value);
			return value;
		}

		internal static void Reset()
		{
			mouseButtonsUp.Clear();
			mouseButtonsHeld.Clear();
			keysUp.Clear();
			axes.Clear();
		}
	}

	public static class Time
	{
		public static float time, deltaTime, smoothDeltaTime;
	}

	public static class Screen
	{
		public static int width, height;
	}

	public class GUIStyle
	{
		public static implicit operator GUIStyle(string name) { return new GUIStyle(); }
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	public enum EventType { Repaint }

	/// <summary>The GUI event OnGUI is called for: the stand-in calls OnGUI once a frame, to repaint.</summary>
	public class Event
	{
		public static readonly Event current = new Event();
		public EventType type = EventType.Repaint;
	}

	/// <summary>
	/// Controls record what they draw in drawn; a control answers the frame's left click when it
	/// lies in its rect, and the first control to answer uses the click up.
	/// </summary>
	public static class GUI
	{
		public static Color color = Color.white;
		public static readonly List<string> drawn = new List<string>();
		static bool clickUsed;

		internal static void BeginFrame()
		{
			drawn.Clear();
			clickUsed = false;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			drawn.Add((image ? image.name : "(none)") + " " + position);
		}

		public static bool Button(Rect position, Texture image, GUIStyle style)
		{
			DrawTexture(position, image);
			return Clicked(position);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			drawn.Add(text + " " + position);
			return Clicked(position);
		}

		public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
		{
			int rows = (contents.Length + xCount - 1) / xCount;
			for (int i = 0; i < contents.Length; i++)
			{
				Rect cell = new Rect(position.x + i % xCount * position.width / xCount, position.y + i / xCount * position.height / rows,
				                     position.width / xCount, position.height / rows);
				if (Button(cell, contents[i].text, style))
					selected = i;
			}
			return selected;
		}

		// GUI rects count y from the top of the screen, the mouse from the bottom.
		static bool Clicked(Rect position)
		{
			if (clickUsed || !Input.GetMouseButtonUp(0)
			    || !position.Contains(new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0)))
				return false;
			clickUsed = true;
			return true;
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		/// <summary>A PNG as a Texture of its header's size, or a .txt file as a TextAsset.</summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(file + ".png"))
			{
				byte[] header = new byte[24];
				using (FileStream png = File.OpenRead(file + ".png"))
					png.ReadExactly(header);
				return new Texture { name = path, width = BigEndian(header, 16), height = BigEndian(header, 20) };
			}
			if (File.Exists(file + ".txt"))
				return new TextAsset { name = path, text = File.ReadAllText(file + ".txt") };
			return null;
		}

		static int BigEndian(byte[] bytes, int at)
		{
			return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			if (!shaders.ContainsKey(name))
				shaders[name] = new Shader { name = name };
			return shaders[name];
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source) { shader = source.shader; color = source.color; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}
}
