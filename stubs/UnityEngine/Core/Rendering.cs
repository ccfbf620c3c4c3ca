// Stand-in for the Unity engine (UnityEngine): Camera, Renderer, SpriteRenderer, Sprite, Texture2D (pixels kept), ParticleSystem, AnimationCurve. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public Color backgroundColor;
		static readonly System.Collections.Generic.List<Camera> enabledCameras = new System.Collections.Generic.List<Camera>();
		void OnEnable() => enabledCameras.Add(this);
		void OnDisable() => enabledCameras.Remove(this);
		// the first enabled camera tagged "MainCamera"
		public static Camera main => enabledCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
		// half extents of the (orthographic) view
		Vector2 Half => new Vector2(orthographicSize * Screen.width / Screen.height, orthographicSize);
		/// <summary>
		/// Always maps as an orthographic camera over the whole screen, with v.z added along the
		/// camera's forward axis; Unity also handles perspective cameras and the camera's viewport
		/// rect.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			var h = Half;
			return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * h.x, (v.y * 2 - 1) * h.y, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			var h = Half;
			return new Vector3((l.x / h.x / 2 + 0.5f) * Screen.width, (l.y / h.y / 2 + 0.5f) * Screen.height, l.z);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>
		/// Renderers other than SpriteRenderer give a zero-size box at their position here; Unity's
		/// bounds enclose the geometry they draw.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public override Bounds bounds
		{
			get
			{
				if (!sprite) return base.bounds;
				var r = sprite.rect;
				var min = -sprite.pivot / sprite.pixelsPerUnit;
				var max = min + r.size / sprite.pixelsPerUnit;
				var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(new Vector3(min.x, max.y)));
				b.Encapsulate(transform.TransformPoint(new Vector3(max.x, min.y)));
				b.Encapsulate(transform.TransformPoint(max));
				return b;
			}
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; } // in pixels from the rect's corner
		public float pixelsPerUnit => 100;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
			new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), name = texture ? texture.name : "" };
	}

	public enum TextureFormat { RGBA32 = 4, RGB565 = 7 }
	public enum FilterMode { Bilinear }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode;
	}

	// the game reads and writes pixels inside the texture only
	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		readonly bool opaque;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; opaque = format == TextureFormat.RGB565; }
		Color[] P => pixels ??= new Color[width * height];
		/// <summary>
		/// An RGB565 texture only forces alpha to 1 here; Unity also rounds the color channels to
		/// 5, 6 and 5 bits.
		/// </summary>
		Color Store(Color c) { if (opaque) c.a = 1; return c; }
		public Color GetPixel(int x, int y) => P[y * width + x];
		public void SetPixel(int x, int y, Color c) => P[y * width + x] = Store(c);
		public Color32[] GetPixels32() => P.Select(c => (Color32)c).ToArray();
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length; i++) P[i] = Store(colors[i]); }
		/// <summary>
		/// Uploads nothing here; in Unity it sends the pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public sealed class ParticleSystem : Component
	{
		public float startLifetime = 5, startSpeed = 5, playbackSpeed = 1;
		[SerializeField] float length = 5;   // set in the prefab: the engine's duration has no setter
		public float duration => length;
		public bool loop = true;
		public Color startColor = Color.white;
		[NonSerialized] bool playing;
		[NonSerialized] float elapsed;
		public bool isPlaying => playing;
		public void Play() { playing = true; elapsed = 0; }
		public void Stop() => playing = false;
		public void Clear() { } // no particles are simulated, so none to clear
		void OnEnable() => Play();
		void OnDisable() => playing = false;
		// "plays" for its duration (and the life of the last particles) unless it loops
		void Update()
		{
			if (!playing) return;
			elapsed += Time.deltaTime * playbackSpeed;
			if (!loop && elapsed >= duration + startLifetime) playing = false;
		}
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable] public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		// cubic Hermite between the keys around t, clamped outside them
		public float Evaluate(float t)
		{
			if (keys == null || keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (t > b.time) continue;
				float d = b.time - a.time, u = (t - a.time) / d, u2 = u * u, u3 = u2 * u;
				return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * d * a.outTangent + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * d * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
