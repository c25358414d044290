using System;
using System.Text;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start. It does the engine's part and no more: builds the scene the scripts expect, runs the
/// frame loop on the engine stand-in (800 x 600, 1/60 s a frame), hands it the typed input and prints
/// what a frame shows. Each line of standard input is one frame's input, then one second of frames:
/// 	click X Y			left click, pixels from the screen's top-left
/// 	key NAME			a key released: Alpha1..Alpha5, Q, Delete, Return, Space
/// 	axis NAME VALUE		hold an axis until set again: Horizontal, Vertical, Mouse X, Mouse Y, Mouse ScrollWheel
/// 	hold / release		right mouse button down / up
/// 	show				print the frame (no frames run)
/// An empty line lets a second pass.
/// </summary>
public class Play {
	
	public readonly BlocksManager blocksManager;
	public readonly GUIManager guiManager;
	public readonly CameraManagement cameraManager;
	
	public static void Main()
	{
		Play play = new Play();
		string line;
		while ((line = Console.ReadLine()) != null)
			Console.Write(play.Enter(line));
	}
	
	public Play()
	{
		Engine.Reset();
		Screen.width = 800;
		Screen.height = 600;
		
		Transform target = new GameObject("Target").transform;
		
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.rotation = Quaternion.Euler(30, 0, 0);
		camera.transform.position = camera.transform.rotation * new Vector3(0, 0, -10);
		cameraManager = camera.AddComponent<CameraManagement>();
		cameraManager.target = target;
		
		GameObject ground = new GameObject("Ground");
		ground.AddComponent<BoxCollider>();
		ground.transform.position = new Vector3(0, -2, 0);
		ground.transform.localScale = new Vector3(1000, 1, 1000);
		
		Transform selector = new GameObject("Selector").transform;
		foreach (string name in new string[] {"Cube-selector", "Demicube-selector", "Wheel-selector"}) {
			GameObject part = new GameObject(name);
			part.AddComponent<Renderer>();
			part.transform.parent = selector;
		}
		
		GameObject managers = new GameObject("Managers");
		blocksManager = managers.AddComponent<BlocksManager>();
		blocksManager.cameraManager = cameraManager;
		blocksManager.selector = selector;
		blocksManager.centerOfTheWorld = target;
		blocksManager.blockBase = Prefab("Cube", "Aggregable", BlockType.Base);
		blocksManager.blockDemicube = Prefab("Demicube", "Aggregable", BlockType.DemiCube);
		blocksManager.blockWheel = Prefab("Wheel", "Non-aggregable", BlockType.Wheel);
		blocksManager.blockWheel.transform.localScale = new Vector3(-1.75f, 0.25f, -1.75f);
		blocksManager.blockReactor = Prefab("Reactor", "Non-aggregable", BlockType.Reactor);
		cameraManager.blockManager = blocksManager;
		
		guiManager = managers.AddComponent<GUIManager>();
		guiManager.blockManager = blocksManager;
		guiManager.cameraManager = cameraManager;
		guiManager.buttonStyle = new GUIStyle();
		guiManager.menuItemStyle = new GUIStyle();
		guiManager.galleryStyle = new GUIStyle();
		guiManager.logoTexture = Resources.Load("logo") as Texture;
		guiManager.gallery = new GUIContent[] {new GUIContent("Empty"), new GUIContent("Truck"),
			new GUIContent("Shuttle"), new GUIContent("Mill"), new GUIContent("Devil")};
		
		// The scene starts: the scripts' Start runs in this first frame.
		Frame();
	}
	
	/// <summary>
	/// A block prefab, kept out of the scene; wheels and reactors carry a body and a constant force,
	/// both off as in the paused editor.
	/// </summary>
	static GameObject Prefab(string name, string tag, BlockType type)
	{
		GameObject block = new GameObject(name);
		block.tag = tag;
		block.AddComponent<BoxCollider>();
		block.AddComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
		block.AddComponent<Block>().blockType = type;
		if (tag == "Non-aggregable") {
			block.AddComponent<Rigidbody>().useGravity = false;
			block.AddComponent<ConstantForce>().enabled = false;
		}
		Engine.MakePrefab(block);
		return block;
	}
	
	/// <summary>
	/// Takes one line of input: that frame's input, then one second of frames. Returns what to print.
	/// </summary>
	public string Enter(string line)
	{
		string[] words = line.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
		switch (words.Length > 0 ? words[0] : "") {
			case "show":
				return Show();
			case "click":
				Input.mousePosition = new Vector3(Number(words[1]), Screen.height - Number(words[2]), 0);
				Input.mouseButtonsUp.Add(0);
				break;
			case "key":
				Input.keysUp.Add((KeyCode) Enum.Parse(typeof(KeyCode), words[1]));
				break;
			case "axis":
				Input.axes[string.Join(" ", words, 1, words.Length - 2)] = Number(words[words.Length - 1]);
				break;
			case "hold":
				Input.mouseButtonsHeld.Add(1);
				break;
			case "release":
				Input.mouseButtonsHeld.Remove(1);
				break;
			case "":
				break;
			default:
				return "unknown input: " + line + "\n";
		}
		for (int i = 0; i < 60; i++)
			Frame();
		return "";
	}
	
	void Frame()
	{
		Time.deltaTime = Time.smoothDeltaTime = 1f / 60;
		Time.time += Time.deltaTime;
		Engine.Frame();
		Input.mouseButtonsUp.Clear();
		Input.keysUp.Clear();
	}
	
	/// <summary>
	/// The frame: the state line, what the GUI drew, and each block with its body and the joints on it.
	/// </summary>
	public string Show()
	{
		StringBuilder frame = new StringBuilder();
		frame.AppendLine(string.Format("gui {0} paused {1} tool {2} block {3} colour {4} camera {5} {6} selector {7}",
			guiManager.State, BlocksManager.IsPaused(), blocksManager.CurrentTool,
			blocksManager.CurrentBlock.GetComponent<Block>().blockType, blocksManager.CurrentColorIndex,
			cameraManager.Mode, cameraManager.transform.position, blocksManager.selector.position));
		foreach (string drawn in GUI.drawn)
			frame.AppendLine("  draw " + drawn);
		foreach (string tag in new string[] {"Aggregable", "Non-aggregable"}) {
			foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
				Block b = go.GetComponent<Block>();
				Transform body = go.transform.parent ? go.transform.parent : go.transform;
				frame.Append(string.Format("  block {0} {1} at {2} rot {3} colour {4} shader {5} body {6} joints",
					b.BlockId, b.blockType, go.transform.position, go.transform.eulerAngles, b.ColorIndex,
					go.GetComponent<Renderer>().material.shader.name, Name(body.rigidbody)));
				foreach (ConfigurableJoint j in body.GetComponents<ConfigurableJoint>())
					frame.Append(" ->" + Name(j.connectedBody) + " " + j.angularYMotion);
				frame.AppendLine();
			}
		}
		return frame.ToString();
	}
	
	static string Name(Rigidbody body)
	{
		return body ? "#" + body.gameObject.GetInstanceID() : "none";
	}
	
	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
