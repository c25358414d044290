/*
 * Drives a camera that either orbits a target transform or flies freely, and releasing Q in Update
 * switches between the two. In LateUpdate, while the game is not paused, the target is reparented
 * once to the selected block; pausing detaches it and arms the next reparent. Track mode zooms,
 * rotates and eases toward an orbit point, while Quake mode moves along the camera's own axes. The
 * yaw and pitch in x and y persist across both modes and are seeded in Start.
 */
using UnityEngine;

public class CameraManagement : MonoBehaviour
{
	public float distance = 10.0f;
	public BlocksManager blockManager;
	public Transform target;
	public float focusDistance = 10f;
	private float targetDistance = 10f;
	public float minDistance = 4f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	/// <summary>
	/// Set from outside through AdjustDistance and cleared here once distance reaches
	/// targetDistance.
	/// </summary>
	private bool adjustingDistance = false;
	private float yMinLimit = -35;
	private float yMaxLimit = 80;
	private float zoomSpeed = 2000.0f;
	private float followSpeed = 10.0f;
	private float quakeMovementSpeed = 30f;
	private float quakeRotationSpeed = 300f;
	private float x = 0.0f;
	private float y = 0.0f;
	private Vector3 targetPosition;
	private bool needToUpdateTarget = true;
	/// <summary>
	/// Chosen on unpause; selects the unclamped follow speed so the camera catches up with a newly
	/// parented target.
	/// </summary>
	private bool smoothDistance;
	private CameraMode cameraMode;
	private float xAxis;
	private float yAxis;
	private float speedSmoothing = 1.0f;

	public bool AdjustDistance {
		set { adjustingDistance = value; }	
	}
	
	public float TargetDistance {
		get { return targetDistance; }
		set { targetDistance = value; }
	}

	public CameraMode Mode {
		get { return cameraMode; }
	}
	// Use this for initialization
	void Start () 
	{
	    Vector3 angles = transform.eulerAngles;
        // Euler y is yaw and Euler x is pitch, so the fields are swapped on purpose.
        x = angles.y;
        y = angles.x;
	}

	void Update()
	{
		if (Input.GetKeyUp (KeyCode.Q)) {
			cameraMode = cameraMode == CameraMode.Quake ? CameraMode.Track : CameraMode.Quake;
		}
	}
	
	void LateUpdate () 
	{
		if(!BlocksManager.IsPaused())
		{
			if(needToUpdateTarget)
			{			
				Block selectedBlock = blockManager.GetSelectedBlock();
				if(selectedBlock)
					target.parent = blockManager.GetSelectedBlock().transform;
				needToUpdateTarget = false;
				smoothDistance = true;
			}		
		}
		else
		{
			target.parent = null;
			needToUpdateTarget = true;
			smoothDistance = false;
		}
		
		targetPosition = target.position;
		
		if (cameraMode == CameraMode.Track && target) 
		{
		    // handle zoom
			if(adjustingDistance)
			{
				// Example: scroll 0.1, zoomSpeed 2000, smoothDeltaTime 0.016 subtracts 3.2, so
				// scrolling forward shortens the distance and zooms in.
				distance = Mathf.Lerp(distance, 
				                      targetDistance 
				                      	- 
			                      	(Input.GetAxis("Mouse ScrollWheel") + 0.1f * Input.GetAxis ("Vertical"))
			                       	 * zoomSpeed * Time.smoothDeltaTime, 
				                      Time.smoothDeltaTime * followSpeed);
				// While adjusting, zooming stops being pulled toward targetDistance once distance
				// comes within 0.02 of it, from either side.
				if(Mathf.Abs(distance - targetDistance) <= .02f)
					adjustingDistance = false;
			}
			else
			{			
				distance = Mathf.Lerp(distance, 			                      
				                      distance 
				                      	- 
			                      	(Input.GetAxis("Mouse ScrollWheel") + 0.1f * Input.GetAxis ("Vertical"))
			                       	 * zoomSpeed * Time.smoothDeltaTime,			                      
		   	                          Time.smoothDeltaTime * followSpeed);
			}    

		    // Only a lower bound; distance has no maximum.
		    distance = Mathf.Max (distance, minDistance);
		
			// handle rotation		
			if (Input.GetMouseButton (1))		
			{
				// The 0.02 factor is fixed per frame, so mouse rotation is not scaled by frame
				// time.
				x += Input.GetAxis ("Mouse X") * xSpeed * 0.02f;
				y -= Input.GetAxis ("Mouse Y") * ySpeed * 0.02f;
            	y = ClampAngle(y, yMinLimit, yMaxLimit);
			}
			
			// handle horizontal movement
			x -= Input.GetAxis ("Horizontal") * xSpeed * 0.01f;
			// Pitch is clamped every frame even without mouse input, keeping it within -35 to 80.
			y = ClampAngle(y, yMinLimit, yMaxLimit);
            Quaternion rotation = Quaternion.Euler(y, x, 0);

            Vector3 desiredPosition = rotation * new Vector3(0.0f, 0.0f, -distance) + targetPosition;

			if(smoothDistance)
			{
				// Squared gap times followSpeed grows fast: 2 units away gives 4 × 10 = 40, so
				// Lerp's t saturates at 1 and the camera nearly snaps.
				speedSmoothing = Mathf.Pow(Vector3.Distance(transform.position, target.position), 2.0f) * followSpeed;
				desiredPosition = Vector3.Lerp (transform.position, desiredPosition, Time.smoothDeltaTime * speedSmoothing);
			}
			else
			{
				// Squared gap is capped at 1, so the speed never exceeds followSpeed; 0.5 units
				// away gives 0.25 × 10 = 2.5.
				speedSmoothing = Mathf.Clamp(Mathf.Pow(Vector3.Distance(transform.position, target.position), 2.0f), 0.0f, 1f) * followSpeed;
				desiredPosition = Vector3.Lerp (transform.position, desiredPosition, Time.smoothDeltaTime * speedSmoothing);	
			}

            // apply position
			transform.rotation = rotation;
           	transform.position = desiredPosition;
		}
		else
		{
		//quake mode!!!

			// handle rotation		
			if (Input.GetMouseButton (1))		
			{
				x += Input.GetAxis ("Mouse X") * quakeRotationSpeed * Time.smoothDeltaTime;
				// Time-scaled here, and pitch is not clamped in this mode.
				y -= Input.GetAxis ("Mouse Y") * quakeRotationSpeed * Time.smoothDeltaTime;
				
				Quaternion rotation = Quaternion.Euler (y, x, 0);
				transform.rotation = rotation;
			}
			
			// handle horizontal and vertical movement		
			Vector3 desiredPosition = transform.position + quakeMovementSpeed * (Input.GetAxis ("Horizontal") * transform.right + Input.GetAxis ("Vertical") * transform.forward);
			// Moves only smoothDeltaTime of the offset; at full input and 0.016 that is about 0.48
			// units per frame.
			transform.position = Vector3.Lerp (transform.position, desiredPosition, Time.smoothDeltaTime);
		}		
	}
		
	void OnGUI()
	{
	}
	
	/// <summary>
	/// Wraps at most once before clamping; -370 becomes -10, which already lies within the range.
	/// </summary>
	static float ClampAngle (float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}
}
