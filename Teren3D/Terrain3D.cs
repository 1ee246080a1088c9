using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Teren3D
{
    public partial class Terrain3D : Form
    {
        // Úhly rotace pohledu
        // "azimut" je rotace kolem osy z
        // "elevace" je rotace kolem osy x
        private float azimuth = 0.0f;
        private float elevation = 0.0f;

        // vzdálenost kamery, mění se kolečkem myši
        private float zoom = 2.0f;

        // Proměnné pro posuzování pohybu myši
        // uchovávají stavy u poslední souřadnice myši
        // potřebujeme porovnávat z posledními souřadnicemi
        private int oldX = 0;
        private int oldY = 0;

        private Device device = null;

        // drátový model (TRUE = drátový model, FALSE = plné plochy)
        private bool wireframe = false;

        // proměnné pro nastavení normalizace souřadnic povrchu terénu
        private bool normalized = false;
        private float minX, maxX, minY, maxY, minZ, maxZ;

        public Terrain3D()
        {

            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(300, 300);
            this.Name = "Form1";
            Text = "Terén ve 3D";

            // Nastavení událostí pro vstup z klávesnice (=KeyDown) a myši (=MouseMove, MouseWheel)
            this.KeyDown += new KeyEventHandler(MyKeyDown);
            this.MouseMove += new MouseEventHandler(MyMouseMove);
            this.MouseWheel += new MouseEventHandler(MyMouseWheel);

            // Nastavení dialogového okna pro výběr souborů k otevření
            openDialog = new OpenFileDialog();
            openDialog.Filter = "Soubory TRI (*.tri)|*.tri|Všechny soubory (*.*)|*.*";
            // Index 2 makes "all files" the default filter, since the filter index starts at 1.
            openDialog.FilterIndex = 2;

            InitializeD3D();

            return;
        }



        // uvolnění zařízení 3D
        protected override void Dispose(bool disposing)
        {
            // The device is released only when disposing is true, not when called from a
            // finalizer.
            if (disposing && (device != null))
                device.Dispose();

            // odvolaní metody Dispose z base class = Form
            base.Dispose(disposing);

            return;
        }

        // tyhle metody jsou zděděny od třídy Form
        // těmto metodám lze předepisovat vlastní chování, pokud pracujeme s direct3D.

        // metoda pro zobrazení renderovaného okna
        protected override void OnPaint(PaintEventArgs e)
        {
            Render();

            return;
        }

        // metoda pro obkreslení pozadí celého okna
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // do nothing
            // pozadí vykresluje Render()
            return;
        }

        private OpenFileDialog openDialog;

        private void MyKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.O:// open - otevření souboru se souřadnicemi bodů povrchu terénu
                    if (e.Control && (openDialog.ShowDialog() == DialogResult.OK))
                        ReadTriangles(openDialog.FileName);
                    break;
                case Keys.W:// wireframe - drátový model
                    wireframe = !wireframe;
                    break;
                case Keys.N:// normalize - normalizace souřadnic povrchu terénu
                    normalized = !normalized;
                    // The normalized copy is built the first time the key is pressed for a surface
                    // and is then reused. Pressing N while no surface is loaded still flips the flag.
                    if (normVertices == null) // normalizace neprovedena : provést
                        NormalizeCoordinates();
                    break;
            }

            return;
        }

        private void MyMouseMove(object sender, MouseEventArgs e)
        {

            // změna rotace při tažení levým tlačítkem
            if (e.Button == MouseButtons.Left)
            {
                // Dragging 40 pixels turns the view by one radian, so a 100-pixel drag adds 2.5
                // radians to the azimuth.
                azimuth += (e.X - oldX) / 40.0f;
                elevation += (oldY - e.Y) / 40.0f;

                // The angles are wrapped into the range 0 to 2π after each move. One correction
                // per move is enough only while a single mouse step changes an angle by less than
                // 2π, which is about 251 pixels.
                float fullTurn = (float)(2 * Math.PI);
                if (azimuth < 0) azimuth += fullTurn; else if (azimuth > fullTurn) azimuth -= fullTurn;
                if (elevation < 0) elevation += fullTurn; else if (elevation > fullTurn) elevation -= fullTurn;
            }

            // The last position is stored even when no button is held, so a drag that begins later
            // starts from where the cursor is, not from where the previous drag ended.
            oldX = e.X;
            oldY = e.Y;

            return;
        }

        private void MyMouseWheel(object sender, MouseEventArgs e)
        {
            // One wheel notch usually reports a delta of 120, so each notch moves the camera half
            // a unit. Nothing limits zoom, and wheeling far enough pushes the surface outside the
            // clip range of 0.5 to 10 set in the projection.
            zoom += e.Delta / 240.0f;

            return;
        }

        // Výchozí místo aplikace - funkce main
        [STAThreadAttribute]
        static void Main()
        {
            // vytvoření a zobrazení okna terenu.
            Terrain3D Form1 = new Terrain3D();
            Form1.Show();

            // renderovací cyklus
            while (Form1.Created)
            {
                // Render is called as fast as the loop turns rather than on paint requests.
                // DoEvents keeps input handled between frames, and the loop ends once the window
                // is closed.
                Form1.Render();
                Application.DoEvents();
            }

            // jakmile prestane existovat Form1, uvolni se pamet
            Form1.Dispose(true);

            return;
        }

        private void InitializeD3D()
        {
            // nastavení parametrů zobrazení
            PresentParameters presentParams = new PresentParameters();
            presentParams.Windowed = true; // misto celeho monitoru se to nacpe do okenka
            presentParams.SwapEffect = SwapEffect.Discard;
            presentParams.AutoDepthStencilFormat = DepthFormat.D16;
            presentParams.EnableAutoDepthStencil = true;

            // Application startup: vytvoreni zarizeni 3d zobrazeni
            device = new Device(0, // hodnota 0 : primary display
                DeviceType.Hardware, // takto slouží k HW akceleraci PC ;)
                this, CreateFlags.MixedVertexProcessing, // the form, and vertex processing type for graphics adapter
                presentParams); // presentational parameters, nastavené výše

            // předefinování pro zařízení, kde se budou nastavovat parametry zařízení
            // render state a pod.
            device.DeviceReset += new System.EventHandler(this.OnDeviceReset);

            // počáteční nastavení stavu zařízení
            OnDeviceReset(device, null);
        }

        // nastavení stavu zařízení po jeho resetu
        private void OnDeviceReset(object sender, EventArgs e)
        {
            Device dev = (Device)sender;

            // Culling is off so triangles of either winding stay visible when the surface is
            // turned to show its underside. Lighting is off because the vertices carry their own
            // colors and no normals.
            dev.RenderState.CullMode = Cull.None;
            dev.RenderState.Lighting = false;
            // Depth testing relies on the D16 depth buffer requested in InitializeD3D and on the
            // ZBuffer flag cleared every frame in Render.
            dev.RenderState.ZBufferEnable = true;

            // nastavení matice projekce v D3D
            dev.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI / 4), 1, 0.5f, 10.0f);
            dev.Transform.World = Matrix.Identity;

            return;
        }

        // proměnné pro úložiště souřadnic povrchu terénu
        // příprava metody Render()

        private CustomVertex.PositionColored[] vertices = null;
        private CustomVertex.PositionColored[] normVertices = null;
        private int vertexCount = 0;

        private int[] indices = null;
        private int triangleCount = 0;

        // načtení povrchu terénu ze souboru .tri: počet bodů, řádky "x y z",
        // počet trojúhelníků, řádky "a b c" s indexy bodů
        private void ReadTriangles(string fileName)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(fileName))
            {
                // dokud není načten celý soubor, nic se nekreslí
                indices = null;
                vertexCount = int.Parse(reader.ReadLine());
                vertices = new CustomVertex.PositionColored[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    string[] s = reader.ReadLine().Split(' ');
                    vertices[i].X = float.Parse(s[0]);
                    vertices[i].Y = float.Parse(s[1]);
                    vertices[i].Z = float.Parse(s[2]);
                    // barva podle výšky z: zelená o jasu (2 + z) * 100, omezená na 0..255
                    int col = Math.Max(0, Math.Min(255, (int)((2 + vertices[i].Z) * 100)));
                    vertices[i].Color = Color.FromArgb(0, col, 0).ToArgb();
                }

                triangleCount = int.Parse(reader.ReadLine());
                int[] newIndices = new int[3 * triangleCount];
                for (int i = 0; i < triangleCount; i++)
                {
                    string[] s = reader.ReadLine().Split(' ');
                    for (int j = 0; j < 3; j++)
                        newIndices[3 * i + j] = int.Parse(s[j]);
                }
                indices = newIndices;
            }

            // normalizovaná kopie musí patřit novému povrchu
            normVertices = null;
            if (normalized)
                NormalizeCoordinates();

            return;
        }

        // normalizace: střed obalového kvádru do počátku, nejdelší strana kvádru = 1
        private void NormalizeCoordinates()
        {
            // není načten povrch : nic nedělat
            if (vertices == null)
                return;

            minX = minY = minZ = float.MaxValue;
            maxX = maxY = maxZ = float.MinValue;
            foreach (CustomVertex.PositionColored v in vertices)
            {
                minX = Math.Min(minX, v.X); maxX = Math.Max(maxX, v.X);
                minY = Math.Min(minY, v.Y); maxY = Math.Max(maxY, v.Y);
                minZ = Math.Min(minZ, v.Z); maxZ = Math.Max(maxZ, v.Z);
            }
            float size = Math.Max(maxX - minX, Math.Max(maxY - minY, maxZ - minZ));

            normVertices = (CustomVertex.PositionColored[])vertices.Clone();
            for (int i = 0; i < normVertices.Length; i++)
            {
                normVertices[i].X = (vertices[i].X - (minX + maxX) / 2) / size;
                normVertices[i].Y = (vertices[i].Y - (minY + maxY) / 2) / size;
                normVertices[i].Z = (vertices[i].Z - (minZ + maxZ) / 2) / size;
            }

            return;
        }

        // metoda Render - renderovací cyklus, vykreslení povrchu terénu

        private void Render()
        {
            // není definováno zařízení 3d?
            if (device == null)
                return;

            // Vymazat backbuffer :: nastavení implicitní barvy pro pozadí okna.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Gray, 1.0f, 0);

            // Celá renderovací scéna začíná příkazem..
            device.BeginScene();

            // Nastav pohled 3d = pohled kamery
            device.Transform.View = Matrix.RotationZ(azimuth);
            // The view is composed as rotation about z, then rotation about x, then a push of zoom
            // units along z, so the surface turns about its own origin before the camera backs
            // away.
            device.Transform.View *= Matrix.RotationX(elevation);
            device.Transform.View *= Matrix.Translation(0, 0, zoom);

            // vykreslení trojúhelníků
            if ((vertices != null) && (indices != null))
            {
                if (wireframe)
                    device.RenderState.FillMode = FillMode.WireFrame;
                else
                    device.RenderState.FillMode = FillMode.Solid;

                // renderovaný formát bodu vertexu..formát slouží k mapování ve 3D
                device.VertexFormat = CustomVertex.PositionColored.Format;

                // The normalized array is drawn with the same vertexCount and indices as the
                // original, so it has to hold at least vertexCount entries whenever normalized is
                // true.
                if (normalized)
                    device.DrawIndexedUserPrimitives(PrimitiveType.TriangleList, 0, vertexCount,
                        triangleCount, indices, false, normVertices);
                else
                    device.DrawIndexedUserPrimitives(PrimitiveType.TriangleList, 0, vertexCount,
                        triangleCount, indices, false, vertices);
            }

            // render uz se skoncil
            device.EndScene();

            // zobrazení na obrazovce
            device.Present();

            return;
        }

    } // Class
}
