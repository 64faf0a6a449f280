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
			Device textureDevice = (Device)sender;
			// The relative file name resolves against the working directory, and SystemMemory
			// keeps the mesh in system memory.
			mesh = Mesh.FromFile("airplane 2.x", MeshFlags.SystemMemory, device, out materials);
			if(meshTextures == null)
			{
				// Both arrays are sized to the material count, so index i of each matches mesh
				// subset i.
				meshTextures = new Texture[materials.Length];
				meshMaterials = new Material[materials.Length];
				for( int i = 0; i < materials.Length; i++ )
				{
					meshMaterials[i] = materials[i].Material3D;
					// Set the ambient color for the material (D3DX does not do this)
					meshMaterials[i].Ambient = meshMaterials[i].Diffuse;
					// Create the mesh texture from the filename
					if( materials[i].TextureFilename != null )
						meshTextures[i] = TextureLoader.FromFile(textureDevice, materials[i].TextureFilename);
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
