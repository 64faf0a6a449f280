/*
 * Plain data holders: a cylinder set by two end points and end radii, a plane by three points; the
 * constructors only fill in defaults.
 */
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace LightsTutorial {
  public class cylinderStruct {
    public float topRadius, bottomRadius;

    // where cylinder starts from and ends to
    public Vector3 topPoint, bottomPoint;

    public cylinderStruct() {
      topRadius = 2f;
      bottomRadius = 2f;
      topPoint = new Vector3(0f, 1f, 0f);
      bottomPoint = new Vector3(0f, -1f, 0f);
    }
  }

  public class planeStruct {
    public Vector3 point1, point2, point3;

    /// <summary>
    /// The three default points all have z = 0, so they span the xy plane.
    /// </summary>
    public planeStruct() {
      point1 = new Vector3(0f, 1f, 0f);
      point2 = new Vector3(0f, 0f, 0f);
      point3 = new Vector3(1f, 0f, 0f);
    }
  }
}
