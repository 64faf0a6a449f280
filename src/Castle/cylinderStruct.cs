/*
 * Holds a cylinder's two radii and end points; defaults give radius 2 running along y from -1 to
 * 1.
 */
using Microsoft.DirectX;

namespace Castle
{
	public class cylinderStruct
	{
		public float topRadius;
		public float bottomRadius;
		public Vector3 topPoint;
		public Vector3 bottomPoint;
		
		public cylinderStruct()
		{
			topRadius = 2.0f;
			bottomRadius = 2.0f;
			topPoint = new Vector3(  0,  1.0f,  0);
			bottomPoint = new Vector3(  0,  -1.0f,  0);
		}
	}
}
