// Stand-in for the Unity engine: rendering, camera, screen, sound, animation, particles and lights as plain data holders (nothing is drawn or played).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { SolidColor = 2, Depth = 3 }
	public enum FilterMode { Point = 0 }
	public enum MeshTopology { Triangles = 0 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7, R8 = 16 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	public class Renderer : Component
	{
		private Material[] materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public Bounds bounds { get { return new Bounds(this.transform.position, Vector3.zero); } }

		public Material material
		{
			get { return this.materials.Length > 0 ? this.materials[0] : null; }
			set { this.materials = this.materials.Length > 0 ? this.materials : new Material[1]; this.materials[0] = value; }
		}

		public Material sharedMaterial
		{
			get { return this.material; }
			set { this.material = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])this.materials.Clone(); }
			set { this.materials = (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }

		public Mesh sharedMesh
		{
			get { return this.mesh; }
			set { this.mesh = value; }
		}
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		private bool playing;

		public float duration { get; } = 5f;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public bool isPlaying { get { return this.playing; } }

		public void Play()
		{
			this.Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem system in this.Systems(withChildren))
			{
				system.playing = true;
			}
		}

		public void Stop()
		{
			this.Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem system in this.Systems(withChildren))
			{
				system.playing = false;
			}
		}

		public void Clear(bool withChildren)
		{
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? this.GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
		}
	}

	public class Camera : Behaviour
	{
		private Matrix4x4? projection;

		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public CameraClearFlags clearFlags { get; set; }
		public int pixelWidth { get { return (int)(Screen.width * this.rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * this.rect.height); } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				float aspect = this.pixelWidth / (float)this.pixelHeight;
				return this.projection ?? Matrix4x4.Ortho(-this.orthographicSize * aspect, this.orthographicSize * aspect, -this.orthographicSize, this.orthographicSize, this.nearClipPlane, this.farClipPlane);
			}
			set
			{
				this.projection = value;
			}
		}

		public void ResetProjectionMatrix()
		{
			this.projection = null;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(this.ScreenToWorldPoint(new Vector3(position.x, position.y, this.nearClipPlane)), this.transform.forward);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			return this.ScreenPointToRay(new Vector3(position.x * this.pixelWidth + this.rect.x * Screen.width, position.y * this.pixelHeight + this.rect.y * Screen.height, 0f));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfHeight = this.orthographicSize;
			float halfWidth = halfHeight * this.pixelWidth / this.pixelHeight;
			float vx = (position.x - this.rect.x * Screen.width) / this.pixelWidth;
			float vy = (position.y - this.rect.y * Screen.height) / this.pixelHeight;
			return this.transform.position + this.transform.rotation * new Vector3((vx * 2f - 1f) * halfWidth, (vy * 2f - 1f) * halfHeight, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float halfHeight = this.orthographicSize;
			float halfWidth = halfHeight * this.pixelWidth / this.pixelHeight;
			Vector3 local = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
			float vx = (local.x / halfWidth + 1f) / 2f;
			float vy = (local.y / halfHeight + 1f) / 2f;
			return new Vector3(vx * this.pixelWidth + this.rect.x * Screen.width, vy * this.pixelHeight + this.rect.y * Screen.height, local.z);
		}
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public void Play()
		{
		}

		public void Stop()
		{
		}
	}

	public class AnimationEvent
	{
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float time { get; set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; }
		public AnimationEvent[] events { get; set; }
	}

	public class Animation : Behaviour, IEnumerable
	{
		public bool Play(string animation)
		{
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return new object[0].GetEnumerator();
		}
	}

	public struct AnimatorStateInfo
	{
		public int nameHash { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		public virtual AnimationClip[] animationClips { get; set; }
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		private readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The overridden controller's clips, each replaced by the clip set under its name.
		public override AnimationClip[] animationClips
		{
			get
			{
				if (this.runtimeAnimatorController == null || this.runtimeAnimatorController.animationClips == null)
				{
					return null;
				}
				return Array.ConvertAll(this.runtimeAnimatorController.animationClips, clip => this[clip.name] ?? clip);
			}
		}

		public AnimationClip this[string name]
		{
			get
			{
				AnimationClip clip;
				return this.clips.TryGetValue(name, out clip) ? clip : null;
			}
			set
			{
				this.clips[name] = value;
			}
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public void Play(string stateName)
		{
		}

		public void SetBool(string name, bool value)
		{
			bool old;
			if (value && (!this.bools.TryGetValue(name, out old) || !old))
			{
				this.Enter(name);
			}
			this.bools[name] = value;
		}

		public void SetFloat(string name, float value)
		{
		}

		public void SetTrigger(string name)
		{
			this.Enter(name);
		}

		public void ResetTrigger(string name)
		{
		}

		// The controller's state machine, reduced: a trigger, or a bool turning true, plays the controller's clip named after it,
		// whose events call their function on the GameObject's scripts at their time.
		private void Enter(string parameter)
		{
			MonoBehaviour script = this.GetComponent<MonoBehaviour>();
			if (this.runtimeAnimatorController == null || this.runtimeAnimatorController.animationClips == null || script == null)
			{
				return;
			}
			foreach (AnimationClip clip in this.runtimeAnimatorController.animationClips)
			{
				if (clip.name == parameter && clip.events != null)
				{
					foreach (AnimationEvent animationEvent in clip.events)
					{
						script.StartCoroutine(this.Fire(animationEvent));
					}
				}
			}
		}

		private IEnumerator Fire(AnimationEvent animationEvent)
		{
			yield return new WaitForSeconds(animationEvent.time);
			if (this.enabled)
			{
				this.gameObject.SendMessage(animationEvent.functionName, animationEvent.stringParameter, SendMessageOptions.DontRequireReceiver);
			}
		}

		public static int StringToHash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
			{
				hash = (hash ^ c) * 16777619;
			}
			return (int)hash;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		internal Material()
		{
			this.color = Color.white;
		}

		public Material(Material source)
		{
			this.objectName = source.objectName;
			this.shader = source.shader;
			this.color = source.color;
			this.textures = new Dictionary<string, Texture>(source.textures);
		}

		public Shader shader { get; set; }
		public Color color { get; set; }

		public Texture mainTexture
		{
			get { return this.GetTexture("_MainTex"); }
			set { this.textures["_MainTex"] = value; }
		}

		public Texture GetTexture(string propertyName)
		{
			Texture texture;
			return this.textures.TryGetValue(propertyName, out texture) ? texture : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public bool isSupported { get { return true; } }

		public static void EnableKeyword(string keyword)
		{
		}

		public static void DisableKeyword(string keyword)
		{
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!Shader.ids.TryGetValue(name, out id))
			{
				id = Shader.ids.Count + 1;
				Shader.ids[name] = id;
			}
			return id;
		}

		public static void SetGlobalTexture(string propertyName, Texture tex)
		{
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
		}

		public static void SetGlobalVector(int nameID, Vector4 vec)
		{
		}
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] pixels = new Color[0];
		private TextureFormat textureFormat = TextureFormat.RGBA32;
		private int mipmaps = 1;

		internal Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.textureFormat = format;
			this.pixels = new Color[width * height];
			this.mipmaps = mipmap ? (int)Math.Log2(Math.Max(Math.Max(width, height), 1)) + 1 : 1;
		}

		public TextureFormat format { get { return this.textureFormat; } }
		public int mipmapCount { get { return this.mipmaps; } }

		public Color GetPixel(int x, int y)
		{
			return this.pixels.Length == 0 ? new Color(0f, 0f, 0f, 0f) : this.pixels[Math.Clamp(y, 0, this.height - 1) * this.width + Math.Clamp(x, 0, this.width - 1)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < this.width && y < this.height)
			{
				this.pixels[y * this.width + x] = color;
			}
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < colors.Length && i < this.pixels.Length; i++)
			{
				this.pixels[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
			}
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		private bool created;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public static RenderTexture active { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public RenderTextureFormat format { get; set; }

		public bool Create()
		{
			this.created = true;
			return true;
		}

		public bool IsCreated()
		{
			return this.created;
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; }
		public Texture2D texture { get; }
		public Rect textureRect { get; }
		public Vector2 textureRectOffset { get; }
	}

	public struct BoneWeight
	{
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		private List<int[]> indices = new List<int[]> { new int[0] };
		private Vector3[] points = new Vector3[0];

		public Vector3[] vertices { get { return this.points; } set { this.points = value ?? new Vector3[0]; } }
		public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return this.points.Length; } }
		public bool isReadable { get { return true; } }

		public int subMeshCount
		{
			get
			{
				return this.indices.Count;
			}
			set
			{
				while (this.indices.Count < value)
				{
					this.indices.Add(new int[0]);
				}
				this.indices.RemoveRange(value, this.indices.Count - value);
			}
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])this.indices[submesh].Clone();
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			this.indices[submesh] = (int[])indices.Clone();
		}

		public MeshTopology GetTopology(int submesh)
		{
			return MeshTopology.Triangles;
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> allPoints = new List<Vector3>();
			List<Vector3> allNormals = new List<Vector3>();
			List<Vector2> allUv = new List<Vector2>();
			List<int> allIndices = new List<int>();
			foreach (CombineInstance instance in combine)
			{
				int offset = allPoints.Count;
				foreach (Vector3 point in instance.mesh.vertices)
				{
					allPoints.Add(instance.transform.MultiplyPoint(point));
				}
				foreach (Vector3 normal in instance.mesh.normals)
				{
					allNormals.Add(instance.transform.MultiplyVector(normal).normalized);
				}
				allUv.AddRange(instance.mesh.uv);
				foreach (int index in instance.mesh.GetIndices(instance.subMeshIndex))
				{
					allIndices.Add(index + offset);
				}
			}
			this.vertices = allPoints.ToArray();
			this.normals = allNormals.ToArray();
			this.uv = allUv.ToArray();
			this.indices = new List<int[]> { allIndices.ToArray() };
			this.RecalculateBounds();
		}

		public void RecalculateBounds()
		{
			if (this.points.Length == 0)
			{
				this.bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds result = new Bounds(this.points[0], Vector3.zero);
			foreach (Vector3 point in this.points)
			{
				result.Encapsulate(new Bounds(point, Vector3.zero));
			}
			this.bounds = result;
		}
	}

	public class GL
	{
		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
		}
	}

	public class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Screen
	{
		private static int screenWidth = 1920;
		private static int screenHeight = 1080;

		public static int width { get { return Screen.screenWidth; } }
		public static int height { get { return Screen.screenHeight; } }
		public static bool fullScreen { get; set; } = true;

		// The modes the display offers, smallest first as Unity lists them.
		public static Resolution[] resolutions
		{
			get
			{
				int[,] sizes = { { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
				Resolution[] modes = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < modes.Length; i++)
				{
					modes[i].width = sizes[i, 0];
					modes[i].height = sizes[i, 1];
				}
				return modes;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.screenWidth = width;
			Screen.screenHeight = height;
			Screen.fullScreen = fullscreen;
		}
	}

	public class QualitySettings : Object
	{
		public static int vSyncCount { get; set; } = 1;
	}
}

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
