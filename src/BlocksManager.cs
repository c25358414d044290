/*
 * Turns mouse and keyboard input into building actions on a grid of blocks, and switches between a
 * paused edit mode and running physics. Placed blocks are keyed by their rounded position in
 * toyBlocks. UpdateNeighbors links blocks whose mount points land on an occupied key, and Base or
 * DemiCube blocks are parented under "Aggregate" objects so a cluster moves as one rigidbody.
 * Joint changes that involve an aggregate are queued in four dictionaries keyed by that aggregate
 * and in updateMe; the next Update gives each queued aggregate a rigidbody and builds the joints,
 * and does no input handling on that frame. Deleting an aggregated block dissolves its aggregate,
 * and tryToReconnect regroups the blocks that are still connected.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Description
/// 	- This class manages the creation and destruction of blocks through the different tools that the user selects on the GUI.
/// 	- It also manages the topological connections between blocks and starts and resets the simulation of the toy.
/// 	- When a block is added to the scene:
///			- Its topological information is updated with the UpdateNeighbors() method.
///			- Depending on the 'block type' and where the block is attached to, the constructor creates rigidbodies, joints and aggregates where needed.
///		- When a block is deleted, some (or potentially all) of its connected blocks are flagged to be added into new aggregates.
/// </summary>
public class BlocksManager : MonoBehaviour {
	
	// --------
	// Variable declarations
	// --------
	 
	public CameraManagement cameraManager;
	/// <summary>
	/// Prefabs for each block type; currentBlock points at one of them and PlaceBlock instantiates
	/// it.
	/// </summary>
	public GameObject blockBase;
	public GameObject blockDemicube;
	public GameObject blockWheel;
	public GameObject blockReactor;
	
	/// <summary>
	/// Maximum ray hit distance for tool use in Track camera mode, and also the distance along the
	/// ray at which a block is placed in empty space.
	/// </summary>
	public float grabDistance = 10f;
	
	/// <summary>
	/// Maps a position rounded to two decimals by Round to the block there; used for occupancy
	/// checks, neighbor lookup and selection through the selector position.
	/// </summary>
	public Dictionary<Vector3,Block> toyBlocks;
	
	/// <summary>
	/// Marks the current selection; GetSelectedBlock looks up toyBlocks at its rounded position, so
	/// it only finds a block when it sits on that block's key.
	/// </summary>
	public Transform selector;
	public Transform centerOfTheWorld;
	
	private GameObject currentBlock;			// Currently selected 'block type' (i.e. base, demicube, wheel)	 
	private Tool currentTool;					// Currently selected tool (i.e. place, rotate, paint, delete)
	
	/// <summary>
	/// Set when a GUI button took the click; Update skips world input for one pass and then clears
	/// it.
	/// </summary>
	private bool onButton;
	/// <summary>
	/// Static so IsPaused can be read without an instance; true means edit mode, with gravity off
	/// on aggregates.
	/// </summary>
	private static bool paused;
	/// <summary>
	/// Name of the child of selector whose renderer is shown; Select sets it from the block type.
	/// </summary>
	private string selectorName;				// name of the object to instantiate when a block is created

	/// <summary>
	/// While true, Update returns before any input handling; Start sets it and only Activate clears
	/// it.
	/// </summary>
	private static bool inactive;
	
	/// <summary>
	/// Static, so the value is shared by every BlocksManager; it is applied to new blocks and by
	/// PaintBlock.
	/// </summary>
	private static int currentColorIndex;		// index of the currently selected color

	/// <summary>
	/// Latched by a mouse-up in edit mode or set through ScreenTapped, and consumed in the same
	/// Update pass.
	/// </summary>
	private bool screenTapped;
	
	/// <summary>
	/// Counter behind NextBlockId, starting at zero.
	/// </summary>
	private int nextBlockId;

	// joint dependencies
	private List<GameObject>     updateMe;
	
	/// <summary>
	/// Seconds that input stays off after FreezeInteraction.
	/// </summary>
	private float interactionDelay = 0.25f;
	private bool interactionOn = true;
	/// <summary>
	/// Countdown reduced by Time.deltaTime in Update.
	/// </summary>
	private float interactionTimer;
	
	// The following four data structures keep track of the bodies that have to be connected or disconnected when
	// aggregating or disintegrating a toy, with their respective aggregates (i.e. set of bodies)
	private Dictionary<GameObject,List<Rigidbody>> bodiesToConnectFrom;  // Rigidbody = body with joints...
	
	/// <summary>
	/// Parallel to bodiesToConnectFrom: entry i tells createJoint which joint kind to build for
	/// body i.
	/// </summary>
	private Dictionary<GameObject,List<BlockType>> jointsToCreateFrom;   // with block type (wheel or others)
	
	/// <summary>
	/// Bodies that the aggregate key will hold joints to; Update calls createJoint(aggregate, body,
	/// kind) for each.
	/// </summary>
	private Dictionary<GameObject,List<Rigidbody>> bodiesToConnectTo;	
	
	private Dictionary<GameObject,List<BlockType>> jointsToCreateTo;	
	
	/// <summary>
	/// Bodies that a deleted block's aggregate was jointed to; DeleteBlock fills it, tryToReconnect
	/// reads it, and DeleteBlock clears it afterwards.
	/// </summary>
	private List<Rigidbody> bufferBodiesJointedFromMe;
 
	/// <summary>
	/// Cursor into the toyBlocks values for NextBlock, wrapped modulo the count.
	/// </summary>
	private int nextBlockIndex;
	
	// Colors
	private Shader shaderDiffuse;
	/// <summary>
	/// Put on materials in place of shaderDiffuse when the chosen color is transparent, and swapped
	/// back otherwise.
	/// </summary>
	private Shader shaderTransparentDiffuse;
	
	// Properties and static methods
	public GameObject CurrentBlock	{get {return currentBlock;}	set {currentBlock = value;}}
	public Tool CurrentTool			{get {return currentTool;}	set {currentTool = value;}}
	public bool OnButton			{get {return onButton;}		set {onButton = value;}}
	public bool ScreenTapped		{get {return screenTapped;} set {screenTapped = value;}}
	public static bool IsPaused()	{return paused;}
	public int CurrentColorIndex	{get {return currentColorIndex; }	set {currentColorIndex = value;}}
	/// <summary>
	/// Post-increment: each read returns the current id and advances the counter, so every read
	/// uses up an id.
	/// </summary>
	public int NextBlockId			{get {return nextBlockId++;}}
	
	
	/// <summary>
	/// Turns input off for interactionDelay seconds; the timer only counts down on frames where
	/// updateMe is empty and the manager is active.
	/// </summary>
	public void FreezeInteraction()	{
		interactionOn = false;
		interactionTimer = interactionDelay;
	}
    /// <summary>
	/// Innitializations
	/// </summary>
	void Start()
	{	
		// Colors
		shaderDiffuse = Shader.Find("Diffuse");
		// Materials are switched only when their shader is one of these two, so renderers using
		// any other shader keep it.
		shaderTransparentDiffuse = Shader.Find("Transparent/VertexLit");
		
		// Physics config
		Physics.solverIterationCount = 5;
		
		// Input stays off until Activate is called, and the scene starts paused in edit mode.
		inactive = true;
		SetPause(true);
		onButton = false;
		
		currentBlock = blockBase;
		
		// The cube selector is shown first.
		selectorName = "Cube-selector";
		
		toyBlocks = new Dictionary<Vector3, Block>();

        // Aggregates whose rigidbody and queued joints are built on the next Update.
        updateMe = new List<GameObject>();
		
		bodiesToConnectFrom	= new Dictionary<GameObject,List<Rigidbody>>();
		bodiesToConnectTo	= new Dictionary<GameObject,List<Rigidbody>>();
		jointsToCreateFrom	= new Dictionary<GameObject,List<BlockType>>();
		jointsToCreateTo	= new Dictionary<GameObject,List<BlockType>>();
		
		bufferBodiesJointedFromMe = new List<Rigidbody>();
	}
	
	public void Activate() {
		inactive = false;
		selector.position = new Vector3(0, -2f, 0);
	}
	
	/// <summary>
	/// Listens for user input
	/// </summary>
	void Update()
	{
        
        // Pending aggregates are finished first; a frame that does this does no input handling.
        if (updateMe.Count > 0)
        {
            // Dependency solver for joints between aggregates and bodies.
            // The resolution is done when the specific body / aggregate is created
            foreach (GameObject update in updateMe)
            {
				
				// A new or regrouped aggregate has no rigidbody yet. Its mass is its child count,
				// so three blocks give mass 3, and gravity stays off until SetPause(false).
				if (!update.rigidbody)
				{
					update.AddComponent<Rigidbody>();
					update.rigidbody.useGravity = false;
					update.rigidbody.mass = update.transform.childCount;
					update.rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
				}
				
				// Joints go from each queued body to this aggregate, using the kind at the same
				// index, so both lists must have the same length.
				if (bodiesToConnectFrom.ContainsKey(update)) {
					for (int i=0; i<bodiesToConnectFrom[update].Count; i++) {
						createJoint(bodiesToConnectFrom[update][i],update.rigidbody,jointsToCreateFrom[update][i]);
					}
				}
				
				// Joints go from this aggregate to each queued body, again paired by index with
				// the kind list.
				if (bodiesToConnectTo.ContainsKey(update)) {
					for (int i=0; i<bodiesToConnectTo[update].Count; i++) {
						createJoint(update.rigidbody,bodiesToConnectTo[update][i],jointsToCreateTo[update][i]);
					}
				}
				
				// Entries are dropped so a later pass for the same aggregate only sees joints
				// queued after this one.
				bodiesToConnectFrom.Remove(update);
				bodiesToConnectTo.Remove(update);
				
				jointsToCreateFrom.Remove(update);
				jointsToCreateTo.Remove(update);
				
            }
            // Cleared after the loop, since changing a list inside its own foreach would throw.
            updateMe.Clear();
        }
        else
        {
			// An interaction was just done and we are waiting for the simulation state to stabilize
			if (inactive) return;
		
			// Cooldown from FreezeInteraction: input is ignored until the timer reaches zero.
			if (!interactionOn) {
				interactionTimer -= Time.deltaTime;
				if (interactionTimer <= 0) {
					interactionOn = true;
				}
				return;
			} else {
				// disable selector on EditMode
				if (!paused)
				foreach(Renderer renderer in selector.GetComponentsInChildren<Renderer>())
					renderer.enabled = false;
				else {
					foreach(Transform rend in selector.GetComponentsInChildren<Transform>())
					{
						// enable desired selector
						if(rend.gameObject.name == selectorName)
							rend.GetComponentInChildren<Renderer>().enabled = true;
						
						// disable selector children
						else if(rend.gameObject.name != "Selector")
							rend.GetComponentInChildren<Renderer>().enabled = false;
					}
				}
			}
			
            // A click that hit a GUI button is not also treated as a click in the world.
            if (!onButton)
            {
				if (paused)
				{
	                // A mouse-up records a tap, which is handled further down in the same pass.
	                if (Input.GetMouseButtonUp(0))
						screenTapped = true;

					// The Delete key removes the block under the selector.
					if (Input.GetKeyUp(KeyCode.Delete) 
					    && GetSelectedBlock() != null)
						DeleteSelectedBlock();
					
					// Return or Space leaves edit mode and starts the simulation.
					if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Space))
						SetPause(false);
					
					if (screenTapped)
					{
						screenTapped = false;
						Ray desiredRay = Camera.main.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit;
						// Ray from the cursor into the scene; hit keeps its default value when
						// nothing is hit.
						bool rayCastReturned = Physics.Raycast(desiredRay,out hit);
						
						Vector3 grabPos;
						// A hit is reachable at any distance in Quake mode, but only within
						// grabDistance in Track mode.
						if (rayCastReturned
							&& ((cameraManager.Mode == CameraMode.Track
							     && hit.distance <= grabDistance)
							    || cameraManager.Mode == CameraMode.Quake))
						{
							// For a hit that is not a block, such as the ground, the cell is the
							// rounded hit point at ground level y = -2; for example, a hit point
							// of (3.4, -2.1, -0.6) gives (3, -2, -1). For a block, the cell is the
							// block's position.
							if (hit.collider.GetComponent<Block>() == null) {
								grabPos = new Vector3(Mathf.Round(hit.point.x), -2f, Mathf.Round(hit.point.z));
								grabPos = Round(grabPos);
							}
							else {
								grabPos = hit.collider.transform.position;
								grabPos = Round(grabPos);
							}
							
							// Tools act only when the tapped cell is already selected; a first tap
							// on a cell only moves the selection and the camera focus (the else
							// branch).
							if(selector.position == grabPos) // if there is a block
							{
								switch (currentTool) {
									case Tool.PlaceBlock:
										// Returns null when the target cell is occupied or below
										// ground, and then the selection does not move.
										GameObject block = PlaceBlock(hit);
										if (block) {
											selector.position = block.transform.position;
											selector.rotation = block.transform.rotation;
											
											Select(block.GetComponent<Block>());
										}
										break;
									
									case Tool.RotateBlock:
										if (hit.collider.GetComponent<Block>())
											switch (hit.collider.GetComponent<Block>().blockType)
											{
												// Base blocks are not rotated.
												case BlockType.Base:
													break;
												case BlockType.DemiCube:
													// Demicubes turn 90 degrees about their local z
													// axis, and the new rotation is stored as
													// InitialRotation so Select lines the selector up
													// with it.
													hit.collider.transform.Rotate(new Vector3(0,0,90));
													hit.collider.GetComponent<Block>().InitialRotation
														= hit.collider.transform.rotation;
													Select(hit.collider.GetComponent<Block>());
													break;
												case BlockType.Reactor:
													Block reactor = hit.collider.GetComponent("Block") as Block;
													
													// store and reset joints that depend on block
													List<Joint> deps = new List<Joint> ();
													List<Rigidbody> rdeps = new List<Rigidbody> ();
													foreach (Joint j in reactor.GetComponents<Joint>()) {
														rdeps.Add(j.connectedBody);
														j.connectedBody = null;
													}
													
													foreach (Block neighbor in reactor.neighbors) {
														Joint[] jointsOfAgg = neighbor.gameObject.GetComponents<Joint>();
														
														// Base and DemiCube neighbors carry their joints on
														// their parent aggregate, so that object's joints
														// are scanned instead.
														if (neighbor.blockType == BlockType.Base
														    || neighbor.blockType == BlockType.DemiCube)
															jointsOfAgg = neighbor.transform.parent.GetComponents<Joint>();
														
														foreach (Joint j in jointsOfAgg)
															if (j.connectedBody == reactor.rigidbody)
														{
															deps.Add(j);
															j.connectedBody = null;
														}
													}
													
													// rotate block														
													reactor.transform.Rotate(reactor.GetReactorRotationVector());
													reactor.GetComponent<Block>().InitialRotation 
														= hit.collider.transform.rotation;
													
													// update dependencies
													int rdepIdx = 0;
													// Relies on GetComponents returning the reactor's
													// joints in the same order as before, so joint i
													// gets back the body it had.
													foreach (Joint j in reactor.GetComponents<Joint>())
														j.connectedBody = rdeps[rdepIdx++];
													
													foreach (Joint j in deps)
														j.connectedBody = reactor.rigidbody;
													
													break;
												case BlockType.Wheel:
													// Flips the stored torque sign and mirrors the scale
													// to match PlaceBlock's pairing: negative y torque
													// goes with z scale +1.75, and positive y torque
													// with -1.75.
													hit.collider.GetComponent<Block>().memoryRelativeTorque
														= -hit.collider.GetComponent<Block>().memoryRelativeTorque;
													if (hit.collider.GetComponent<Block>().memoryRelativeTorque.y < 0)
													{
														hit.collider.transform.localScale = new Vector3(-1.75f,0.25f,1.75f);
													}
													else
													{
														hit.collider.transform.localScale = new Vector3(-1.75f,0.25f,-1.75f);
													}
													break;
											}
										
										break;
									case Tool.DeleteBlock:
										DeleteBlock(hit);
										break;
									case Tool.PaintBlock:
										PaintBlock(hit);
										break;
								}
							}
							else
							{
								// focus (without place/move)
								if (hit.collider.GetComponent<Block>())
								{
									Select(hit.collider.GetComponent<Block>());
								}
								else
								{
									selector.position = grabPos;
									
									selectorName = "Cube-selector";
									
									foreach(Transform rend in selector.GetComponentsInChildren<Transform>())
									{
										// enable desired selector
										if(rend.gameObject.name == selectorName)
											rend.GetComponentInChildren<Renderer>().enabled = true;
										
										// disable selector children
										else if(rend.gameObject.name != "Selector")
											rend.GetComponentInChildren<Renderer>().enabled = false;
									}
								}
								
								// In both cases the camera is asked to move to its focus distance.
								cameraManager.TargetDistance = cameraManager.focusDistance;
								cameraManager.AdjustDistance = true;
							}
						}
						
						// focus
						else if (hit.collider && hit.collider.GetComponent<Block>())
						{
							// set projected focus (where user clicked if no hit was found)
							if (hit.collider.GetComponent<Block>() == null) {
								grabPos = new Vector3(Mathf.Round(hit.point.x), -2f, Mathf.Round(hit.point.z));
								grabPos = Round(grabPos);
							}
							else {
								grabPos = hit.collider.transform.position;
								grabPos = Round(grabPos);
							}
							
							if (hit.collider.GetComponent<Block>())
							{
								Select(hit.collider.GetComponent<Block>());
							}
							else
							{
								selector.position = grabPos;
								
								selectorName = "Cube-selector";
								
								foreach(Transform rend in selector.GetComponentsInChildren<Transform>())
								{
									// enable selector
									if(rend.gameObject.name == selectorName)
										rend.GetComponentInChildren<Renderer>().enabled = true;
									
									// disable selector children
									else if(rend.gameObject.name != "Selector")
										rend.GetComponentInChildren<Renderer>().enabled = false;
								}
							}
							
							cameraManager.TargetDistance = cameraManager.focusDistance;
							cameraManager.AdjustDistance = true;
						}
						
						// place block in world space
						else if (currentTool == Tool.PlaceBlock)
						{
							Vector3 point = desiredRay.GetPoint(grabDistance);
							
							point.x = Mathf.Round(point.x);
							point.y = Mathf.Round(point.y);
							point.z = Mathf.Round(point.z);
							
							point = Round(point);
							
							// Points below y = -2 are inside the ground, so nothing is placed
							// there.
							if (point.y >= -2f) { // check below-ground intersection
								// A block placed in empty space faces world forward.
								GameObject block = PlaceBlock(point, Vector3.forward);
								selector.position = block.transform.position;
								
								// The prefab's type is the new block's type; Base and DemiCube
								// blocks are put into an aggregate, which is a new one when no
								// cube neighbor has an aggregate.
								if (currentBlock.GetComponent<Block>().blockType == BlockType.Base
									|| currentBlock.GetComponent<Block>().blockType == BlockType.DemiCube)
									AggregateMe(block.GetComponent<Block>());
								
								Select(block.GetComponent<Block>());
							}
						}
					}
				}
				else
				{
					// While running, Return or Space pauses and puts the toy back in its start
					// pose.
					if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Space))
					{
						SetPause(true);
						ResetToy();
					}
				}
            }
            else
            {
				// Clears the button flag so the next click reaches the world.
				onButton = false; // reactivate screen tap
            }
        }
    }
	
	/// <summary>
	/// Moves the selector onto the block's stored start pose and shows the selector shape for its
	/// type; Reactor and any other type fall back to the cube shape.
	/// </summary>
	void Select(Block block)
	{
		selector.position = block.InitialPosition;
		selector.rotation = block.InitialRotation;
		
		switch (block.blockType)
		{
			case BlockType.Base:
				selectorName = "Cube-selector";
				break;
			case BlockType.DemiCube:
				selectorName = "Demicube-selector";
				break;
			case BlockType.Wheel:
				selectorName = "Wheel-selector";
				break;
			default:
				selectorName = "Cube-selector";
				break;
		}
		
		foreach(Transform rend in selector.GetComponentsInChildren<Transform>())
		{
			// enable selected selector
			if(rend.gameObject.name == selectorName)
				rend.GetComponentInChildren<Renderer>().enabled = true;
			
			// disable selector children
			else if(rend.gameObject.name != "Selector")
				rend.GetComponentInChildren<Renderer>().enabled = false;
		}
	}
	
	/// <summary>
	/// Parents a block under the given aggregate, or under a new "Aggregate"-tagged object when set
	/// is null, adds one to childrenInProgress, and returns the aggregate. A new aggregate has no
	/// rigidbody, so callers either add one directly or queue the aggregate in updateMe.
	/// </summary>
	GameObject UpdateBlockSet(Transform newObjectInSet, Transform set)
	{
		Transform currentSet;
		
		if (set == null)
		{
			currentSet = new GameObject().transform;
			currentSet.gameObject.tag = "Aggregate";
			currentSet.gameObject.AddComponent("Aggregate");
		}
		else
		    currentSet = set;
		
		newObjectInSet.parent = currentSet;
		
		Aggregate aggregate = currentSet.gameObject.GetComponent("Aggregate") as Aggregate;
		aggregate.childrenInProgress++;    
		
		return currentSet.gameObject;
	}
	
	/// <summary>
	/// Breadth-first walk over the neighbor graph from b that gathers every parentless "Aggregable"
	/// block it reaches into one new aggregate, and queues joint rebuilding for that aggregate.
	/// </summary>
	void tryToReconnect(Block b)
	{
		// Returns early when b is already in an aggregate, for example when an earlier call for
		// another neighbor of the same deleted block has regrouped it.
		if (b.transform.parent && b.transform.parent.tag == "Aggregate")
			return;
		
		GameObject newAggregate = null;
		
		Queue<Block> pendingBlocks = new Queue<Block>();
		// Visited list; a block is only queued when it is neither visited nor already pending, so
		// cycles in the neighbor graph do not loop.
		List<Block> analizedBlocks = new List<Block>();
		
		pendingBlocks.Enqueue(b);
		
		while (pendingBlocks.Count > 0)
		{
			Block current = pendingBlocks.Dequeue();
			analizedBlocks.Add(current);
			
			// Blocks still under an aggregate are left unchanged, but the walk continues through
			// their neighbors.
			if (current.transform.parent == null)
			{
				if (current.tag == "Aggregable")
				{
				    if (newAggregate)
				    {
				        newAggregate = UpdateBlockSet(current.transform, newAggregate.transform);
				    }
				    else
			        {
				        // The first aggregable block found creates the aggregate and its empty
				        // queues; later ones join it.
				        newAggregate = UpdateBlockSet(current.transform, null); // creates aggregate
				        updateMe.Add(newAggregate);
			
						bodiesToConnectFrom[newAggregate] = new List<Rigidbody>();
						bodiesToConnectTo[newAggregate] = new List<Rigidbody>();
						jointsToCreateFrom[newAggregate] = new List<BlockType>();
						jointsToCreateTo[newAggregate] = new List<BlockType>();
			        }
				}
				else
				{
					// For a parentless block that is not Aggregable, a ConfigurableJoint whose
					// connected body is gone is rebuilt later: its kind is read from angular Y
					// motion (Free means Wheel), it is queued against the new aggregate, and the
					// old joint is removed now.
					ConfigurableJoint connectedTo = current.GetComponent<ConfigurableJoint>();
					
					// create joints for both situations: while disconnected and while in aggregate set
					if (connectedTo != null && connectedTo.connectedBody == null)
					{
						if (newAggregate)
						{
							bodiesToConnectFrom[newAggregate].Add(connectedTo.rigidbody);
							
							if (connectedTo.angularYMotion == ConfigurableJointMotion.Free)
								jointsToCreateFrom[newAggregate].Add(BlockType.Wheel);
							else
								jointsToCreateFrom[newAggregate].Add(BlockType.Base);
							
							// DestroyImmediate removes the component at once, before Update builds
							// the replacement joint.
							UnityEngine.Object.DestroyImmediate(connectedTo);
						}
						else
						{
							UnityEngine.Object.DestroyImmediate(connectedTo);
						}
					}
					
					// A body that the deleted aggregate was jointed to gets a Base joint from the
					// new aggregate.
					if (bufferBodiesJointedFromMe.Contains(current.rigidbody))
					{
						bodiesToConnectTo[newAggregate].Add(current.rigidbody);
						jointsToCreateTo[newAggregate].Add(BlockType.Base);	
					}
				}
			}
			
			// Neighbors are queued whatever their tag, so the walk also passes through blocks that
			// are not aggregable.
			foreach(Block p in current.neighbors)
				if(!analizedBlocks.Contains(p) && !pendingBlocks.Contains(p)) 
					pendingBlocks.Enqueue(p);
				
		}
	}
	
	/// <summary>
	/// Adds a new Base or DemiCube block to the aggregate of its cube neighbors, merging several
	/// aggregates into one root. The joints on every merged aggregate are recorded by kind and
	/// body, destroyed, and queued so Update rebuilds them against the single aggregate once it has
	/// a new rigidbody.
	/// </summary>
	void AggregateMe(Block block)
	{		
		// Shortcut: On the new block Block created¸ check if it is connecting to some other block that has an aggregate. 
		// If so: Add the block to that aggregate, update the aggregate object and destroy unnecessary joints (it will be
		// connected to another body when the aggregate is created), and destroy all the intermediate aggregates with their
		// respective joints.
		// However, in some cases, there will be some other block (without an aggregate) also connecting the aggregated blocks. 
		// e.g. connecting from ondule (aggregate) to modulo (aggregate) using the Base block
		 
		// Lists to store information
		List<ConfigurableJoint> jointsFromMe = new List<ConfigurableJoint>();
		// Joints on the aggregates themselves, pointing out to other bodies.
		List<ConfigurableJoint> jointsToMe = new List<ConfigurableJoint>();
		// Aggregates already handled, so an aggregate touched by two neighbors is merged only
		// once.
		List<Transform> aggregatesConnected = new List<Transform>();
		
		// Emptied aggregates, destroyed at the end.
		List<GameObject> brokenAggregates = new List<GameObject>();
		
		// Use only one aggregate to hold the whole toy (the root aggregate)
		Transform rootAggregate = null;
		
		// For each neighbor...
		foreach (Block neighbor in block.neighbors)
		{
			// But only if the neighbor has an aggregate
			if (neighbor.blockType == BlockType.Base ||
				neighbor.blockType == BlockType.DemiCube)
			{
				// First, choose which will be the root aggregate
				if (rootAggregate)
				{
					// if this neighbor doesn't share the root aggregate (i.e. it is in an intermediate aggregate)
					if (rootAggregate != neighbor.transform.parent)
					{
						// A second aggregate: its joints are recorded, its children move to the
						// root, and the aggregate itself is marked for destruction.
						Transform thisAggregate = neighbor.transform.parent;
						
						// But only if this aggregate has not been added/deleted
						if (!aggregatesConnected.Contains(thisAggregate))
						{
							// Add all the joints that are connected to that aggregate
							jointsFromMe.AddRange(thisAggregate.GetComponent<Aggregate>().GetJointsToMe());
							jointsToMe.AddRange(thisAggregate.GetComponents<ConfigurableJoint>());
							aggregatesConnected.Add(thisAggregate);
							
							// All the children of that aggregate now should have their parent in the root aggregate
							List<Transform> tempList = new List<Transform>(thisAggregate.childCount);
					        // Children are copied first, because reparenting while iterating the
					        // transform would change the collection being walked.
					        foreach (Transform child in thisAggregate) tempList.Add(child);
					        foreach (Transform child in tempList)
					        {
				 				child.parent = rootAggregate;
					        }
							
							// Mark this aggregate as broken
							brokenAggregates.Add(thisAggregate.gameObject);
						}
					}
				}
				// this aggregate already was empty, then use this one as root
				else
				{
					// The first cube neighbor's aggregate becomes the root; with no cube neighbor,
					// rootAggregate stays null and UpdateBlockSet creates a new aggregate.
					rootAggregate = neighbor.transform.parent;
					if (!aggregatesConnected.Contains(rootAggregate))
					{
						jointsFromMe.AddRange(rootAggregate.GetComponent<Aggregate>().GetJointsToMe());
						jointsToMe.AddRange(rootAggregate.GetComponents<ConfigurableJoint>());
						
						aggregatesConnected.Add(rootAggregate);
					}
				}
			}
		}
        
		// The root or new aggregate is queued, and its four lists are sized to the recorded
		// joints.
		GameObject currentSet = UpdateBlockSet(block.transform, rootAggregate);
		updateMe.Add(currentSet);
		
		jointsToCreateFrom[currentSet] = new List<BlockType>(jointsFromMe.Count);
		jointsToCreateTo[currentSet]   = new List<BlockType>(jointsToMe.Count);
		bodiesToConnectFrom[currentSet] = new List<Rigidbody>(jointsFromMe.Count);
		bodiesToConnectTo[currentSet]   = new List<Rigidbody>(jointsToMe.Count);
		
		// Simple setups that only require to reassign joints as soon as the aggregate is created
		
		foreach (ConfigurableJoint j in jointsFromMe)
		{
			// The kind is read back from the joint: Locked angular Y means a Base joint, anything
			// else a Wheel joint. Reactor joints are fully locked too, so they come back as Base
			// joints, which createJoint builds in the same way.
			if (j.angularYMotion == ConfigurableJointMotion.Locked)
				jointsToCreateFrom[currentSet].Add(BlockType.Base);
			else
				jointsToCreateFrom[currentSet].Add(BlockType.Wheel);
			// Each joint from another body is rebuilt from that body (j.rigidbody) to the
			// aggregate.
			bodiesToConnectFrom[currentSet].Add(j.rigidbody);
		}
		
		foreach (ConfigurableJoint j in jointsToMe)
		{
			if (j.angularYMotion == ConfigurableJointMotion.Locked)
				jointsToCreateTo[currentSet].Add(BlockType.Base);
			else
				jointsToCreateTo[currentSet].Add(BlockType.Wheel);
			// Each joint the aggregate held is rebuilt from the aggregate to its old connected
			// body.
			bodiesToConnectTo[currentSet].Add(j.connectedBody);
		}
		
		foreach (ConfigurableJoint j in jointsFromMe)
			UnityEngine.Object.DestroyImmediate(j);
		
		foreach (ConfigurableJoint j in jointsToMe)
			UnityEngine.Object.DestroyImmediate(j);
		
		foreach (Joint j in currentSet.GetComponents<Joint>())
			UnityEngine.Object.DestroyImmediate(j);
		
		// Removing the rigidbody makes Update create a new one, so the mass is recomputed from the
		// merged child count.
		UnityEngine.Object.DestroyImmediate(currentSet.rigidbody);
		
		// broken aggregates need to be destroyed immediately (i.e. not next frame)
		foreach (GameObject aggregate in brokenAggregates)
			UnityEngine.Object.DestroyImmediate(aggregate);
	}
	
	/// <summary>
	/// Deletes whatever block the selector sits on, if there is one.
	/// </summary>
	void DeleteSelectedBlock()
	{
		DeleteBlock(GetSelectedBlock());
	}
	
	void DeleteBlock(RaycastHit hit)
	{
		DeleteBlock(hit.collider.GetComponent<Block>());
	}
	
	/// <summary>
	/// Removes a block, takes away the joints between it and its neighbors, and drops it from
	/// toyBlocks and from its neighbors' lists. For an aggregated block the whole aggregate is
	/// dissolved, and the remaining cube neighbors are regrouped by tryToReconnect.
	/// </summary>
	void DeleteBlock(Block block) {
		if (block == null)
			return;
		
		if (block && block.transform.parent && block.tag == "Aggregable")
		{
			// Bodies the aggregate was jointed to are buffered so tryToReconnect can joint them to
			// the new aggregate.
			foreach (Joint j in block.transform.parent.GetComponents<Joint>())
			    bufferBodiesJointedFromMe.Add(j.connectedBody);
			    
			// Snapshot of the neighbors, used for regrouping after the aggregate is gone.
			Block[] copyOfNeighbors = block.neighbors.ToArray();  
		
			foreach (Block b in block.neighbors)
			{
				// A neighbor whose joint points at the old aggregate's body loses that joint,
				// since that body is about to be destroyed.
				Joint currentJoint = b.GetComponent<Joint>();
				if (currentJoint && currentJoint.connectedBody == block.transform.parent.rigidbody)
					UnityEngine.Object.DestroyImmediate(currentJoint);
				b.neighbors.Remove(block);
			}
			
			Aggregate aggregate = block.transform.parent.GetComponent<Aggregate>();
			// Detaching every child leaves the remaining blocks parentless, which is how
			// tryToReconnect picks out the blocks to regroup.
			aggregate.transform.DetachChildren();
			UnityEngine.Object.DestroyImmediate(aggregate.gameObject);
			
			// Only cube neighbors start a regrouping walk, and each walk covers everything
			// connected to it.
			foreach (Block b in copyOfNeighbors)
				if (b.blockType == BlockType.Base || b.blockType == BlockType.DemiCube)
					tryToReconnect(b);
			bufferBodiesJointedFromMe.Clear();
		}
		else if (block)
		{	
			// For a block outside any aggregate, joints that point at it are removed: they are
			// found on the neighbor itself when it is Non-aggregable, and on the neighbor's
			// aggregate otherwise.
			foreach (Block b in block.neighbors)
			{
				if (b.tag == "Non-aggregable")
				{
					foreach (Joint currentJoint in b.GetComponents<Joint>())
						if (currentJoint && currentJoint.connectedBody == block.rigidbody)
						{
							UnityEngine.Object.DestroyImmediate(currentJoint);
						}
				}
				else
				{
					foreach (Joint currentJoint in b.transform.parent.GetComponents<Joint>())
						if (currentJoint && currentJoint.connectedBody == block.rigidbody)
						{
							UnityEngine.Object.DestroyImmediate(currentJoint);
						}
				}
				b.neighbors.Remove(block);
			}
		}
		
		if (block)
		{
			toyBlocks.Remove(Round(block.transform.position));
			block.makeDisappear();
		}
		
		if (block.transform.parent && block.transform.parent.childCount == 1)
			Destroy(block.transform.parent.gameObject); 
		else
			block.transform.parent = null;
		
		// Applies the current pause state again to every tagged object that remains.
		SetPause(paused);
	}

	/// <summary>
	/// true starts the simulation; false calls ResetToy, which pauses first.
	/// </summary>
	public void PlayPause(bool pause) {
		if (pause)
			SetPause(false);
		else {
			ResetToy();
		}
	}
	
	/// <summary>
	/// In edit mode, collisions within layer 0 are ignored and aggregate gravity is off; every
	/// block also receives the pause flag.
	/// </summary>
	void SetPause(bool pause)
	{
        Physics.IgnoreLayerCollision(0, 0, pause);
        paused = pause;
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregate")) {
			if (go.GetComponent<Rigidbody>())
			    (go.GetComponent("Rigidbody") as Rigidbody).useGravity = !pause;
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Non-aggregable")) {
			(go.GetComponent("Block") as Block).SetPause(pause);
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregable")) {
			(go.GetComponent("Block") as Block).SetPause(pause);
		}
	}
	
	public void Clear()
	{
		// Destroy takes effect at the end of the frame, so these objects still exist until then,
		// while toyBlocks is emptied at once.
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregate")) {
			UnityEngine.Object.Destroy(go);
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Non-aggregable")) {
			UnityEngine.Object.Destroy(go);
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregable")) {
			UnityEngine.Object.Destroy(go);
		}
		
		toyBlocks.Clear();
	}
	
	/// <summary>
	/// Pauses, then moves every aggregate back to the origin with no rotation and every
	/// Non-aggregable block to its stored start pose, zeroing all velocities. An aggregate is
	/// created at the origin and its children keep their world positions when parented, so putting
	/// it back at the origin restores its blocks' build poses.
	/// </summary>
	void ResetToy()
	{
		SetPause(true);
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregate"))
		{			
			go.transform.position = Vector3.zero;
			go.transform.rotation = Quaternion.identity;
			
			go.rigidbody.velocity = Vector3.zero;
			go.rigidbody.angularVelocity = Vector3.zero;
		}
		
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Non-aggregable")) {
			go.transform.position = (go.GetComponent("Block") as Block).InitialPosition;
			go.transform.rotation = (go.GetComponent("Block") as Block).InitialRotation;
			
			go.rigidbody.velocity = Vector3.zero;
			go.rigidbody.angularVelocity = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Paints the hit block with the current color; hits that are not blocks are ignored.
	/// </summary>
	void PaintBlock(RaycastHit hit) {
		PaintBlock( hit.collider.gameObject.GetComponent<Block>());
	}
	
	void PaintBlock(Block b)
	{
		if (!b)
		    return;
		b.ColorIndex = currentColorIndex;
					
		// Switches only between the two known shaders, so changing a transparent block back to an
		// opaque color restores Diffuse.
		if(GUIManager.isTransparentColor(currentColorIndex)) {
			foreach (Renderer r in b.GetComponentsInChildren<Renderer>()) {
				if(r.material.shader == shaderDiffuse)
					r.material.shader = shaderTransparentDiffuse;
			}
		}
		else {
			foreach (Renderer r in b.GetComponentsInChildren<Renderer>()) {
				if(r.material.shader == shaderTransparentDiffuse)
					r.material.shader = shaderDiffuse;
			}
		}
	}
	
	/// <summary>
	/// Same as the overload above, with the color index passed in; public for callers outside this
	/// class.
	/// </summary>
	public void PaintBlock(Block b, int colorIndex)
	{
		if (!b)
		    return;
		b.ColorIndex = colorIndex;
					
		if(GUIManager.isTransparentColor(colorIndex)) {
			foreach (Renderer r in b.GetComponentsInChildren<Renderer>()) {
				if(r.material.shader == shaderDiffuse)
					r.material.shader = shaderTransparentDiffuse;
			}
		}
		else {
			foreach (Renderer r in b.GetComponentsInChildren<Renderer>()) {
				if(r.material.shader == shaderTransparentDiffuse)
					r.material.shader = shaderDiffuse;
			}
		}
	}
	
	/// <summary>
	/// Places the current block type against the hit face, or at ground level when the hit is not a
	/// block, and then wires it in according to its type.
	/// </summary>
	GameObject PlaceBlock(RaycastHit hit)
	{
		// For a block hit, this position is replaced by that block's mount point for the face
		// normal; for a ground hit the cell is the rounded point at y = -1, one above the y = -2
		// cells used for selection.
		Vector3 position = hit.collider.transform.position + hit.normal.normalized;
		Vector3 direction = Round(hit.normal);
		
		Block candidateNeighbor = hit.collider.gameObject.GetComponent("Block") as Block;
		
		if (candidateNeighbor != null)
		{
			position = candidateNeighbor.GetMountPoint(hit.normal);
		} else {
			position = new Vector3(Mathf.Round(hit.point.x), -1f, Mathf.Round(hit.point.z));
		}
		
		position = Round(position);
		
		// check if there is interference with underground or an existing block... don't place
		if (position.y < -1.5f || toyBlocks.ContainsKey(Round(position)))
			return null;
		
		GameObject block = PlaceBlock(position, direction);
		Block newBlock = block.GetComponent<Block>();
		
		// Both sides are updated so each block lists the other as a neighbor.
		UpdateNeighbors(newBlock);
		if (candidateNeighbor)
			UpdateNeighbors(candidateNeighbor);
		
		switch (newBlock.blockType) {
			case BlockType.DemiCube:
			case BlockType.Base:
				bool hitOk = true;

				// A cube attached directly to a wheel or reactor is not merged into an aggregate;
				// it gets its own aggregate with a sleeping rigidbody of mass 1 and a direct
				// joint.
				if (candidateNeighbor) {
					if (candidateNeighbor.blockType == BlockType.Wheel || candidateNeighbor.blockType == BlockType.Reactor)
						hitOk = false;
				}
				
				if (hitOk)
					AggregateMe(newBlock);
				else {
					
					Block collidingBlock = hit.collider.GetComponent("Block") as Block;
					
					GameObject newAggregate = UpdateBlockSet(block.transform, null); // creates aggregate
					
					Rigidbody rigidBody = newAggregate.AddComponent<Rigidbody>();
					rigidBody.useGravity = false;
					rigidBody.mass = 1f;
					rigidBody.Sleep();
					
					// When the cube is placed on the face opposite the wheel's up axis, the wheel
					// gets a free-spinning joint to the new aggregate; otherwise the aggregate is
					// rigidly jointed to the hit body.
					if (collidingBlock && collidingBlock.blockType == BlockType.Wheel && hit.normal == -collidingBlock.transform.up) {
						createJoint(hit.rigidbody,newAggregate.rigidbody, BlockType.Wheel);
					} else {
						if (collidingBlock)
							createJoint(newAggregate.rigidbody,hit.rigidbody, BlockType.Base);
					}
				}
				
				// Reactor neighbors are queued for a rigid joint from the aggregate, built once
				// Update gives it a rigidbody. The To lists are only created here on first
				// queueing, so entries AggregateMe already queued are kept.
				GameObject currentAggregate = newBlock.transform.parent.gameObject;
				
				if (!updateMe.Contains(currentAggregate)) {
					updateMe.Add(currentAggregate);
				
					jointsToCreateTo[currentAggregate] = new List<BlockType>();
					bodiesToConnectTo[currentAggregate] = new List<Rigidbody>();
				}
				
				foreach(Block b in newBlock.neighbors) {
					if (b.blockType == BlockType.Reactor) {
						bodiesToConnectTo[currentAggregate].Add(b.rigidbody);
						jointsToCreateTo[currentAggregate].Add(BlockType.Reactor);
					}
				}
				
				break;
			case BlockType.Wheel:
				// A wheel gets a free-spinning joint to the body it was placed on.
				createJoint(block.rigidbody,hit.rigidbody,BlockType.Wheel);	
				break;
			case BlockType.Reactor:
				// A reactor is rigidly jointed from each neighbor: from the neighbor's aggregate
				// for Aggregable blocks, and from the block itself for Non-aggregable ones.
				List<Transform> neighboringAggregates = new List<Transform>();
				
				foreach(Block b in newBlock.neighbors) {
					if (b.tag == "Aggregable") {
						neighboringAggregates.Add(b.transform.parent);
						createJoint(b.transform.parent.rigidbody,block.rigidbody,BlockType.Reactor);
					} else if (b.tag == "Non-aggregable") {
						createJoint(   b.rigidbody     ,block.rigidbody,BlockType.Reactor);
					}
				}
				
				break;
		}
		
		// New bodies start asleep.
		if (block.rigidbody)
			block.rigidbody.Sleep();
		
		return block;
	}
	
	/// <summary>
	/// Adds a ConfigurableJoint on from that connects to to. All three kinds lock linear motion,
	/// and only the Wheel kind leaves rotation about the joint's Y axis free; any other BlockType
	/// adds nothing.
	/// </summary>
	public void createJoint(Rigidbody from, Rigidbody to, BlockType type)
	{
		switch (type)
		{
			case BlockType.Wheel:
				ConfigurableJoint wheelJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
				wheelJoint.connectedBody = to;

				wheelJoint.xMotion		= ConfigurableJointMotion.Locked;
				wheelJoint.yMotion		= ConfigurableJointMotion.Locked;
				wheelJoint.zMotion		= ConfigurableJointMotion.Locked;
				wheelJoint.angularXMotion= ConfigurableJointMotion.Locked;
				wheelJoint.angularYMotion= ConfigurableJointMotion.Free  ;
				wheelJoint.angularZMotion= ConfigurableJointMotion.Locked;
				break;
			
			case BlockType.Reactor:
				ConfigurableJoint reactorJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
				reactorJoint.connectedBody = to;

				reactorJoint.xMotion		= ConfigurableJointMotion.Locked;
				reactorJoint.yMotion		= ConfigurableJointMotion.Locked;
				reactorJoint.zMotion		= ConfigurableJointMotion.Locked;
				reactorJoint.angularXMotion= ConfigurableJointMotion.Locked;
				reactorJoint.angularYMotion= ConfigurableJointMotion.Locked;
				reactorJoint.angularZMotion= ConfigurableJointMotion.Locked;
				break;
			
			case BlockType.Base:
				ConfigurableJoint baseJoint = from.gameObject.AddComponent("ConfigurableJoint") as ConfigurableJoint;
				baseJoint.connectedBody = to;

				baseJoint.xMotion		= ConfigurableJointMotion.Locked;
				baseJoint.yMotion		= ConfigurableJointMotion.Locked;
				baseJoint.zMotion		= ConfigurableJointMotion.Locked;
				baseJoint.angularXMotion= ConfigurableJointMotion.Locked;
				baseJoint.angularYMotion= ConfigurableJointMotion.Locked;
				baseJoint.angularZMotion= ConfigurableJointMotion.Locked;
				break;
		}
	}
	
	/// <summary>
	/// Instantiates the current prefab at the rounded position facing direction, gives it the next
	/// id and the current color, sets torque, force and mirroring by type, records its start pose
	/// and registers it in toyBlocks. It does not link neighbors or create joints.
	/// </summary>
	GameObject PlaceBlock(Vector3 pos, Vector3 direction)
	{
		Vector3 position = Round(pos);
		
		GameObject block = (GameObject) Instantiate(currentBlock, position, Quaternion.LookRotation(Round(direction)));
		
		Block newBlock = block.GetComponent("Block") as Block;
		newBlock.BlockId = NextBlockId;
		
		// set color
		block.GetComponent<Block>().ColorIndex = currentColorIndex;
		
		if(GUIManager.isTransparentColor(currentColorIndex)) {
			foreach (Renderer r in newBlock.GetComponentsInChildren<Renderer>()) {
				if(r.material.shader == shaderDiffuse)
					r.material.shader = shaderTransparentDiffuse;
			}
		}
		
		switch (newBlock.blockType)
		{
		case BlockType.Wheel:
			// Torque sign and z scale mirroring follow the sign of the direction: (1,0,0) gives
			// torque +40 and z scale -1.75, while (0,0,-1) gives torque -40 and z scale +1.75. A
			// direction of (0,±1,0) matches no branch and keeps the prefab's torque and scale.
			block.transform.rotation = Quaternion.LookRotation(Round(direction)) * Quaternion.AngleAxis(90, Vector3.forward) * Quaternion.AngleAxis(90, Vector3.right);
			if (direction.x > 0)
			{
				block.constantForce.relativeTorque = new Vector3(0f,40f,0f);
				block.transform.localScale = new Vector3(-1.75f,0.25f,-1.75f);
			}
			else if (direction.x < 0)
			{
				block.constantForce.relativeTorque = new Vector3(0f,-40f,0f);
				block.transform.localScale = new Vector3(-1.75f,0.25f,1.75f);
			}
			else if (direction.z > 0)
			{
				block.constantForce.relativeTorque = new Vector3(0f,40f,0f);
				block.transform.localScale = new Vector3(-1.75f,0.25f,-1.75f);
			}
			else if (direction.z < 0)
			{
				block.constantForce.relativeTorque = new Vector3(0f,-40f,0f);
				block.transform.localScale = new Vector3(-1.75f,0.25f,1.75f);
			}
			break;
		case BlockType.Reactor:
			// Reactors get a constant force of 40 along their local y axis.
			block.constantForce.relativeForce = new Vector3(0f,40f,0f);
			break;
		}
		
		newBlock.InitialPosition = position;
		newBlock.InitialRotation = block.transform.rotation;
		
		// The key uses the same Round as every lookup, so equal positions map to one entry.
		toyBlocks[Round(position)] = newBlock;
		
		newBlock.makeAppear();
		
		return block;
	}
	
	/// <summary>
	/// Rounds each axis to two decimals so float noise does not create distinct keys; for example,
	/// (1.0000001, -0.999, 2.004) becomes (1, -1, 2).
	/// </summary>
	public static Vector3 Round(Vector3 vector)
	{
		return new Vector3((float) Math.Round(vector.x,2),
							(float) Math.Round(vector.y,2),
							(float) Math.Round(vector.z,2));
	}
	
	/// <summary>
	/// Registers an existing block under its current rounded position.
	/// </summary>
	public void AddToDictionary(Block b) {
		toyBlocks[Round(b.transform.position)] = b;
	}
	
	/// <summary>
	/// Rebuilds the neighbor links of every registered block, then regroups each Aggregable block;
	/// tryToReconnect's first check skips blocks already under an aggregate.
	/// </summary>
	public void ReconstructTopology()
	{
		foreach(KeyValuePair<Vector3,Block> entry in toyBlocks)
		{
			UpdateNeighbors(entry.Value);
		}
		
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Aggregable")) {
			tryToReconnect(go.GetComponent<Block>());
		}
	}
	
	public void UpdateAllNeighbors()
	{
		foreach(KeyValuePair<Vector3,Block> entry in toyBlocks)
		{
			UpdateNeighbors(entry.Value);
		}
	}
	
	/// <summary>
	/// Links b with each block found at one of its mount points, in both directions.
	/// </summary>
	private void UpdateNeighbors(Block b) {
		foreach(Vector3 v in b.GetMountPoints()) {
			if(toyBlocks.ContainsKey(Round(v))) {
				b.neighbors.Add(toyBlocks[Round(v)]);
				toyBlocks[Round(v)].neighbors.Add(b);
			}
		}
		
	}
	
	/// <summary>
	/// Null when the selector is not on a registered cell, for example on a y = -2 ground cell.
	/// </summary>
	public Block GetSelectedBlock()
	{
		if (toyBlocks.ContainsKey(Round(selector.position)))
			return toyBlocks[Round(selector.position)];
		return null;
	}
	
	/// <summary>
	/// Walks the neighbor graph from the selected block and returns the centre of the box that
	/// bounds the connected group together with the selector; for example, blocks at x 0 and 4 give
	/// a centre x of 2. It needs a block to be selected.
	/// </summary>
	public Vector3 GetCenterOfSelectedBlocks()
	{
		Block firstBlock = GetSelectedBlock(); // newest block
		
		List<Transform> blocksInSet = new List<Transform>();
		
		Queue<Transform> q  = new Queue<Transform>();
		
		q.Enqueue(firstBlock.transform);
		while (q.Count > 0)
		{
			Transform b = q.Dequeue();
			blocksInSet.Add(b);
			
			foreach(Block n in b.GetComponent<Block>().neighbors) {
				if(!blocksInSet.Contains(n.transform) && !q.Contains(n.transform)) {
					q.Enqueue(n.transform);
				}
			}
		}
		
		Vector3 maxPoint, minPoint;
		maxPoint = minPoint = selector.position;
		
		foreach(Transform b in blocksInSet)
		{
			maxPoint.x = (b.position.x > maxPoint.x) ? b.position.x : maxPoint.x;
			maxPoint.y = (b.position.y > maxPoint.y) ? b.position.y : maxPoint.y;
			maxPoint.z = (b.position.z > maxPoint.z) ? b.position.z : maxPoint.z;
			
			minPoint.x = (b.position.x < minPoint.x) ? b.position.x : minPoint.x;
			minPoint.y = (b.position.y < minPoint.y) ? b.position.y : minPoint.y;
			minPoint.z = (b.position.z < minPoint.z) ? b.position.z : minPoint.z;
		}
		
		return (maxPoint + minPoint) * 0.5f;
	}
	
	/// <summary>
	/// Steps through the blocks in dictionary value order, one per call; the index is wrapped
	/// before use, so removals cannot make it run past the end.
	/// </summary>
	public Block NextBlock() {
		if (toyBlocks.Count == 0)
			return null;
		
		nextBlockIndex %= toyBlocks.Count;
		Block[] arrayBlocks = new Block[toyBlocks.Count];
		toyBlocks.Values.CopyTo(arrayBlocks, 0);
		return arrayBlocks[nextBlockIndex++];
	}
	
	/// <summary>
	/// Moves the selector to the next block in that cycle.
	/// </summary>
	public void CenterToNextBlock()
	{
		Block next = NextBlock();
		if (next)
			selector.position = next.transform.position;
	}
}
