/*
 * Renders a castle lit by an orbiting point light using Managed DirectX, and darkens the shadowed
 * parts with stencil shadow volumes. InitializeGraphics creates a device with depth and stencil
 * buffers. It then fills a fixed vertex buffer and builds the box and cylinder meshes. Each frame,
 * Render places the light and camera, rebuilds the volumes from shape records in three arrays, and
 * draws the castle, which refreshes those records. It then counts volume faces into the stencil
 * buffer and blends a half-transparent dark quad wherever the count ends at 1 or more. Main runs
 * Render in a loop with Windows message processing, and a pause flag skips frames while the form
 * is minimized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace LightsTutorial
{
	/// <summary>
	/// Main calls InitializeGraphics before Show, so the Render call made by OnPaint finds a
	/// device, meshes and arrays already in place.
	/// </summary>
	public class Lights : System.Windows.Forms.Form 
	{
	    /// <summary>
	    /// Slice count for the cylinder and cone meshes and for the ring in vertexBuffer. The ring
	    /// fills the first 4*numberSides = 100 slots, which is why the quads after it start at the
	    /// fixed indices 100 and 104; those indices only line up while this stays 25.
	    /// </summary>
	    const int numberSides = 25;
		private Device device = null; // Our rendering device
		/// <summary>
		/// Holds 4*numberSides+8 = 108 vertices: the ring in 0..99, the ground quad in 100..103 and
		/// the darkening quad in 104..107.
		/// </summary>
		private VertexBuffer vertexBuffer = null;
		/// <summary>
		/// Thirteen vertices per occluder, laid out as cylinders first, then cones, then planes.
		/// CreateShadowVolumes rewrites it every frame and Render draws it in 13-vertex steps.
		/// </summary>
		private VertexBuffer shadowVertexBuffer = null;
		/// <summary>
		/// drawCastle writes these shape records and CreateShadowVolumes reads them. OnResetDevice
		/// recreates all three with lengths 14, 14 and 10, which must agree with the 13*(14+14+10)
		/// size of shadowVertexBuffer and with the loop bounds in Render.
		/// </summary>
		cylinderStruct[] cylinderArray;
		cylinderStruct[] coneArray;
		planeStruct[] planeArray;
		private Mesh cubeMesh;
		private Mesh cylinderMesh;
		private Mesh coneMesh;
		private Mesh cyl2;
		/// <summary>
		/// Set by OnResize; Render returns at once while it is true.
		/// </summary>
		private bool pause = false; // Pause the rendering when the form is minimized
		PresentParameters presentParams = new PresentParameters();

		/// <summary>
		/// Only sizes and titles the window. SetupMatrices takes its aspect ratio from ClientSize,
		/// so 400 by 300 gives 1.333.
		/// </summary>
		public Lights()
		{
			// Set the initial size of our form
			this.ClientSize = new System.Drawing.Size(400, 300); 
			this.Text = "Direct3D Tutorial 4 - Lights";
		}

		/// <summary>
		/// Returns false when a DirectXException is thrown, and Main then exits. On success the
		/// device, both buffers, the meshes and the shape arrays all exist.
		/// </summary>
		public bool InitializeGraphics() // Initilizes the Graphics of our program
		{
			try // Try the next lines and catch any DirectX errors that come up
			{
				// Now let's setup our D3D stuff
				this.presentParams.Windowed = true;
				this.presentParams.SwapEffect = SwapEffect.Discard;
				this.presentParams.EnableAutoDepthStencil = true;
				// D24S8 gives 24 depth bits and 8 stencil bits. Render keeps its per-pixel
				// shadow-volume counts in those stencil bits, so a format without stencil leaves
				// nothing to count in.
				this.presentParams.AutoDepthStencilFormat = DepthFormat.D24S8;

				this.device = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing,
					new PresentParameters[]{presentParams});
				// The handler is attached only after the device exists, so first-time setup is
				// done by the two direct calls below; later resets reach OnResetDevice through
				// this event.
				this.device.DeviceReset += new System.EventHandler(this.OnResetDevice);
				this.OnCreateDevice(device, null);
				this.OnResetDevice(device, null);

				this.pause = false; // Don't pause, since we're ready to start now
				return true; // Success!
			}
			catch(DirectXException)
			{
				return false; //Fail
			}
		}// End Initilize Graphics

		/// <summary>
		/// The sender is cast to Device, so it must be the device. Only vertexBuffer gets a Created
		/// handler to refill its fixed contents; shadowVertexBuffer needs none because
		/// CreateShadowVolumes rewrites it every frame.
		/// </summary>
		public void OnCreateDevice(object sender, EventArgs e)
		{
			Device localDevice = (Device)sender; // Our caller should be the Device Object


		    vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormal), 4*numberSides+8, localDevice,
				Usage.WriteOnly, CustomVertex.PositionNormal.Format, Pool.Default);
			// 13*(14+14+10) = 494 vertices: one 13-vertex block for each of 14 cylinders, 14 cones
			// and 10 wall planes.
			shadowVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormal),
				13*(14+14+10), localDevice, Usage.WriteOnly,
				CustomVertex.PositionNormal.Format, Pool.Default);

			vertexBuffer.Created += new System.EventHandler(this.OnCreateVertexBuffer);
			// Filled directly once, because the handler is attached after the buffer has already
			// been created.
			this.OnCreateVertexBuffer(vertexBuffer, null);
		}

		/// <summary>
		/// Sets the render state and replaces the three meshes. It also recreates the shape arrays,
		/// so after a reset the records hold newly constructed values until drawCastle writes them
		/// again.
		/// </summary>
		public void OnResetDevice(object sender, EventArgs e)
		{
			Device localDevice = (Device)sender; // Our caller should be the Device Object

			// Turn off culling, so we see the front and back of the triangle
		    localDevice.RenderState.CullMode = Cull.None;

			// Turn on the ZBuffer
			localDevice.RenderState.ZBufferEnable = true;

			// Turn on lights
			localDevice.RenderState.Lighting = true;

			// Turn on stencil buffer
			localDevice.RenderState.StencilEnable = true;

			//setup the alpha blending
			device.RenderState.SeparateAlphaBlendEnabled = true;
			// These are the default blend factors. Render changes SourceBlend and DestinationBlend
			// during the volume passes and sets them back to these values for the darkening quad.
			device.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.AlphaDestinationBlend = Blend.InvSourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

			device.RenderState.AlphaBlendEnable = true;

			// Takes diffuse colour and its alpha from the material, not from vertex data. The
			// green ground and the 127-alpha darkening quad in Render depend on this.
			device.RenderState.DiffuseMaterialSource = ColorSource.Material;

			// A later reset replaces the meshes, so the previous ones are released first.
			if (cubeMesh != null)
			{
				cubeMesh.Dispose();
				cylinderMesh.Dispose();
				coneMesh.Dispose();
			}
			// A 2-unit box centred on the origin. drawCastle's matrices rely on this size: for
			// example, a y scale of 10 makes the box 20 units tall.
			cubeMesh = Mesh.Box(device, 2, 2, 2);
			// A length-2 cylinder along z from -1 to 1. The cone below is the same shape with the
			// radius at the negative-z end set to 0, so its tip lies at z = -1.
			cylinderMesh = Mesh.Cylinder(device, 2, 2, 2, numberSides, 1);
			coneMesh = Mesh.Cylinder(device, 0, 2, 2, numberSides, 1);
			coneArray = new cylinderStruct[14];
			cylinderArray = new cylinderStruct[14];
			planeArray = new planeStruct[10];
			// Gives every slot an instance before drawCastle assigns fields through the array
			// index.
			for(int i = 0; i < 14; i++)
			{
				cylinderArray[i] = new cylinderStruct();
				coneArray[i] = new cylinderStruct();
			}

			for (int i = 0; i < 10; i++)
			{
				planeArray[i] = new planeStruct();
			}
		}
		/// <summary>
		/// Handles the Created event of vertexBuffer; the sender must be that buffer. Lock(0, 0)
		/// maps the whole buffer as an array, which is written in full and then unlocked.
		/// </summary>
		public void OnCreateVertexBuffer(object sender, EventArgs e)
		{
			VertexBuffer buffer = (VertexBuffer)sender;
			CustomVertex.PositionNormal[] verts = (CustomVertex.PositionNormal[])buffer.Lock(0, 0);

			// generate a skydome , side walls and back wall of the castle
			for (int i=0; i < 2*numberSides; i++)
			{
				// Dividing by 2*numberSides-1 = 49 instead of 50 makes the last step, i = 49, land
				// exactly on 2π. The final vertex pair therefore repeats the first and the strip
				// closes; i = 0 gives θ = 0 and a base vertex at (0, -1, 1).
				float theta = (float)(2 * System.Math.PI * i) / (2*numberSides - 1);

				verts[2*i].Position = new Vector3((float)System.Math.Sin(theta), -1.0f, (float)System.Math.Cos(theta));
				verts[2*i].Normal = new Vector3((float)System.Math.Sin(theta), 0.0f, (float)System.Math.Cos(theta));
				// Multiplying by 0 places every second vertex at the apex (0, 1, 0). Successive
				// pairs thus form a strip rising from the circle at y = -1 to that point, with
				// horizontal normals pointing outward.
				verts[2*i+1].Position = new Vector3(0*(float)System.Math.Sin(theta), 1.0f, 0*(float)System.Math.Cos(theta));
				verts[2*i+1].Normal = new Vector3((float)System.Math.Sin(theta), 0.0f, (float)System.Math.Cos(theta));
			}
			// Ground quad at y = 0 spanning -1..1 in x and z, with normals pointing straight up.
			// Render scales it by 1500 and draws it as a two-triangle strip starting at index 100.
			verts[100].Position = new Vector3(-1, 0, -1);
			verts[100].Normal   = new Vector3(0, 1, 0);
			verts[101].Position = new Vector3(1, 0, -1);
			verts[101].Normal   = new Vector3(0, 1, 0);
			verts[102].Position = new Vector3(-1, 0, 1);
			verts[102].Normal   = new Vector3(0, 1, 0);
			verts[103].Position = new Vector3(1, 0, 1);
			verts[103].Normal   = new Vector3(0, 1, 0);
			// Quad at z = -1 spanning -1..1 in x and y, used by the darkening pass. Only positions
			// are written here, and Render's -4 z scale moves it to z = 4.
			verts[104].Position = new Vector3(-1, -1, -1);
			verts[105].Position = new Vector3(1, -1, -1);
			verts[106].Position = new Vector3(-1, 1, -1);	
			verts[107].Position = new Vector3(1, 1, -1);

			// Unlock the buffer
			buffer.Unlock();
		}
		/// <summary>
		/// The camera sits at (0, 160, -300), looks at the origin with y up, has a 45-degree field
		/// of view and keeps depth between 1 and 1500.
		/// </summary>
		private void SetupMatrices()
		{
			device.Transform.View = Matrix.LookAtLH( new Vector3(0f,160f,-300f), new Vector3(0,0,0), new Vector3(0,1,0));
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)this.ClientSize.Width / this.ClientSize.Height, 1.0f, 1500.0f);
		}
		/// <summary>
		/// The light circles the y axis at radius 150 and height 160, at an angle of TickCount/1250
		/// radians, so one orbit takes about 2π*1250 ≈ 7854 ms. Constant attenuation 1 with zero
		/// linear and quadratic terms means no falloff within the 1000-unit range.
		/// </summary>
		private void SetupLights()
		{
			device.Lights[0].Type = LightType.Point;
			device.Lights[0].Diffuse = Color.White;
			device.Lights[0].Position = new Vector3(150.0f*(float)System.Math.Cos(System.Environment.TickCount / 1250f), 160.0f, 150.0f *(float)System.Math.Sin(System.Environment.TickCount / 1250f));
			device.Lights[0].Attenuation0 = 1.0F;
			device.Lights[0].Attenuation1 = 0.0F;
			device.Lights[0].Attenuation2 = 0.0F;
			device.Lights[0].Range = 1000.0F;
			device.Lights[0].Enabled = true;
			device.RenderState.Ambient = Color.FromArgb(0x404040); // a dim gray color yes?
		}
		// Creates the shadow volume by generating vertices necessary to create a shadow volume largely by extruding the edges of the mesh. 
		private void CreateShadowVolumes()
		{
			// For each record, finds a silhouette quad whose width runs across the light direction
			// and pushes each corner far out along its light ray. It then writes 13 vertices: a
			// two-triangle cap over the quad, plus an eight-triangle strip joining each corner to
			// its far copy.
			Vector3 p1,p2,p3,p4,p5,p6,p7,p8,lightposition;
			double theta ;
			float cosOfTheta, sinOfTheta;
			int modifier = 0;
			lightposition = device.Lights[0].Position;
			p2 = new Vector3();
			p4 = new Vector3();
			// Every slot is rewritten before Unlock. The three loops write consecutive 13-vertex
			// blocks, with modifier as the offset for each group.
			CustomVertex.PositionNormal[] verts = (CustomVertex.PositionNormal[])shadowVertexBuffer.Lock(0, 0);


			for(int i = 0; i < cylinderArray.Length; i++)
			{
				// The light's angle from topPoint in the XZ plane, minus 90 degrees, so (cos, sin)
				// is a horizontal direction perpendicular to the light. Example, light at
				// (150,160,0) and cylinder 8 topped at (0,80,0): atan2(0,150) = 0, θ = -π/2,
				// direction (0,-1); radius 4 gives p2 = (0,80,-4) and p1 = 2*top - p2 = (0,80,4).
				theta = Math.Atan2(lightposition.Z-cylinderArray[i].topPoint.Z, lightposition.X-cylinderArray[i].topPoint.X) - Math.PI/2;
				cosOfTheta = (float)Math.Cos(theta);
				sinOfTheta = (float)Math.Sin(theta);
				if(cylinderArray[i].topRadius != 0)
				{
					p2.X=cylinderArray[i].topPoint.X + cylinderArray[i].topRadius * cosOfTheta;
					p2.Y=cylinderArray[i].topPoint.Y;
					p2.Z=cylinderArray[i].topPoint.Z + cylinderArray[i].topRadius * sinOfTheta;
					p1=2*cylinderArray[i].topPoint-p2;
				}
				else
				{
					// A zero top radius, as at a cone tip, puts both top corners on the point, so
					// the triangles that touch them collapse.
					p2=cylinderArray[i].topPoint;
					p1=p2;
				}
				// Bottom corners are computed separately only when the radii differ. With equal
				// radii the code reuses the x and z of p2, which lands correctly because every
				// record drawCastle writes has matching x and z at top and bottom.
				if(cylinderArray[i].topRadius != cylinderArray[i].bottomRadius)
				{
					p4.X=cylinderArray[i].bottomPoint.X + cylinderArray[i].bottomRadius * cosOfTheta;
					p4.Z=cylinderArray[i].bottomPoint.Z + cylinderArray[i].bottomRadius * sinOfTheta;
				}
				else
				{
					p4.X=p2.X;
					p4.Z=p2.Z;
				}
				p4.Y=cylinderArray[i].bottomPoint.Y; 
				// Mirrors p4 through the bottom centre, just as p1 mirrors p2 through the top
				// centre.
				p3=2*cylinderArray[i].bottomPoint-p4; 
				// Each far point is lightposition + 1000*(corner - lightposition), on the ray from
				// the light through the corner. For light (150,160,0) and p1 = (0,80,4), p5 =
				// (150,160,0) + (-150000,-80000,4000) = (-149850,-79840,4000).
				p5=1000*(p1-lightposition)+lightposition; //vector extended from lightsource through bottomRight
				p6=1000*(p2-lightposition)+lightposition; //vector extended from lightsource through topRight
				p7=1000*(p3-lightposition)+lightposition; //vector extended from lightsource through bottomLeft
				p8=1000*(p4-lightposition)+lightposition; //vector extended from lightsource through topLeft 
				// Slots 0..3 (p3, p4, p1, p2) are drawn as the two-triangle cap. Slots 3..12 walk
				// p2, p1, p3, p4 and back to p2, each near corner followed by its far copy. Render
				// issues exactly these two strip calls per block.
				verts[i*13].Position=(p3);    //6 until 12 are positions for vertex buffer and thus the
				verts[i*13+1].Position=(p4);  //the two triangle strips
				verts[i*13+2].Position=(p1);
				verts[i*13+3].Position=(p2);
				verts[i*13+4].Position=(p6);
				verts[i*13+5].Position=(p1);
				verts[i*13+6].Position=(p5);
				verts[i*13+7].Position=(p3);
				verts[i*13+8].Position=(p7);
				verts[i*13+9].Position=(p4);
				verts[i*13+10].Position=(p8);
				verts[i*13+11].Position=(p2);
				verts[i*13+12].Position=(p6);

			}
			// Cone blocks start after the 14 cylinder blocks, at 13*14 = 182.
			modifier = 13*cylinderArray.Length;
			for(int i = 0; i < coneArray.Length; i++)
			{
				// Same steps as the cylinder loop. Thirteen of the fourteen cone records have
				// topRadius 0 and take the collapsed-tip branch; coneArray[8] has bottomRadius 0
				// and collapses its bottom corners instead.
				theta = Math.Atan2(lightposition.Z-coneArray[i].topPoint.Z, lightposition.X-coneArray[i].topPoint.X) - Math.PI/2;
				cosOfTheta = (float)Math.Cos(theta);
				sinOfTheta = (float)Math.Sin(theta);
				if(coneArray[i].topRadius!=0)
				{
					p2.X=coneArray[i].topPoint.X+coneArray[i].topRadius*cosOfTheta;
					p2.Y=coneArray[i].topPoint.Y;
					p2.Z=coneArray[i].topPoint.Z+coneArray[i].topRadius*sinOfTheta;
					p1=2* coneArray[i].topPoint-p2;
				}
				else
				{
					p2=coneArray[i].topPoint;
					p1=p2; 
				}
				if(coneArray[i].topRadius!=coneArray[i].bottomRadius)
				{
					p4.X=coneArray[i].bottomPoint.X+coneArray[i].bottomRadius*cosOfTheta;
					p4.Z=coneArray[i].bottomPoint.Z+coneArray[i].bottomRadius*sinOfTheta;
				}
				else
				{
					p4.X=p2.X;
					p4.Z=p2.Z;
				}

				p4.Y=coneArray[i].bottomPoint.Y;
				p3=2*coneArray[i].bottomPoint-p4;
				p5=1000*(p1-lightposition)+lightposition; //vector extended from lightsource through bottomRight
				p6=1000*(p2-lightposition)+lightposition; //vector extended from lightsource through topRight
				p7=1000*(p3-lightposition)+lightposition; //vector extended from lightsource through bottomLeft
				p8=1000*(p4-lightposition)+lightposition; //vector extended from lightsource through topLeft  
				verts[modifier+i*13].Position=(p3);    //6 until 12 are positions for vertex buffer and thus the
				verts[modifier+i*13+1].Position=(p4);  //the two triangle strips
				verts[modifier+i*13+2].Position=(p1);
				verts[modifier+i*13+3].Position=(p2);
				verts[modifier+i*13+4].Position=(p6);
				verts[modifier+i*13+5].Position=(p1);
				verts[modifier+i*13+6].Position=(p5);
				verts[modifier+i*13+7].Position=(p3);
				verts[modifier+i*13+8].Position=(p7);
				verts[modifier+i*13+9].Position=(p4);
				verts[modifier+i*13+10].Position=(p8);
				verts[modifier+i*13+11].Position=(p2);
				verts[modifier+i*13+12].Position=(p6);

			}

			// Plane blocks start at 182 + 182 = 364, so the last one ends at 364 + 13*10 = 494,
			// the full buffer.
			modifier += 13*coneArray.Length;
			for(int i = 0; i < planeArray.Length; i++) // for this we do the same thing but we need to determinbe which of the faces and where in the array they are
			{

				// The sign of Y in cross(point3 - point1, light - point2) tells which side of the
				// wall the light is on. The two branches list the same corners in swapped order,
				// which reverses the winding of the cap and strip. For planeArray[0] with the
				// light at (150,160,0): a = (0,-20,100), b = (200,160,50), Y = a.z*b.x - a.x*b.z =
				// 20000 > 0, so the first branch runs.
				if(Vector3.Cross(planeArray[i].point3-planeArray[i].point1,lightposition-planeArray[i].point2).Y>0)
				{
					p2 = planeArray[i].point1;
					// point1 + point3 - point2 completes the parallelogram. For planeArray[0] that
					// is (-50,20,-50) + (-50,0,50) - (-50,0,-50) = (-50,20,50), the fourth corner
					// of the wall.
					p1 = planeArray[i].point1+planeArray[i].point3-planeArray[i].point2;
					p4 = planeArray[i].point2;
					p3 = planeArray[i].point3;
				}
				else
				{
					p2 = planeArray[i].point1+planeArray[i].point3-planeArray[i].point2;
					p1 = planeArray[i].point1;
					p4 = planeArray[i].point3;
					p3 = planeArray[i].point2;
				}
				p5=1000*(p1-lightposition)+lightposition; //vector extended from lightsource through bottomRight
				p6=1000*(p2-lightposition)+lightposition; //vector extended from lightsource through topRight
				p7=1000*(p3-lightposition)+lightposition; //vector extended from lightsource through bottomLeft
				p8=1000*(p4-lightposition)+lightposition; //vector extended from lightsource through topLeft  
				verts[modifier+i*13].Position=(p3);    //6 until 12 are positions for vertex buffer and thus the
				verts[modifier+i*13+1].Position=(p4);  //the two triangle strips
				verts[modifier+i*13+2].Position=(p1);
				verts[modifier+i*13+3].Position=(p2);
				verts[modifier+i*13+4].Position=(p6);
				verts[modifier+i*13+5].Position=(p1);
				verts[modifier+i*13+6].Position=(p5);
				verts[modifier+i*13+7].Position=(p3);
				verts[modifier+i*13+8].Position=(p7);
				verts[modifier+i*13+9].Position=(p4);
				verts[modifier+i*13+10].Position=(p8);
				verts[modifier+i*13+11].Position=(p2);
				verts[modifier+i*13+12].Position=(p6);
			}

			shadowVertexBuffer.Unlock();
		}

		  //draws the castle at it's predefined position using predefined rotation and scaling factors, and records the shapes used for the shadow volumes.
        public void drawCastle()
		{
			// outer walls of the castle
			device.Transform.World = Matrix.Translation(new Vector3(-100.0f, 1.0f, 0))*Matrix.Scaling(new Vector3(0.5f, 10f, 50f)); //backwall
			// Matrices apply left to right, so the box is translated in unscaled units and then
			// scaled. Translation(-100,1,0) followed by Scaling(0.5,10,50) centres it at
			// (-50,10,0), spanning y 0..20 and z -50..50: the wall recorded in planeArray[0]. Each
			// DrawSubset uses the World matrix set just before it.
			cubeMesh.DrawSubset(0);
			// Walls are recorded as three corners of one face; CreateShadowVolumes derives the
			// fourth.
			planeArray[0].point1 = new Vector3(-50, 20, -50);
			planeArray[0].point2 = new Vector3(-50, 0, -50);
			planeArray[0].point3 = new Vector3(-50, 0, 50);
			device.Transform.World = Matrix.Translation(new Vector3(100.0f, 1.0f, 0))*Matrix.Scaling(new Vector3(0.5f, 10f, 50f)); //other wall
			cubeMesh.DrawSubset(0);
			planeArray[1].point1 = new Vector3(50, 20, -50);
			planeArray[1].point2 = new Vector3(50, 0, -50);
			planeArray[1].point3 = new Vector3(50, 0, 50);
			// The final RotationY(π/2) maps (x, y, z) to (z, y, -x). The wall centred at
			// (-50,10,0) therefore moves to (0,10,50), the line z = 50 that planeArray[2] records.
			device.Transform.World = Matrix.Translation(new Vector3(-100.0f, 1.0f, 0.0f))*Matrix.Scaling(new Vector3(0.5f, 10f, 50f))*Matrix.RotationY((float)System.Math.PI/2); //leftwall
			cubeMesh.DrawSubset(0);
			planeArray[2].point1 = new Vector3(-50, 20, 50);
			planeArray[2].point2 = new Vector3(-50, 0, 50);
			planeArray[2].point3 = new Vector3(50, 0, 50);
			device.Transform.World = Matrix.Translation(new Vector3(100.0f, 1.0f, -1.5f))*Matrix.Scaling(new Vector3(0.5f, 10f, 20f))*Matrix.RotationY((float)System.Math.PI/2); //righttower
			cubeMesh.DrawSubset(0);
			planeArray[3].point1 = new Vector3(-50, 20, -50);
			planeArray[3].point2 = new Vector3(-50, 0, -50);
			planeArray[3].point3 = new Vector3(-10, 0, -50);
			device.Transform.World = Matrix.Translation(new Vector3(100.0f, 1.0f, 1.5f))*Matrix.Scaling(new Vector3(0.5f, 10f, 20f))*Matrix.RotationY((float)System.Math.PI/2); //lefttower
			cubeMesh.DrawSubset(0);
			planeArray[4].point1 = new Vector3(10, 20, -50);
			planeArray[4].point2 = new Vector3(10, 0, -50);
			planeArray[4].point3 = new Vector3(50, 0, -50);
		    // A y offset of 9 scaled by 2 puts this block between y 16 and 20, above the gap
		    // between the front wall pieces, which end at x = ±10.
		    device.Transform.World = Matrix.Translation(new Vector3(100.0f, 9f, 0f))*Matrix.Scaling(new Vector3(0.5f, 2f, 10f))*Matrix.RotationY((float)System.Math.PI/2); //rightdecoration
		    cubeMesh.DrawSubset(0);
			planeArray[5].point1 = new Vector3(-10, 20, -50);
			planeArray[5].point2 = new Vector3(-10, 16, -50);
			planeArray[5].point3 = new Vector3(10, 16, -50);

         	//draw cylinders at each corner of the
			//the wall
			device.Transform.World = Matrix.Translation(new Vector3(-16.666666f, -16.666666f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 15f))*Matrix.RotationX((float)System.Math.PI/2);
			// Translated z -2..0 and scaled to -30..0 at x = y = -50. RotationX(π/2) maps (x, y,
			// z) to (x, -z, y), so the cylinder stands at x = z = -50 from y 0 to 30, as recorded
			// below.
			cylinderMesh.DrawSubset(0);
			// These literal values, not the matrix above, decide the silhouette in
			// CreateShadowVolumes, so moving a mesh means editing both its matrix and its record.
			cylinderArray[0].topRadius = 3;
			cylinderArray[0].bottomRadius = 3;
			cylinderArray[0].topPoint = new Vector3(-50, 30, -50);
			cylinderArray[0].bottomPoint = new Vector3(-50, 0, -50);
			device.Transform.World = Matrix.Translation(new Vector3(-16.666666f, 16.666666f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 15f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[1].topRadius = 3;
			cylinderArray[1].bottomRadius = 3;
			cylinderArray[1].topPoint = new Vector3(-50, 30, 50);
			cylinderArray[1].bottomPoint = new Vector3(-50, 0, 50);
			device.Transform.World = Matrix.Translation(new Vector3(16.666666f, -16.666666f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 15f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[2].topRadius = 3;
			cylinderArray[2].bottomRadius = 3;
			cylinderArray[2].topPoint = new Vector3(50, 30, -50);
			cylinderArray[2].bottomPoint = new Vector3(50, 0, -50);
			device.Transform.World = Matrix.Translation(new Vector3(16.666666f, 16.666666f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 15f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[3].topRadius = 3;
			cylinderArray[3].bottomRadius = 3;
			cylinderArray[3].topPoint = new Vector3(50, 30, 50);
			cylinderArray[3].bottomPoint = new Vector3(50, 0, 50);

		    //draw the cones on top of the corner cylinders
			device.Transform.World = Matrix.Translation(new Vector3(-12.5f, -12.5f, -4.75f))*Matrix.Scaling(new Vector3(4f, 4f, 8f))*Matrix.RotationX((float)System.Math.PI/2);
			// A -4.75 offset scaled by 8 gives z -46..-30, which the rotation turns into y 30..46,
			// sitting on the cylinder tops. The tip ends up at y 46, recorded with radius 0.
			coneMesh.DrawSubset(0);
			coneArray[0].topRadius = 0;
			coneArray[0].bottomRadius = 4;
			coneArray[0].topPoint = new Vector3(-50, 46, -50);
			coneArray[0].bottomPoint = new Vector3(-50, 30, -50);
			device.Transform.World = Matrix.Translation(new Vector3(-12.5f, 12.5f, -4.75f))*Matrix.Scaling(new Vector3(4f, 4f, 8f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[1].topRadius = 0;
			coneArray[1].bottomRadius = 4;
			coneArray[1].topPoint = new Vector3(-50, 46, 50);
			coneArray[1].bottomPoint = new Vector3(-50, 30, 50);
			device.Transform.World = Matrix.Translation(new Vector3(12.5f, -12.5f, -4.75f))*Matrix.Scaling(new Vector3(4f, 4f, 8f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[2].topRadius = 0;
			coneArray[2].bottomRadius = 4;
			coneArray[2].topPoint = new Vector3(50, 46, -50);
			coneArray[2].bottomPoint = new Vector3(50, 30, -50);
			device.Transform.World = Matrix.Translation(new Vector3(12.5f, 12.5f, -4.75f))*Matrix.Scaling(new Vector3(4f, 4f, 8f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[3].topRadius = 0;
			coneArray[3].bottomRadius = 4;
			coneArray[3].topPoint = new Vector3(50, 46, 50);
			coneArray[3].bottomPoint = new Vector3(50, 30, 50);

			//draws the second wall
			device.Transform.World = Matrix.Translation(new Vector3(-40.0f, 1.0f, 0))*Matrix.Scaling(new Vector3(0.75f, 20f, 30f));
			// A wall 40 tall and 60 long at x = -30. The four inner walls form a 60 by 60 square,
			// recorded in planeArray[6] to [9].
			cubeMesh.DrawSubset(0);
			planeArray[6].point1 = new Vector3(-30, 40, -30);
			planeArray[6].point2 = new Vector3(-30, 0, -30);
			planeArray[6].point3 = new Vector3(30, 0, -30);
			device.Transform.World = Matrix.Translation(new Vector3(40.0f, 1.0f, 0))*Matrix.Scaling(new Vector3(0.75f, 20f, 30f));
			cubeMesh.DrawSubset(0);
			planeArray[7].point1 = new Vector3(-30, 40, 30);
			planeArray[7].point2 = new Vector3(-30, 0, 30);
			planeArray[7].point3 = new Vector3(30, 0, 30);
			device.Transform.World = Matrix.Translation(new Vector3(-40.0f, 1.0f, 0.0f))*Matrix.Scaling(new Vector3(0.75f, 20f, 30f))*Matrix.RotationY((float)System.Math.PI/2);
			cubeMesh.DrawSubset(0);
			planeArray[8].point1 = new Vector3(-30, 40, -30);
			planeArray[8].point2 = new Vector3(-30, 0, -30);
			planeArray[8].point3 = new Vector3(-30, 0, 30);
			device.Transform.World = Matrix.Translation(new Vector3(40.0f, 1.0f, 0))*Matrix.Scaling(new Vector3(0.75f, 20f, 30f))*Matrix.RotationY((float)System.Math.PI/2);
			cubeMesh.DrawSubset(0);
			planeArray[9].point1 = new Vector3(30, 40, -30);
			planeArray[9].point2 = new Vector3(30, 0, -30);
			planeArray[9].point3 = new Vector3(30, 0, 30);

			// cylinders at the corners of the second wall
			device.Transform.World = Matrix.Translation(new Vector3(-10f, -10f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 35f))*Matrix.RotationX((float)System.Math.PI/2);
			// -10 scaled by 3 puts it at x, y = -30, and z -70..0 becomes y 0..70 after rotation.
			cylinderMesh.DrawSubset(0);
			cylinderArray[4].topRadius = 3;
			cylinderArray[4].bottomRadius = 3;
			cylinderArray[4].topPoint = new Vector3(-30, 70, -30);
			cylinderArray[4].bottomPoint = new Vector3(-30, 0, -30);
			device.Transform.World = Matrix.Translation(new Vector3(-10f, 10f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 35f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[5].topRadius = 3;
			cylinderArray[5].bottomRadius = 3;
			cylinderArray[5].topPoint = new Vector3(-30, 70, 30);
			cylinderArray[5].bottomPoint = new Vector3(-30, 0, 30);
			device.Transform.World = Matrix.Translation(new Vector3(10f, -10f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 35f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[6].topRadius = 3;
			cylinderArray[6].bottomRadius = 3;
			cylinderArray[6].topPoint = new Vector3(30, 70, -30);
			cylinderArray[6].bottomPoint = new Vector3(30, 0, -30);
			device.Transform.World = Matrix.Translation(new Vector3(10f, 10f, -1f))*Matrix.Scaling(new Vector3(3f, 3f, 35f))*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[7].topRadius = 3;
			cylinderArray[7].bottomRadius = 3;
			cylinderArray[7].topPoint = new Vector3(30, 70, 30);
			cylinderArray[7].bottomPoint = new Vector3(30, 0, 30);

			// cones on top of the second wall's cylinders
			device.Transform.World = Matrix.Translation(new Vector3(-7.5f, -7.5f, -8f))*Matrix.Scaling(new Vector3(4f, 4f, 10f))*Matrix.RotationX((float)System.Math.PI/2);
			// -8 scaled by 10 gives z -90..-70, so this cone spans y 70..90 on top of the inner
			// cylinders.
			coneMesh.DrawSubset(0);
			coneArray[4].topRadius = 0;
			coneArray[4].bottomRadius = 4;
			coneArray[4].topPoint = new Vector3(-30, 90, -30);
			coneArray[4].bottomPoint = new Vector3(-30, 70, -30);
			device.Transform.World = Matrix.Translation(new Vector3(-7.5f, 7.5f, -8f))*Matrix.Scaling(new Vector3(4f, 4f, 10f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[5].topRadius = 0;
			coneArray[5].bottomRadius = 4;
			coneArray[5].topPoint = new Vector3(-30, 90, 30);
			coneArray[5].bottomPoint = new Vector3(-30, 70, 30);
			device.Transform.World = Matrix.Translation(new Vector3(7.5f, -7.5f, -8f))*Matrix.Scaling(new Vector3(4f, 4f, 10f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[6].topRadius = 0;
			coneArray[6].bottomRadius = 4;
			coneArray[6].topPoint = new Vector3(30, 90, -30);
			coneArray[6].bottomPoint = new Vector3(30, 70, -30);
			device.Transform.World = Matrix.Translation(new Vector3(7.5f, 7.5f, -8f))*Matrix.Scaling(new Vector3(4f, 4f, 10f))*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[7].topRadius = 0;
			coneArray[7].bottomRadius = 4;
			coneArray[7].topPoint = new Vector3(30, 90, 30);
			coneArray[7].bottomPoint = new Vector3(30, 70, 30);

         	//pillar of the castle
			device.Transform.World = Matrix.Translation(0, 0, -1)*Matrix.Scaling(4, 4, 40)*Matrix.RotationX((float)System.Math.PI/2);
			// Central pillar: z -80..0 becomes y 0..80 with recorded radius 4.
			cylinderMesh.DrawSubset(0);
			cylinderArray[8].topRadius = 4;
			cylinderArray[8].bottomRadius = 4;
			cylinderArray[8].topPoint = new Vector3(0, 80, 0);
			cylinderArray[8].bottomPoint = new Vector3(0, 0, 0);
			// -7 scaled by 10 gives a wider collar at y 60..80.
			device.Transform.World = Matrix.Translation(0, 0, -7)*Matrix.Scaling(5.5f, 5.5f, 10)*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[9].topRadius = 5.5f;
			cylinderArray[9].bottomRadius = 5.5f;
			cylinderArray[9].topPoint = new Vector3(0, 80, 0);
			cylinderArray[9].bottomPoint = new Vector3(0, 60, 0);
			// RotationX(-π/2) maps (x, y, z) to (x, z, -y). So 2 scaled by 20 gives y 20..60, and
			// the mesh's zero-radius end lands at the bottom, matching the inverted record below.
			device.Transform.World = Matrix.Translation(0, 0, 2)*Matrix.Scaling(new Vector3(5.5f, 5.5f, 20))*Matrix.RotationX(-(float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[8].topRadius = 5.5f;
			coneArray[8].bottomRadius = 0;
			coneArray[8].topPoint = new Vector3(0, 60, 0);
			coneArray[8].bottomPoint = new Vector3(0, 20, 0);
		    //Green Frustrum
			device.Transform.World = Matrix.Translation(0, 0, -6.3333335f)*Matrix.Scaling(new Vector3(6, 6, 15))*Matrix.RotationX((float)System.Math.PI/2);
			// -6.3333335 scaled by 15 gives z -110..-80, so this cone spans y 80..110 above the
			// pillar.
			coneMesh.DrawSubset(0);
			coneArray[9].topRadius = 0;
			coneArray[9].bottomRadius = 6;
			coneArray[9].topPoint = new Vector3(0, 110, 0);
			coneArray[9].bottomPoint = new Vector3(0, 80, 0);

			//sides of the cylinders coming off the castle
			device.Transform.World = Matrix.Translation(18, 0, -1)*Matrix.Scaling(1, 1, 35)*Matrix.RotationX((float)System.Math.PI/2);
			// Thin rods 70 tall at x = 18, x = -18, z = 18 and z = -18. The y translation in the
			// last two becomes z after the rotation.
			cylinderMesh.DrawSubset(0);
			cylinderArray[10].topRadius = 1;
			cylinderArray[10].bottomRadius = 1;
			cylinderArray[10].topPoint = new Vector3(18, 70, 0);
			cylinderArray[10].bottomPoint = new Vector3(18, 0, 0);
			device.Transform.World = Matrix.Translation(-18, 0, -1)*Matrix.Scaling(1, 1, 35)*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[11].topRadius = 1;
			cylinderArray[11].bottomRadius = 1;
			cylinderArray[11].topPoint = new Vector3(-18, 70, 0);
			cylinderArray[11].bottomPoint = new Vector3(-18, 0, 0);
			device.Transform.World = Matrix.Translation(0, 18, -1)*Matrix.Scaling(1, 1, 35)*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[12].topRadius = 1;
			cylinderArray[12].bottomRadius = 1;
			cylinderArray[12].topPoint = new Vector3(0, 70, 18);
			cylinderArray[12].bottomPoint = new Vector3(0, 0, 18);
			device.Transform.World = Matrix.Translation(0, -18, -1)*Matrix.Scaling(1, 1, 35)*Matrix.RotationX((float)System.Math.PI/2);
			cylinderMesh.DrawSubset(0);
			cylinderArray[13].topRadius = 1;
			cylinderArray[13].bottomRadius = 1;
			cylinderArray[13].topPoint = new Vector3(0, 70, -18);
			cylinderArray[13].bottomPoint = new Vector3(0, 0, -18);

		    //draw the cones at the end of the 4 side cylinders
			device.Transform.World = Matrix.Translation(0, -18, -36)*Matrix.Scaling(1, 1, 2)*Matrix.RotationX((float)System.Math.PI/2);
			// -36 scaled by 2 gives z -74..-70, so each small cone caps a rod at y 70..74.
			coneMesh.DrawSubset(0);
			coneArray[10].topRadius = 0;
			coneArray[10].bottomRadius = 1;
			coneArray[10].topPoint = new Vector3(0, 74, -18);
			coneArray[10].bottomPoint = new Vector3(0, 70, -18);
			device.Transform.World = Matrix.Translation(0, 18, -36)*Matrix.Scaling(1, 1, 2)*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[11].topRadius = 0;
			coneArray[11].bottomRadius = 1;
			coneArray[11].topPoint = new Vector3(0, 74, 18);
			coneArray[11].bottomPoint = new Vector3(0, 70, 18);
			device.Transform.World = Matrix.Translation(18, 0, -36)*Matrix.Scaling(1, 1, 2)*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[12].topRadius = 0;
			coneArray[12].bottomRadius = 1;
			coneArray[12].topPoint = new Vector3(18, 74, 0);
			coneArray[12].bottomPoint = new Vector3(18, 70, 0);
			device.Transform.World = Matrix.Translation(-18, 0, -36)*Matrix.Scaling(1, 1, 2)*Matrix.RotationX((float)System.Math.PI/2);
			coneMesh.DrawSubset(0);
			coneArray[13].topRadius = 0;
			coneArray[13].bottomRadius = 1;
			coneArray[13].topPoint = new Vector3(-18, 74, 0);
			coneArray[13].bottomPoint = new Vector3(-18, 70, 0);

           //Castle Bar at the top 
           device.Transform.World = Matrix.Translation(0, 68.5f, 0)*Matrix.Scaling(19, 1, 1);
           // A bar centred at y 68.5, 38 long in x and 2 tall. Neither bar has a shape record, so
           // neither casts a volume.
           cubeMesh.DrawSubset(0); 
   		   device.Transform.World = Matrix.Translation(0, 68.5f, 0)*Matrix.Scaling(1, 1, 19);
           cubeMesh.DrawSubset(0); 
           
		}//End DrawCastle
		/// <summary>
		/// Order within a frame matters: light and matrices, then volumes, then castle and ground,
		/// then two stencil counting passes, then the darkening quad, and finally Present.
		/// </summary>
		private void Render() 
		{
			// Skips the whole frame, Present included, while minimized or hidden.
			if (pause)
				return;
			
			device.RenderState.StencilEnable = true;

			// FromArgb takes alpha first, so colour clears to blue with alpha 0; depth clears to
			// 1.0 and stencil to 0. The volume counts must start from 0 every frame.
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, System.Drawing.Color.FromArgb(0,0,0,255), 1.0f, 0);
	

			// Begin the scene
			device.BeginScene();

			// SetupLights must come before CreateShadowVolumes, which reads the light position.
			// CreateShadowVolumes runs before drawCastle, so the volumes use the records
			// drawCastle wrote during the previous frame.
			SetupLights();
			SetupMatrices();
			CreateShadowVolumes();

			// Renders the actual castle using the mesh applied to the vertex buffer filled with positions and normals.
			System.Drawing.Color Color  = System.Drawing.Color.FromArgb(255,255,255,255);

			Microsoft.DirectX.Direct3D.Material mtrl = new Microsoft.DirectX.Direct3D.Material();

			// Setting the device stream source to be the original vertex data passed in. 
			device.SetStreamSource(0, vertexBuffer, 0);

			device.VertexFormat = CustomVertex.PositionNormal.Format;

			device.RenderState.CullMode = Cull.None;
			device.RenderState.ZBufferEnable = true;

			Color = System.Drawing.Color.FromArgb(255,255,255,255);

			// The next two lines set the diffuse and ambient colors
			// so the light is actually reflected by the faces we are drawing.
			mtrl.Diffuse = Color;
			mtrl.Ambient = Color;
			device.Material = mtrl;
			// The following line sets the Z-Buffer comparision function to compare indicating that it wll draw the incoming 
			// if it fits the current z value.  In this case:
			device.RenderState.ZBufferFunction = Compare.LessEqual;
			
			// Stencil is off while the castle and ground are drawn, so those draws leave the
			// cleared counts at 0.
			device.RenderState.StencilEnable = false;
	

			// Draw the castle, plane and sides
			this.drawCastle();
			
			// Now draw background
			device.Transform.World = Matrix.Identity;
			// A dim green emissive term keeps the ground coloured even where the point light adds
			// little.
			mtrl.Diffuse = Color.Green;
			mtrl.Ambient = Color.Green;
			mtrl.Emissive = Color.FromArgb(0xff, 0x14, 0x7f, 0x14);
			device.Material = mtrl;
			device.SetStreamSource(0, vertexBuffer, 0);
			// The 1500 scale stretches the quad at vertices 100..103 to 3000 by 3000 at y = 0.
			device.Transform.World = Matrix.Scaling(1500, 1500, 1500); 
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 100, 2);
			device.Transform.World = Matrix.Identity;
			mtrl.Emissive = Color.Black;

			// Depth writes are off, so volume faces do not hide one another. The depth test stays
			// on with LessEqual, so only volume faces in front of the drawn scene change the
			// stencil.
			device.RenderState.ZBufferWriteEnable = false;
			device.RenderState.StencilEnable = true;
			device.RenderState.ShadeMode = ShadeMode.Flat;
			// Every fragment that passes the depth test runs StencilPass; fragments that fail
			// leave the count alone.
			device.RenderState.StencilFunction = Compare.Always;
			device.RenderState.StencilZBufferFail = StencilOperation.Keep;
			device.RenderState.StencilFail = StencilOperation.Keep;
			device.RenderState.ReferenceStencil = 1;
			device.RenderState.StencilMask = -1;
			device.RenderState.StencilWriteMask = -1;
			device.RenderState.StencilPass = StencilOperation.Increment;

			device.RenderState.AlphaBlendEnable = true; 
			// Zero source and One destination leave the framebuffer colour unchanged, so these
			// passes affect only the stencil.
			device.RenderState.SourceBlend = Blend.Zero;
			device.RenderState.DestinationBlend = Blend.One;
			// Clockwise culling drops clockwise triangles, so this pass increments for
			// counterclockwise faces; after the switch below, clockwise faces decrement. Each
			// pixel ends with one count minus the other.
			device.RenderState.CullMode = Cull.Clockwise; 
			device.SetStreamSource(0, shadowVertexBuffer, 0);
			// 38 blocks in all. The bound must equal the number of blocks CreateShadowVolumes
			// writes, and the two calls must match its 13-vertex layout.
			for (int i = 0; i < cylinderArray.Length + planeArray.Length + coneArray.Length; i++)
			{
				device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 13, 2);
				device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 13 + 3, 8);
			}
			// Invert the culling order
			device.RenderState.CullMode = Cull.CounterClockwise;
			device.RenderState.StencilPass = StencilOperation.Decrement;
			device.RenderState.CullMode = Cull.CounterClockwise;

			for (int i = 0; i < cylinderArray.Length + planeArray.Length + coneArray.Length; i++)
			{
				device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 13, 2);
				device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 13 + 3, 8);
			}
			// Restores smooth shading and no culling.
			device.RenderState.ShadeMode = ShadeMode.Gouraud;
			device.RenderState.CullMode = Cull.None;

			device.RenderState.ZBufferWriteEnable = true;
			device.RenderState.StencilEnable = false;
			device.RenderState.AlphaBlendEnable = false;

			// With the depth test off, the darkening quad covers every pixel it projects onto, and
			// the stencil test alone limits where it lands.
			device.RenderState.ZBufferEnable = false;
			device.RenderState.StencilEnable = true;
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
			device.RenderState.ReferenceStencil = 1;
			// Direct3D compares the reference against the stored value, so LessEqual with
			// reference 1 passes where the count is 1 or more; Keep leaves the counts as they are.
			device.RenderState.StencilFunction = Compare.LessEqual;
			device.RenderState.StencilPass = StencilOperation.Keep;
			// A diffuse alpha of 127 with SourceAlpha/InvSourceAlpha blending mixes about 50%
			// black into each passing pixel, roughly halving its colour.
			mtrl.Diffuse = Color.FromArgb(127, 0, 0, 0);
			mtrl.Ambient = Color.Black;
			mtrl.Specular = Color.Black;
			device.Material = mtrl;
			device.SetStreamSource(0, vertexBuffer, 0);
			// Scaling turns z = -1 into 4 and x, y into ±1000, giving a large upright quad just
			// behind the origin, facing the camera.
			device.Transform.World = Matrix.Scaling(1000, 1000, -4);
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 104, 2);
			device.Transform.World = Matrix.Identity;
			// End the scene
			device.EndScene();
			// Shows the finished frame.
			device.Present();
		} // End Render
		// End neacessary code for this tutorial

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Repaints also render a frame, in addition to the frames Main's loop drives.
			this.Render();
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			// Escape key pushed?
			if (e.KeyChar == 27)
				this.Close();
		} // End OnKeyPress

		protected override void OnResize(EventArgs e)
		{
			// Check to see if we are minimized, and then set our pause flag accordingly
			if(this.WindowState == FormWindowState.Minimized || !this.Visible)
				this.pause = true;
			else
				this.pause = false;
		} // End OnResize

		static void Main() 
		{
			// The using block disposes the form when the loop ends or initialization fails.
			using (Lights frm = new Lights())
			{
				if (!frm.InitializeGraphics()) // Try to initiali ze graphics
				{
					MessageBox.Show("Could not initialize Direct3D.  This tutorial will exit.");
					return;
				}
				frm.Show();


                
				// While the form is still valid, render and process messages
				while(frm.Created)
				{
					frm.Render();
					Application.DoEvents();
				}
			}
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
   			this.SuspendLayout();
            //
            // Lights
            //
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "Lights";
            this.Load += new System.EventHandler(this.Lights_Load);
            this.ResumeLayout(false);
            
		}

		/// <summary>
		/// Empty; InitializeComponent names it as the Load handler.
		/// </summary>
		private void Lights_Load(object sender, System.EventArgs e)
		{
		}


	}
}
