/*
 * Reads a terrain mesh from a text file into Direct3D vertex and index buffers and draws it in a
 * panel, redrawing continuously. Main has to get a device from initializeGraphics before the form
 * is shown, because loadTerrain and renderFrame both use it. Main then alternates renderFrame and
 * DoEvents until the form is closed. Key presses move the eye and the look-at point that
 * renderFrame turns into the view matrix. The radio buttons, rotate box and background colour are
 * read anew on every frame.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace terrainViewer
{
	public class mainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Panel drawPanel;
		private System.Windows.Forms.Button loadButton;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.RadioButton pointsRadBut;
		private System.Windows.Forms.RadioButton linesRadBut;
		private System.Windows.Forms.RadioButton solidRadBut;
		private System.Windows.Forms.ColorDialog colorDialog;
		private System.Windows.Forms.Button changeBgBut;

		private Microsoft.DirectX.Direct3D.Device device = null;
		private int trianglesCount;
		private Microsoft.DirectX.Direct3D.IndexBuffer indexBuffer = null;
		private int verticesCount;
		private Microsoft.DirectX.Direct3D.VertexBuffer vertexBuffer = null;
		private Microsoft.DirectX.Vector3 eyePosition;
		private System.Windows.Forms.CheckBox rotateCheckBox;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Look-at target for the view matrix; as an unset struct field it starts at the origin.
		/// </summary>
		private Microsoft.DirectX.Vector3 destPosition;

		public mainForm()
		{
			InitializeComponent();
			// The camera starts where NumPad 5 puts it, looking at the origin.
			eyePosition = new Vector3(0, 10, -20);
		}
		
		/// <summary>
		/// Expects a vertex count line, that many lines of three space-separated numbers, a
		/// triangle count line, then that many lines of three vertex indices. Parse errors throw
		/// out of this method.
		/// </summary>
		private void loadTerrain(string fileName)
		{
			using (TextReader reader = new StreamReader(fileName))
			{
				// The previous terrain's buffers are released first, and until the new index buffer
				// holds the whole file renderFrame draws nothing.
				if (vertexBuffer != null) vertexBuffer.Dispose();
				if (indexBuffer != null) indexBuffer.Dispose();
				indexBuffer = null;
				verticesCount = int.Parse(reader.ReadLine());

				vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), verticesCount, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);      
				// Locking with offset and size 0 maps the whole buffer; the writes only reach it
				// at Unlock.
				CustomVertex.PositionColored[] data = (CustomVertex.PositionColored[])vertexBuffer.Lock(0, 0);
				for (int i = 0; i < verticesCount; i++) 
				{
					string[] s = reader.ReadLine().Split(' ');
					data[i].X = (float)double.Parse(s[0]);
					// The second column becomes Z and the third becomes Y, which is the up axis of
					// the view, so the third column is height.
					data[i].Z = (float)double.Parse(s[1]);
					data[i].Y = (float)double.Parse(s[2]);
					// Green brightness follows height: Y=0 gives 200, Y=1 gives 300 clamped to
					// 255, and Y=-2.5 gives -50 clamped to 0.
					int col = (int)((2+data[i].Y)*100);
					if (col > 255) col = 255;
					if (col < 0) col = 0;
					data[i].Color = Color.FromArgb(0,col,0).ToArgb();
				}
				vertexBuffer.Unlock();

				trianglesCount = int.Parse(reader.ReadLine());
				int [] indices = new int[3*trianglesCount];
				for (int i = 0; i < trianglesCount; i++) 
				{
					string[] s = reader.ReadLine().Split(' ');
					indices[3*i+0] = int.Parse(s[0]);
					indices[3*i+1] = int.Parse(s[1]);
					indices[3*i+2] = int.Parse(s[2]);
				}
				// One 32-bit index per triangle corner.
				indexBuffer = new IndexBuffer(typeof(int), 3*trianglesCount, device, Usage.WriteOnly, Pool.Default);
				indexBuffer.SetData(indices, 0, 0);
			}
		}

		/// <summary>
		/// Returns false instead of throwing, so Main can report the failure and stop.
		/// </summary>
		private bool initializeGraphics()
		{
			try
			{
				PresentParameters presentParams = new PresentParameters();
				presentParams.Windowed = true;
				presentParams.SwapEffect = SwapEffect.Discard;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;

				device = new Device(0, DeviceType.Hardware, this.drawPanel, CreateFlags.SoftwareVertexProcessing, presentParams);
				// Culling is off so triangles show whatever their winding; lighting is off so the
				// vertex colours are drawn as they are.
				device.RenderState.CullMode = Cull.None;
				device.RenderState.Lighting = false;
				device.RenderState.ZBufferEnable = true;

				return true;
			}
			catch (DirectXException)
			{
				return false;
			}
		}
		private void renderFrame()
		{
			// Nothing is drawn until a terrain has been loaded whole.
			if ((device == null) || (vertexBuffer == null) || (indexBuffer == null)) 
				return;

			// When unchecked, World keeps its last matrix, so the terrain stays in its current
			// pose and does not reset.
			if (rotateCheckBox.Checked) device.Transform.World = Matrix.RotationAxis(new Vector3(0,System.Environment.TickCount/2500f,0), System.Environment.TickCount/3000f);
			device.Transform.View = Matrix.LookAtLH(eyePosition, destPosition, new Vector3(0.0f, 1.0f,0.0f));
			// Aspect is fixed at 1 and depth at 1..100, so geometry outside that range is clipped.
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI/4), 1.0f, 1.0f, 100.0f);

			// The dialog's colour is read every frame, so a new choice shows on the next frame.
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, colorDialog.Color, 1.0f, 0);
			device.BeginScene();

			if (pointsRadBut.Checked) 
				device.RenderState.FillMode = FillMode.Point;
			else if (linesRadBut.Checked) 
				device.RenderState.FillMode = FillMode.WireFrame;
			else 
				device.RenderState.FillMode = FillMode.Solid;

			device.VertexFormat = CustomVertex.PositionColored.Format;
			device.SetStreamSource(0, vertexBuffer, 0);
			device.Indices = indexBuffer;
			// Uses the counts from the latest load to match the buffers.
			device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, verticesCount, 0, trianglesCount);

			device.EndScene();
			device.Present();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.drawPanel = new System.Windows.Forms.Panel();
			this.loadButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.pointsRadBut = new System.Windows.Forms.RadioButton();
			this.linesRadBut = new System.Windows.Forms.RadioButton();
			this.solidRadBut = new System.Windows.Forms.RadioButton();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			this.changeBgBut = new System.Windows.Forms.Button();
			this.rotateCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// drawPanel
			//
			this.drawPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.drawPanel.Location = new System.Drawing.Point(8, 8);
			this.drawPanel.Name = "drawPanel";
			this.drawPanel.Size = new System.Drawing.Size(472, 456);
			this.drawPanel.TabIndex = 0;
			//
			// loadButton
			//
			this.loadButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.loadButton.Location = new System.Drawing.Point(8, 472);
			this.loadButton.Name = "loadButton";
			this.loadButton.Size = new System.Drawing.Size(56, 40);
			this.loadButton.TabIndex = 1;
			this.loadButton.Text = "Load Terrain";
			this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
			//
			// pointsRadBut
			//
			this.pointsRadBut.Location = new System.Drawing.Point(392, 472);
			this.pointsRadBut.Name = "pointsRadBut";
			this.pointsRadBut.Size = new System.Drawing.Size(88, 16);
			this.pointsRadBut.TabIndex = 2;
			this.pointsRadBut.Text = "Show Points";
			this.pointsRadBut.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
			//
			// linesRadBut
			//
			this.linesRadBut.Location = new System.Drawing.Point(392, 488);
			this.linesRadBut.Name = "linesRadBut";
			this.linesRadBut.Size = new System.Drawing.Size(88, 16);
			this.linesRadBut.TabIndex = 3;
			this.linesRadBut.Text = "Show Lines";
			this.linesRadBut.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
			//
			// solidRadBut
			//
			this.solidRadBut.Checked = true;
			this.solidRadBut.Location = new System.Drawing.Point(392, 504);
			this.solidRadBut.Name = "solidRadBut";
			this.solidRadBut.Size = new System.Drawing.Size(88, 16);
			this.solidRadBut.TabIndex = 4;
			this.solidRadBut.TabStop = true;
			this.solidRadBut.Text = "Show Solid";
			this.solidRadBut.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
			//
			// changeBgBut
			//
			this.changeBgBut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.changeBgBut.Location = new System.Drawing.Point(72, 472);
			this.changeBgBut.Name = "changeBgBut";
			this.changeBgBut.Size = new System.Drawing.Size(80, 40);
			this.changeBgBut.TabIndex = 5;
			this.changeBgBut.Text = "Background Color";
			this.changeBgBut.Click += new System.EventHandler(this.changeBgBut_Click);
			//
			// rotateCheckBox
			//
			this.rotateCheckBox.Checked = true;
			this.rotateCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rotateCheckBox.Location = new System.Drawing.Point(408, 520);
			this.rotateCheckBox.Name = "rotateCheckBox";
			this.rotateCheckBox.Size = new System.Drawing.Size(64, 24);
			this.rotateCheckBox.TabIndex = 6;
			this.rotateCheckBox.Text = "Rotate";
			this.rotateCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(160, 472);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(224, 56);
			this.label1.TabIndex = 7;
			this.label1.Text = "NumPad Arrows - LookAt Point  Moving NumPad Plus/Minus - Zooming In/Out NumPad 5 -" +
				" Reset View";
			//
			// mainForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 549);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.rotateCheckBox);
			this.Controls.Add(this.changeBgBut);
			this.Controls.Add(this.solidRadBut);
			this.Controls.Add(this.linesRadBut);
			this.Controls.Add(this.pointsRadBut);
			this.Controls.Add(this.loadButton);
			this.Controls.Add(this.drawPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "mainForm";
			this.Text = "Terrain Viewer (Jan Novak, X00000)";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.onPaint);
			this.ResumeLayout(false);

		}
		#endregion

		[STAThread]
		static void Main() 
		{
			using (mainForm form = new mainForm())
			{
				if (!form.initializeGraphics()) 
				{
					MessageBox.Show("Chyba při inicializaci DirectX!");
					return;
				}

				form.Show();
				// Created turns false once the window is closed, which ends the loop.
				while (form.Created) 
				{
					form.renderFrame();
					Application.DoEvents();
				}
			}
		}

		private void onPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			renderFrame();
		}

		private void loadButton_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog.ShowDialog() == DialogResult.OK)
				loadTerrain(openFileDialog.FileName);
		}

		/// <summary>
		/// Also attached to the radio buttons and checkbox, so keys still work while they have
		/// focus.
		/// </summary>
		private void mainForm_KeyDown(object sender, KeyEventArgs e)
		{
			// zoomStep is one tenth of the eye-to-target vector, so zooming moves the eye 10% of
			// the current distance. For example, an eye at (0,10,-20) aiming at the origin gives
			// zoomStep = (0,-1,2).
			Vector3 zoomStep = new Vector3(destPosition.X, destPosition.Y, destPosition.Z);
			zoomStep.Subtract(eyePosition);
			zoomStep.Scale(0.1f);
			switch(e.KeyCode)
			{
				// Plus moves the eye 10% closer each press, so it nears the target without
				// reaching it; minus moves it back by 10% of the current distance.
				case Keys.Add    : eyePosition.Add(zoomStep); break;
				case Keys.Subtract : eyePosition.Subtract(zoomStep); break;
				// Arrow keys slide the target in the horizontal XZ plane in 0.25 steps.
				case Keys.NumPad8 : destPosition.Z += 0.25f; break;
				case Keys.NumPad6 : destPosition.X += 0.25f; break;
				case Keys.NumPad2 : destPosition.Z -= 0.25f; break;
				case Keys.NumPad4 : destPosition.X -= 0.25f; break;
				case Keys.NumPad5 : 
					eyePosition.X = 0;
					eyePosition.Y = 10;
					eyePosition.Z = -20;
					// Scaling by zero puts the target back at the origin, as at startup.
					destPosition.Scale(0);
					break;
			}
		}

		private void changeBgBut_Click(object sender, System.EventArgs e)
		{
			colorDialog.ShowDialog();
		}
	}
}
