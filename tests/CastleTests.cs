/*
 * Checks the castle flight program by building its form with Start, which must see
 * InitializeGraphics return true. The tests then call its private Render and read or set its
 * fields by reflection, against the stub device, which only keeps the state it is given. Most
 * tests set frameNumber to jump straight to one phase of the flight, render, and compare buffers,
 * matrices and the position of light 0 with values worked out by hand. Vectors go through Near,
 * whose tolerance grows with the largest expected coordinate. Tests that show the window close it
 * again at their end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using static Tests.Program;
using CastleForm = Castle.Castle;

namespace Tests
{
	public class CastleTests
	{
		[Fact]
		public void StartLoadsTheArtAndLaysOutTheCastle()
		{
			CastleForm castle = Start(new CastleForm());
			Assert.Equal(new Size(1024, 768), castle.ClientSize);
			Assert.Equal("Flight of the Red Baron", castle.Text);
			// After start-up the working directory must sit two folders above the executable,
			// which is where the art-file test finds Logo.PNG. TrimEnd drops any trailing slash,
			// so both spellings of the same folder compare equal.
			Assert.Equal(Path.GetFullPath(Path.Combine(Application.StartupPath, "../..")).TrimEnd('/'), Directory.GetCurrentDirectory().TrimEnd('/'));

			// Vertices 0 to 99 of this buffer hold the semicircle band and 100 onwards hold
			// squares; 100 to 103 lie flat at y 0 and 104 to 107 stand at z -1.
			CustomVertex.PositionNormalTextured[] verts = Lock<CustomVertex.PositionNormalTextured>(castle, "vertexBuffer");
			Near(new Vector3(-1, 0, -1), verts[100].Position);
			Near(new Vector3(1, 0, 1), verts[103].Position);
			Near(new Vector3(-1, -1, -1), verts[104].Position);
			Near(new Vector3(1, 1, -1), verts[107].Position);
			Near(new Vector3(2, 0, 1), Lock<CustomVertex.PositionNormalTextured>(castle, "cylinderVertices")[51].Position);
			Near(new Vector3(0, 0, -1), Lock<CustomVertex.PositionNormalTextured>(castle, "coneVertices")[51].Position);
			Near(new Vector3(-1, -1, 1), Lock<CustomVertex.PositionTextured>(castle, "cubeVertices")[7].Position);
			Assert.NotNull(Get<Texture>(castle, "cylinderTexture"));
			Assert.NotNull(Get<Texture>(castle, "coneTexture"));
			Assert.NotNull(Get<Texture>(castle, "logoTexture"));

			// The plane mesh's file must yield exactly one material. Its greys of 128 come from
			// the stub's Channel, which rounds 255 times each value in the file. Ambient must
			// equal Diffuse, so the form copies it, because the stub's loader leaves Ambient
			// empty.
			Material plane = Assert.Single(Get<Material[]>(castle, "planeMeshMaterials"));
			Assert.Equal(Color.FromArgb(255, 128, 128, 128), plane.Diffuse);
			Assert.Equal(plane.Diffuse, plane.Ambient);

			Near(new Vector3(-100, 20, -100), Get<Castle.planeStruct[]>(castle, "planeArray")[0].point1);
			Near(new Vector3(0, 80, 0), Get<Castle.cylinderStruct[]>(castle, "cylinderArray")[8].topPoint);
			Near(new Vector3(0, 110, 0), Get<Castle.cylinderStruct[]>(castle, "coneArray")[9].topPoint);
			// Matrix equality compares every element exactly, so the form has to build each matrix
			// from these factors in this same order. With row vectors the left factor acts first:
			// the origin moves to (-200, 1, 0) and scaling then takes it to (-100, 10, 0).
			Assert.Equal(Matrix.Translation(-200, 1, 0) * Matrix.Scaling(0.5f, 10, 100), Get<Matrix[]>(castle, "cubeMatrix")[0]);
			Assert.Equal(Matrix.Translation(18, 0, -1) * Matrix.Scaling(1, 1, 35) * Matrix.RotationX((float)Math.PI / 2), Get<Matrix[]>(castle, "cylinderMatrix")[10]);
			Assert.Equal(Matrix.Translation(0, 18, -36) * Matrix.Scaling(1, 1, 2) * Matrix.RotationX((float)Math.PI / 2), Get<Matrix[]>(castle, "coneMatrix")[11]);
		}

		[Fact]
		public void FlightRunsTheIntroTheMainPhaseAndTheOutro()
		{
			CastleForm castle = Start(new CastleForm());
			Matrix introCamera = Matrix.LookAtLH(new Vector3(0, 160, -300), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
			Render(castle);
			// Each Render moves frameNumber on by 5, so a fresh form reads 5 after one call and
			// 1005 after the jump to 1000.
			Assert.Equal(5, Get<int>(castle, "frameNumber"));
			Assert.Equal(introCamera, Device(castle).Transform.View);

			Set(castle, "frameNumber", 1000);
			Render(castle);
			Assert.Equal(1005, Get<int>(castle, "frameNumber"));
			Assert.NotEqual(introCamera, Device(castle).Transform.View);

			Set(castle, "frameNumber", 5000);
			Render(castle);
			Render(castle);
			Assert.Equal(5010, Get<int>(castle, "frameNumber"));
			// Two renders after the jump to 5000 move frameNumber on by 10. By then outFrameNumber
			// has also reached 22.
			Assert.Equal(22, Get<int>(castle, "outFrameNumber"));
		}

		[Fact]
		public void GlowRidesTheArcThenTheOrbitingLightReturns()
		{
			CastleForm castle = Start(new CastleForm());
			CustomVertex.PositionNormalTextured[] verts = Lock<CustomVertex.PositionNormalTextured>(castle, "vertexBuffer");
			Set(castle, "frameNumber", 6595);
			Render(castle);
			// At frame 6595 the arc has reached 1 radian. Light 0 sits on that arc at radius 150
			// and z 150, and the band's vertex 98 lies at the same x and y but at z 0.
			Near(new Vector3(150 * (float)Math.Cos(1), 150 * (float)Math.Sin(1), 150), Light(castle));
			Near(new Vector3(150 * (float)Math.Cos(1), 150 * (float)Math.Sin(1), 0), verts[98].Position);

			Set(castle, "frameNumber", 7995);
			Render(castle);
			// By frame 7995 light 0 orbits at height 160 and radius 150 again, here at 0.64
			// radians, and vertex 98 is back at the band's far end.
			Near(new Vector3(150 * (float)Math.Cos(0.64), 160, 150 * (float)Math.Sin(0.64)), Light(castle));
			Near(new Vector3(-150, 0, 0), verts[98].Position);
		}

		[Fact]
		public void RenderBuildsTheShadowVolumesFromTheCastleAndLightZero()
		{
			CastleForm castle = Start(new CastleForm());
			Render(castle);
			Vector3 light = Light(castle);
			CustomVertex.PositionNormal[] shadow = Lock<CustomVertex.PositionNormal>(castle, "shadowVertexBuffer");
			// Each of the 38 shapes takes 13 vertices, so 38 × 13 = 494. Cylinders fill blocks 0
			// to 13, cones 14 to 27 and walls 28 to 37, which makes 14 × 13 + 3 a vertex of cone
			// 0.
			Assert.Equal(494, shadow.Length);
			Assert.Equal(30, shadow[2].Position.Y);
			Assert.Equal(0, shadow[1].Position.Y);
			Near(new Vector3(-100, 46, -100), shadow[14 * 13 + 3].Position);
			Vector3[] wall = { new Vector3(-100, 20, -100), new Vector3(-100, 0, -100), new Vector3(-100, 0, 100), new Vector3(-100, 20, 100) };
			// The four corners of wall 0 open block 28, but their order depends on the side the
			// light stands on, so both lists are sorted before they are compared.
			Assert.Equal(wall.OrderBy(v => v.Y).ThenBy(v => v.Z), shadow.Skip(28 * 13).Take(4).Select(v => v.Position).OrderBy(v => v.Y).ThenBy(v => v.Z));
			for (int block = 0; block < 38; block++)
				Near(Extruded(shadow[block * 13 + 3].Position, light), shadow[block * 13 + 4].Position);
		}

		[Fact]
		public void EscapeClosesTheWindowAndEndsTheLoop()
		{
			// RunMain presses 'a' and then Escape. Progress is read as frameNumber, so "loop ran"
			// means rendering went on between the two ticks.
			Assert.Equal("open after a; loop ran", RunMain(typeof(CastleForm), f => Get<int>(f, "frameNumber")));

			// A letter whose low byte is 27, such as Cyrillic 'Л', is not Escape.
			CastleForm castle = Start(new CastleForm());
			castle.Show();
			// The form must stay open after this key, so Escape is recognised by the whole
			// character and not only by its low byte.
			Call(castle, "OnKeyPress", new KeyPressEventArgs('\u041B'));
			Assert.True(castle.Created);
			castle.Close();
		}

		[Fact]
		public void HiddenTheClockStandsStill()
		{
			CastleForm castle = Start(new CastleForm());
			castle.Show();
			Render(castle);
			castle.Hide();
			// The clock only stops after the form is hidden and a resize is handled, so OnResize
			// is called by hand. A second render then leaves frameNumber at 5.
			Call(castle, "OnResize", EventArgs.Empty);
			Render(castle);
			Assert.Equal(5, Get<int>(castle, "frameNumber"));

			castle.Show();
			Call(castle, "OnResize", EventArgs.Empty);
			Render(castle);
			Assert.Equal(10, Get<int>(castle, "frameNumber"));
			castle.Close();
		}

		[Fact]
		public void StartFailsWhenItsArtCannotBeRead()
		{
			string logo = Path.Combine(Application.StartupPath, "../../Logo.PNG");
			File.Move(logo, logo + ".away");
			try
			{
				// With Logo.PNG renamed, the stub's loader throws GraphicsException, and
				// InitializeGraphics has to report false instead of letting it escape. The finally
				// block puts the file back, because later tests load it too.
				Assert.False((bool)Call(new CastleForm(), "InitializeGraphics"));
			}
			finally
			{
				File.Move(logo + ".away", logo);
			}
		}

		[Fact]
		public void DrawPlanesReplaysTheExplosionOnceAtTwoFifthsSpeedWithTheLightInTheFireball()
		{
			CastleForm castle = Start(new CastleForm());
			Set(castle, "frameNumber", 3190);
			Render(castle);
			Vector3 lastPosition = -new Vector3(80 * (float)Math.Cos(3945 / 300.0f), -80, 80 * (float)Math.Sin(3945 / 300.0f));
			Near(lastPosition, Get<Vector3>(castle, "explosionVector"));

			Set(castle, "frameNumber", 3295);
			Render(castle);
			Near(lastPosition, Get<Vector3>(castle, "explosionVector"));
			Assert.NotEqual(lastPosition.Y, Light(castle).Y);

			Set(castle, "frameNumber", 3796);
			Render(castle);
			// From 3796 a step of 5 would pass 3800, so the explosion starts its single replay:
			// frameNumber jumps back to 2500, state becomes 2, and the following steps are 2
			// frames instead of 5.
			Assert.Equal(2500, Get<int>(castle, "frameNumber"));
			Assert.Equal(2, Get<int>(castle, "state"));
			Render(castle);
			Assert.Equal(2502, Get<int>(castle, "frameNumber"));

			// The replay moves the plane again; its last step before 3200 is 3198.
			Set(castle, "frameNumber", 3190);
			// Six steps of 2 take frameNumber from 3190 to 3202, so light 0 follows the plane's
			// last step before 3200.
			for (int i = 0; i < 6; i++)
				Render(castle);
			Near(-new Vector3(80 * (float)Math.Cos(3948 / 300.0f), -80, 80 * (float)Math.Sin(3948 / 300.0f)), Light(castle));

			Set(castle, "frameNumber", 3799);
			Render(castle);
			Assert.Equal(3, Get<int>(castle, "state"));
			Render(castle);
			// From 3799 one step of 2 reaches 3801 and ends the replay with state 3. Full speed
			// then resumes, and the next step of 5 gives 3806.
			Assert.Equal(3806, Get<int>(castle, "frameNumber"));
			Assert.NotEqual(lastPosition.Y, Light(castle).Y);
		}

		[Fact]
		public void DrawSemiCircleWritesTheBandUpToTheAngleAndKeepsTheSquaresAfterIt()
		{
			CastleForm castle = Start(new CastleForm());
			CustomVertex.PositionNormalTextured[] verts = Lock<CustomVertex.PositionNormalTextured>(castle, "vertexBuffer");
			CustomVertex.PositionNormalTextured[] squares = verts.Skip(100).ToArray();
			// The band alternates outer and inner vertices from radius 10 to 9.5, so its 50 pairs
			// run from angle 0 at vertices 0 and 1 to π/2 at vertices 98 and 99. Everything from
			// vertex 100 on must stay untouched.
			castle.DrawSemiCircle(10, (float)Math.PI / 2);
			Near(new Vector3(10, 0, 0), verts[0].Position);
			Near(new Vector3(9.5f, 0, 0), verts[1].Position);
			Near(new Vector3(0, 10, 0), verts[98].Position);
			Near(new Vector3(0, 9.5f, 0), verts[99].Position);
			Assert.Equal(squares, verts.Skip(100));
		}
	}
}
