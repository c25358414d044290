/*
 * Drives the editing tools through the Scene helper in the order a player's input arrives. Each
 * test starts a fresh scene in edit mode, enters keys, taps slot 0 or projected world points, and
 * checks the toy's blocks by grid cell, along with their bodies, joints, transforms, colours and
 * shaders. Cubes are unit cells centred on whole numbers and the ground's top is at y -1.5, so a
 * point half a unit from a block's centre lies on one of its faces.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The editing tools, used as a player uses them: block type, place, rotate, paint and delete.
/// </summary>
public class EditingTests {
	
	[Fact]
	public void KeyOneOpensTheListOfBlocksAndEachKindCanBePicked()
	{
		Scene s = new Scene().Edit();
		// Before key 1 no entry of the block list is drawn, so Press can only find one once the
		// list is open.
		Assert.DoesNotContain(GUI.drawn, d => d.StartsWith("demiCube ("));
		s.Enter("key Alpha1");
		s.Press("demiCube");
		Assert.Same(s.Blocks.blockDemicube, s.Blocks.CurrentBlock);
		
		// Choose reopens the list through slot 0, and each pick makes that kind's template the
		// current block.
		s.Choose("wheel");
		Assert.Same(s.Blocks.blockWheel, s.Blocks.CurrentBlock);
		s.Choose("reactor");
		Assert.Same(s.Blocks.blockReactor, s.Blocks.CurrentBlock);
		s.Choose("cube");
		Assert.Same(s.Blocks.blockBase, s.Blocks.CurrentBlock);
	}
	
	[Fact]
	public void TwoTapsOnTheGroundPlaceACubeAndATapOnItsFaceAddsACubeToItsBody()
	{
		Scene s = new Scene().Edit();
		// The first tap on a ground cell only selects it. Nothing is placed until the same point
		// is tapped again, and then the cube lands half a unit above, at y -1.
		s.Click(new Vector3(0, -1.5f, -2));
		Assert.Empty(s.Toy());
		s.Click(new Vector3(0, -1.5f, -2));
		Block first = s.At(0, -1, -2);
		Assert.Equal(BlockType.Base, first.blockType);
		
		// The point (0, -0.5, -2) is the top face of that cube. One tap there adds a cube above it
		// under the same parent, whose body mass is the sum of the two unit masses, 2.
		s.Click(new Vector3(0, -0.5f, -2));
		Block second = s.At(0, 0, -2);
		Assert.NotNull(second);
		Assert.Same(first.transform.parent, second.transform.parent);
		Assert.Equal(2f, Scene.Body(first).mass);
		Assert.Equal(new[] {second}, first.neighbors);
	}
	
	[Fact]
	public void ATapWithNothingInReachPlacesAlongTheRay()
	{
		Scene s = new Scene().Edit();
		// The ray through the centre of the screen from the starting camera meets no box, so the
		// block lands on that ray at the origin and still gets a body.
		s.Enter("click 400 300");
		Assert.NotNull(s.At(0, 0, 0));
		Assert.NotNull(Scene.Body(s.At(0, 0, 0)));
	}
	
	[Fact]
	public void AWheelOnACubeIsJointedFreeToSpinAndTheJointIsRebuiltWhenACubeJoinsThatBody()
	{
		Scene s = new Scene().Edit();
		// The wheel's body carries exactly one joint, to the cube's body, and that joint is free
		// only about y.
		Block wheel = s.CubeWithWheelInFront(), cube = s.At(0, -1, -2);
		Assert.Equal(new[] {Scene.Body(cube)}, Scene.Joints(wheel));
		Assert.Equal(ConfigurableJointMotion.Free, wheel.GetComponent<ConfigurableJoint>().angularYMotion);
		Assert.Equal(ConfigurableJointMotion.Locked, wheel.GetComponent<ConfigurableJoint>().angularXMotion);
		
		s.Choose("cube");
		// Here the top face is tapped twice before the cube appears at (0, 0, -2).
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, -0.5f, -2));
		Block top = s.At(0, 0, -2);
		Assert.Same(Scene.Body(cube), Scene.Body(top));
		// Growing the body leaves the wheel with a single joint to it, not one joint per cube.
		Assert.Equal(new[] {Scene.Body(cube)}, Scene.Joints(wheel));
		Assert.Equal(ConfigurableJointMotion.Free, wheel.GetComponent<ConfigurableJoint>().angularYMotion);
	}
	
	[Fact]
	public void PlacementIsRefusedOnATakenCellAndUnderTheGround()
	{
		Scene s = new Scene().Edit();
		s.CubeWithWheelInFront();
		// The ground just before the wheel is the cell the wheel takes.
		s.Choose("cube");
		s.TapGround(0, -3.3f);
		// Both ground taps are refused, so the toy still holds only the cube and the wheel.
		Assert.Equal(2, s.Toy().Count);
		
		// Seen from inside the ground, the bottom face of the cube.
		s.Click(new Vector3(0, -1, -2));
		// Q frees the camera, so its transform can be set by hand.
		s.Enter("key Q");
		// From (0, -2, -2.5), pitched up 45 degrees, the centre ray rises half a unit while moving
		// half a unit forward. It therefore meets y -1.5 at z -2, the centre of the cube's bottom
		// face. The cell below, (0, -2, -2), is under the ground and is refused.
		Camera.main.transform.position = new Vector3(0, -2, -2.5f);
		Camera.main.transform.rotation = Quaternion.Euler(-45, 0, 0);
		s.Enter("click 400 300");
		Assert.Equal(2, s.Toy().Count);
		Assert.Null(s.At(0, -2, -2));
	}
	
	[Fact]
	public void KeyTwoTurnsADemiCubeAQuarterTurn()
	{
		Scene s = new Scene().Edit();
		s.Enter("key Alpha1");
		s.Press("demiCube");
		Block demi = s.TapGround(0, -2);
		Vector3 up = demi.transform.up;
		// Key 2 is the rotate tool. A tap on the demi-cube's top face turns it a quarter turn so
		// that its right axis takes the old up, and InitialRotation follows the new rotation.
		s.Enter("key Alpha2");
		s.Click(new Vector3(0, -0.5f, -2));
		Assert.True(demi.transform.right == up);
		Assert.Equal(demi.transform.rotation, demi.InitialRotation);
	}
	
	[Fact]
	public void RotatingFlipsAWheelsDriveWithItsScaleAndTurnsAReactorKeepingItsJoints()
	{
		Scene s = new Scene().Edit();
		Block wheel = s.CubeWithWheelInFront(), cube = s.At(0, -1, -2);
		// Placed on the cube's front, the wheel starts with a drive torque of -40 about y and a
		// depth scale of 1.75. A tap on it with the rotate tool negates both.
		Assert.Equal(-40f, wheel.memoryRelativeTorque.y);
		Assert.Equal(1.75f, wheel.transform.localScale.z);
		s.Enter("key Alpha2");
		s.Click(new Vector3(0, -1, -3.125f));
		Assert.Equal(40f, wheel.memoryRelativeTorque.y);
		Assert.Equal(-1.75f, wheel.transform.localScale.z);
		
		// A tap on slot 0 leaves the rotate tool before Choose taps it again to open the list.
		s.Enter("click 276 568");
		s.Choose("reactor");
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, -0.5f, -2));
		Block reactor = s.At(0, 0, -2);
		// The cube's body holds one joint, connected to the reactor's own body.
		Assert.Equal(new[] {reactor.rigidbody}, Scene.Joints(cube));
		Vector3 thrust = reactor.transform.up;
		// Turning the reactor changes its thrust axis but keeps both the reactor's joints and the
		// wheel's joints as they were.
		s.Enter("key Alpha2");
		s.Click(new Vector3(0, 0.5f, -2));
		Assert.False(reactor.transform.up == thrust);
		Assert.Equal(reactor.transform.rotation, reactor.InitialRotation);
		Assert.Equal(new[] {reactor.rigidbody}, Scene.Joints(cube));
		Assert.Equal(new[] {Scene.Body(cube)}, Scene.Joints(wheel));
		
		// Playing copies the flipped remembered torque, now +40, into the wheel's constant force.
		s.Enter("key Return");
		Assert.Equal(new Vector3(0, 40, 0), wheel.constantForce.relativeTorque);
	}
	
	[Fact]
	public void KeyThreeTwiceOpensThePaletteAndATappedBlockTakesTheColour()
	{
		Scene s = new Scene().Edit();
		Block cube = s.TapGround(0, -2);
		// The first key 3 selects the paint tool and the second opens the palette.
		s.Enter("key Alpha3");
		Assert.Equal(Tool.PaintBlock, s.Blocks.CurrentTool);
		s.Enter("key Alpha3");
		// Index 5 is the first cell of the second row, tapped at (276, 342).
		s.PickColour(5);
		s.Click(new Vector3(0, -0.5f, -2));
		Assert.Equal(5, cube.ColorIndex);
		// Only the block's own material changes; the cube template keeps its green of 1.
		Assert.Equal(0f, cube.GetComponent<Renderer>().material.color.g);
		Assert.Equal(1f, s.Blocks.blockBase.GetComponent<Renderer>().material.color.g);
	}
	
	[Fact]
	public void ASeeThroughColourSwitchesTheShaderAndAnOpaqueOneSwitchesItBack()
	{
		Scene s = new Scene().Edit();
		Block cube = s.TapGround(0, -2);
		Material material = cube.GetComponent<Renderer>().material;
		// The same material object is checked after each paint, so the shader is swapped on it in
		// place. Colour 4 gives the see-through shader, and colour 0 gives Diffuse again.
		s.Enter("key Alpha3", "key Alpha3");
		s.PickColour(4);
		s.Click(new Vector3(0, -0.5f, -2));
		Assert.Equal("Transparent/VertexLit", material.shader.name);
		// The paint tool is still current, so a single key 3 opens the palette.
		s.Enter("key Alpha3");
		s.PickColour(0);
		s.Click(new Vector3(0, -0.5f, -2));
		Assert.Equal("Diffuse", material.shader.name);
	}
	
	[Fact]
	public void KeyFourAndATapDeleteABlockAndATapOnTheGroundDeletesNothing()
	{
		Scene s = new Scene().Edit();
		Block cube = s.TapGround(0, -2);
		s.TapGround(1, -2);
		s.Enter("key Alpha4");
		// With the delete tool, a tap on the ground removes nothing.
		s.TapGround(2, -2);
		Assert.Equal(2, s.Toy().Count);
		// The first tap selects the cube and the second deletes it. The destroyed block tests
		// false, and its neighbour's list no longer names it.
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, -0.5f, -2));
		Assert.False(cube);
		Assert.Equal(new[] {s.At(1, -1, -2)}, s.Toy());
		Assert.Empty(s.At(1, -1, -2).neighbors);
	}
	
	[Fact]
	public void TheDeleteKeyOnTheMiddleOfThreeCubesSplitsTheirBodyInTwo()
	{
		Scene s = new Scene().Edit();
		Block bottom = s.TapGround(0, -2);
		// Each tap on the last cube's top face stacks one more cube, giving cubes at y -1, 0 and 1
		// in one body.
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, 0.5f, -2));
		Block middle = s.At(0, 0, -2), top = s.At(0, 1, -2);
		Assert.Same(Scene.Body(bottom), Scene.Body(top));
		
		// (0, 0, -2.5) is the middle cube's front face, and the tap selects that cube for the
		// Delete key.
		s.Click(new Vector3(0, 0, -2.5f));
		s.Enter("key Delete");
		Assert.False(middle);
		Assert.NotNull(Scene.Body(bottom));
		Assert.NotNull(Scene.Body(top));
		Assert.NotSame(Scene.Body(bottom), Scene.Body(top));
		// The split leaves bottom and top as one-cube bodies, so top's mass is 1.
		Assert.Equal(1f, Scene.Body(top).mass);
		Assert.Empty(bottom.neighbors);
	}
	
	[Fact]
	public void DeletingACubeRejointsTheWheelToThePartStillConnected()
	{
		Scene s = new Scene().Edit();
		Block bottom = s.TapGround(0, -2);
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, 0.5f, -2));
		Block top = s.At(0, 1, -2);
		s.Choose("wheel");
		// The wheel sits on the top cube's top face but is jointed to the shared body, which is
		// reached here through bottom.
		s.Click(new Vector3(0, 1.5f, -2));
		Block wheel = s.At(0, 2, -2);
		Assert.Equal(new[] {Scene.Body(bottom)}, Scene.Joints(wheel));
		
		s.Click(new Vector3(0, 0, -2.5f));
		s.Enter("key Delete");
		// After the split, the wheel's joint moves to the body of the top cube, the one it
		// touches.
		Assert.Equal(new[] {Scene.Body(top)}, Scene.Joints(wheel));
		Assert.NotSame(Scene.Body(bottom), Scene.Body(top));
	}
	
	[Fact]
	public void ASecondDeleteJointsNothingThatAnEarlierDeleteRejointed()
	{
		Scene s = new Scene().Edit();
		Block wheel = s.CubeWithWheelInFront(), cube = s.At(0, -1, -2);
		s.Choose("cube");
		// A cube on the wheel's front is a body of its own, jointed to the wheel.
		s.Click(new Vector3(0, -1, -3.125f));
		Block front = s.At(0, -1, -4);
		// The tap on front's top face and the Delete key act on the selected block. Afterwards,
		// front's body must still hold exactly one joint, to the wheel.
		s.Click(new Vector3(0, -0.5f, -4));
		s.Enter("key Delete");
		Assert.Equal(new[] {wheel.rigidbody}, Scene.Joints(front));
		
		// The same steps are repeated on the cube. The delete must leave the cube's body with no
		// joint, and the wheel keeps its one joint to it.
		s.Click(new Vector3(0, -0.5f, -2));
		s.Click(new Vector3(0, -0.5f, -2));
		s.Enter("key Delete");
		Assert.Empty(Scene.Joints(cube));
		Assert.Equal(new[] {Scene.Body(cube)}, Scene.Joints(wheel));
	}
}
