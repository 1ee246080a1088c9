/*
 * Drives the Terrain3D form through Program.Run and checks what reaches the stub Device. Each test
 * calls the form's private Render, OnKeyDown and mouse handlers by reflection, then reads the
 * device's kept state or the form's own fields. Files are loaded by pressing Ctrl+O and answering
 * the file dialog inside its modal loop, so loading takes the same path a user would. View builds
 * the view matrix the form is expected to hold from azimuth, elevation and zoom, in the stub's
 * order where a * b applies a first.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Teren3D;
using Xunit;
using static Program;

public class Terrain3DTests
{
	/// <summary>
	/// Three vertices with heights -2.5, 0.5 and 3, so the colour clamps at both ends, and one
	/// triangle over them: a vertex count, the vertex lines, a triangle count, then the index
	/// lines.
	/// </summary>
	const string File = "3\n0 4 -2.5\n2 0 0.5\n1 2 3\n1\n0 1 2\n";

	/// <summary>
	/// Renders one frame first, so the device holds what this frame set and not what an earlier one
	/// left.
	/// </summary>
	static Device Frame(Form form)
	{
		Call(form, "Render");
		return Get<Device>(form, "device");
	}

	static void Key(Form form, Keys key)
	{
		Call(form, "OnKeyDown", new KeyEventArgs(key));
	}

	static void Mouse(Form form, string name, MouseButtons button, int x, int y, int delta)
	{
		Call(form, "On" + name, new MouseEventArgs(button, 0, x, y, delta));
	}

	/// <summary>
	/// Ctrl+O must open the dialog, or Answer returns false and the test fails; Answer types the
	/// new file's path into the name box and presses Open.
	/// </summary>
	static void Load(Form form, string file)
	{
		Assert.True(Answer(Get<OpenFileDialog>(form, "openDialog"), () => Key(form, Keys.Control | Keys.O),
			"openSaveButton", "fileNameComboBox", TerrainFile(file)));
	}

	/// <summary>
	/// Turns about Z by azimuth first, then about X by elevation, then moves by zoom along Z.
	/// </summary>
	static Matrix View(float azimuth, float elevation, float zoom)
	{
		return Matrix.RotationZ(azimuth) * Matrix.RotationX(elevation) * Matrix.Translation(0, 0, zoom);
	}

	[Fact]
	public void StartMakesTheDeviceOnTheFormAndClearsToGrey()
	{
		// A first frame with nothing loaded clears to grey and draws no vertices; the projection
		// uses a fixed aspect of 1, not the window's.
		Run(typeof(Terrain3D), form =>
		{
			Assert.Equal("Terén ve 3D", form.Text);
			Device device = Frame(form);
			Assert.Same(form, device.RenderWindow);
			Assert.Equal(new object[] { Cull.None, false, true },
				new object[] { device.RenderState.CullMode, device.RenderState.Lighting, device.RenderState.ZBufferEnable });
			Assert.Equal(Matrix.PerspectiveFovLH((float)(Math.PI / 4), 1, 0.5f, 10), device.Transform.Projection);
			Assert.Equal(Matrix.Identity, device.Transform.World);
			Assert.Equal(Color.Gray, device.ClearColor);
			Assert.Null(device.DrawnVertices);
		});
	}

	[Fact]
	public void CtrlOReadsTheChosenFileAndDrawsIt()
	{
		Run(typeof(Terrain3D), form =>
		{
			// Plain O, without Control, must open no dialog; Answer then returns false as soon as
			// open() comes back.
			Assert.False(Answer(Get<OpenFileDialog>(form, "openDialog"), () => Key(form, Keys.O), "cancelButton"));
			Load(form, File);
			Device device = Frame(form);
			var v = (CustomVertex.PositionColored[])device.DrawnVertices;
			// Positions reach the device as read: X, Y and Z of vertices 0 and 2 match the file's
			// three columns.
			Assert.Equal(new[] { 0f, 4f, -2.5f, 1f, 2f, 3f }, new[] { v[0].X, v[0].Y, v[0].Z, v[2].X, v[2].Y, v[2].Z });
			// Green by the height z: (2 + z) * 100, clamped to 0..255.
			Assert.Equal(new[] { 0, 250, 255 }.Select(g => Color.FromArgb(0, g, 0).ToArgb()), v.Select(p => p.Color));
			Assert.Equal(new[] { 0, 1, 2 }, Get<int[]>(form, "indices"));
			Assert.Equal(PrimitiveType.TriangleList, device.DrawnType);
			Assert.Equal(new[] { 3, 1 }, new[] { device.DrawnVertexCount, device.DrawnPrimitiveCount });

			// A file that breaks off in its triangles is not drawn, and can be mended and read again.
			string broken = TerrainFile("4\n0 0 0\n1 0 0\n0 1 0\n1 1 1\n2\n0 1 2\n1 3\n");
			// Reflection wraps the read error in TargetInvocationException; the frame after it
			// must not draw whatever the vertices field now holds.
			Assert.Throws<System.Reflection.TargetInvocationException>(() => Call(form, "ReadTriangles", broken));
			Assert.NotSame(Get<object>(form, "vertices"), Frame(form).DrawnVertices);
			System.IO.File.WriteAllText(broken, File);
			// Reading the mended file at the same path makes the frame draw the vertices array
			// again.
			Call(form, "ReadTriangles", broken);
			Assert.Same(Get<object>(form, "vertices"), Frame(form).DrawnVertices);
		});
	}

	[Fact]
	public void WTogglesWireframe()
	{
		Run(typeof(Terrain3D), form =>
		{
			Load(form, File);
			// Each W flips the fill mode between wireframe and solid, seen in the next frame.
			Key(form, Keys.W);
			Assert.Equal(FillMode.WireFrame, Frame(form).RenderState.FillMode);
			Key(form, Keys.W);
			Assert.Equal(FillMode.Solid, Frame(form).RenderState.FillMode);
		});
	}

	[Fact]
	public void NDrawsTheNormalizedCopyOfTheSurfaceLoaded()
	{
		Run(typeof(Terrain3D), form =>
		{
			// With no surface N only flips the flag; a surface loaded later is drawn normalized.
			Key(form, Keys.N);
			// N with nothing loaded leaves normVertices null, but the flag stays on for the next
			// load.
			Assert.Null(Get<object>(form, "normVertices"));
			Load(form, File);
			var v = (CustomVertex.PositionColored[])Frame(form).DrawnVertices;
			// The frame draws the very array held in normVertices.
			Assert.Same(Get<object>(form, "normVertices"), v);
			// Bounds come from the raw file: X 0..2, Z -2.5..3, so the centre is (1, 2, 0.25) and
			// vertex 0 (0, 4, -2.5) becomes (-1, 2, -2.75) / 5.5 below.
			Assert.Equal(new[] { 0f, 2f, -2.5f, 3f }, new[] { "minX", "maxX", "minZ", "maxZ" }.Select(f => Get<float>(form, f)));
			// The box 2 x 4 x 5.5 is centred on the origin and scaled by 1 / 5.5.
			Assert.Equal(new[] { -1 / 5.5f, 2 / 5.5f, -0.5f }, new[] { v[0].X, v[0].Y, v[0].Z });
			// Vertex 2 keeps the green of its raw height 3, (2 + 3) * 100 clamped to 255; its
			// normalized height 2.75 / 5.5 = 0.5 would give 250.
			Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), v[2].Color);

			Key(form, Keys.N);
			// A second N goes back to drawing the raw vertices array.
			Assert.Same(Get<object>(form, "vertices"), Frame(form).DrawnVertices);

			// A second file, loaded while N is off, gets its own normalized copy when N is pressed.
			Load(form, "4\n0 0 0\n10 0 0\n0 10 0\n0 0 1\n2\n0 1 2\n1 2 3\n");
			Key(form, Keys.N);
			v = (CustomVertex.PositionColored[])Frame(form).DrawnVertices;
			// Box 10 x 10 x 1 centred at (5, 5, 0.5) with largest side 10, so vertex 0 (0, 0, 0)
			// gives (-0.5, -0.5, -0.05); the copy has all four new vertices, not the first file's
			// three.
			Assert.Equal(new[] { -0.5f, -0.5f, -0.05f }, new[] { v[0].X, v[0].Y, v[0].Z });
			Assert.Equal(4, v.Length);
		});
	}

	[Fact]
	public void LeftDragTurnsTheViewWithinTwoPi()
	{
		Run(typeof(Terrain3D), form =>
		{
			// A move with no button only sets where the next drag starts; the view stays at
			// azimuth 0, elevation 0, zoom 2.
			Mouse(form, "MouseMove", MouseButtons.None, 100, 100, 0);
			Assert.Equal(View(0, 0, 2), Frame(form).Transform.View);
			// 40 pixels right and down: azimuth 1, elevation -1 wrapped to 2π - 1.
			Mouse(form, "MouseMove", MouseButtons.Left, 140, 140, 0);
			// So a drag turns one radian per 40 pixels, and a downward drag lowers the elevation.
			Assert.Equal(View(1, (float)(2 * Math.PI) - 1, 2), Frame(form).Transform.View);
			// A right-button drag, even back to (0, 0), leaves the view as it was.
			Mouse(form, "MouseMove", MouseButtons.Right, 0, 0, 0);
			Assert.Equal(View(1, (float)(2 * Math.PI) - 1, 2), Frame(form).Transform.View);
		});
	}

	[Fact]
	public void WheelZoomsTheView()
	{
		Run(typeof(Terrain3D), form =>
		{
			// A wheel delta of 120 moves the zoom from 2 to 2.5.
			Mouse(form, "MouseWheel", MouseButtons.None, 0, 0, 120);
			Assert.Equal(View(0, 0, 2.5f), Frame(form).Transform.View);
		});
	}

	[Fact]
	public void ClosingTheWindowEndsTheLoopAndReleasesTheDevice()
	{
		// The device is read inside the script; Run closes the form after it, and once Main has
		// returned the device must be released.
		Device device = null;
		Run(typeof(Terrain3D), form => device = Get<Device>(form, "device"));
		Assert.True(device.Disposed);
	}
}
