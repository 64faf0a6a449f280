using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;

namespace Castle
{
	public class FlyingPlaneObject
	{
		private Mesh mesh = null;   // Our mesh object in sysmem
		private Material[] meshMaterials;
		private Texture[] meshTextures;
		
		public FlyingPlaneObject(Device device, object sender)
		{
			ExtendedMaterial[] materials = null;
			// Textures are created on the device passed as sender, while the mesh loads on the
			// device parameter.
			Device device2 = (Device)sender;
			// The relative file name resolves against the working directory, and SystemMemory
			// keeps the mesh in system memory.
			mesh = Mesh.FromFile("airplane 2.x", MeshFlags.SystemMemory, device, out materials);
			if(meshTextures == null)
			{
				// Both arrays are sized to the material count, so index i of each matches mesh
				// subset i.
				meshTextures = new Texture[materials.Length];
				meshMaterials = new Material[materials.Length];
				for( int vecint = 0; vecint < materials.Length; vecint ++ )
				{
					meshMaterials[vecint] = materials[vecint].Material3D;
					// Set the ambient color for the material (D3DX does not do this)
					meshMaterials[vecint].Ambient = meshMaterials[vecint].Diffuse;
					// Create the mesh texture from the filename
					if( materials[vecint].TextureFilename != null )
						meshTextures[vecint] = TextureLoader.FromFile(device2, materials[vecint].TextureFilename);
				}
			}
		}
		
		public Mesh getMesh()
		{
			return mesh;
		}
		
		public Material[] getMeshMaterials()
		{
			return meshMaterials;
		}
		
		public Texture[] getMeshTextures()
		{
			return meshTextures;
		}
	}
}
