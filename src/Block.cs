using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A block of the toy: its kind, the blocks beside it, its built pose, its colour and, for a wheel,
/// its drive. Cubes and demi-cubes ride on the body of their aggregate; wheels and reactors carry
/// their own body and constant force.
/// </summary>
public class Block : MonoBehaviour {
	
	public BlockType blockType;
	
	public NeighborList neighbors = new NeighborList();
	
	// The wheel's drive: taken from the torque PlaceBlock gives it, flipped by the rotate tool and
	// applied when play starts.
	public Vector3 memoryRelativeTorque;
	
	private int colorIndex;
	
	public Vector3 InitialPosition		{get; set;}
	public Quaternion InitialRotation	{get; set;}
	public int BlockId					{get; set;}
	public int ColorIndex {
		get {return colorIndex;}
		set {
			colorIndex = value;
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.material.color = GUIManager.GetColor(colorIndex);
		}
	}
	
	/// <summary>
	/// The grid cell beside this block on the face of the given normal.
	/// </summary>
	public Vector3 GetMountPoint(Vector3 normal)
	{
		return transform.position + BlocksManager.Round(normal);
	}
	
	/// <summary>
	/// The six grid cells that share a face with this block.
	/// </summary>
	public Vector3[] GetMountPoints()
	{
		Vector3 p = transform.position;
		return new Vector3[] {p + Vector3.right, p - Vector3.right,
							  p + Vector3.up, p - Vector3.up,
							  p + Vector3.forward, p - Vector3.forward};
	}
	
	/// <summary>
	/// The rotate tool turns a reactor a quarter turn about its mounting axis, so its thrust goes round that axis.
	/// </summary>
	public Vector3 GetReactorRotationVector()
	{
		return new Vector3(0, 0, 90);
	}
	
	public void makeAppear()
	{
		if (constantForce)
			memoryRelativeTorque = constantForce.relativeTorque;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = true;
	}
	
	public void makeDisappear()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = false;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Gravity and the constant force of the block's own body are off while paused; playing applies
	/// the remembered drive.
	/// </summary>
	public void SetPause(bool pause)
	{
		if (!rigidbody)
			return;
		rigidbody.useGravity = !pause;
		if (constantForce) {
			constantForce.enabled = !pause;
			constantForce.relativeTorque = memoryRelativeTorque;
		}
	}
}

/// <summary>
/// The neighbours of a block: a list that holds each neighbour once, however often a pair is linked.
/// </summary>
public class NeighborList : List<Block> {
	public new void Add(Block b)
	{
		if (!Contains(b))
			base.Add(b);
	}
}
