using System;
using System.IO;
using System.Text;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Saves and loads toys as text, one block a line:
/// 	kind, grid position (x y z), rotation (Euler angles x y z), colour index and the wheel's drive,
/// e.g. "Wheel 1 0 2 0 90 90 3 40". The gallery toys are files of this format in Resources.
/// </summary>
public static class ToySerializer {
	
	public static void SaveToFile(string name)
	{
		StringBuilder toy = new StringBuilder();
		foreach (string tag in new string[] {"Aggregable", "Non-aggregable"}) {
			foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
				Block b = go.GetComponent<Block>();
				Vector3 p = b.InitialPosition;
				Vector3 r = b.InitialRotation.eulerAngles;
				toy.AppendLine(string.Join(" ", b.blockType, Number(p.x), Number(p.y), Number(p.z),
				                           Number(r.x), Number(r.y), Number(r.z), b.ColorIndex, Number(b.memoryRelativeTorque.y)));
			}
		}
		File.WriteAllText(name, toy.ToString());
	}
	
	/// <summary>
	/// Rebuilds the saved toy; with nothing saved the scene stays as it is.
	/// </summary>
	public static void LoadFromFile(string name, BlocksManager blockManager)
	{
		if (File.Exists(name))
			Load(File.ReadAllText(name), blockManager);
	}
	
	public static void LoadPrefab(ToyPrefab prefab, BlocksManager blockManager)
	{
		Load((Resources.Load(prefab.ToString()) as TextAsset).text, blockManager);
	}
	
	/// <summary>
	/// Clears the toy and places each block as PlaceBlock would; a wheel or reactor gets a joint with
	/// no body yet, which ReconstructTopology joins to the aggregate rebuilt beside it.
	/// </summary>
	static void Load(string toy, BlocksManager blockManager)
	{
		blockManager.Clear();
		foreach (string line in toy.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries)) {
			string[] v = line.Split(' ');
			BlockType type = (BlockType) Enum.Parse(typeof(BlockType), v[0]);
			GameObject prefab = blockManager.blockBase;
			if (type == BlockType.DemiCube)
				prefab = blockManager.blockDemicube;
			else if (type == BlockType.Wheel)
				prefab = blockManager.blockWheel;
			else if (type == BlockType.Reactor)
				prefab = blockManager.blockReactor;
			
			Vector3 position = new Vector3(Number(v[1]), Number(v[2]), Number(v[3]));
			GameObject go = (GameObject) UnityEngine.Object.Instantiate(prefab, position, Quaternion.Euler(Number(v[4]), Number(v[5]), Number(v[6])));
			Block b = go.GetComponent<Block>();
			b.BlockId = blockManager.NextBlockId;
			b.InitialPosition = position;
			b.InitialRotation = go.transform.rotation;
			
			if (type == BlockType.Wheel) {
				// The same pairing of drive and Z scale as PlaceBlock and the rotate tool.
				go.constantForce.relativeTorque = new Vector3(0f, Number(v[8]), 0f);
				go.transform.localScale = new Vector3(-1.75f, 0.25f, Number(v[8]) < 0 ? 1.75f : -1.75f);
			}
			else if (type == BlockType.Reactor)
				go.constantForce.relativeForce = new Vector3(0f, 40f, 0f);
			b.makeAppear();
			
			blockManager.AddToDictionary(b);
			blockManager.PaintBlock(b, int.Parse(v[7]));
			if (go.rigidbody)
				blockManager.createJoint(go.rigidbody, null, type);
			b.SetPause(BlocksManager.IsPaused());
		}
		blockManager.ReconstructTopology();
	}
	
	static string Number(float f)
	{
		return f.ToString("R", CultureInfo.InvariantCulture);
	}
	
	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
