// Stand-in for Managed DirectX's Direct3D: the device keeps the state it is given and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }
	public enum CreateFlags { SoftwareVertexProcessing }
	public enum SwapEffect { Discard }
	public enum DepthFormat { D24S8 }
	public enum Usage { WriteOnly }
	public enum Pool { Default }
	public enum MeshFlags { SystemMemory }
	public enum PrimitiveType { TriangleStrip }
	public enum LightType { Point }
	public enum Cull { None, Clockwise, CounterClockwise }
	public enum Blend { Zero, One, SourceAlpha, InvSourceAlpha }
	public enum ColorSource { Material, Color1 }
	public enum FogMode { None, Linear }
	public enum Compare { LessEqual, Always }
	public enum StencilOperation { Keep, Increment, Decrement }
	public enum ShadeMode { Flat, Gouraud }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
	[Flags] public enum VertexFormats { Position = 1, Normal = 2, Texture1 = 4 }

	/// <summary>
	/// Thrown when a file that the device loads cannot be read.
	/// </summary>
	public class GraphicsException : DirectXException
	{
		public GraphicsException(string message, Exception inner) : base(message, inner) { }
	}

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class CustomVertex
	{
		public struct PositionNormal
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
			public Vector3 Position, Normal;
		}

		public struct PositionNormalTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
			public Vector3 Position, Normal;
			public float Tu, Tv;
		}

		public struct PositionTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
			public Vector3 Position;
			public float Tu, Tv;
		}
	}

	/// <summary>
	/// Holds one array of the vertex type; Lock hands out that same array.
	/// </summary>
	public class VertexBuffer
	{
		private Array vertices;

		public event EventHandler Created;

		public VertexBuffer(Type vertexType, int numberVertices, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			vertices = Array.CreateInstance(vertexType, numberVertices);
		}

		public Array Lock(int offsetToLock, int flags) { return vertices; }

		public void Unlock() { }
	}

	public struct Material
	{
		public Color Diffuse, Ambient, Specular, Emissive;
	}

	public struct ExtendedMaterial
	{
		public Material Material3D;
		public string TextureFilename;
	}

	public class BaseTexture { }

	public class Texture : BaseTexture { }

	public class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			// Only checks that the file can be read: its bytes are never decoded, so any readable
			// file gives a texture, whereas Managed DirectX fails on data that is not an image.
			ReadFile(srcFile);
			return new Texture();
		}

		internal static byte[] ReadFile(string file)
		{
			try
			{
				return File.ReadAllBytes(file);
			}
			catch (IOException e)
			{
				throw new GraphicsException("Could not read " + file, e);
			}
		}
	}

	public class Mesh
	{
		private static readonly Regex material = new Regex(@"\bMaterial\b[^{]*\{([^{}]*)(\{[^{}]*\}[^{}]*)*\}");
		private static readonly Regex number = new Regex(@"-?[0-9.]+(e-?[0-9]+)?", RegexOptions.IgnoreCase);
		private static readonly Regex textureFile = new Regex(@"TextureFilename[^{]*\{\s*""([^""]*)""");

		/// <summary>
		/// These ignore their sizes and return a mesh with no geometry, unlike Managed DirectX,
		/// which builds the shape.
		/// </summary>
		public static Mesh Box(Device device, float width, float height, float depth) { return new Mesh(); }
		public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks) { return new Mesh(); }
		public static Mesh Sphere(Device device, float radius, int slices, int stacks) { return new Mesh(); }

		/// <summary>
		/// Reads a text .x file: one material for each Material template, its face colour as
		/// Diffuse and its texture file name where it has one.
		/// </summary>
		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
		{
			List<ExtendedMaterial> found = new List<ExtendedMaterial>();
			// Only text .x files are understood here; D3DX also reads binary .x files and loads
			// the geometry, which this stub leaves empty.
			foreach (Match m in material.Matches(Encoding.UTF8.GetString(TextureLoader.ReadFile(filename))))
			{
				MatchCollection rgba = number.Matches(m.Groups[1].Value);
				ExtendedMaterial extended = new ExtendedMaterial();
				// Only the face colour is kept, as Diffuse. The material's specular and emissive
				// colours stay empty, whereas D3DX loads them as well.
				extended.Material3D.Diffuse = Color.FromArgb(Channel(rgba[3]), Channel(rgba[0]), Channel(rgba[1]), Channel(rgba[2]));
				Match texture = textureFile.Match(m.Value);
				if (texture.Success)
					extended.TextureFilename = texture.Groups[1].Value;
				found.Add(extended);
			}
			materials = found.ToArray();
			return new Mesh();
		}

		private static int Channel(Match value)
		{
			return (int)Math.Round(255 * float.Parse(value.Value, CultureInfo.InvariantCulture));
		}

		public void DrawSubset(int attributeId) { }

		public void Dispose() { }
	}

	public class Light
	{
		public LightType Type;
		public Color Diffuse;
		public Vector3 Position;
		public float Attenuation0, Attenuation1, Attenuation2, Range;
		public bool Enabled;
	}

	public class LightsCollection
	{
		private Light[] lights = { new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light(), new Light() };

		public Light this[int index] { get { return lights[index]; } }

		public int Count { get { return lights.Length; } }
	}

	public class RenderStates
	{
		public bool AlphaBlendEnable, SeparateAlphaBlendEnabled, FogEnable, Lighting, StencilEnable, ZBufferEnable, ZBufferWriteEnable;
		public Blend SourceBlend, DestinationBlend, AlphaSourceBlend, AlphaDestinationBlend;
		public Color Ambient, FogColor;
		public Cull CullMode;
		public ColorSource DiffuseMaterialSource;
		public float FogStart, FogEnd, FogDensity;
		public FogMode FogTableMode, FogVertexMode;
		public int ReferenceStencil, StencilMask, StencilWriteMask;
		public Compare StencilFunction, ZBufferFunction;
		public StencilOperation StencilFail, StencilZBufferFail, StencilPass;
		public ShadeMode ShadeMode;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, World1 = Matrix.Identity, World2 = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	public class Device
	{
		private BaseTexture[] textures = new BaseTexture[8];

		public RenderStates RenderState = new RenderStates();
		public Transforms Transform = new Transforms();
		public LightsCollection Lights = new LightsCollection();
		public Material Material;
		public VertexFormats VertexFormat;

		public event EventHandler DeviceReset;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) { }

		public void SetTexture(int stage, BaseTexture texture) { textures[stage] = texture; }

		public BaseTexture GetTexture(int stage) { return textures[stage]; }

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
		public void BeginScene() { }
		public void EndScene() { }
		public void Present() { }
		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
	}
}
