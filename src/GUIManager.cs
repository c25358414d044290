/*
 * Runs the toy editor's immediate-mode interface: a title screen, a gallery of starting toys, a
 * help overlay, and a bottom toolbar of five columns (components, rotate, colours, delete, menu)
 * that edits through the shared BlocksManager. Update only turns releases of keys 1 to 5 into
 * pending flags and moves Title or Help on a mouse release. OnGUI runs once for each GUI event,
 * draws by state, and the manage methods consume those flags. The manage methods share deploy (the
 * one open pop-up panel), smoothFactor (that panel's grow animation) and titleTimer (the fade and
 * slide-in after a toy is picked). Start must run before the static colour accessors, since it
 * fills the palette.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour
{

	int squareButtonSize = 64;
	int smallButtonSize = 28;
	/// <summary>
	/// Negative, so stacked 64-pixel buttons step by 54 and overlap by 10 pixels; horizontalMargin
	/// spaces the five toolbar columns 63 pixels apart.
	/// </summary>
	int margin = -10;
	int horizontalMargin = 63;
	int menuMargin = 20;
	int toolMargin = 5;
	int borderMargin = 2;
	/// <summary>
	/// Joined to savePath, which Start sets empty, to form the file name that the Load and Save
	/// menu items hand to ToySerializer.
	/// </summary>
	string saveDefaultName ="myToy";
	public BlocksManager blockManager;
	public CameraManagement cameraManager;
	public GUIStyle buttonStyle;
	public GUIStyle menuItemStyle;
	public GUIStyle galleryStyle;
	public Texture logoTexture;
	public GUIContent[] gallery;
	/// <summary>
	/// Which pop-up panel is open; each opener overwrites it and the rotate and delete buttons
	/// reset it to Nothing, so at most one panel shows.
	/// </summary>
	Deploy deploy;
	/// <summary>
	/// Decides whether the components and colours buttons toggle their panel or first switch
	/// BlocksManager to their tool; it also gates the bouncing arrow hint over those buttons.
	/// </summary>
	Tool lastUsedTool;
	/// <summary>
	/// Left x of the toolbar's first column, recomputed in every OnGUI call so the bar stays
	/// centred after a resize.
	/// </summary>
	int IHMLeft;
	/// <summary>
	/// Static palette of 25 colours, filled by Start and read through GetColor, isTransparentColor
	/// and the colour grid.
	/// </summary>
	private static Color[] colors;
	public GUIState State
	{
		get
		{
			return state;
		}
	}
	GUIState state;
	Texture texCamera;
	Texture texMagnet;
	Texture texShade;
	Texture texTitle;
	Texture texMenu;
	Texture texMenuArrow;
	Texture texCube;
	Texture texDemiCube;
	Texture texReactor;
	Texture texWheel;
	Texture texHelp;
	Texture texHelpTips;
	Texture texPlay;
	Texture texPause;
	Texture texColor;
	Texture texColorSelected;
	Texture texCubeSelected;
	Texture texDemiCubeSelected;
	Texture texReactorSelected;
	Texture texWheelSelected;
	Texture texDelete;
	Texture texRotate;
	Texture texPaint;
	Texture texDeleteSelected;
	Texture texRotateSelected;
	Texture texPaintSelected;
	
	Texture componentTexCube;
	Texture componentTexDemiCube;
	Texture componentTexReactor;
	Texture componentTexWheel;
	Texture componentTexDelete;
	Texture componentTexRotate;
	Texture componentTexPaint;
	Texture componentTex;
	Texture texStatusBar;
	Texture texToStart;
	// Used to schedule GUI opening/closing from keyboard
	bool componentsActivated = false;
	bool toolRotateActivated = false;
	bool toolDeleteActivated = false;
	bool colorsActivated = false;
	bool menuActivated = false;
	/// <summary>
	/// Number badges 1 to 5 drawn on the toolbar columns, matching the keyboard shortcuts.
	/// </summary>
	Texture[] texNumbers;
	float smoothFactor;
	float titleTimer;
	string savePath;
	/// <summary>
	/// Makes the next Update skip its mouse-release check, so the click that opened Help or Gallery
	/// is not also read as the click that leaves it.
	/// </summary>
	bool ignoreThisClick;
	
	void Start()
	{
		// Centres five 63-pixel columns: on an 800-pixel-wide screen, 400 - 157.5 = 242.5,
		// truncated to 242.
		IHMLeft = (int)(0.5f * Screen.width - 0.5f * (5 * horizontalMargin));
		savePath = string.Empty;
		texToStart =  Resources.Load("click-to-start") as Texture;
		texTitle = Resources.Load("title-large") as Texture;
		texHelp = Resources.Load("help-screen-large") as Texture;
		
		texNumbers = new Texture[5];
		texNumbers[0] = Resources.Load("number-one") as Texture;
		texNumbers[1] = Resources.Load("number-two") as Texture;
		texNumbers[2] = Resources.Load("number-three") as Texture;
		texNumbers[3] = Resources.Load("number-four") as Texture;
		texNumbers[4] = Resources.Load("number-five") as Texture;
		
		texShade = Resources.Load("shade-large") as Texture;
		texCamera = Resources.Load("camera") as Texture;
		texMagnet = Resources.Load("magnet") as Texture;
		texHelpTips = Resources.Load("help-screen-tips") as Texture;
		texMenuArrow = Resources.Load("menu-arrow") as Texture;
		texMenu = Resources.Load("menu") as Texture;
		texStatusBar = Resources.Load("status-bar") as Texture;
		texPlay = Resources.Load("play-button") as Texture;
		texPause = Resources.Load("pause") as Texture;
		texColor = Resources.Load("color") as Texture;
		texColorSelected = Resources.Load("color-selected") as Texture;
		
		texCube = Resources.Load("cube") as Texture;
		texDemiCube = Resources.Load("demiCube") as Texture;
		texReactor = Resources.Load("reactor") as Texture;
		texWheel = Resources.Load("wheel") as Texture;
		
		texCubeSelected = Resources.Load("cube-selected") as Texture;
		texDemiCubeSelected = Resources.Load("demiCube-selected") as Texture;
		texReactorSelected = Resources.Load("reactor-selected") as Texture;
		texWheelSelected = Resources.Load("wheel-selected") as Texture;
		
		texDelete = Resources.Load("delete") as Texture;
		texRotate = Resources.Load("rotate") as Texture;
		texPaint = Resources.Load("paint") as Texture;
		texDeleteSelected = Resources.Load("delete-selected") as Texture;
		texRotateSelected = Resources.Load("rotate-selected") as Texture;
		texPaintSelected = Resources.Load("paint-selected") as Texture;
		
		// The session opens on the title screen with no panel open.
		state = GUIState.Title;
		deploy = Deploy.Nothing;
		lastUsedTool = Tool.DeleteBlock;
		
		// disactivate the selector - too lazy to do it through the inspector!
		foreach(Renderer r in blockManager.selector.GetComponentsInChildren<Renderer>())
		{
			r.enabled = false;
		}
		blockManager.selector.transform.position = Vector3.zero;

		// Colors of the final game
		colors = new Color[25];
		
		// Five groups of five; the fifth entry of each group (indices 4, 9, 14, 19, 24) has alpha
		// 0.6, which isTransparentColor reports as transparent.
		colors[0] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		colors[1] = new Color(0.7f, 0.7f, 0.7f, 1.0f);
		colors[2] = new Color(0.4f, 0.4f, 0.4f, 1.0f);
		colors[3] = new Color(0.1f, 0.1f, 0.1f, 1.0f);
		colors[4] = new Color(1.0f, 1.0f, 1.0f, 0.6f);
		
		colors[5] = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		colors[6] = new Color(1.0f, 0.4f, 0.0f, 1.0f);
		colors[7] = new Color(1.0f, 0.85f, 0.0f, 1.0f);
		colors[8] = new Color(1.0f, 1.0f, 0.0f, 1.0f);
		colors[9] = new Color(1.0f, 0.0f, 0.0f, 0.6f);

		colors[10] = new Color(0.0f, 0.0f, 1.0f, 1.0f);
		colors[11] = new Color(0.7f, 0.34f, 1.0f, 1.0f);
		colors[12] = new Color(0.85f, 0.0f, 1.0f, 1.0f);
		colors[13] = new Color(1.0f, 0.0f, 1.0f, 1.0f);
		colors[14] = new Color(0.0f, 0.0f, 1.0f, 0.6f);

		colors[15] = new Color(0.0f, 0.9f, 1.0f, 1.0f);
		colors[16] = new Color(0.0f, 0.58f, 1.0f, 1.0f);
		colors[17] = new Color(0.35f, 0.35f, 0.85f, 1.0f);
		colors[18] = new Color(0.2f, 0.2f, 0.86f, 1.0f);
		colors[19] = new Color(0.0f, 0.9f, 1.0f, 0.6f);

		colors[20] = new Color(0.0f, 1.0f, 0.0f, 1.0f);
		colors[21] = new Color(0.5f, 0.8f, 0.12f, 1.0f);
		colors[22] = new Color(0.85f, 0.55f, 0.2f, 1.0f);
		colors[23] = new Color(0.43f, 0.28f, 0.11f, 1.0f);
		colors[24] = new Color(0.0f, 1.0f, 0.0f, 0.6f);
		// With PlaceBlock as the last tool, the first press on the components button opens its
		// panel instead of switching tool.
		lastUsedTool = Tool.PlaceBlock;
	}

    void Update()
    {
		// Key releases only raise flags; the manage methods act on them inside OnGUI, and only
		// while they are drawn, so a flag stays pending whenever the toolbar is hidden.
		if (Input.GetKeyUp(KeyCode.Alpha1))
		{
			componentsActivated = true;
		}		
		if (Input.GetKeyUp(KeyCode.Alpha2))
		{
			toolRotateActivated = true;
		}		
		if (Input.GetKeyUp(KeyCode.Alpha3))
		{
			colorsActivated = true;
		}		
		if (Input.GetKeyUp(KeyCode.Alpha4))
		{
			toolDeleteActivated = true;
		}		
		if (Input.GetKeyUp(KeyCode.Alpha5))
		{
			menuActivated = true;
		}
		// This check comes after the key checks, so shortcuts are still recorded on a skipped
		// frame.
		if (ignoreThisClick)
		{
			ignoreThisClick = false;
			return;
		}
		if (Input.GetMouseButtonUp(0))
		{			
			
			// A release on the title moves to the gallery; a release on the help screen enters the
			// game and activates BlocksManager.
			if (state == GUIState.Title)
			{
				state = GUIState.Gallery;				
			}
			if (state == GUIState.Help)
			{
				state = GUIState.InGame;
				blockManager.Activate();
				blockManager.OnButton = true;
			}			
		}
    }
	
	void OnGUI()
	{
		IHMLeft = (int)(0.5f * Screen.width - 0.5f * (5 * horizontalMargin));
		if (state == GUIState.Title)
		{
			// Scale factor that ping-pongs between 1.0 and 1.15 over about 1.2 seconds; the prompt
			// stays centred while it grows.
			float scintillate = 1.0f + Mathf.PingPong(Time.time * 0.25f, 0.15f);
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width),  0.2f * Screen.height, 
	                    texTitle.width, texTitle.height), texTitle);
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - scintillate * texToStart.width),  0.55f * Screen.height, 
	                    scintillate * texToStart.width, scintillate * texToStart.height), texToStart);

			GUI.DrawTexture(new Rect(0.5f * (Screen.width - logoTexture.width),  0.9f * Screen.height, 
	                    logoTexture.width, logoTexture.height), logoTexture);

			// Nothing else is drawn on the title screen.
			return;
		}
		// titleTimer counts down from 2.0 (set when a gallery item is picked) and drives the
		// fade-in and slide-up of the editing UI; OnGUI runs for each GUI event, so it counts
		// down only on the frame's repaint. It can end slightly below zero.
		if (titleTimer > 0.0f && Event.current.type == EventType.Repaint)
		{
			titleTimer -= Time.deltaTime;
		}
		if (state == GUIState.Help)
		{
			// Alpha is 1 - titleTimer, so the help overlay stays invisible until the timer drops
			// below 1 and is opaque at 0. Help does not return, so the toolbar below is drawn over
			// it as well.
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - titleTimer);
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - texShade.width), 0.5f * (Screen.height - texShade.height),
		                        texShade.width, texShade.height), texShade);
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - texHelp.width),  0.6f * (Screen.height - texHelp.height),
				                texHelp.width, texHelp.height), texHelp);
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - texHelpTips.width),  Screen.height - squareButtonSize - texHelpTips.height,
			                texHelpTips.width, texHelpTips.height), texHelpTips);
			GUI.color = Color.white;
            GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width),  0.2f * Screen.height, 
				                texTitle.width, texTitle.height), texTitle);
		}
		if (state == GUIState.Gallery)
		{
			GUI.DrawTexture(new Rect(0.5f * (Screen.width - texTitle.width),  0.2f * Screen.height, 
	                    texTitle.width, texTitle.height), texTitle);
			
			// Passing -1 keeps the grid unselected, so selected changes only on the frame an item
			// is clicked; the grid is one row with one column per gallery entry.
			int selected=-1;
			
			selected = GUI.SelectionGrid(new Rect(0.1f * Screen.width, 0.4f*Screen.height, 0.8f*Screen.width, 0.2f * Screen.height), selected, gallery, gallery.Length, galleryStyle);
			// Picking an item starts the 2-second fade into Help. Index 0 matches no case, so no
			// prefab is loaded for it.
			if (selected != -1)
			{
				state = GUIState.Help;
				titleTimer = 2.0f;
				ignoreThisClick = true;
				blockManager.OnButton = true;
				switch(selected)
				{
					case 1:
						ToySerializer.LoadPrefab(ToyPrefab.Truck, blockManager);
						break;
					case 2:
						ToySerializer.LoadPrefab(ToyPrefab.Shuttle, blockManager);
						break;
					case 3:
						ToySerializer.LoadPrefab(ToyPrefab.Mill, blockManager);
						break;
					case 4:
						ToySerializer.LoadPrefab(ToyPrefab.Devil, blockManager);
						break;
				}
			}
			return;
			
		}
		// Editing UI alpha is 1 - 0.5 * titleTimer: 0 at a timer of 2, 0.5 at 1, fully opaque at
		// 0.
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f-0.5f * titleTimer);
		// The toolbar and its panels appear only while paused; the play/pause bar is handled in
		// every state that reaches here.
		if (BlocksManager.IsPaused())
		{
			manageGUIComponents();
			manageGUITools();
			manageGUIColors();
			manageGUIMenu();
			manageGUIGizmos();
		}
		manageGUIPlayPause();
	}

	void manageGUIGizmos()
	{
		// An icon in the top-right corner shows the camera mode: the camera image in Quake mode,
		// the magnet otherwise. It is not a button.
		if (cameraManager.Mode == CameraMode.Quake)
		{
			GUI.DrawTexture(new Rect(Screen.width - squareButtonSize, 0, squareButtonSize, squareButtonSize), texCamera);
		}
		else
		{
			GUI.DrawTexture(new Rect(Screen.width - squareButtonSize, 0, squareButtonSize, squareButtonSize), texMagnet);
		}
	}
	
	void manageGUIComponents()
	{
		// smoothFactor grows from 0 to 1 in about 0.67 s and scales the revealed buttons. It is
		// shared with the colour and menu panels, and setting it to 0 restarts the grow animation
		// for whichever panel opens; only the open panel grows it, once a repaint.
		if (smoothFactor < 1.0f && deploy == Deploy.Components && Event.current.type == EventType.Repaint)
		{
			smoothFactor += Time.deltaTime * 1.5f;
		}
		// Clamps the growth from any of the three panels, since each adds a whole frame's step.
		if (smoothFactor >= 1.0f)
		{
			smoothFactor = 1.0f;
		}
		
		// A highlighted icon only when this block is current and the place tool is active; each of
		// the four blocks follows the same rule.
		if ((blockManager.CurrentBlock != blockManager.blockBase) || (blockManager.CurrentTool != Tool.PlaceBlock)) // Big cube
		{
			componentTexCube = texCube;
		}
		else
		{
			componentTexCube = texCubeSelected;
		}
		if ((blockManager.CurrentBlock != blockManager.blockDemicube) || (blockManager.CurrentTool != Tool.PlaceBlock)) // small cube
		{
			componentTexDemiCube = texDemiCube;
		}
		else
		{
			componentTexDemiCube = texDemiCubeSelected;
		}
		if ((blockManager.CurrentBlock != blockManager.blockWheel) || (blockManager.CurrentTool != Tool.PlaceBlock)) //Wheel
		{
			componentTexWheel = texWheel;
		}
		else
		{
			componentTexWheel = texWheelSelected;
		}
		if ((blockManager.CurrentBlock != blockManager.blockReactor) || (blockManager.CurrentTool != Tool.PlaceBlock)) //Reactor
		{
			componentTexReactor = texReactor;
		}
		else
		{
			componentTexReactor = texReactorSelected;
		}
		// The help screen always shows the plain icons.
		if (state == GUIState.Help)
		{
			// show default component textures
			componentTexCube = texCube;
			componentTexDemiCube = texDemiCube;
			componentTexWheel = texWheel;
			componentTexReactor = texReactor;
		}
		
		// Big cube : default choice
		componentTex = componentTexCube;

		// Update button
		if (blockManager.CurrentBlock == blockManager.blockBase)
		{
			componentTex = componentTexCube;
		}
		else if (blockManager.CurrentBlock == blockManager.blockDemicube)
		{
			componentTex = componentTexDemiCube;
		}
		else if (blockManager.CurrentBlock == blockManager.blockWheel)
		{
			componentTex = componentTexWheel;
		}
		else if (blockManager.blockReactor)
		{
			componentTex = componentTexReactor;
		}
		else
		{
			componentTex = componentTexCube;
		}
		// The bar slides up with titleTimer: at 2 the button sits at height + 64, off screen, and
		// at 0 it rests at height - 64.
		int currentY = (int)(Screen.height - squareButtonSize + titleTimer * squareButtonSize);
		// Small trick to give feedback to the user that he missed the components display!
		if (state != GUIState.Help)
		{
			// The arrow bobs between 8 and 12 pixels above the button, hinting that pressing again
			// opens the panel.
			float animPos = currentY - 8.0f - 8.0f * Mathf.PingPong(Time.time, 0.5f);
			if ((lastUsedTool == Tool.PlaceBlock) && (deploy != Deploy.Components))
			{
				GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 0.5f * (squareButtonSize - texMenuArrow.width) ,
			  	 	    animPos, 
			    		texMenuArrow.width, texMenuArrow.height), texMenuArrow);
			}
		}
		if (GUI.Button(new Rect(IHMLeft + borderMargin,
			                        currentY,
			                        squareButtonSize, squareButtonSize), componentTex, buttonStyle))
		{
			componentsActivated = true;
		}
		// With another tool active, the first press only switches to PlaceBlock and closes any
		// panel; once placing, each press toggles the panel.
		if (componentsActivated) 
		{
			componentsActivated = false;
			if (lastUsedTool == Tool.PlaceBlock)
			{
				if (deploy != Deploy.Components)
				{
					deploy = Deploy.Components;
					smoothFactor = 0.0f; // start reveal animation
				}
				else
				{
					deploy = Deploy.Nothing;
				}
			}
			else
			{
				deploy = Deploy.Nothing;
				blockManager.CurrentTool = Tool.PlaceBlock;
				lastUsedTool = Tool.PlaceBlock;
			}
			blockManager.OnButton = true;

		}
		// The current block is left out, so three buttons stack upward: the first 74 pixels above
		// the main button, the rest 59 apart. At height 600 that is 536, then 462, 403, 344. Each
		// grows from its top-left corner with smoothFactor.
		if (deploy == Deploy.Components)
		{
			if (blockManager.CurrentBlock != blockManager.blockBase)
			{
				currentY -= (squareButtonSize + margin + menuMargin);
				if (GUI.Button(new Rect(IHMLeft + borderMargin,
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexCube, buttonStyle))
				{
					deploy = Deploy.Nothing;
					blockManager.CurrentTool = Tool.PlaceBlock;
					blockManager.CurrentBlock = blockManager.blockBase;
					blockManager.OnButton = true;
				}
			}
			if (blockManager.CurrentBlock != blockManager.blockDemicube)
			{
				currentY -= (squareButtonSize + margin + toolMargin);
				if (GUI.Button(new Rect(IHMLeft + borderMargin,
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexDemiCube, buttonStyle))
				{
					deploy = Deploy.Nothing;
					blockManager.CurrentTool = Tool.PlaceBlock;
					blockManager.CurrentBlock = blockManager.blockDemicube;
					blockManager.OnButton = true;
				}
			}
			if (blockManager.CurrentBlock != blockManager.blockWheel)
			{
				currentY -= (squareButtonSize + margin + toolMargin);
				if (GUI.Button(new Rect(IHMLeft + borderMargin,
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexWheel, buttonStyle))
				{
					deploy = Deploy.Nothing;
					blockManager.CurrentTool = Tool.PlaceBlock;
					blockManager.CurrentBlock = blockManager.blockWheel;
					blockManager.OnButton = true;
				}
			}
			if (blockManager.CurrentBlock != blockManager.blockReactor)
			{
				currentY -= (squareButtonSize + margin + toolMargin);
				if (GUI.Button(new Rect(IHMLeft + borderMargin,
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), componentTexReactor, buttonStyle))
				{
					deploy = Deploy.Nothing;
					blockManager.CurrentTool = Tool.PlaceBlock;
					blockManager.CurrentBlock = blockManager.blockReactor;
					blockManager.OnButton = true;
				}
			}
		}
		// The badge covers the lower-left quarter of the button and slides in with it.
		GUI.DrawTexture(new Rect(IHMLeft + borderMargin, Screen.height - 0.5f * squareButtonSize + titleTimer * squareButtonSize, 0.5f * squareButtonSize, 0.5f * squareButtonSize), texNumbers[0]);
		
	}
	
	void manageGUITools()
	{
		if (blockManager.CurrentTool == Tool.DeleteBlock)
		{
			componentTexDelete = texDeleteSelected;
		}
		else
		{
			componentTexDelete = texDelete;
		}
		if (blockManager.CurrentTool == Tool.RotateBlock)
		{
			componentTexRotate = texRotateSelected;
		}
		else
		{
			componentTexRotate = texRotate;
		}
		if (blockManager.CurrentTool == Tool.PaintBlock)
		{
			componentTexPaint = texPaintSelected;
		}
		else
		{
			componentTexPaint = texPaint;
		}
		
		// Same slide-in position as the components column.
		int currentY = (int)(Screen.height - squareButtonSize + titleTimer * squareButtonSize);
		if (GUI.Button(new Rect(IHMLeft + borderMargin + horizontalMargin,
			                        currentY,
			                        squareButtonSize, squareButtonSize), componentTexRotate, buttonStyle))
		{
			toolRotateActivated = true;
		}
		// Rotate (column 1, key 2) and delete (column 3, key 4) select their tool at once and
		// close any open panel; they have no panel of their own.
		if (toolRotateActivated) 
		{
			toolRotateActivated = false;
			deploy = Deploy.Nothing;
			lastUsedTool = Tool.RotateBlock;
			blockManager.CurrentTool = Tool.RotateBlock;
			blockManager.OnButton = true;
		}
		GUI.DrawTexture(new Rect(IHMLeft + borderMargin + horizontalMargin,
			                        currentY + 0.5f * squareButtonSize,
			                        0.5f * squareButtonSize, 0.5f * squareButtonSize), texNumbers[1]);
		
		if (GUI.Button(new Rect(IHMLeft + borderMargin + 3 * horizontalMargin,
			                        currentY,
			                        squareButtonSize, squareButtonSize), componentTexDelete, buttonStyle))
		{
			toolDeleteActivated = true;
		}
		if (toolDeleteActivated) 
		{
			toolDeleteActivated = false;
			deploy = Deploy.Nothing;
			lastUsedTool = Tool.DeleteBlock;
			blockManager.CurrentTool = Tool.DeleteBlock;
			blockManager.OnButton = true;
		}
		GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 3 * horizontalMargin,
			                        currentY + 0.5f * squareButtonSize,
			                        0.5f * squareButtonSize, 0.5f * squareButtonSize), texNumbers[3]);
	}
	
	/// <summary>
	/// index must be 0 to 24, and Start must have filled the palette first, or colors is still
	/// null.
	/// </summary>
	public static Color GetColor(int index)
	{
		return colors[index];
	}
	
	/// <summary>
	/// True only for the alpha-0.6 entries, the last of each group of five.
	/// </summary>
	public static bool isTransparentColor(int index)
	{
		return colors[index].a < 1.0f;
	}
	
	void manageGUIColors()
	{
		if (smoothFactor < 1.0f && deploy == Deploy.Colors && Event.current.type == EventType.Repaint)
		{
			smoothFactor += Time.deltaTime * 1.5f;
		}
		if (smoothFactor >= 1.0f)
		{
			smoothFactor = 1.0f;
		}
		// The column shows the paint icon while PaintBlock is the current tool and the colour icon
		// otherwise.
		componentTexPaint = texColorSelected;
		
		if (blockManager.CurrentTool == Tool.PaintBlock)
		{
			componentTexPaint = texPaintSelected;
		}
		// The button is tinted with the current colour so it previews it, with the fade alpha
		// applied while titleTimer runs.
		GUI.color = colors[blockManager.CurrentColorIndex];
		if (titleTimer > 0.0f)
		{
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1.0f - 0.5f * titleTimer);
		}
		int currentY = (int)(Screen.height - squareButtonSize + titleTimer * squareButtonSize);
		if (state != GUIState.Help)
		{
			// Small trick to give feedback to the user that he missed the colors display!
			float animPos = currentY - 8.0f - 8.0f * Mathf.PingPong(Time.time, 0.5f);
			if ((lastUsedTool == Tool.PaintBlock) && (deploy != Deploy.Colors))
			{
				GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 2 * horizontalMargin + 0.5f * (squareButtonSize - texMenuArrow.width) ,
			  	 	    animPos, 
			    		texMenuArrow.width, texMenuArrow.height), texMenuArrow);
			}
		}
		if (GUI.Button(new Rect(IHMLeft + borderMargin + 2 * horizontalMargin,
			                        currentY,
			                        squareButtonSize, squareButtonSize), componentTexPaint, buttonStyle))
		{
			colorsActivated = true;
		}
		// Same rule as the components button: the first press selects PaintBlock, later presses
		// toggle the colour grid.
		if (colorsActivated)
		{
			colorsActivated = false;
			if (lastUsedTool == Tool.PaintBlock)
			{
				if (deploy != Deploy.Colors)
				{
					deploy = Deploy.Colors;
					smoothFactor = 0.0f; // start reveal animation
				}
				else
				{
					deploy = Deploy.Nothing;
				}
			}
			else
			{
				deploy = Deploy.Nothing;
				blockManager.CurrentTool = Tool.PaintBlock;
				lastUsedTool = Tool.PaintBlock;
			}
			blockManager.OnButton = true;
		}

		GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 2 * horizontalMargin,
			                        currentY + 0.5f * squareButtonSize,
			                        0.5f * squareButtonSize, 0.5f * squareButtonSize), texNumbers[2]);
		
		// color walks 0 to 24 while j walks rows from 4 down to 0, so group 0 is the top row. y =
		// height - (j + 2) * 54 - 20: at height 600 the top row sits at 256 and the bottom at 472.
		// x steps 54 from column 0, not from the colour button.
		int color = 0;
		if (deploy == Deploy.Colors)
		{
			for(int j = 4; j >= 0; j--)
			{
				for (int i = 0; i < 5; i++)
				{
					GUI.color = colors[color];
					if (titleTimer > 0)
					{
						GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1.0f - 0.5f * titleTimer);
					}
					// The current colour uses the selected frame; both frames are tinted with
					// their palette colour.
					if (color == blockManager.CurrentColorIndex)
					{
						if (GUI.Button(new Rect(IHMLeft + borderMargin + i * (squareButtonSize + margin),  Screen.height - (j + 2 ) * (squareButtonSize + margin) - menuMargin,
						                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texColorSelected, buttonStyle))
                        {
							blockManager.CurrentColorIndex = color;
							blockManager.OnButton = true;
							deploy = Deploy.Nothing;
						}
					}
					else
					{
						if (GUI.Button(new Rect(IHMLeft + borderMargin + i * (squareButtonSize + margin),  Screen.height - (j + 2 ) * (squareButtonSize + margin) - menuMargin,
						                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texColor, buttonStyle))
						{
							blockManager.CurrentColorIndex = color;
							blockManager.OnButton = true;
							deploy = Deploy.Nothing;
						}
					}
					color++;
				}
			}
		}
		// Puts back the plain editing fade tint, so later drawing is not left with the last
		// colour.
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f-0.5f * titleTimer);
	}
	
	void manageGUIPlayPause()
	{
		// A 28-pixel square centred horizontally, 27 pixels above the bottom edge.
		Rect playPauseRect = new Rect(0.5f * (Screen.width - smallButtonSize) , Screen.height - 27, 
			                          smallButtonSize, smallButtonSize);
		// Shown only while not paused: a 320 by 32 status bar from the toolbar's left edge acts as
		// a button calling PlayPause(false), and the pause icon is drawn over its centre.
		if (!BlocksManager.IsPaused())
		{
			if (GUI.Button(new Rect(IHMLeft ,
                                	Screen.height - 27, 
                                	320, 32), texStatusBar, string.Empty))
			{
				blockManager.PlayPause(false);
				blockManager.OnButton = true;
			}
			GUI.DrawTexture(playPauseRect, texPause);
		}
	}
	
	void manageGUIMenu()
	{
		if (smoothFactor < 1.0f && deploy == Deploy.Menu && Event.current.type == EventType.Repaint)
		{
			smoothFactor += Time.deltaTime * 1.5f;
		}
		if (smoothFactor >= 1.0f)
		{
			smoothFactor = 1.0f;
		}
		
		// Slides in by 54 pixels per unit of titleTimer rather than the 64 the other columns use.
		int currentY = (int)(Screen.height - squareButtonSize + titleTimer * (squareButtonSize + margin));
		if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin,
			                        currentY,
			                        squareButtonSize, squareButtonSize), texMenu, buttonStyle))
		{
			blockManager.OnButton = true;
			menuActivated = true;
		}
		// The menu toggles whatever tool is active, with no first press to switch tool.
		if (menuActivated) 
		{
			menuActivated = false;
			if (deploy != Deploy.Menu)
			{
				deploy = Deploy.Menu;
				smoothFactor = 0.0f; // start reveal animation
			}
			else
			{
				deploy = Deploy.Nothing;
			}
			blockManager.OnButton = true;
		}
		GUI.DrawTexture(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin,
			                        currentY + 0.5f * squareButtonSize,
			                        0.5f * squareButtonSize, 0.5f * squareButtonSize), texNumbers[4]);
		if (deploy == Deploy.Menu)
		{
			// Items stack from height - 74. Play and Load step a full 54; the later items step 54
			// * smoothFactor, so they start piled on Load and spread upward as the panel grows. At
			// height 600, fully grown: Play 472, Load 418, Save 364, New 310, Help! 256, Lost?
			// 202.
			currentY = Screen.height - squareButtonSize - margin - menuMargin;

			currentY -= (squareButtonSize + margin);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), texPlay, string.Empty))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				blockManager.PlayPause(true);
				blockManager.OnButton = true;
			}
			
			
			currentY -= (squareButtonSize + margin);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Load", menuItemStyle))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				// Load and Save both use savePath + saveDefaultName, so they read and write the
				// same name.
				ToySerializer.LoadFromFile(savePath + saveDefaultName, blockManager);
			}
			
			currentY -= (int)((squareButtonSize + margin) * smoothFactor);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Save", menuItemStyle))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				ToySerializer.SaveToFile(savePath + saveDefaultName);
			}
			currentY -= (int)((squareButtonSize + margin) * smoothFactor);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "New", menuItemStyle))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				// New clears the blocks and returns to the gallery to pick a starting toy.
				blockManager.Clear();
				state = GUIState.Gallery;
				ignoreThisClick = true;
			}
			currentY -= (int)((squareButtonSize + margin) * smoothFactor);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Help!", menuItemStyle))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				// Help! returns to the help screen; the next mouse release in Update then goes
				// back in game and activates BlocksManager again.
				state = GUIState.Help;
				ignoreThisClick = true;
			}
			currentY -= (int)((squareButtonSize + margin) * smoothFactor);
			if (GUI.Button(new Rect(IHMLeft + borderMargin + 4 * horizontalMargin, 
			                        currentY,
			                        squareButtonSize * smoothFactor, squareButtonSize * smoothFactor), "Lost?", menuItemStyle))
			{
				deploy = Deploy.Nothing;
				blockManager.OnButton = true;
				// Lost? calls CenterToNextBlock and closes the menu.
				blockManager.CenterToNextBlock();
			}
		}

	}
}
