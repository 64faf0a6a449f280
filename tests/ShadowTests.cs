using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using static Tests.Program;
using CastleForm = Castle.Castle;
using LightsForm = LightsTutorial.Lights;

namespace Tests
{
	public class ShadowTests
	{
		/// <summary>
		/// Both programs' CreateShadowVolumes, with the castle recorded and light 0 set by hand.
		/// </summary>
		static CustomVertex.PositionNormal[] Shadow(Form program, Vector3 light)
		{
			if (program is LightsForm)
				((LightsForm)program).drawCastle();
			Device(program).Lights[0].Position = light;
			Call(program, "CreateShadowVolumes", program is CastleForm ? new object[] { 0 } : new object[0]);
			return Lock<CustomVertex.PositionNormal>(program, "shadowVertexBuffer");
		}

		[Theory]
		[InlineData(typeof(CastleForm))]
		[InlineData(typeof(LightsForm))]
		public void ShadowVolumesTakeSilhouettesApexesWallSidesAndExtrusionFromTheLight(Type type)
		{
			Form program = Start((Form)Activator.CreateInstance(type));
			// Cylinder 8 stands on (0, 0, 0) up to y 80 with radius 4: a light straight along +X
			// sees its edges at z = +4 and -4.
			Vector3 light = new Vector3(100, 50, 0);
			CustomVertex.PositionNormal[] shadow = Shadow(program, light);
			Near(new Vector3(0, 0, 4), shadow[8 * 13].Position);
			Near(new Vector3(0, 0, -4), shadow[8 * 13 + 1].Position);
			Near(new Vector3(0, 80, 4), shadow[8 * 13 + 2].Position);
			Near(new Vector3(0, 80, -4), shadow[8 * 13 + 3].Position);
			Near(Extruded(shadow[8 * 13].Position, light), shadow[8 * 13 + 8].Position);
			Near(Extruded(shadow[8 * 13 + 1].Position, light), shadow[8 * 13 + 10].Position);
			Near(Extruded(shadow[8 * 13 + 2].Position, light), shadow[8 * 13 + 6].Position);
			Near(Extruded(shadow[8 * 13 + 3].Position, light), shadow[8 * 13 + 4].Position);

			// Cone 9: apex (0, 110, 0) over a base of radius 6 at y 80.
			Near(new Vector3(0, 110, 0), shadow[23 * 13 + 2].Position);
			Near(new Vector3(0, 110, 0), shadow[23 * 13 + 3].Position);
			Near(new Vector3(0, 80, -6), shadow[23 * 13 + 1].Position);

			// Wall 0 stands at x = w from z = w to -w, 20 high: its corner order flips as the
			// light crosses it.
			float w = program is CastleForm ? -100 : -50;
			Near(new Vector3(w, 20, w), shadow[28 * 13 + 3].Position);
			Near(new Vector3(w, 0, w), shadow[28 * 13 + 1].Position);
			shadow = Shadow(program, new Vector3(-200, 50, 0));
			Near(new Vector3(w, 20, -w), shadow[28 * 13 + 3].Position);
			Near(new Vector3(w, 0, -w), shadow[28 * 13 + 1].Position);
		}
	}
}
