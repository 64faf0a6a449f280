/*
 * Holds three points; the defaults all have z of zero, so they span the xy plane.
 */
using Microsoft.DirectX;

namespace Castle
{
	public class planeStruct
	{
		public Vector3 point1;
		public Vector3 point2;
		public Vector3 point3;
		
		public planeStruct()
		{
			point1 = new Vector3(  0,  1.0f,  0);
			point2 = new Vector3(  0,  0,  0);
			point3 = new Vector3(  1,  0,  0);
		}
	}
}
