/*
 * Renders an animated Direct3D scene in a Windows Forms window: a textured castle of walls, towers
 * and roofs, planes that fly in, circle and explode, a glowing light tracing an arc, green ground
 * and stencil shadows. InitializeGraphics creates the device and runs OnCreateDevice for the
 * vertex buffers, textures and plane mesh, then OnResetDevice for render states, meshes, fog and
 * the castle data built by CreateCastle. Main then calls Render repeatedly. Render draws the
 * castle, drawPlanes, drawGlow and the ground, then, for each enabled light, builds shadow volumes
 * with CreateShadowVolumes and darkens the pixels they mark in the stencil buffer. All animation
 * follows the shared frameNumber counter, which drawPlanes advances, together with the state field
 * that picks the camera and frame step; SetupLights and drawGlow read the same counter to place
 * light 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Castle
{
	public class Castle : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sides of the cylinder and cone strips: each has numberSides + 1 = 26 vertex pairs, which
		/// is the 52 vertices the buffers in OnCreateDevice hold, and drawCastle draws numberSides
		/// * 2 = 50 triangles from each.
		/// </summary>
		private const int numberSides = 25;
		/// <summary>
		/// Amount frameNumber advances per frame in most phases; drawPlanes also builds its phase
		/// limits from it, FRAME * 200 = 1000 ending the approach and 200 * FRAME + 800 * FRAME =
		/// 5000 ending the circling phase.
		/// </summary>
		private const int FRAME = 5;
		/// <summary>
		/// Smaller step used while state is 2, so the second run through frames 2500 to 3800 plays
		/// at 2/5 of the usual speed.
		/// </summary>
		private const int FRAME2 = 2;
		
		private Device device = null;
		/// <summary>
		/// 108 vertices: 0 to 99 are 50 pairs that DrawSemiCircle rewrites, 100 to 103 the ground
		/// square, and 104 to 107 the quad that darkens shadowed pixels.
		/// </summary>
		private VertexBuffer vertexBuffer = null;
		/// <summary>
		/// 13 vertices per shadow caster; 38 * 13 covers 14 cylinders, 14 cones and 10 walls, so
		/// the array sizes set in OnResetDevice must add up to 38.
		/// </summary>
		private VertexBuffer shadowVertexBuffer = null;
		private VertexBuffer cylinderVertices = null;
		private Texture cylinderTexture = null;
		private VertexBuffer coneVertices = null;
		private Texture coneTexture = null;
		private VertexBuffer cubeVertices = null;
		private Texture cubeTexture = null;
		private Texture logoTexture = null;
		private PresentParameters presentParams = new PresentParameters();
		/// <summary>
		/// Shadow descriptions of the towers (top and bottom centre points and radii, in world
		/// units); entry i describes the same tower that cylinderMatrix[i] draws.
		/// </summary>
		private cylinderStruct[] cylinderArray = null;
		private cylinderStruct[] coneArray = null;
		/// <summary>
		/// Wall descriptions for shadows: point2 is a bottom corner, point1 lies above it and
		/// point3 along the base, so the fourth corner is point1 + point3 - point2.
		/// </summary>
		private planeStruct[] planeArray = null;
		/// <summary>
		/// World transforms for the 10 walls drawn with the 8-vertex cube strip; planeArray holds
		/// the same walls for the shadow pass, entries 0 to 5 at the same index.
		/// </summary>
		private Matrix[] cubeMatrix = null;
		private Matrix[] cylinderMatrix = null;
		private Matrix[] coneMatrix = null;
		private Mesh cubeMesh = null;
		private Mesh cylinderMesh = null;
		private Mesh coneMesh = null;
		private Mesh sphereMesh = null;
		private Mesh planeMesh = null;
		private Mesh glowMesh = null;
		
		/// <summary>
		/// Position of the second plane, saved every frame until it explodes; during the replayed
		/// explosion drawPlanes moves light 0 here.
		/// </summary>
		private Vector3 explosionVector = new Vector3(1.0f, 1.0f, 1.0f);
		
		private Mesh cyl2 = null;
		private bool pause = false;
		/// <summary>
		/// Picks camera and frame step in the circling phase of drawPlanes: 1 rides with the first
		/// plane at step FRAME, 2 replays from a fixed viewpoint at step FRAME2, and 3 continues
		/// from that viewpoint at step FRAME.
		/// </summary>
		private int state = 1;
		
		private Material[] planeMeshMaterials;
		private Texture[] planeMeshTextures;
		/// <summary>
		/// Animation clock shared by drawPlanes, drawGlow and SetupLights; drawPlanes advances it
		/// once per call and resets it to 2500 once, when state goes from 1 to 2.
		/// </summary>
		private int frameNumber;
		/// <summary>
		/// Separate counter for the departure phase, raised by 11 per frame once frameNumber has
		/// reached 5000.
		/// </summary>
		private int outFrameNumber = 0;

		/// <summary>
		/// Sets the initial client area; SetupMatrices reads the current client size every frame
		/// for the aspect ratio.
		/// </summary>
		public Castle()
		{
			ClientSize = new System.Drawing.Size(1024, 768);
			this.Text = "Flight of the Red Baron";
		}

		/// <summary>
		/// Creates a windowed hardware device, then runs OnCreateDevice to fill buffers and
		/// textures and OnResetDevice to set render states and build meshes and castle data.
		/// OnResetDevice is also attached to DeviceReset, so the same setup repeats after a reset.
		/// A DirectXException at any step gives false, which Main reports before exiting.
		/// </summary>
		public bool InitializeGraphics()
		{
			try
			{
				presentParams.Windowed = true;
				presentParams.SwapEffect = SwapEffect.Discard;
				presentParams.EnableAutoDepthStencil = true;
				// The 8 stencil bits of D24S8 hold the per-pixel shadow counts Render builds.
				presentParams.AutoDepthStencilFormat = DepthFormat.D24S8;
				device = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, presentParams);
				device.DeviceReset += new EventHandler(this.OnResetDevice);
				this.OnCreateDevice(device, null);
				this.OnResetDevice(device, null);
				pause = false;
				return true;
			}
			catch (DirectXException)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates the resources the drawing code uses: the shared vertexBuffer, the shadow buffer,
		/// the cylinder, cone and cube strips with their textures, the plane mesh with its
		/// materials and textures, the logo texture and the glow sphere. Each static buffer is
		/// filled right away and its Created event is hooked to OnCreateVertexBuffer, so the same
		/// fill runs if the buffer is created again.
		/// </summary>
		public void OnCreateDevice(object sender, EventArgs e)
		{
			Device dev = (Device) sender;
			// Relative file paths used from here on resolve against the folder two levels above
			// the executable, the same folder the textures below are read from.
			System.IO.Directory.SetCurrentDirectory(Application.StartupPath + @"\..\..\" );
			
			vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 108, dev, 
				Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);
				
			// Gets no Created handler; CreateShadowVolumes writes all 38 * 13 positions before
			// every shadow draw.
			shadowVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormal), 38*13, dev,
				Usage.WriteOnly, CustomVertex.PositionNormal.Format, Pool.Default);
			
			vertexBuffer.Created += new EventHandler(this.OnCreateVertexBuffer);
			OnCreateVertexBuffer(vertexBuffer, null);
			
			// Mesh subsets, materials and textures share indices: drawPlanes draws subset i with
			// material i and, when it is not null, texture i.
			FlyingPlaneObject plane = new FlyingPlaneObject(device, sender);
			planeMesh = plane.getMesh();
			planeMeshMaterials = plane.getMeshMaterials();
			planeMeshTextures = plane.getMeshTextures();
			// Starts the clock at the beginning of the approach phase in drawPlanes.
			frameNumber = 0;
			
			cylinderVertices = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 52, dev,
				Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);

			cylinderTexture = TextureLoader.FromFile(dev, Application.StartupPath + @"\..\..\Brick2.BMP");
			
			cylinderVertices.Created += new EventHandler(this.OnCreateVertexBuffer);
			OnCreateVertexBuffer(cylinderVertices, null);

			coneVertices = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), 52, dev,
				Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);
				
			coneTexture = TextureLoader.FromFile(dev, Application.StartupPath + @"\..\..\Roof.BMP");
			
			coneVertices.Created += new EventHandler(this.OnCreateVertexBuffer);
			OnCreateVertexBuffer(coneVertices, null);
			
			cubeVertices = new VertexBuffer(typeof(CustomVertex.PositionTextured), 8, dev,
				Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Default);
			
			cubeTexture = TextureLoader.FromFile(dev, Application.StartupPath + @"\..\..\Brick2.BMP");
			
			cubeVertices.Created += new EventHandler(this.OnCreateVertexBuffer);
			OnCreateVertexBuffer(cubeVertices, null);
			
			logoTexture = TextureLoader.FromFile(dev, Application.StartupPath + @"\..\..\Logo.PNG");
			// Radius-5 sphere that drawGlow draws where light 0 is.
			glowMesh = Mesh.Sphere(device, 5.0f, 24, 24);
		}
		
		/// <summary>
		/// Closing sequence after the plane has left. While frameNumber is strictly between 6000
		/// and 7900, light 0 orbits at radius 150 in the plane z = 150 at angle (frameNumber -
		/// 6000) / 600 radians, an emissive white sphere marks it, and an arc from angle 0 to the
		/// light's angle is drawn around (0, 0, 150). Example: frameNumber 6600 gives angle 1,
		/// light at about (81.0, 126.2, 150) and a one-radian arc. Above 7900 the light returns to
		/// the SetupLights orbit and a fixed half circle stays.
		/// </summary>
		private void drawGlow()
		{
			if(frameNumber > 6000 && frameNumber < 7900)
			{
				int tempFrameNumber = frameNumber - 6000;
				
				Material tempMaterial = new Material();
				device.Material = tempMaterial;
				
				// Overrides the position SetupLights gave light 0 earlier this frame in
				// drawPlanes; the shadow pass later in Render casts from here.
				device.Lights[0].Position = new Vector3(150.0f * (float) Math.Cos(tempFrameNumber/(600.0f)), 150.0f * (float)Math.Sin(tempFrameNumber/(600.0f)), 150.0f);
				device.Transform.World = Matrix.Translation(new Vector3(150.0f * (float) Math.Cos(tempFrameNumber/(600.0f)), 150.0f * (float)Math.Sin(tempFrameNumber/(600.0f)), 150.0f));
				device.RenderState.DiffuseMaterialSource = ColorSource.Material;
				tempMaterial.Diffuse = Color.White;
				tempMaterial.Emissive = Color.White;
				// Material is a value type, so the Diffuse and Emissive changes above reach the
				// device only through this second assignment.
				device.Material = tempMaterial;
				glowMesh.DrawSubset(0);
				
				device.Transform.World = Matrix.Translation(new Vector3(0.0f, 0.0f, 150.0f));
				// With frameNumber stepping by 5 from 5000, the largest angle reached is 1895 /
				// 600, about 3.16 radians, just past a half circle.
				DrawSemiCircle(150.0f, (tempFrameNumber/(600.0f)));
			}
			else
			{
				if(frameNumber > 7900)
				{
				SetupLights();
				Material tempMaterial = new Material();
				device.Transform.World = Matrix.Translation(new Vector3(0.0f, 0.0f, 150.0f));
				device.RenderState.DiffuseMaterialSource = ColorSource.Material;
				tempMaterial.Diffuse = Color.White;
				tempMaterial.Emissive = Color.White;
				device.Material = tempMaterial;
				DrawSemiCircle(150.0f, (float)Math.PI);
				}
			}
		}
		
		/// <summary>
		/// Rewrites vertices 0 to 99 of vertexBuffer as a flat band in the XY plane, each step
		/// adding an outer vertex and an inner one, and draws them as one strip. Vertices 100 to
		/// 107 receive the same positions OnCreateVertexBuffer gives them, so the ground and
		/// darkening draws later in Render, which use those indices, keep their quads. The caller
		/// sets the world transform and material beforehand.
		/// </summary>
		public void DrawSemiCircle(float radius, float angle)
		{
			CustomVertex.PositionNormalTextured[] verts = (CustomVertex.PositionNormalTextured []) vertexBuffer.Lock(0, 0);
			for(int i=0; i<50; i++)
			{
				// angle is in radians. 50 outer/inner vertex pairs span 0..angle, and
				// the inner ring is at 95% of the radius. Example: radius 150 gives a band from
				// 142.5 to 150.
				float theta = i*angle/(49.0f);
				verts[i*2].Position = new Vector3(radius*(float)Math.Cos(theta), radius*(float)Math.Sin(theta), 0.0f);
				verts[i*2].Normal = new Vector3(0.0f, 0.0f, -1.0f);
				verts[i*2+1].Position = Vector3.Multiply(verts[i*2].Position, 0.95f);
				verts[i*2+1].Normal = new Vector3(0.0f, 0.0f, -1.0f);
			}
			verts[100].Position = new Vector3(-1, 0, -1);
			verts[100].Normal = new Vector3(0, 1, 0);
			verts[101].Position = new Vector3(1, 0, -1);
			verts[101].Normal = new Vector3(0, 1, 0);
			verts[102].Position = new Vector3(-1, 0, 1);
			verts[102].Normal = new Vector3(0, 1, 0);
			verts[103].Position = new Vector3(1, 0, 1);
			verts[103].Normal = new Vector3(0, 1, 0);
			
			verts[104].Position = new Vector3(-1,-1,-1);
			verts[104].Tu = 0.0f;
			verts[104].Tv = 0.0f;
			verts[105].Position = new Vector3(1,-1,-1);
			verts[105].Tu = 1.0f;
			verts[105].Tv = 0.0f;
			verts[106].Position = new Vector3(-1,1,-1);
			verts[106].Tu = 0.0f;
			verts[106].Tv = 1.0f;
			verts[107].Position = new Vector3(1,1,-1);
			verts[107].Tu = 1.0f;
			verts[107].Tv = 1.0f;
			vertexBuffer.Unlock();

			device.SetStreamSource(0, vertexBuffer, 0);
			// 50 pairs make 100 vertices and hence 98 strip triangles, so only indices 0 to 99 are
			// drawn.
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 98);
		}
		
		/// <summary>
		/// Sets render states and rebuilds what a reset can invalidate: blending, fog, the box,
		/// cylinder, cone and sphere meshes, and the arrays CreateCastle fills. It runs once from
		/// InitializeGraphics and again on every DeviceReset event.
		/// </summary>
		public void OnResetDevice(object sender, EventArgs e)
		{
			// No culling, because the cylinder, cone and cube strips are open shells whose inner
			// faces can be seen; Render returns to Cull.None after its shadow passes.
			device.RenderState.CullMode = Cull.None;
			device.RenderState.ZBufferEnable = true;
			device.RenderState.Lighting = true;
			device.RenderState.StencilEnable = true;

			// Colour and alpha both blend source alpha over inverse source alpha; the shadow pass
			// in Render changes SourceBlend and DestinationBlend and restores these values for its
			// darkening quad.
			device.RenderState.SeparateAlphaBlendEnabled = true;
			device.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.AlphaDestinationBlend = Blend.InvSourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.DiffuseMaterialSource = ColorSource.Material;
			
			
			// A later reset replaces the meshes, so the previous ones are released first.
			if(cubeMesh != null)
			{
				cubeMesh.Dispose();
				cylinderMesh.Dispose();
				coneMesh.Dispose();
				sphereMesh.Dispose();
			}
			cubeMesh = Mesh.Box(device, 2.0f, 2.0f, 2.0f);
			// Both radii 2 and length 2; the cone below uses radius 0 at one end.
			cylinderMesh = Mesh.Cylinder(device, 2, 2, 2, numberSides, 1);
			coneMesh = Mesh.Cylinder(device, 0, 2, 2, numberSides, 1);
			// Unit-radius sphere that drawPlanes scales for the fireballs and the explosion.
			sphereMesh = Mesh.Sphere(device, 1.0f, 24, 24);
			
			// Linear table fog fades geometry towards sky blue between distances 100 and 1000.
			device.RenderState.FogStart = 100.0f;
			device.RenderState.FogColor = Color.LightSkyBlue;
			device.RenderState.FogEnable = true;
			device.RenderState.FogEnd = 1000.0f;
			device.RenderState.FogDensity = 0.01f;
			device.RenderState.FogVertexMode = FogMode.None;
			device.RenderState.FogTableMode = FogMode.Linear;
			
			// 14 cylinders, 14 cones and 10 walls give the 38 casters the shadow buffer is sized
			// for and Render's shadow loops walk through.
			coneArray = new cylinderStruct[14];
			cylinderArray = new cylinderStruct[14];
			planeArray = new planeStruct[10];
			cubeMatrix = new Matrix[10];
			cylinderMatrix = new Matrix[14];
			coneMatrix = new Matrix[14];
			for(int i=0; i<14; i++)
			{
				cylinderArray[i] = new cylinderStruct();
				coneArray[i] = new cylinderStruct();
			}
			
			for(int i=0; i<10; i++)
			{
				planeArray[i] = new planeStruct();
				cubeMatrix[i] = Matrix.Identity;
			}

			device.RenderState.FogStart = 100.0f;
			device.RenderState.FogColor = Color.LightSkyBlue;
			device.RenderState.FogEnable = true;
			device.RenderState.FogEnd = 1000.0f;
			device.RenderState.FogDensity = 0.01f;
			device.RenderState.FogVertexMode = FogMode.None;
			device.RenderState.FogTableMode = FogMode.Linear;
			
			// Must follow the allocation above, since it writes into elements of these arrays.
			CreateCastle();
		}
		
		/// <summary>
		/// Fills whichever of the four static buffers raised the event, chosen by reference
		/// comparison; any other sender is left as it is. OnCreateDevice calls it directly after
		/// creating each buffer, and the Created events call it again.
		/// </summary>
		public void OnCreateVertexBuffer(object sender, System.EventArgs e)
		{
			
			VertexBuffer vb = (VertexBuffer) sender;
			if(sender == vertexBuffer)
			{
				CustomVertex.PositionNormalTextured[] verts = (CustomVertex.PositionNormalTextured []) vb.Lock(0, 0);
				// 50 pairs around a full turn: a base vertex on the unit circle at y = -1 and an
				// apex vertex at (0, 1, 0), both with the outward normal. theta = 2πi / 49, so
				// pair 49 lands on 2π and closes the loop.
				for(int i=0; i<50; i++)
				{
					float theta = (float) (2*Math.PI*i)/49.0f;
					verts[i*2].Position = new Vector3((float) Math.Sin(theta), -1.0f, (float)Math.Cos(theta));
					verts[i*2].Normal = new Vector3((float) Math.Sin(theta), 0, (float)Math.Cos(theta));
					verts[i*2+1].Position = new Vector3(0.0f*(float) Math.Sin(theta), 1.0f, 0.0f*(float) Math.Cos(theta));
					verts[i*2+1].Normal = new Vector3((float) Math.Sin(theta), 0, (float)Math.Cos(theta));
				}
				// Ground square: the corners of a 2 by 2 square at y = 0 facing up, which Render
				// scales by 1500.
				verts[100].Position = new Vector3(-1, 0, -1);
				verts[100].Normal = new Vector3(0, 1, 0);
				verts[101].Position = new Vector3(1, 0, -1);
				verts[101].Normal = new Vector3(0, 1, 0);
				verts[102].Position = new Vector3(-1, 0, 1);
				verts[102].Normal = new Vector3(0, 1, 0);
				verts[103].Position = new Vector3(1, 0, 1);
				verts[103].Normal = new Vector3(0, 1, 0);
				
				// Quad in the plane z = -1 with texture coordinates 0 to 1; Render scales it by
				// (1000, 1000, -4) to darken shadowed pixels.
				verts[104].Position = new Vector3(-1,-1,-1);
				verts[104].Tu = 0.0f;
				verts[104].Tv = 0.0f;
				verts[105].Position = new Vector3(1,-1,-1);
				verts[105].Tu = 1.0f;
				verts[105].Tv = 0.0f;
				verts[106].Position = new Vector3(-1,1,-1);
				verts[106].Tu = 0.0f;
				verts[106].Tv = 1.0f;
				verts[107].Position = new Vector3(1,1,-1);
				verts[107].Tu = 1.0f;
				verts[107].Tv = 1.0f;
				vb.Unlock();
			}
			else
			{
				if(sender == cylinderVertices)
				{
					CustomVertex.PositionNormalTextured[] verts = (CustomVertex.PositionNormalTextured []) vb.Lock(0, 0);
					// Ring of radius 2 in the XY plane, each pair joining z = -1 to z = 1, so the
					// strip is the open side of a cylinder along Z. Tu runs from 0 to 1 around the
					// ring, and pair 25 repeats the position of pair 0 with Tu = 1, so the texture
					// wraps once without a seam.
					for(int i=0; i<numberSides+1; i++)
					{
						float theta = i*(float) Math.PI*2/(numberSides);
						verts[i*2].Position = new Vector3(2.0f*(float) Math.Cos(theta), 2.0f*(float) Math.Sin(theta), -1);
						verts[i*2+1].Position = verts[i*2].Position + new Vector3(0, 0, 2);
						// Every vertex gets the same normal (0, 0, 0.5), because the position term
						// is multiplied by zero.
						verts[i*2].Normal = Vector3.Multiply(verts[i*2].Position, 0) + new Vector3(0.0f, 0.0f,0.5f);
						verts[i*2+1].Normal = verts[i*2].Normal;
						verts[i*2].Tu = theta / ((float)Math.PI*2.0f);
						verts[i*2+1].Tu = verts[i*2].Tu;
						verts[i*2].Tv = 0.0f;
						verts[i*2+1].Tv = 1.0f;
					}
					vb.Unlock();
				}
				else
				{
					if(sender == coneVertices)
					{
						CustomVertex.PositionNormalTextured[] verts = (CustomVertex.PositionNormalTextured []) vb.Lock(0, 0);
						// Cone side: a radius-2 base ring at z = 1 with every second vertex at the
						// apex (0, 0, -1), using the same Tu layout as the cylinder.
						for(int i=0; i<numberSides+1; i++)
						{
							float theta = i* (float)Math.PI*2/(numberSides);
							verts[i*2].Position = new Vector3(2.0f*(float) Math.Cos(theta), 2.0f*(float) Math.Sin(theta), 1);
							verts[i*2+1].Position = new Vector3(0, 0, -1);
							// Ring normals are zero vectors; the apex normal equals its position
							// (0, 0, -1).
							verts[i*2].Normal = Vector3.Multiply(verts[i*2].Position, 0.0f);
							verts[i*2+1].Normal = verts[i*2+1].Position;
							verts[i*2].Tu = theta / ((float)Math.PI*2.0f);
							verts[i*2+1].Tu = verts[i*2].Tu;
							verts[i*2].Tv = 0.0f;
							verts[i*2+1].Tv = 1.0f;
						}
						vb.Unlock();
					}
					else
					{
						if(sender == cubeVertices)
						{
							// Pairs on z = -1 and z = 1 walk around the X axis, so the strip's
							// three quads are the faces x = 1, y = 1 and x = -1 of the 2 by 2 by 2
							// box; drawCastle draws them as six triangles. Tu is 1 at z = -1 and 0
							// at z = 1, Tv 0 at y = -1 and 1 at y = 1.
							CustomVertex.PositionTextured[] verts = (CustomVertex.PositionTextured []) vb.Lock(0, 0);
							verts[0].Position = new Vector3(1,-1,-1);
							verts[0].Tu = 1.0f;
							verts[0].Tv = 0.0f;
							verts[1].Position = new Vector3(1,-1,1);
							verts[1].Tu = 0.0f;
							verts[1].Tv = 0.0f;
							verts[2].Position = new Vector3(1,1,-1);
							verts[2].Tu = 1.0f;
							verts[2].Tv = 1.0f;
							verts[3].Position = new Vector3(1,1,1);
							verts[3].Tu = 0.0f;
							verts[3].Tv = 1.0f;
							verts[4].Position = new Vector3(-1,1,-1);
							verts[4].Tu = 1.0f;
							verts[4].Tv = 1.0f;
							verts[5].Position = new Vector3(-1,1,1);
							verts[5].Tu = 0.0f;
							verts[5].Tv = 1.0f;
							verts[6].Position = new Vector3(-1,-1,-1);
							verts[6].Tu = 1.0f;
							verts[6].Tv = 0.0f;
							verts[7].Position = new Vector3(-1,-1,1);
							verts[7].Tu = 0.0f;
							verts[7].Tv = 0.0f;
							vb.Unlock();
						}
					}
				}
			}
		
		}
		
		/// <summary>
		/// Projection only: 45-degree vertical field of view, aspect from the current client size,
		/// near plane 1 and far plane 1500. drawPlanes sets the view, and each draw sets its own
		/// world matrix.
		/// </summary>
		private void SetupMatrices()
		{
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)ClientSize.Width / ClientSize.Height, 1.0f, 1500.0f);
		}
		
		/// <summary>
		/// Point light 0 orbits at radius 150 and height 160 at angle frameNumber / 12500 radians,
		/// so one turn takes about 78540 frame units; frameNumber 0 puts it at (150, 160, 0).
		/// Constant attenuation 1 with the other terms 0 keeps its strength the same out to range
		/// 1000.
		/// </summary>
		private void SetupLights()
		{
			device.Lights[0].Type = LightType.Point;
			device.Lights[0].Diffuse = Color.White;
			device.Lights[0].Position = new Vector3(150.0f * (float) Math.Cos(frameNumber/(12500.0f)), 160.0f, 150.0f * (float)Math.Sin(frameNumber/(12500.0f)));
			device.Lights[0].Attenuation0 = 1.0f;
			device.Lights[0].Attenuation1 = 0.0f;
			device.Lights[0].Attenuation2 = 0.0f;
			device.Lights[0].Range = 1000.0f;
			device.Lights[0].Enabled = true;
			device.RenderState.Ambient = Color.FromArgb(0x404040);
		}
		
		/// <summary>
		/// Writes 13 vertices per caster into shadowVertexBuffer for light l: cylinders first, then
		/// cones, then walls, each in array order. For each caster, vertices 0 to 3 form a quad
		/// across it as seen from the light, and vertices 3 to 12 form a strip of four quads
		/// joining each edge of that quad to its copy pushed away from the light. Render draws the
		/// first group as two triangles and the second as eight; the vertex order fixes the
		/// windings its two culling passes count.
		/// </summary>
		private void CreateShadowVolumes(int l)
		{
			Vector3 topVert1, topVert2, botVert1, botVert2, lightPos;
			double theta=0;
			float costheta, sintheta;
			int pointCount = 0;
			
			lightPos = device.Lights[l].Position;
			topVert2 = new Vector3();
			botVert1 = new Vector3();
			CustomVertex.PositionNormal[] verts = (CustomVertex.PositionNormal []) shadowVertexBuffer.Lock(0, 0);

			//Cylinder code
			for(int i=0; i<cylinderArray.Length; i++)
			{
				// theta is the horizontal direction from the top centre to the light turned by 90
				// degrees, so the offsets below run across the caster at right angles to the
				// light. Example: a light straight along +X gives atan2(0, d) - π/2 = -π/2,
				// offsets along -Z and +Z.
				theta = Math.Atan2(lightPos.Z - cylinderArray[i].topPoint.Z, lightPos.X - cylinderArray[i].topPoint.X) - (Math.PI*0.5);
				
				costheta = (float) Math.Cos(theta);
				sintheta = (float) Math.Sin(theta);

				// A zero top radius is a cone tip: both top vertices collapse onto it and the quad
				// becomes a triangle.
				if(cylinderArray[i].topRadius != 0)
				{
					topVert2.X = cylinderArray[i].topPoint.X + cylinderArray[i].topRadius * costheta;
					topVert2.Y = cylinderArray[i].topPoint.Y;
					topVert2.Z = cylinderArray[i].topPoint.Z + cylinderArray[i].topRadius * sintheta;
					// Mirror of topVert2 through the top centre, so the two top vertices lie 2 *
					// topRadius apart.
					topVert1 = 2.0f * cylinderArray[i].topPoint - topVert2;
				}
				else
				{
					topVert2 = cylinderArray[i].topPoint;
					topVert1 = topVert2;
				}
				
				// For equal radii the bottom offset is copied from the top vertex; that equals the
				// computed offset while top and bottom centres share X and Z, as every entry from
				// CreateCastle does.
				if(cylinderArray[i].topRadius != cylinderArray[i].bottomRadius)
				{
					botVert1.X = cylinderArray[i].bottomPoint.X + cylinderArray[i].bottomRadius * costheta;
					botVert1.Z = cylinderArray[i].bottomPoint.Z + cylinderArray[i].bottomRadius * sintheta;
				}
				else
				{
					botVert1.X = topVert2.X;
					botVert1.Z = topVert2.Z;
				}
				botVert1.Y = cylinderArray[i].bottomPoint.Y;
				botVert2 = 2.0f * cylinderArray[i].bottomPoint - botVert1;
				
				// Each vertex is pushed along the ray from the light to 1000 times its distance.
				// Example: with the light at height 160, a vertex at height 30 goes to 1000 * (30
				// - 160) + 160 = -129840, far beyond the far plane at 1500.
				Vector3 topProjVert1 = 1000.0f*(topVert1 - lightPos) + lightPos;
				Vector3 topProjVert2 = 1000.0f*(topVert2 - lightPos) + lightPos;
				Vector3 botProjVert1 = 1000.0f*(botVert2 - lightPos) + lightPos;
				Vector3 botProjVert2 = 1000.0f*(botVert1 - lightPos) + lightPos;
				verts[i*13].Position = botVert2;
				verts[i*13+1].Position = botVert1;
				verts[i*13+2].Position = topVert1;
				verts[i*13+3].Position = topVert2;
				verts[i*13+4].Position = topProjVert2;
				verts[i*13+5].Position = topVert1;
				verts[i*13+6].Position = topProjVert1;
				verts[i*13+7].Position = botVert2;
				verts[i*13+8].Position = botProjVert1;
				verts[i*13+9].Position = botVert1;
				verts[i*13+10].Position = botProjVert2;
				verts[i*13+11].Position = topVert2;
				verts[i*13+12].Position = topProjVert2;
			}
			
			// Cone vertices start after the 14 cylinders, at index 13 * 14 = 182.
			pointCount = 13*cylinderArray.Length;
			
			//Cone code
			for(int i=0; i<coneArray.Length; i++)
			{
				// Same construction as the cylinder loop; coneArray[8], with bottom radius 0,
				// collapses its bottom edge onto its bottom point instead.
				theta = Math.Atan2(lightPos.Z - coneArray[i].topPoint.Z, lightPos.X - coneArray[i].topPoint.X) - (Math.PI*0.5);
				
				costheta = (float) Math.Cos(theta);
				sintheta = (float) Math.Sin(theta);

				if(coneArray[i].topRadius != 0)
				{
					topVert2.X = coneArray[i].topPoint.X + coneArray[i].topRadius * costheta;
					topVert2.Y = coneArray[i].topPoint.Y;
					topVert2.Z = coneArray[i].topPoint.Z + coneArray[i].topRadius * sintheta;
					topVert1 = 2.0f * coneArray[i].topPoint - topVert2;
				}
				else
				{
					topVert2 = coneArray[i].topPoint;
					topVert1 = topVert2;
				}
				
				if(coneArray[i].topRadius != coneArray[i].bottomRadius)
				{
					botVert1.X = coneArray[i].bottomPoint.X + coneArray[i].bottomRadius * costheta;
					botVert1.Z = coneArray[i].bottomPoint.Z + coneArray[i].bottomRadius * sintheta;
				}
				else
				{
					botVert1.X = topVert2.X;
					botVert1.Z = topVert2.Z;
				}
				botVert1.Y = coneArray[i].bottomPoint.Y;
				botVert2 = 2.0f * coneArray[i].bottomPoint - botVert1;
				
				Vector3 topProjVert1 = 1000.0f*(topVert1 - lightPos) + lightPos;
				Vector3 topProjVert2 = 1000.0f*(topVert2 - lightPos) + lightPos;
				Vector3 botProjVert1 = 1000.0f*(botVert2 - lightPos) + lightPos;
				Vector3 botProjVert2 = 1000.0f*(botVert1 - lightPos) + lightPos;
				verts[pointCount+i*13].Position = botVert2;
				verts[pointCount+i*13+1].Position = botVert1;
				verts[pointCount+i*13+2].Position = topVert1;
				verts[pointCount+i*13+3].Position = topVert2;
				verts[pointCount+i*13+4].Position = topProjVert2;
				verts[pointCount+i*13+5].Position = topVert1;
				verts[pointCount+i*13+6].Position = topProjVert1;
				verts[pointCount+i*13+7].Position = botVert2;
				verts[pointCount+i*13+8].Position = botProjVert1;
				verts[pointCount+i*13+9].Position = botVert1;
				verts[pointCount+i*13+10].Position = botProjVert2;
				verts[pointCount+i*13+11].Position = topVert2;
				verts[pointCount+i*13+12].Position = topProjVert2;
			}
			// Walls start after 14 cylinders and 14 cones, at index 13 * 28 = 364.
			pointCount+=13*coneArray.Length;
			for(int i=0; i<planeArray.Length; i++)
			{
				// The Y of the cross product of point1-to-point3 and point2-to-light tells which
				// side of the wall the light is on, and the branches swap corners so the vertex
				// order relative to the light stays the same. Example: wall 0 (x = -100) with the
				// light at (150, 160, 0) gives (0, -20, 200) x (250, 160, 100), Y = 200 * 250 - 0
				// * 100 = 50000 > 0; a light at x = -150 gives Y = 200 * -50 = -10000.
				if((Vector3.Cross(planeArray[i].point3 - planeArray[i].point1, lightPos - planeArray[i].point2)).Y > 0)
				{
					topVert2 = planeArray[i].point1;
					// Fourth corner of the wall, opposite point2.
					topVert1 = planeArray[i].point1 + planeArray[i].point3 - planeArray[i].point2;
					botVert1 = planeArray[i].point2;
					botVert2 = planeArray[i].point3;
				}
				else
				{
					topVert2 = planeArray[i].point1 + planeArray[i].point3 - planeArray[i].point2;
					topVert1 = planeArray[i].point1;
					botVert1 = planeArray[i].point3;
					botVert2 = planeArray[i].point2;
				}
				Vector3 topProjVert1 = 1000.0f*(topVert1 - lightPos) + lightPos;
				Vector3 topProjVert2 = 1000.0f*(topVert2 - lightPos) + lightPos;
				Vector3 botProjVert1 = 1000.0f*(botVert2 - lightPos) + lightPos;
				Vector3 botProjVert2 = 1000.0f*(botVert1 - lightPos) + lightPos;
				verts[pointCount+i*13].Position = botVert2;
				verts[pointCount+i*13+1].Position = botVert1;
				verts[pointCount+i*13+2].Position = topVert1;
				verts[pointCount+i*13+3].Position = topVert2;
				verts[pointCount+i*13+4].Position = topProjVert2;
				verts[pointCount+i*13+5].Position = topVert1;
				verts[pointCount+i*13+6].Position = topProjVert1;
				verts[pointCount+i*13+7].Position = botVert2;
				verts[pointCount+i*13+8].Position = botProjVert1;
				verts[pointCount+i*13+9].Position = botVert1;
				verts[pointCount+i*13+10].Position = botProjVert2;
				verts[pointCount+i*13+11].Position = topVert2;
				verts[pointCount+i*13+12].Position = topProjVert2;
			}
			shadowVertexBuffer.Unlock();
		}
		
		/// <summary>
		/// Advances frameNumber and draws the planes for the current phase. Below 1000, two planes
		/// fly in along straight lines past a fixed camera. From 1000 to 5000 one plane circles the
		/// castle with the view chosen by state, while a second plane circles until fireballs reach
		/// it between 3000 and 3200 and it turns into a growing orange sphere. From 5000 on, one
		/// plane rolls and climbs away.
		/// </summary>
		private void drawPlanes()
		{
			// Resets light 0 to its orbit every frame; the explosion code here and drawGlow may
			// move it afterwards.
			SetupLights();
			// This transform places the plane circling at radius 80 and height 80, banked by π/3.
			// In the main phase nothing replaces it before the first plane is drawn, so that draw
			// uses it.
			device.Transform.World = Matrix.Scaling(2, 2, 2)*Matrix.RotationZ(-(float)Math.PI / 3) * Matrix.RotationY(-(frameNumber)/250.0f) *
				Matrix.Translation(-new Vector3(80 * (float)Math.Cos((frameNumber)/250.0f), -80, 
				80 * (float)Math.Sin((frameNumber)/250.0f)));
			
			
			// Texture in stage 0 on entry, put back at the end so the plane textures do not carry
			// over into drawGlow and the ground.
			BaseTexture oldTex = device.GetTexture(0);
			Material tempMaterial = new Material();
			Material newMaterial = new Material();
			if(frameNumber < FRAME*200)
			{
				// Incremented before use, so the first frame draws at frameNumber 5.
				frameNumber+= FRAME;
				device.Transform.View = Matrix.LookAtLH(new Vector3(0.0f, 160, -300),
					new Vector3(0.0f, 0.0f, 0.0f),
					new Vector3(0.0f, 1.0f,  0.0f));
				device.Transform.World = Matrix.RotationZ((float) -.67);
				device.Transform.World *= Matrix.RotationY((float) 3.34);
				device.Transform.World *= Matrix.RotationX((float) .5);
				// The first plane moves along a line, at (0.05f, 160 - 0.1f, 0.25f - 300) for f =
				// frameNumber: (0.25, 159.5, -298.75) on the first frame, next to the camera at
				// (0, 160, -300), and (50, 60, -50) at f = 1000.
				device.Transform.World *= Matrix.Translation(-new Vector3((0.0f - frameNumber*0.05f), -160 + frameNumber*0.10f, 300.0f - frameNumber*0.25f));
				for( int i = 0; i < planeMeshMaterials.Length; i++ )
				{ 
					device.Material = planeMeshMaterials[i]; 
					if ( planeMeshTextures[i] != null )
						device.SetTexture( 0, planeMeshTextures[i] ); 
					planeMesh.DrawSubset( i ); 
				} 
				device.Transform.World = Matrix.RotationZ((float) -0.9);
				device.Transform.World *= Matrix.RotationY((float) 3.34);
				device.Transform.World *= Matrix.RotationX((float) .5);
				// The second plane follows the same line offset by (-15, 30, -52), ending at (35,
				// 90, -102).
				device.Transform.World *= Matrix.Translation(
					-new Vector3((15.0f - frameNumber*0.05f), -190 + frameNumber*0.10f, 352.0f - frameNumber*0.25f));
				for( int i = 0; i < planeMeshMaterials.Length; i++ )
				{ 
					device.Material = planeMeshMaterials[i]; 
					if ( planeMeshTextures[i] != null )
						device.SetTexture( 0, planeMeshTextures[i] ); 
					planeMesh.DrawSubset( i ); 
				} 
			}
			else
			{
				// Circling phase, up to 200 * FRAME + 800 * FRAME = 5000.
				if(frameNumber < 200*FRAME + 800*FRAME)
				{
					if(state == 1)
					{
						frameNumber+= FRAME;
						// Eye at radius 79 and height 80 on the same angle frameNumber / 250 as
						// the first plane's radius-80 circle, looking at a point further round;
						// the extra RotationZ rolls the view by the plane's bank of π/3, so the
						// camera rides with the plane.
						device.Transform.View = Matrix.LookAtLH(-new Vector3(79 * (float)Math.Cos((frameNumber)/250.0f), -80, 
							79 * (float)Math.Sin((frameNumber)/250.0f)), -new Vector3(78 * (float)Math.Cos((frameNumber+150)/250.0f), -80, 
							82 * (float)Math.Sin((frameNumber+150)/250.0f)),
							new Vector3(0.0f, 1.0f,  0.0f)) * Matrix.RotationZ(-(float)Math.PI / 3);
					}
					else
					{
						if(state == 2)
						{
							// Replay at step FRAME2 from a fixed eye at (100, 140, 250) looking at
							// the origin.
							frameNumber+=FRAME2;
							device.Transform.View = Matrix.LookAtLH(new Vector3(100, 140, 250),
							new Vector3(0.0f, 0.0f, 0.0f),
							new Vector3(0.0f, 1.0f,  0.0f));
						}
						else
						{
							if(state > 2)
							{
								frameNumber+=FRAME;
								device.Transform.View = Matrix.LookAtLH(new Vector3(100, 140, 250),
								new Vector3(0.0f, 0.0f, 0.0f),
								new Vector3(0.0f, 1.0f,  0.0f));
							}
						}
					}
					
					for( int i = 0; i < planeMeshMaterials.Length; i++ )
					{ 
						device.Material = planeMeshMaterials[i]; 
						if ( planeMeshTextures[i] != null )
							device.SetTexture( 0, planeMeshTextures[i] ); 
						planeMesh.DrawSubset( i ); 
					} 
					
					newMaterial.Emissive = Color.Orange;
					// tempMaterial keeps the material active before the orange one, and each
					// sphere below restores it after drawing.
					tempMaterial = device.Material;
					device.Material = newMaterial;

					// Three half-size orange spheres appear at 3000, 3015 and 3030 and all vanish
					// at 3200, each on a circle of radius 81 or 82 at slightly different heights
					// and angles.
					if(frameNumber > 3000 && frameNumber < 3200)
					{
						newMaterial.Emissive = Color.Orange;
						tempMaterial = device.Material;
						device.Material = newMaterial;
						device.Transform.World = Matrix.Scaling(0.5f,0.5f,0.5f) * Matrix.Translation(-new Vector3(81.0f * (float)Math.Cos((frameNumber+725)/300.0f), -81.5f, 
						 81.0f * (float)Math.Sin((frameNumber+725)/300.0f)));
						sphereMesh.DrawSubset(0);
						
						device.Material = tempMaterial;
					}
					
					if(frameNumber > 3015 && frameNumber < 3200)
					{
						device.Material = newMaterial;
						device.Transform.World = Matrix.Scaling(0.5f,0.5f,0.5f) * Matrix.Translation(-new Vector3(82.0f * (float)Math.Cos((frameNumber+750)/300.0f), -84.0f, 
						 82.0f * (float)Math.Sin((frameNumber+750)/300.0f)));
						sphereMesh.DrawSubset(0);
						
						device.Material = tempMaterial;
					}
					
					if(frameNumber > 3030 && frameNumber < 3200)
					{
						device.Material = newMaterial;
						device.Transform.World = Matrix.Scaling(0.5f,0.5f,0.5f) * Matrix.Translation(-new Vector3(81.0f * (float)Math.Cos((frameNumber+750)/300.0f), -86.5f, 
						 81.0f * (float)Math.Sin((frameNumber+750)/300.0f)));
						sphereMesh.DrawSubset(0);
						
						device.Material = tempMaterial;
					}
					
					// Until 3200 the second plane flies the radius-80 circle at angle (frameNumber
					// + 750) / 300. Its world matrix is kept in the device's World1 slot and its
					// position in explosionVector, so the explosion frames that follow can reuse
					// them.
					if(frameNumber < 3200)
					{
						device.Transform.World = Matrix.Scaling(2, 2, 2) * Matrix.RotationZ(-(float)Math.PI / 3) * Matrix.RotationY(-(frameNumber + 750)/300.0f) *
							Matrix.Translation(-new Vector3(80 * (float)Math.Cos((frameNumber + 750)/300.0f), -80, 
							80 * (float)Math.Sin((frameNumber + 750)/300.0f)));
						explosionVector = (-new Vector3(80 * (float)Math.Cos((frameNumber + 750)/300.0f), -80, 
							80 * (float)Math.Sin((frameNumber + 750)/300.0f)));
						device.Transform.World1 = device.Transform.World;
						for( int i = 0; i < planeMeshMaterials.Length; i++ )
						{ 
							device.Material = planeMeshMaterials[i]; 
							if ( planeMeshTextures[i] != null )
								device.SetTexture( 0, planeMeshTextures[i] ); 
							planeMesh.DrawSubset( i ); 
						} 
					}
					else
					{
						if(frameNumber < 3600)
						{
								newMaterial.Emissive = Color.Orange;
								tempMaterial = device.Material;
								device.Material = newMaterial;
							// (frameNumber - 3200) / 20 is integer division, so the scale is 3
							// from 3200 to 3219, 8 at 3300 and at most 22 just before 3600; with
							// the scaling of 2 inside World1 the unit sphere reaches radius 44.
							// The last grown matrix is kept in World2 and redrawn until 3800.
							device.Transform.World = Matrix.Scaling((3+(frameNumber - 3200)/20), (3+(frameNumber - 3200)/20), (3+(frameNumber - 3200)/20)) * device.Transform.World1;
							device.Transform.World2 = device.Transform.World;
							sphereMesh.DrawSubset(0);
							device.Material = tempMaterial;
						}
						else
						{
							if(frameNumber < 3600+200)
							{
								newMaterial.Emissive = Color.Orange;
								tempMaterial = device.Material;
								device.Material = newMaterial;
							device.Transform.World = device.Transform.World2;
							sphereMesh.DrawSubset(0);
							device.Material = tempMaterial;
							}
						}
					}

					// End of the first run: frameNumber jumps back to 500 * FRAME = 2500 and state
					// becomes 2, so the lead-up to the explosion is replayed from the fixed
					// viewpoint. The state-2 test below cannot fire on the same frame, since
					// frameNumber is now 2500.
					if(frameNumber > 3600+200 && state == 1)
					{
						frameNumber = 500*FRAME;
						state++;
					}
					
					// During the replayed explosion light 0 moves to the exploded plane's
					// position, overriding SetupLights for this frame; in the first run the light
					// stays on its orbit.
					if(frameNumber > 3200 && frameNumber < 3600+200 && state > 1)
					{
						device.Lights[0].Position = explosionVector;
					}

					// Once the replay passes 3800, state 3 steps by FRAME again until 5000, with
					// only the first plane drawn.
					if(frameNumber > 3600+200 && state == 2)
					{
						state++;
					}
					device.SetTexture(0, oldTex);
				}
				else
				{
					// Departure: the camera moves to (0, 100, -400) and outFrameNumber drives the
					// plane. With o = outFrameNumber it rolls by 0.004 * o radians and sits at
					// (0.04o - 80, 50 + 0.026o, -0.2o); after 100 frames o = 1100, giving a roll
					// of 4.4 radians and position (-36, 78.6, -220).
					if(frameNumber > 4000)
					{
						frameNumber+=FRAME;
						device.Transform.View = Matrix.LookAtLH(new Vector3(0.0f, 100, -400),
							new Vector3(0.0f, 0.0f, 0.0f),
							new Vector3(0.0f, 1.0f,  0.0f));
						outFrameNumber+=11;
						device.Transform.World = Matrix.RotationZ((float) (0.004*outFrameNumber));
						device.Transform.World *= Matrix.RotationY((float) -.33f);
						device.Transform.World *= Matrix.RotationX((float) .3);
						device.Transform.World *= Matrix.Translation(-new Vector3((80.0f - outFrameNumber*0.04f), (-50.0f - outFrameNumber*0.026f), 0 + outFrameNumber*0.2f));
						for( int i = 0; i < planeMeshMaterials.Length; i++ )
						{ 
							device.Material = planeMeshMaterials[i]; 
							if ( planeMeshTextures[i] != null )
								device.SetTexture( 0, planeMeshTextures[i] ); 
							planeMesh.DrawSubset( i ); 
						} 
					}
				}
			}
			device.SetTexture(0, oldTex);
		}
		
		/// <summary>
		/// Fills the world transforms and shadow descriptions of the 10 walls, 14 cylinders and 14
		/// cones, all derived from width = 100. Matrices apply left to right in row-vector order:
		/// translate the unit shape, then scale, then rotate. Example: cubeMatrix[0] moves the 2 by
		/// 2 by 2 box to x = -201 to -199, y = 0 to 2, and scaling by (0.5, 10, 100) gives a wall
		/// at x = -100.5 to -99.5, y = 0 to 20, z = -100 to 100, the wall planeArray[0] describes
		/// at x = -100 with height width / 5 = 20.
		/// </summary>
		public void CreateCastle()
		{
			float width = 100;
			cubeMatrix[0] = Matrix.Translation(new Vector3(-width*2, 1, 0))*Matrix.Scaling(new Vector3(0.5f, 10, width));
			planeArray[0].point1 = new Vector3(-width, width/5, -width);
			planeArray[0].point2 = new Vector3(-width, 0, -width);
			planeArray[0].point3 = new Vector3(-width, 0, width);
			
			cubeMatrix[1] = Matrix.Translation(new Vector3(width*2, 1, 0))*Matrix.Scaling(new Vector3(0.5f, 10, width));
			planeArray[1].point1 = new Vector3(width, width/5, -width);
			planeArray[1].point2 = new Vector3(width, 0, -width);
			planeArray[1].point3 = new Vector3(width, 0, width);
			
			// RotationY(π/2) maps (x, y, z) to (z, y, -x), turning the wall at x = -100 into one
			// at z = 100 spanning x = -100 to 100, as planeArray[2] describes.
			cubeMatrix[2] = Matrix.Translation(new Vector3(-width*2, 1, 0))*Matrix.Scaling(new Vector3(0.5f, 10, width))*Matrix.RotationY((float)Math.PI/2);
			planeArray[2].point1 = new Vector3(-width, width/5, width);
			planeArray[2].point2 = new Vector3(-width, 0, width);
			planeArray[2].point3 = new Vector3(width, 0, width);
			
			// Walls 3 and 4 cover z = -100 from x = -100 to -20 and from 20 to 100; wall 5 spans
			// the gap between them at heights 16 to 20.
			cubeMatrix[3] = Matrix.Translation(new Vector3(width*2, 1, -3.0f/2))*Matrix.Scaling(new Vector3(0.5f, 10, 40.0f))*Matrix.RotationY((float)Math.PI/2);
			planeArray[3].point1 = new Vector3(-width, width/5, -width);
			planeArray[3].point2 = new Vector3(-width, 0, -width);
			planeArray[3].point3 = new Vector3(-width/5, 0, -width);
			
			cubeMatrix[4] = Matrix.Translation(new Vector3(width*2, 1, 3.0f/2))*Matrix.Scaling(new Vector3(0.5f, 10, 40.0f))*Matrix.RotationY((float)Math.PI/2);
			planeArray[4].point1 = new Vector3(width/5, width/5, -width);
			planeArray[4].point2 = new Vector3(width/5, 0, -width);
			planeArray[4].point3 = new Vector3(width, 0, -width);

			cubeMatrix[5] = Matrix.Translation(new Vector3(width*2, 9, 0))*Matrix.Scaling(new Vector3(0.5f, 2, width*(2/10.0f)))*Matrix.RotationY((float)Math.PI/2);
			planeArray[5].point1 = new Vector3(-width/5, width/5, -width);
			planeArray[5].point2 = new Vector3(-width/5, 8*width/50, -width);
			planeArray[5].point3 = new Vector3(width/5, 8*width/50, -width);
			
			cubeMatrix[6] = Matrix.Translation(new Vector3(-width*2/5, 1, 0))*Matrix.Scaling(new Vector3(0.75f, 20, 30));
			planeArray[6].point1 = new Vector3(-30, 40, -30);
			planeArray[6].point2 = new Vector3(-30, 0, -30);
			planeArray[6].point3 = new Vector3(30, 0, -30);
			
			cubeMatrix[7] = Matrix.Translation(new Vector3(width*2/5, 1, 0))*Matrix.Scaling(new Vector3(0.75f, 20, 30));
			planeArray[7].point1 = new Vector3(-30, 40, 30);
			planeArray[7].point2 = new Vector3(-30, 0, 30);
			planeArray[7].point3 = new Vector3(30, 0, 30);
			
			cubeMatrix[8] = Matrix.Translation(new Vector3(-width*2/5, 1, 0))*Matrix.Scaling(new Vector3(0.75f, 20, 30))*Matrix.RotationY((float)Math.PI/2);
			planeArray[8].point1 = new Vector3(-30, 40, -30);
			planeArray[8].point2 = new Vector3(-30, 0, -30);
			planeArray[8].point3 = new Vector3(-30, 0, 30);
			
			cubeMatrix[9] = Matrix.Translation(new Vector3(width*2/5, 1, 0))*Matrix.Scaling(new Vector3(0.75f, 20, 30))*Matrix.RotationY((float)Math.PI/2);
			planeArray[9].point1 = new Vector3(30, 40, -30);
			planeArray[9].point2 = new Vector3(30, 0, -30);
			planeArray[9].point3 = new Vector3(30, 0, 30);

			// The cylinder strip (radius 2, z = -1 to 1) is moved to z = -2 to 0, scaled to radius
			// 6 and z = -30 to 0, and RotationX(π/2), which maps (x, y, z) to (x, -z, y), stands
			// it up from y = 0 to 30 centred on (-100, -100) in X and Z, the centre and height
			// cylinderArray[0] gives.
			cylinderMatrix[0] = Matrix.Translation(new Vector3(-width/3.0f, -width/3.0f, -1))*Matrix.Scaling(new Vector3(3, 3, 15))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[0].topRadius = 3.0f;
			cylinderArray[0].bottomRadius = 3.0f;
			cylinderArray[0].topPoint = new Vector3(-width, 30, -width);
			cylinderArray[0].bottomPoint = new Vector3(-width, 0, -width);
			
			cylinderMatrix[1] = Matrix.Translation(new Vector3(-width/3.0f, width/3.0f, -1))*Matrix.Scaling(new Vector3(3, 3, 15))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[1].topRadius = 3.0f;
			cylinderArray[1].bottomRadius = 3.0f;
			cylinderArray[1].topPoint = new Vector3(-width, 30, width);
			cylinderArray[1].bottomPoint = new Vector3(-width, 0, width);
			
			cylinderMatrix[2] = Matrix.Translation(new Vector3(width/3.0f, -width/3.0f, -1))*Matrix.Scaling(new Vector3(3, 3, 15))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[2].topRadius = 3.0f;
			cylinderArray[2].bottomRadius = 3.0f;
			cylinderArray[2].topPoint = new Vector3(width, 30, -width);
			cylinderArray[2].bottomPoint = new Vector3(width, 0, -width);
			
			cylinderMatrix[3] = Matrix.Translation(new Vector3(width/3.0f, width/3.0f, -1))*Matrix.Scaling(new Vector3(3, 3, 15))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[3].topRadius = 3.0f;
			cylinderArray[3].bottomRadius = 3.0f;
			cylinderArray[3].topPoint = new Vector3(width, 30, width);
			cylinderArray[3].bottomPoint = new Vector3(width, 0, width);
			
			cylinderMatrix[4] = Matrix.Translation(new Vector3(-10, -10, -1))*Matrix.Scaling(new Vector3(3, 3, width*(7.0f/20)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[4].topRadius = 3.0f;
			cylinderArray[4].bottomRadius = 3.0f;
			cylinderArray[4].topPoint = new Vector3(-width*(3/10.0f), 70, -width*(3/10.0f));
			cylinderArray[4].bottomPoint = new Vector3(-width*(3/10.0f), 0, -width*(3/10.0f));
			
			cylinderMatrix[5] = Matrix.Translation(new Vector3(-10, 10, -1))*Matrix.Scaling(new Vector3(3, 3, width*(7.0f/20)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[5].topRadius = 3.0f;
			cylinderArray[5].bottomRadius = 3.0f;
			cylinderArray[5].topPoint = new Vector3(-width*(3/10.0f), 70, width*(3/10.0f));
			cylinderArray[5].bottomPoint = new Vector3(-width*(3/10.0f), 0, width*(3/10.0f));
			
			cylinderMatrix[6] = Matrix.Translation(new Vector3(10, -10, -1))*Matrix.Scaling(new Vector3(3, 3, width*(7.0f/20)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[6].topRadius = 3.0f;
			cylinderArray[6].bottomRadius = 3.0f;
			cylinderArray[6].topPoint = new Vector3(width*(3/10.0f), 70, -width*(3/10.0f));
			cylinderArray[6].bottomPoint = new Vector3(width*(3/10.0f), 0, -width*(3/10.0f));
			
			cylinderMatrix[7] = Matrix.Translation(new Vector3(10, 10, -1))*Matrix.Scaling(new Vector3(3, 3, width*(7.0f/20)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[7].topRadius = 3.0f;
			cylinderArray[7].bottomRadius = 3.0f;
			cylinderArray[7].topPoint = new Vector3(width*(3/10.0f), 70, width*(3/10.0f));
			cylinderArray[7].bottomPoint = new Vector3(width*(3/10.0f), 0, width*(3/10.0f));
			
			// Central keep: drawn with radius 8 from y = 0 to 80 at the origin.
			cylinderMatrix[8] = Matrix.Translation(new Vector3(0, 0, -1))*Matrix.Scaling(new Vector3(4, 4, width*(4/10.0f)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[8].topRadius = 4.0f;
			cylinderArray[8].bottomRadius = 4.0f;
			cylinderArray[8].topPoint = new Vector3(0, width*(8/10.0f), 0);
			cylinderArray[8].bottomPoint = new Vector3(0, 0, 0);
			
			cylinderMatrix[9] = Matrix.Translation(new Vector3(0, 0, -width*(7/100.0f)))*Matrix.Scaling(new Vector3(width*(5.5f/100), width*(5.5f/100), width*(1/10.0f)))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[9].topRadius = width*(5.5f/100);
			cylinderArray[9].bottomRadius = width*(5.5f/100);
			cylinderArray[9].topPoint = new Vector3(0, width*(8/10.0f), 0);
			cylinderArray[9].bottomPoint = new Vector3(0, width*(6/10.0f), 0);
			
			cylinderMatrix[10] = Matrix.Translation(new Vector3(18, 0, -1))*Matrix.Scaling(new Vector3(1, 1, 35))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[10].topRadius = 1;
			cylinderArray[10].bottomRadius = 1;
			cylinderArray[10].topPoint = new Vector3(18, width*(7/10.0f), 0);
			cylinderArray[10].bottomPoint = new Vector3(18, 0, 0);
			
			cylinderMatrix[11] = Matrix.Translation(new Vector3(-18, 0, -1))*Matrix.Scaling(new Vector3(1, 1, 35))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[11].topRadius = 1;
			cylinderArray[11].bottomRadius = 1;
			cylinderArray[11].topPoint = new Vector3(-18, width*(7/10.0f), 0);
			cylinderArray[11].bottomPoint = new Vector3(-18, 0, 0);
			
			cylinderMatrix[12] = Matrix.Translation(new Vector3(0, 18, -1))*Matrix.Scaling(new Vector3(1, 1, 35))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[12].topRadius = 1;
			cylinderArray[12].bottomRadius = 1;
			cylinderArray[12].topPoint = new Vector3(0, 70, 18);
			cylinderArray[12].bottomPoint = new Vector3(0, 0, 18);
			
			cylinderMatrix[13] = Matrix.Translation(new Vector3(0, -18, -1))*Matrix.Scaling(new Vector3(1, 1, 35))*Matrix.RotationX((float)Math.PI/2);
			cylinderArray[13].topRadius = 1;
			cylinderArray[13].bottomRadius = 1;
			cylinderArray[13].topPoint = new Vector3(0, 70, -18);
			cylinderArray[13].bottomPoint = new Vector3(0, 0, -18);
			
			// The cone strip's base ring at z = 1 and apex at z = -1 become, after translating by
			// -4.75, scaling by 8 and RotationX, a base of radius 8 at y = 30 and an apex at y =
			// 46 over (-100, -100), the heights coneArray[0] gives.
			coneMatrix[0] = Matrix.Translation(new Vector3(-width/4.0f, -width/4.0f, -4.75f))*Matrix.Scaling(new Vector3(4, 4, 8))*Matrix.RotationX((float)Math.PI/2);
			coneArray[0].topRadius = 0.0f;
			coneArray[0].bottomRadius = 4.0f;
			coneArray[0].topPoint = new Vector3(-width, 46, -width);
			coneArray[0].bottomPoint = new Vector3(-width, 30, -width);
			
			coneMatrix[1] = Matrix.Translation(new Vector3(-width/4.0f, width/4.0f, -4.75f))*Matrix.Scaling(new Vector3(4, 4, 8))*Matrix.RotationX((float)Math.PI/2);
			coneArray[1].topRadius = 0.0f;
			coneArray[1].bottomRadius = 4.0f;
			coneArray[1].topPoint = new Vector3(-width, 46, width);
			coneArray[1].bottomPoint = new Vector3(-width, 30, width);
			
			coneMatrix[2] = Matrix.Translation(new Vector3(width/4.0f, -width/4.0f, -4.75f))*Matrix.Scaling(new Vector3(4, 4, 8))*Matrix.RotationX((float)Math.PI/2);
			coneArray[2].topRadius = 0.0f;
			coneArray[2].bottomRadius = 4.0f;
			coneArray[2].topPoint = new Vector3(width, 46, -width);
			coneArray[2].bottomPoint = new Vector3(width, 30, -width);
			
			coneMatrix[3] = Matrix.Translation(new Vector3(width/4.0f, width/4.0f, -4.75f))*Matrix.Scaling(new Vector3(4, 4, 8))*Matrix.RotationX((float)Math.PI/2);
			coneArray[3].topRadius = 0.0f;
			coneArray[3].bottomRadius = 4.0f;
			coneArray[3].topPoint = new Vector3(width, 46, width);
			coneArray[3].bottomPoint = new Vector3(width, 30, width);
			
			coneMatrix[4] = Matrix.Translation(new Vector3(-7.5f, -7.5f, -8))*Matrix.Scaling(new Vector3(4, 4, 10))*Matrix.RotationX((float)Math.PI/2);
			coneArray[4].topRadius = 0.0f;
			coneArray[4].bottomRadius = 4.0f;
			coneArray[4].topPoint = new Vector3(-width*3/10.0f, 90, -width*3/10.0f);
			coneArray[4].bottomPoint = new Vector3(-width*3/10.0f, 70, -width*3/10.0f);
			
			coneMatrix[5] = Matrix.Translation(new Vector3(-7.5f, 7.5f, -8))*Matrix.Scaling(new Vector3(4, 4, 10))*Matrix.RotationX((float)Math.PI/2);
			coneArray[5].topRadius = 0.0f;
			coneArray[5].bottomRadius = 4.0f;
			coneArray[5].topPoint = new Vector3(-width*3/10.0f, 90, width*3/10.0f);
			coneArray[5].bottomPoint = new Vector3(-width*3/10.0f, 70, width*3/10.0f);
			
			coneMatrix[6] = Matrix.Translation(new Vector3(7.5f, -7.5f, -8))*Matrix.Scaling(new Vector3(4, 4, 10))*Matrix.RotationX((float)Math.PI/2);
			coneArray[6].topRadius = 0.0f;
			coneArray[6].bottomRadius = 4.0f;
			coneArray[6].topPoint = new Vector3(width*3/10.0f, 90, -width*3/10.0f);
			coneArray[6].bottomPoint = new Vector3(width*3/10.0f, 70, -width*3/10.0f);
			
			coneMatrix[7] = Matrix.Translation(new Vector3(7.5f, 7.5f, -8))*Matrix.Scaling(new Vector3(4, 4, 10))*Matrix.RotationX((float)Math.PI/2);
			coneArray[7].topRadius = 0.0f;
			coneArray[7].bottomRadius = 4.0f;
			coneArray[7].topPoint = new Vector3(width*3/10.0f, 90, width*3/10.0f);
			coneArray[7].bottomPoint = new Vector3(width*3/10.0f, 70, width*3/10.0f);
			
			// RotationX(-π/2) maps (x, y, z) to (x, z, -y), so this cone points down: its ring
			// lands at y = 60 and its apex at y = 20, matching coneArray[8] with topRadius 5.5 and
			// bottomRadius 0.
			coneMatrix[8] = Matrix.Translation(new Vector3(0, 0, 2))*Matrix.Scaling(new Vector3(width*(5.5f/100), width*(5.5f/100), 20.0f))*Matrix.RotationX((float)-Math.PI/2);
			coneArray[8].topRadius = width*(5.5f/100);
			coneArray[8].bottomRadius = 0.0f;
			coneArray[8].topPoint = new Vector3(0, width*(6/10.0f), 0);
			coneArray[8].bottomPoint = new Vector3(0, width*(1/5.0f), 0);
			
			coneMatrix[9] = Matrix.Translation(new Vector3(0, 0, -width*(19/300.0f)))*Matrix.Scaling(new Vector3(6, 6, 15))*Matrix.RotationX((float)Math.PI/2);
			coneArray[9].topRadius = 0.0f;
			coneArray[9].bottomRadius = 6.0f;
			coneArray[9].topPoint = new Vector3(0, 110, 0);
			coneArray[9].bottomPoint = new Vector3(0, 80, 0);
			
			coneMatrix[10] = Matrix.Translation(new Vector3(0, -18, -36))*Matrix.Scaling(new Vector3(1, 1, 2))*Matrix.RotationX((float)Math.PI/2);
			coneArray[10].topRadius = 0;
			coneArray[10].bottomRadius = 1;
			coneArray[10].topPoint = new Vector3(0, 74, -18);
			coneArray[10].bottomPoint = new Vector3(0, 70, -18);
			
			coneMatrix[11] = Matrix.Translation(new Vector3(0, 18, -36))*Matrix.Scaling(new Vector3(1, 1, 2))*Matrix.RotationX((float)Math.PI/2);
			coneArray[11].topRadius = 0;
			coneArray[11].bottomRadius = 1;
			coneArray[11].topPoint = new Vector3(0, 74, 18);
			coneArray[11].bottomPoint = new Vector3(0, 70, 18);
			
			coneMatrix[12] = Matrix.Translation(new Vector3(18, 0, -36))*Matrix.Scaling(new Vector3(1, 1, 2))*Matrix.RotationX((float)Math.PI/2);
			coneArray[12].topRadius = 0;
			coneArray[12].bottomRadius = 1;
			coneArray[12].topPoint = new Vector3(18, 74, 0);
			coneArray[12].bottomPoint = new Vector3(18, 70, 0);
			
			coneMatrix[13] = Matrix.Translation(new Vector3(-18, 0, -36))*Matrix.Scaling(new Vector3(1, 1, 2))*Matrix.RotationX((float)Math.PI/2);
			coneArray[13].topRadius = 0;
			coneArray[13].bottomRadius = 1;
			coneArray[13].topPoint = new Vector3(-18, 74, 0);
			coneArray[13].bottomPoint = new Vector3(-18, 70, 0);
		}
		
		/// <summary>
		/// Draws every wall, tower and roof, one DrawPrimitives call per world matrix, switching
		/// stream source, texture and vertex format per shape. Diffuse colour is taken from the
		/// vertices (Color1) while it draws.
		/// </summary>
		public void drawCastle()
		{
			
			device.SetStreamSource(0, cubeVertices, 0);
			device.SetTexture(0, cubeTexture);
			device.RenderState.DiffuseMaterialSource = ColorSource.Color1;
			device.VertexFormat = CustomVertex.PositionTextured.Format;
			device.Transform.World = cubeMatrix[0];
			// Six triangles cover the box strip's three faces.
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[1];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[2];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[3];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[4];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[5];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[6];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[7];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[8];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.Transform.World = cubeMatrix[9];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 6);
			
			device.SetStreamSource(0, cylinderVertices, 0);
			device.SetTexture(0, cylinderTexture);
			device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
			device.Transform.World = cylinderMatrix[0];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[1];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[2];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[3];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[4];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[5];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[6];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[7];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[8];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[9];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[10];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[11];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[12];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = cylinderMatrix[13];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);	
			
			device.SetStreamSource(0, coneVertices, 0);
			// Drawn before the roof texture is bound, so this cone takes the brick texture still
			// set from the cylinders.
			device.Transform.World = coneMatrix[8];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			device.SetTexture(0, coneTexture);
			device.Transform.World = coneMatrix[0];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[1];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[2];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[3];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[4];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[5];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[6];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[7];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[9];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[10];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[11];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			device.Transform.World = coneMatrix[12];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);

			device.Transform.World = coneMatrix[13];
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, numberSides*2);
			
			// Returns to material colour, no texture and the PositionNormal format before
			// drawPlanes runs.
			device.RenderState.DiffuseMaterialSource = ColorSource.Material;
			device.SetTexture(0, null);
			device.VertexFormat = CustomVertex.PositionNormal.Format;
		}

		/// <summary>
		/// Draws one frame unless paused: scene, ground, then a stencil shadow pass for each
		/// enabled light. Clearing colour, depth and stencil together starts each frame with a
		/// stencil count of 0.
		/// </summary>
		private void Render()
		{
		
			if(pause)
				return;
			device.RenderState.StencilEnable = true;
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, Color.FromArgb(0, 0, 0, 255), 1.0f, 0);
			device.BeginScene();
			SetupMatrices();
			
			Color colorWhite = Color.FromArgb(255, 255, 255, 255);
			
			Material tempMaterial = new Material();
			device.SetStreamSource(0, vertexBuffer, 0);
			device.VertexFormat = CustomVertex.PositionNormal.Format;
			device.RenderState.CullMode = Cull.None;
			// Turns depth testing back on; the previous frame's shadow pass left it off.
			device.RenderState.ZBufferEnable = true;

			colorWhite = Color.FromArgb(255, 255, 255, 255);
			tempMaterial.Diffuse = colorWhite;
			tempMaterial.Ambient = colorWhite;
			device.Material = tempMaterial;
			

			device.RenderState.ZBufferFunction = Compare.LessEqual;
			device.RenderState.StencilEnable = false;
			
			//Draw Castle
			drawCastle();
			// drawPlanes sets this frame's view matrix and calls SetupLights, so drawGlow, the
			// ground and the shadow pass that follow use them.
			drawPlanes();
			drawGlow();

			//Draw Ground
			device.Transform.World = Matrix.Identity;
			tempMaterial.Diffuse = Color.Green;
			tempMaterial.Ambient = Color.Green;
			tempMaterial.Emissive = Color.FromArgb(255, 20, 127,20);
			device.Material = tempMaterial;
			device.SetStreamSource(0, vertexBuffer, 0);
			// Vertices 100 to 103 scaled by 1500: a 3000 by 3000 ground square at y = 0 centred on
			// the origin.
			device.Transform.World = Matrix.Scaling(1500, 1500, 1500);
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 100, 2);
			
			//Shadow Stuff
			
			//Darken Shadows
			for(int i = 0; i < device.Lights.Count; i++)
			{
				// Each enabled light gets its own pass: the stencil is cleared to 0, the volumes
				// are rebuilt for that light, counted into the stencil, and then covered by a
				// translucent black quad.
				if(device.Lights[i].Enabled)
				{
					device.RenderState.StencilEnable = true;			
					device.Clear(ClearFlags.Stencil, Color.Blue, 1.0f, 0);
					CreateShadowVolumes(i);
					device.Transform.World = Matrix.Identity;
					tempMaterial.Emissive = Color.Black;
					// Depth writes stay off so volume faces test against the scene without hiding
					// each other; blend Zero/One leaves the colour buffer as it is, so only the
					// stencil records these draws.
					device.RenderState.ZBufferWriteEnable = false;	
					device.RenderState.StencilEnable = true;
					device.RenderState.ShadeMode = ShadeMode.Flat;
					device.RenderState.StencilFunction = Compare.Always;
					device.RenderState.StencilZBufferFail = StencilOperation.Keep;
					device.RenderState.StencilFail = StencilOperation.Keep;
					device.RenderState.ReferenceStencil = 1;
					// Masks of -1 set every bit, so stencil reads and writes use all 8 bits.
					device.RenderState.StencilMask = -1;
					device.RenderState.StencilWriteMask = -1;
					device.RenderState.StencilPass = StencilOperation.Increment;
					device.RenderState.AlphaBlendEnable = true;
					device.RenderState.SourceBlend = Blend.Zero;
					device.RenderState.DestinationBlend = Blend.One;
					
					// Cull.Clockwise keeps the counter-clockwise triangles, which increment the
					// stencil where they pass the depth test; the second loop keeps the clockwise
					// ones and decrements. A pixel whose visible surface lies inside a volume sees
					// more faces of one winding than the other in front of it and ends non-zero.
					device.RenderState.CullMode = Cull.Clockwise;
					device.SetStreamSource(0, shadowVertexBuffer, 0);
					for(int j=0; j<(cylinderArray.Length+planeArray.Length+coneArray.Length);j++)
					{
						// Stride 13 and caster count match the layout CreateShadowVolumes writes.
						device.DrawPrimitives(PrimitiveType.TriangleStrip, j*13, 2);
						device.DrawPrimitives(PrimitiveType.TriangleStrip, j*13+3, 8);
					}
					
					device.RenderState.CullMode = Cull.CounterClockwise;
					// Increment and Decrement wrap in Direct3D, so a net count of -1 is stored as
					// 255 and still passes the LessEqual test against 1 below.
					device.RenderState.StencilPass = StencilOperation.Decrement;
					device.RenderState.CullMode = Cull.CounterClockwise;
					for(int j=0; j<(cylinderArray.Length+planeArray.Length+coneArray.Length);j++)
					{
						device.DrawPrimitives(PrimitiveType.TriangleStrip, j*13, 2);
						device.DrawPrimitives(PrimitiveType.TriangleStrip, j*13+3, 8);
					}		
					device.RenderState.ShadeMode = ShadeMode.Gouraud;
					device.RenderState.CullMode = Cull.None;
					device.RenderState.ZBufferWriteEnable = true;
					device.RenderState.StencilEnable = false;
					device.RenderState.AlphaBlendEnable = false;
					// Depth testing is off for the darkening quad, so it darkens every pixel it
					// covers whatever its depth; Render turns it back on at the start of the next
					// frame.
					device.RenderState.ZBufferEnable = false;
						
				//	Draw Ambience
					device.RenderState.StencilEnable = true;
					device.RenderState.AlphaBlendEnable = true;
					device.RenderState.SourceBlend = Blend.SourceAlpha;
					device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
					device.RenderState.ReferenceStencil = 1;
					// LessEqual against reference 1 passes where 1 <= stencil, so only pixels with
					// a non-zero count are darkened.
					device.RenderState.StencilFunction = Compare.LessEqual;
					device.RenderState.StencilPass = StencilOperation.Keep;
					// Alpha 70 of 255 leaves each shadowed pixel at about 73% of its colour.
					tempMaterial.Diffuse = Color.FromArgb(70,0,0,0);
					tempMaterial.Ambient = Color.Black;
					tempMaterial.Specular = Color.Black;
					device.Material = tempMaterial;
					device.SetStreamSource(0, vertexBuffer, 0);
					// Vertices 104 to 107 (the z = -1 quad) scaled by (1000, 1000, -4): a 2000 by
					// 2000 quad in the plane z = 4, drawn with the current view.
					device.Transform.World = Matrix.Scaling(1000, 1000, -4);
					device.DrawPrimitives(PrimitiveType.TriangleStrip, 104, 2);
					device.Transform.World = Matrix.Identity;
				}
			}
			
			
			device.Transform.World = Matrix.Identity;
			device.EndScene();
			device.Present();
		}
		
		
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Each repaint also draws a frame, and with it drawPlanes advances the animation.
			Render();
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			// Escape (character 27) closes the form, after which Created turns false and the loop
			// in Main ends.
			if (e.KeyChar == (char)27)
				Close();
		}

		protected override void OnResize(EventArgs e)
		{
			// While minimized or hidden, Render returns at once without drawing or advancing the
			// animation.
			pause = (WindowState == FormWindowState.Minimized || Visible == false);
		}

		/// <summary>
		/// Runs its own loop instead of Application.Run: Render, then DoEvents so paint, resize and
		/// key messages are handled between frames.
		/// </summary>
		static void Main() 
		{
			// The using block disposes the form when the loop ends.
			using (Castle castle = new Castle())
			{
				if (castle.InitializeGraphics() == false)
				{
					MessageBox.Show("Could not initialize Direct3D.  This tutorial will exit.");
					return;
				}
				       
				castle.Show();

				while(castle.Created)
				{
					castle.Render();
					Application.DoEvents();
				}
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "Castle";
			this.Load += new System.EventHandler(this.Castle_Load);
			this.ResumeLayout(false);
		}

		private void Castle_Load(object sender, System.EventArgs e)
		{

		}
	}
}
