/*
 * Walks the screens and play through the Scene helper: title, gallery, help overlay, editing, play
 * and pause, the menu, saving and loading, and the camera. Checks read the last frame's text from
 * Show, the GUI state, the camera manager and the blocks manager. Describe turns a toy into sorted
 * text so that two toys can be compared whole. The save tests share the file myToy in the working
 * directory and delete it first, so no earlier save is picked up.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The screens, the gallery toys, play and pause, the menu and the camera, as a player meets them.
/// </summary>
public class GameTests {
	
	[Fact]
	public void AClickOnTheTitleOpensTheGalleryAndAPickShowsHelpUntilAClickStartsEditing()
	{
		Scene s = new Scene();
		// The title starts paused. A tap at the centre of the screen opens the gallery, whose
		// entries are 128 pixels wide.
		Assert.StartsWith("gui Title paused True", s.play.Show());
		Assert.Contains("  draw click-to-start (", s.play.Show());
		s.Enter("click 400 300");
		Assert.Equal(GUIState.Gallery, s.play.guiManager.State);
		Assert.Contains("  draw Devil (x:592, y:240, width:128, height:120)", s.play.Show());
		// x 144 is the first gallery entry, the empty toy; Edit taps 144 + 128 times the entry
		// number.
		s.Enter("click 144 300");
		Assert.Equal(GUIState.Help, s.play.guiManager.State);
		Assert.Contains("  draw help-screen-large (", s.play.Show());
		// A tap in the help overlay starts editing.
		s.Enter("click 400 100");
		Assert.Equal(GUIState.InGame, s.play.guiManager.State);
		Assert.Empty(s.Toy());
		s.TapGround(0, -2);
		// The new cube sits at (0, -1, -2) with colour 0 and the Diffuse shader.
		Assert.Contains("  block 0 Base at (0.00, -1.00, -2.00) rot (270.00, 0.00, 0.00) colour 0 shader Diffuse body #", s.play.Show());
	}
	
	[Fact]
	public void EachGalleryEntryLoadsItsToy()
	{
		// Entry 0 is empty, and each string lists the block kinds in the toy's order.
		string[] toys = {"", "Base Base Base Base Base Base Base Base Wheel Wheel Wheel Wheel",
			"Base Base Base Base DemiCube DemiCube DemiCube Reactor Reactor Reactor",
			"Base Base Base Base Base Base DemiCube Wheel", "DemiCube DemiCube DemiCube DemiCube DemiCube DemiCube DemiCube"};
		for (int entry = 0; entry < toys.Length; entry++) {
			// Entry 4, for example, is tapped at 144 + 128 * 4 = 656.
			Scene s = new Scene().Edit(entry);
			Assert.Equal(toys[entry], string.Join(" ", s.Toy().Select(b => b.blockType)));
		}
	}
	
	[Fact]
	public void TheTrucksCubesAreOneBodyAndEachWheelIsJointedToIt()
	{
		Scene s = new Scene().Edit(1);
		Rigidbody body = Scene.Body(s.At(0, 0, 0));
		// Eight unit cubes give the shared body its mass of 8.
		Assert.Equal(8f, body.mass);
		Assert.All(s.Toy().Where(b => b.blockType == BlockType.Base), b => Assert.Same(body, Scene.Body(b)));
		Assert.All(s.Toy().Where(b => b.blockType == BlockType.Wheel), b => Assert.Equal(new[] {body}, Scene.Joints(b)));
		// The wheels at z -1 and z 2 on the x 1 side drive with opposite signs.
		Assert.Equal(-40f, s.At(1, 0, -1).memoryRelativeTorque.y);
		Assert.Equal(40f, s.At(1, 0, 2).memoryRelativeTorque.y);
	}
	
	[Fact]
	public void ReturnPlaysWithGravityAndDrivesOnAndTheCameraFollowsAndPausePutsTheToyBack()
	{
		Scene s = new Scene().Edit(1);
		Block wheel = s.At(-1, 0, -1), cube = s.At(0, 0, 0);
		// (-1, 0, -1.125) is a point on the wheel. While editing, the wheel has no gravity and its
		// force is off.
		s.Click(new Vector3(-1, 0, -1.125f));
		Assert.False(wheel.rigidbody.useGravity);
		Assert.False(wheel.constantForce.enabled);
		
		s.Enter("key Return");
		Assert.False(BlocksManager.IsPaused());
		Assert.True(Scene.Body(cube).useGravity);
		Assert.True(wheel.rigidbody.useGravity);
		Assert.True(wheel.constantForce.enabled);
		Assert.Equal(new Vector3(0, -40, 0), wheel.constantForce.relativeTorque);
		// The camera follows the selected wheel, because its target is parented to the wheel.
		Assert.Same(wheel.transform, s.play.cameraManager.target.parent);
		Assert.Contains("  draw status-bar (", s.play.Show());
		
		// Moving the aggregate during play shows that pausing puts each block back in its place,
		// here (0, 0, 0), and unparents the camera target.
		cube.transform.parent.position = new Vector3(0, -3, 0);
		s.Enter("key Space");
		Assert.True(BlocksManager.IsPaused());
		Assert.False(Scene.Body(cube).useGravity);
		Assert.False(wheel.constantForce.enabled);
		Assert.Equal(new Vector3(0, 0, 0), cube.transform.position);
		Assert.Null(s.play.cameraManager.target.parent);
	}
	
	[Fact]
	public void TheMenusPlayStartsAndTheStatusBarPauses()
	{
		Scene s = new Scene().Edit(2);
		// Key 5 opens the menu. Its play button starts play the way Return does, and tapping the
		// status bar pauses.
		s.Enter("key Alpha5");
		s.Press("play-button");
		Assert.False(BlocksManager.IsPaused());
		Assert.True(s.At(0, 0, -2).constantForce.enabled);
		s.Press("status-bar");
		Assert.True(BlocksManager.IsPaused());
		Assert.False(s.At(0, 0, -2).constantForce.enabled);
	}
	
	static string Describe(Scene s)
	{
		// Builds one line per block: kind, position, angles, colour, remembered torque, scale and
		// the joint count of its body. The lines are sorted so that the toy's order does not
		// matter.
		return string.Join("\n", s.Toy().Select(b => b.blockType + " " + b.transform.position + " " + b.transform.eulerAngles
			+ " " + b.ColorIndex + " " + b.memoryRelativeTorque.y + " " + b.transform.localScale + " " + Scene.Joints(b).Length).OrderBy(d => d));
	}
	
	[Fact]
	public void SaveNewAndLoadBringBackTheToyBuiltByHand()
	{
		File.Delete("myToy");
		Scene s = new Scene().Edit();
		Block cube = s.TapGround(0, -2);
		s.Click(new Vector3(0, -0.5f, -2));
		s.Choose("wheel");
		// (0, 0, -2.5) is the front face of the second cube, so the wheel lands at (0, 0, -3).
		s.Click(new Vector3(0, 0, -2.5f));
		// Turning the wheel flips its remembered torque and its scale.
		s.Enter("key Alpha2");
		s.Click(new Vector3(0, 0, -3.125f));
		// Colour 14, the fifth cell of the third row, is a see-through colour, as the shader check
		// after Load shows.
		s.Enter("key Alpha3", "key Alpha3");
		s.PickColour(14);
		s.Click(new Vector3(0, 0.5f, -2));
		s.Click(new Vector3(0, 0.5f, -2));
		string built = Describe(s);
		
		s.Enter("key Alpha5");
		s.Press("Save");
		Assert.True(File.Exists("myToy"));
		s.Enter("key Alpha5");
		s.Press("New");
		Assert.Equal(GUIState.Gallery, s.play.guiManager.State);
		Assert.Empty(s.Toy());
		// After New the gallery opens. x 528 picks entry 3, the next tap closes the help and key 5
		// opens the menu, so Load replaces that toy with the saved one.
		s.Enter("click 528 300", "click 400 100", "key Alpha5");
		s.Press("Load");
		Assert.Equal(built, Describe(s));
		// Load also rebuilds the wheel's joint and the shared body, not only the values Describe
		// compares.
		Assert.Equal(new[] {Scene.Body(s.At(0, -1, -2))}, Scene.Joints(s.At(0, 0, -3)));
		Assert.Same(Scene.Body(s.At(0, -1, -2)), Scene.Body(s.At(0, 0, -2)));
		Assert.Equal("Transparent/VertexLit", s.At(0, 0, -2).GetComponent<Renderer>().material.shader.name);
	}
	
	[Fact]
	public void LoadWithNothingSavedLeavesTheSceneAsItIs()
	{
		// With no file present, Load leaves the truck as it is.
		File.Delete("myToy");
		Scene s = new Scene().Edit(1);
		string truck = Describe(s);
		s.Enter("key Alpha5");
		s.Press("Load");
		Assert.Equal(truck, Describe(s));
	}
	
	[Fact]
	public void TheCameraOrbitsTurnsZoomsAndZoomsBackToTheFocusDistanceAfterATap()
	{
		Scene s = new Scene().Edit();
		s.TapGround(0, -2);
		Transform camera = Camera.main.transform;
		Vector3 start = camera.position;
		// Each line runs a second of frames. Holding with Mouse X at 0.1 orbits the camera round
		// to x below -1 while it stays 10 units from the origin.
		s.Enter("hold", "axis Mouse X 0.1", "axis Mouse X 0", "release");
		Assert.True(camera.position.x < -1);
		Assert.Equal(10f, camera.position.magnitude, 2);
		
		Vector3 orbited = camera.position;
		// The Horizontal axis turns the camera back the other way.
		s.Enter("axis Horizontal 0.1", "axis Horizontal 0");
		Assert.True(camera.position.x > orbited.x + 1);
		
		// Scrolling in by 0.1 brings the camera to 4 units, and scrolling out by 0.05 takes it
		// beyond 15.
		s.Enter("axis Mouse ScrollWheel 0.1", "axis Mouse ScrollWheel 0");
		Assert.Equal(4f, camera.position.magnitude, 2);
		s.Enter("axis Mouse ScrollWheel -0.05", "axis Mouse ScrollWheel 0");
		Assert.True(camera.position.magnitude > 15);
		// Tapping the cube brings the distance back to 10.
		s.Click(s.At(0, -1, -2).transform.position);
		Assert.Equal(10f, camera.position.magnitude, 1);
	}
	
	[Fact]
	public void QTogglesTheFreeCameraAndTheTopRightIcon()
	{
		Scene s = new Scene().Edit();
		Assert.Contains("  draw magnet (x:736, y:0, width:64, height:64)", s.play.Show());
		// Q switches to the free camera, and the top right icon at x 736, which is 800 minus 64,
		// changes from magnet to camera.
		s.Enter("key Q");
		Assert.Equal(CameraMode.Quake, s.play.cameraManager.Mode);
		Assert.Contains("  draw camera (x:736, y:0, width:64, height:64)", s.play.Show());
		Vector3 start = Camera.main.transform.position;
		// In that mode, the Vertical axis moves the camera forward along z by more than 2 within a
		// second.
		s.Enter("axis Vertical 0.2", "axis Vertical 0");
		Assert.True(Camera.main.transform.position.z > start.z + 2);
		s.Enter("key Q");
		Assert.Equal(CameraMode.Track, s.play.cameraManager.Mode);
		Assert.Contains("  draw magnet (", s.play.Show());
	}
	
	[Fact]
	public void LostMovesTheSelectorFromBlockToBlock()
	{
		Scene s = new Scene().Edit(3);
		s.Enter("key Alpha5");
		// Each press of Lost? moves the selector to a block, and a second press moves it to
		// another one.
		s.Press("Lost?");
		Vector3 first = s.Blocks.selector.position;
		Assert.NotNull(s.Blocks.GetSelectedBlock());
		s.Enter("key Alpha5");
		s.Press("Lost?");
		Assert.NotNull(s.Blocks.GetSelectedBlock());
		Assert.True(s.Blocks.selector.position != first);
	}
	
	[Fact]
	public void HelpShowsTheOverlayAgainUntilAClick()
	{
		Scene s = new Scene().Edit();
		s.Enter("key Alpha5");
		// Help! in the menu brings the overlay back, and a tap closes it.
		s.Press("Help!");
		Assert.Equal(GUIState.Help, s.play.guiManager.State);
		s.Enter("click 400 100");
		Assert.Equal(GUIState.InGame, s.play.guiManager.State);
	}
}
