/*
 * Drives the terrainViewer mainForm through Program.Run: tests call its private loadTerrain,
 * renderFrame and OnKeyDown by reflection, click its buttons and set its check and radio boxes.
 * They then read the form's fields or what the stub Device kept from the frame just rendered.
 * Loaded data is read back out of the stub buffers, whose Lock returns their own array and whose
 * private data field holds the indices. Keys go both to the form and to single controls, and the
 * view must move whichever one gets them.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using terrainViewer;
using Xunit;
using static Program;

public class TerrainViewerTests
{
	/// <summary>
	/// Heights -2.5, 0.5 and 3 sit in the third column, and the first two columns differ from them,
	/// so a swap of axes shows in the checks.
	/// </summary>
	const string File = "3\n1 2 -2.5\n4 5 0.5\n7 8 3\n1\n0 1 2\n";

	/// <summary>
	/// Renders once, then returns the device holding that frame's state.
	/// </summary>
	static Device Frame(Form form)
	{
		Call(form, "renderFrame");
		return Get<Device>(form, "device");
	}

	static void Load(Form form)
	{
		Call(form, "loadTerrain", TerrainFile(File));
	}

	static void Key(Form form, string control, Keys key)
	{
		Call(control == null ? form : Get<Control>(form, control), "OnKeyDown", new KeyEventArgs(key));
	}

	[Fact]
	public void StartBuildsTheFormAndTheDeviceOnThePanel()
	{
		Run(typeof(mainForm), form =>
		{
			Assert.Equal("Terrain Viewer (Jan Novak, X00000)", form.Text);
			// Eight controls in this order, the last one with empty text.
			Assert.Equal(new[] { "NumPad Arrows - LookAt Point  Moving NumPad Plus/Minus - Zooming In/Out NumPad 5 - Reset View",
				"Rotate", "Background Color", "Show Solid", "Show Lines", "Show Points", "Load Terrain", "" },
				form.Controls.Cast<Control>().Select(c => c.Text));
			// The device renders into drawPanel, not into the form itself; the eye starts at (0,
			// 10, -20), looking at the origin.
			Assert.Same(Get<Panel>(form, "drawPanel"), Frame(form).RenderWindow);
			Assert.Equal(new Vector3(0, 10, -20), Get<Vector3>(form, "eyePosition"));
			Assert.Equal(new Vector3(0, 0, 0), Get<Vector3>(form, "destPosition"));
		});
	}

	[Fact]
	public void LoadTerrainReadsTheChosenFileAndCancelLoadsNothing()
	{
		Run(typeof(mainForm), form =>
		{
			OpenFileDialog dialog = Get<OpenFileDialog>(form, "openFileDialog");
			Button load = Get<Button>(form, "loadButton");
			// Cancel must still show the dialog, and must leave vertexBuffer null.
			Assert.True(Answer(dialog, load.PerformClick, "cancelButton"));
			Assert.Null(Get<VertexBuffer>(form, "vertexBuffer"));

			// Open, with a path typed into the file name box, loads that file.
			Assert.True(Answer(dialog, load.PerformClick, "openSaveButton", "fileNameComboBox", TerrainFile(File)));
			var v = (CustomVertex.PositionColored[])Get<VertexBuffer>(form, "vertexBuffer").Lock(0, 0);
			// The file's second column becomes Z and its third becomes Y: vertex 0 (1, 2, -2.5) is
			// stored as X 1, Y -2.5, Z 2.
			Assert.Equal(new[] { 1f, 2f, -2.5f, 7f, 8f, 3f }, new[] { v[0].X, v[0].Z, v[0].Y, v[2].X, v[2].Z, v[2].Y });
			// Green by height: (2 + Y) * 100, clamped to 0..255.
			Assert.Equal(new[] { 0, 250, 255 }.Select(g => Color.FromArgb(0, g, 0).ToArgb()), v.Select(p => p.Color));
			// The counts match the file's two header numbers: 3 vertices, 1 triangle.
			Assert.Equal(3, Get<int>(form, "verticesCount"));
			Assert.Equal(1, Get<int>(form, "trianglesCount"));
			// The index buffer's own array holds the triangle as read.
			Assert.Equal(new[] { 0, 1, 2 }, Get<int[]>(Get<IndexBuffer>(form, "indexBuffer"), "data"));

			// The next file releases these buffers. One that breaks off in its triangles is not drawn,
			// and can be mended and loaded again.
			VertexBuffer vertices = Get<VertexBuffer>(form, "vertexBuffer");
			IndexBuffer indices = Get<IndexBuffer>(form, "indexBuffer");
			// The only triangle line has two indices, so the read breaks off.
			string broken = TerrainFile("3\n1 2 3\n4 5 6\n7 8 9\n1\n0 1\n");
			// Reflection wraps the failure; by then both earlier buffers must be released.
			Assert.Throws<System.Reflection.TargetInvocationException>(() => Call(form, "loadTerrain", broken));
			Assert.True(vertices.Disposed && indices.Disposed);
			// The next frame's stream source must not be whatever the vertexBuffer field holds
			// now.
			Assert.NotSame(Get<VertexBuffer>(form, "vertexBuffer"), Frame(form).StreamSource);
			System.IO.File.WriteAllText(broken, File);
			Call(form, "loadTerrain", broken);
			// Loading the mended file at the same path makes the frame use the new buffer as its
			// stream source.
			Assert.Same(Get<VertexBuffer>(form, "vertexBuffer"), Frame(form).StreamSource);
		});
	}

	[Fact]
	public void EachFrameDrawsTheLoadedTerrainAndNothingBefore()
	{
		Run(typeof(mainForm), form =>
		{
			// With no terrain loaded, the drawn primitive count stays 0.
			Assert.Equal(0, Frame(form).DrawnPrimitiveCount);
			Load(form);
			Device device = Frame(form);
			Assert.Equal(PrimitiveType.TriangleList, device.DrawnType);
			Assert.Equal(new[] { 3, 1 }, new[] { device.DrawnVertexCount, device.DrawnPrimitiveCount });
			// The frame binds the form's own buffers as stream source and indices.
			Assert.Same(Get<VertexBuffer>(form, "vertexBuffer"), device.StreamSource);
			Assert.Same(Get<IndexBuffer>(form, "indexBuffer"), device.Indices);
			// The view looks from the eye (0, 10, -20) to the origin, with Y up.
			Assert.Equal(Matrix.LookAtLH(new Vector3(0, 10, -20), new Vector3(0, 0, 0), new Vector3(0, 1, 0)), device.Transform.View);
		});
	}

	[Fact]
	public void RadioButtonsSetTheFillModeOfTheNextFrame()
	{
		Run(typeof(mainForm), form =>
		{
			Load(form);
			// Checking a radio button only changes state; its fill mode shows in the next rendered
			// frame.
			Get<RadioButton>(form, "pointsRadBut").Checked = true;
			Assert.Equal(FillMode.Point, Frame(form).RenderState.FillMode);
			Get<RadioButton>(form, "linesRadBut").Checked = true;
			Assert.Equal(FillMode.WireFrame, Frame(form).RenderState.FillMode);
			Get<RadioButton>(form, "solidRadBut").Checked = true;
			Assert.Equal(FillMode.Solid, Frame(form).RenderState.FillMode);
		});
	}

	[Fact]
	public void BackgroundColorClearsTheNextFrame()
	{
		Run(typeof(mainForm), form =>
		{
			Load(form);
			// The dialog is answered by setting the BackColor of its selectedColorPanel and
			// pressing okButton; the colour must reach the device at the next clear.
			Assert.True(Answer(Get<ColorDialog>(form, "colorDialog"), Get<Button>(form, "changeBgBut").PerformClick,
				"okButton", "selectedColorPanel", Color.FromArgb(200, 10, 20)));
			Assert.Equal(Color.FromArgb(200, 10, 20), Frame(form).ClearColor);
		});
	}

	[Fact]
	public void RotateTurnsTheWorldOnlyWhileChecked()
	{
		Run(typeof(mainForm), form =>
		{
			Load(form);
			// Rotate starts checked: two frames 20 ms apart give different world matrices, so the
			// turn follows the time between frames.
			Matrix world = Frame(form).Transform.World;
			Thread.Sleep(20);
			Assert.NotEqual(world, Frame(form).Transform.World);
			// Once it is unchecked, the world matrix holds still across the same gap.
			Get<CheckBox>(form, "rotateCheckBox").Checked = false;
			world = Frame(form).Transform.World;
			Thread.Sleep(20);
			Assert.Equal(world, Frame(form).Transform.World);
		});
	}

	[Fact]
	public void NumPadKeysMoveTheViewOnTheFormAndOnTheControls()
	{
		Run(typeof(mainForm), form =>
		{
			Load(form);
			// Plus and minus move the eye a tenth of its distance to the look-at point.
			Key(form, "rotateCheckBox", Keys.Add);
			// Add moves the eye from (0, 10, -20) a tenth of the way to the origin, to (0, 9,
			// -18).
			Assert.Equal(new Vector3(0, 9, -18), Get<Vector3>(form, "eyePosition"));
			Key(form, "solidRadBut", Keys.Subtract);
			// Subtract moves it out by a tenth of the new offset (0, 9, -18), to (0, 9.9, -19.8),
			// not back to -20.
			Assert.Equal(-19.8, Get<Vector3>(form, "eyePosition").Z, 4);
			Key(form, null, Keys.NumPad8);
			Key(form, "pointsRadBut", Keys.NumPad6);
			// NumPad8 moved the look-at point 0.25 along Z and NumPad6 moved it 0.25 along X; the
			// view follows the current eye and point.
			Assert.Equal(Matrix.LookAtLH(Get<Vector3>(form, "eyePosition"), new Vector3(0.25f, 0, 0.25f), new Vector3(0, 1, 0)),
				Frame(form).Transform.View);
			Key(form, "linesRadBut", Keys.NumPad2);
			Key(form, null, Keys.NumPad4);
			// NumPad2 and NumPad4 undo those steps, one sent to a radio button and one to the
			// form.
			Assert.Equal(new Vector3(0, 0, 0), Get<Vector3>(form, "destPosition"));
			Key(form, null, Keys.Add);
			Key(form, null, Keys.NumPad5);
			// NumPad5 puts the eye back at its start after the zoom.
			Assert.Equal(new Vector3(0, 10, -20), Get<Vector3>(form, "eyePosition"));
		});
	}
}
