using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The start's scene, driven as a player drives it: clicks on what the GUI drew or on the screen
/// point where a world point is seen, keys and axes, a second of frames for each.
/// </summary>
public class Scene {
	
	public readonly Play play = new Play();
	
	// The frame loop prints an exception that a script throws, and goes on.
	readonly StringWriter printed = new StringWriter();
	
	public Scene()
	{
		Console.SetOut(printed);
	}
	
	public BlocksManager Blocks { get { return play.blocksManager; } }
	
	/// <summary>Title, a gallery entry, the help overlay: editing starts.</summary>
	public Scene Edit(int galleryEntry = 0)
	{
		Enter("click 400 300", "click " + (144 + 128 * galleryEntry) + " 300", "click 400 100");
		return this;
	}
	
	public void Enter(params string[] lines)
	{
		foreach (string line in lines) {
			play.Enter(line);
			Assert.Equal("", printed.ToString());
		}
	}
	
	/// <summary>Clicks the middle of the last frame's button or texture of that name.</summary>
	public void Press(string name)
	{
		string drawn = GUI.drawn.Last(d => d.StartsWith(name + " ("));
		float[] rect = Regex.Matches(drawn, @":(-?\d+)").Select(m => float.Parse(m.Groups[1].Value)).ToArray();
		Enter("click " + (rect[0] + rect[2] / 2) + " " + (rect[1] + rect[3] / 2));
	}
	
	/// <summary>Opens the palette's cell of that colour, rows of five from the top.</summary>
	public void PickColour(int index)
	{
		Enter("click " + (276 + 54 * (index % 5)) + " " + (288 + 54 * (index / 5)));
	}
	
	/// <summary>Clicks the screen point where the world point is seen.</summary>
	public void Click(Vector3 world)
	{
		Transform camera = Camera.main.transform;
		Vector3 local = Quaternion.Inverse(camera.rotation) * (world - camera.position);
		float tan = (float)Math.Tan(30 * Mathf.Deg2Rad);
		float x = (local.x / local.z / (tan * 800 / 600) + 1) * 400;
		float y = (1 - local.y / local.z / tan) * 300;
		Enter(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", x, y));
	}
	
	/// <summary>Taps a cell of the ground twice: the first tap selects it, the second acts.</summary>
	public Block TapGround(float x, float z)
	{
		Click(new Vector3(x, -1.5f, z));
		Click(new Vector3(x, -1.5f, z));
		return At(x, -1, z);
	}
	
	/// <summary>A cube on the ground cell (0, -2) and a wheel on its front face, at (0, -1, -3).</summary>
	public Block CubeWithWheelInFront()
	{
		TapGround(0, -2);
		Choose("wheel");
		Click(new Vector3(0, -1, -2.5f));
		return At(0, -1, -3);
	}
	
	/// <summary>Picks a kind of block from the list that slot 0 opens.</summary>
	public void Choose(string kind)
	{
		Enter("click 276 568");
		Press(kind);
	}
	
	public Block At(float x, float y, float z)
	{
		Block b;
		Blocks.toyBlocks.TryGetValue(new Vector3(x, y, z), out b);
		return b;
	}
	
	public List<Block> Toy()
	{
		return Blocks.toyBlocks.Values.Where(b => b).ToList();
	}
	
	/// <summary>The body a block moves with: its aggregate's, or its own.</summary>
	public static Rigidbody Body(Block b)
	{
		return b.transform.parent ? b.transform.parent.rigidbody : b.rigidbody;
	}
	
	/// <summary>The joints on a block's body, each as the body it is connected to.</summary>
	public static Rigidbody[] Joints(Block b)
	{
		return Body(b).GetComponents<ConfigurableJoint>().Select(j => j.connectedBody).ToArray();
	}
}
