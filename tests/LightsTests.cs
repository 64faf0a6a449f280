/*
 * Checks the lights tutorial form in the same way: Start runs its InitializeGraphics, then Render
 * is called by reflection, and the vertex buffers, meshes, shape records and light 0 are read back
 * from the stub device. These tests also show that the shadow volumes lag one frame behind the
 * shapes that Render records. A hidden form turns no light on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using static Tests.Program;
using LightsForm = LightsTutorial.Lights;

namespace Tests
{
	public class LightsTests
	{
		[Fact]
		public void StartFillsTheBufferMeshesAndShapeRecords()
		{
			LightsForm lights = Start(new LightsForm());
			Assert.Equal(new Size(400, 300), lights.ClientSize);
			Assert.Equal("Direct3D Tutorial 4 - Lights", lights.Text);
			CustomVertex.PositionNormal[] verts = Lock<CustomVertex.PositionNormal>(lights, "vertexBuffer");
			// 100 band vertices come first, followed by 8 square vertices at 100 to 107, the same
			// layout the castle uses.
			Assert.Equal(108, verts.Length);
			Near(new Vector3(0, -1, 1), verts[0].Position);
			Near(new Vector3(0, 1, 0), verts[1].Position);
			// Vertex 98 comes back to the position of vertex 0.
			Near(new Vector3(0, -1, 1), verts[98].Position);
			Near(new Vector3(-1, 0, -1), verts[100].Position);
			Near(new Vector3(1, 0, 1), verts[103].Position);
			Near(new Vector3(-1, -1, -1), verts[104].Position);
			Near(new Vector3(1, 1, -1), verts[107].Position);
			Assert.NotNull(Get<Mesh>(lights, "cubeMesh"));
			Assert.NotNull(Get<Mesh>(lights, "cylinderMesh"));
			Assert.NotNull(Get<Mesh>(lights, "coneMesh"));
			Assert.Equal(14, Get<LightsTutorial.cylinderStruct[]>(lights, "cylinderArray").Length);
			Assert.Equal(14, Get<LightsTutorial.cylinderStruct[]>(lights, "coneArray").Length);
			// These 14 cylinders, 14 cones and 10 walls give the 38 blocks of 13 vertices in the
			// shadow buffer.
			Assert.Equal(10, Get<LightsTutorial.planeStruct[]>(lights, "planeArray").Length);
		}

		[Fact]
		public void RenderCirclesTheLightAndTheNextFrameShadowsTheRecordedShapes()
		{
			LightsForm lights = Start(new LightsForm());
			CustomVertex.PositionNormal[] shadow = Lock<CustomVertex.PositionNormal>(lights, "shadowVertexBuffer");
			Render(lights);
			Vector3 light = Light(lights);
			Assert.Equal(160, light.Y);
			Assert.Equal(150, Math.Sqrt(light.X * light.X + light.Z * light.Z), 3);
			double turned = Math.Atan2(light.Z, light.X) - Environment.TickCount / 1250.0;
			// The orbit angle follows Environment.TickCount / 1250 radians. IEEERemainder folds
			// the difference into -π..π, and 0.05 radians allows about 62 ms between Render and
			// this read.
			Assert.True(Math.Abs(Math.IEEERemainder(turned, 2 * Math.PI)) < 0.05, "angle is not TickCount/1250");
			Near(new Vector3(-50, 30, -50), Get<LightsTutorial.cylinderStruct[]>(lights, "cylinderArray")[0].topPoint);
			// On the first frame no volume has been built yet, because the shadows come from the
			// shapes recorded by the previous Render.
			Assert.Equal(1, shadow[3].Position.Y);

			Render(lights);
			Assert.Equal(494, shadow.Length);
			Assert.Equal(30, shadow[3].Position.Y);
			Near(new Vector3(-50, 46, -50), shadow[14 * 13 + 3].Position);
			// Block 28 belongs to wall 0, whose top corners lie at height 20.
			Assert.Equal(20, shadow[28 * 13 + 2].Position.Y);
			Near(Extruded(shadow[3].Position, Light(lights)), shadow[4].Position);
		}

		[Fact]
		public void EscapeClosesTheWindow()
		{
			// Progress here is the position of light 0, which moves between ticks as long as the
			// render loop runs.
			Assert.Equal("open after a; loop ran", RunMain(typeof(LightsForm), f => Light(f)));
		}

		[Fact]
		public void HiddenNothingIsDrawn()
		{
			LightsForm lights = Start(new LightsForm());
			lights.Show();
			lights.Hide();
			Call(lights, "OnResize", EventArgs.Empty);
			Render(lights);
			// Light 0 of the stub starts out disabled, and it stays that way while the form is
			// hidden.
			Assert.False(Device(lights).Lights[0].Enabled);

			lights.Show();
			Call(lights, "OnResize", EventArgs.Empty);
			Render(lights);
			Assert.True(Device(lights).Lights[0].Enabled);
			lights.Close();
		}
	}
}
