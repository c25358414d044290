// Plain stand-in of the game engine, not the engine itself: bodies, joints and forces only hold
// their values, since there is no physics simulation; ray casts meet the scene's box colliders.
// There is no renderer.
using System;

namespace UnityEngine
{
	public enum CollisionDetectionMode { Continuous }

	public enum ConfigurableJointMotion { Locked, Free }

	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public float mass = 1f;
		public CollisionDetectionMode collisionDetectionMode;
		public Vector3 velocity;
		public Vector3 angularVelocity;

		public void Sleep() { }
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 relativeForce;
		public Vector3 relativeTorque;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion, yMotion, zMotion;
		public ConfigurableJointMotion angularXMotion, angularYMotion, angularZMotion;
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;

		// The body on the collider's object or its nearest parent.
		public Rigidbody rigidbody
		{
			get
			{
				for (Transform t = collider.transform; t != null; t = t.parent)
					if (t.rigidbody)
						return t.rigidbody;
				return null;
			}
		}
	}

	public static class Physics
	{
		public static int solverIterationCount;

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { }

		/// <summary>The nearest box collider of the scene that the ray enters.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				float distance;
				Vector3 normal;
				if (Enter(box, ray, out distance, out normal) && (!hitInfo.collider || distance < hitInfo.distance))
				{
					hitInfo.collider = box;
					hitInfo.distance = distance;
					hitInfo.point = ray.GetPoint(distance);
					hitInfo.normal = normal;
				}
			}
			return hitInfo.collider;
		}

		// The ray is taken into the box's frame, where the box is axis aligned, and cut by its slabs.
		static bool Enter(BoxCollider box, Ray ray, out float distance, out Vector3 normal)
		{
			Transform t = box.transform;
			Quaternion toBox = Quaternion.Inverse(t.rotation);
			Vector3 origin = Divide(toBox * (ray.origin - t.position), t.localScale) - box.center;
			Vector3 direction = Divide(toBox * ray.direction, t.localScale);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 localNormal = Vector3.zero;
			Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
			for (int i = 0; i < 3; i++)
			{
				float half = box.size[i] * 0.5f;
				if (Math.Abs(direction[i]) < 1e-9f)
				{
					if (Math.Abs(origin[i]) > half)
						near = float.PositiveInfinity;
					continue;
				}
				float enter = (-Math.Sign(direction[i]) * half - origin[i]) / direction[i];
				float exit = (Math.Sign(direction[i]) * half - origin[i]) / direction[i];
				if (enter > near)
				{
					near = enter;
					localNormal = axes[i] * -Math.Sign(direction[i]);
				}
				far = Math.Min(far, exit);
			}
			distance = near;
			normal = (t.rotation * Divide(localNormal, t.localScale)).normalized;
			return near >= 0 && near <= far && !float.IsInfinity(near);
		}

		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
					if (go.GetComponent<Camera>())
						return go.GetComponent<Camera>();
				return null;
			}
		}

		/// <summary>A perspective ray from the camera; screen y counts from the bottom.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * tan * Screen.width / Screen.height,
			                            (2f * position.y / Screen.height - 1f) * tan, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}
	}
}
