using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A set of cubes and demi-cubes joined into one body: BlocksManager parents them under this object
/// and gives it the rigidbody.
/// </summary>
public class Aggregate : MonoBehaviour {
	
	public int childrenInProgress;		// blocks that UpdateBlockSet has put in this aggregate
	
	/// <summary>
	/// The joints in the scene whose connected body is this aggregate's.
	/// </summary>
	public List<ConfigurableJoint> GetJointsToMe()
	{
		List<ConfigurableJoint> joints = new List<ConfigurableJoint>();
		if (!rigidbody)
			return joints;
		foreach (ConfigurableJoint j in FindObjectsOfType<ConfigurableJoint>())
			if (j.connectedBody == rigidbody)
				joints.Add(j);
		return joints;
	}
}
