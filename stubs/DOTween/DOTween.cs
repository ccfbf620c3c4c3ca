// Stand-in for DOTween (DG.Tweening): tweens that really interpolate over the engine's frames. A hidden runner
// (a DontDestroyOnLoad behaviour, re-created when destroyed) advances every live tween by Time.deltaTime, or by
// Time.unscaledDeltaTime after SetUpdate(true); a tween whose target was destroyed is killed.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core.Easing;
using Func = System.Func<UnityEngine.Vector3, float, UnityEngine.Vector3>;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public enum Ease { Linear, OutQuad, InOutQuad, InCubic, InOutCubic, InCirc, OutCirc, InOutCirc, OutExpo, InOutExpo, OutBack, OutElastic }
	public enum LoopType { Restart, Yoyo }
	public enum PathType { CatmullRom }
	public enum PathMode { Sidescroller2D }
	public delegate void TweenCallback();
	public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class Tween
	{
		internal object target;
		internal float duration, delay, elapsed, amplitude = 1.70158f, period;
		internal bool alive = true, started, unscaled;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal System.Action startup;
		internal System.Action<float> apply;
		internal TweenCallback onUpdate, onComplete;

		internal void Step(float dt)
		{
			if (target is Object o && o == null) { alive = false; return; }
			if (!started)
			{
				delay -= dt;
				if (delay > 0) return;
				dt = -delay;
				Begin();
			}
			elapsed += dt;
			Goto(elapsed, false);
		}

		void Begin()
		{
			if (started) return;
			started = true;
			startup?.Invoke();
		}

		// Puts the value where it is at time t (over all loops); the end fires OnComplete once.
		void Goto(float t, bool complete)
		{
			bool done = complete || duration <= 0 || (loops >= 0 && t >= duration * loops);
			int k = done ? System.Math.Max(loops, 1) - 1 : (int)(t / duration);
			float p = done ? 1 : t / duration - k;
			if (loopType == LoopType.Yoyo && k % 2 == 1) p = 1 - p;
			apply?.Invoke(EaseManager.Evaluate(ease, null, p * duration, duration, amplitude, period));
			onUpdate?.Invoke();
			if (!done) return;
			alive = false;
			onComplete?.Invoke();
		}

		internal void Kill(bool complete)
		{
			if (!alive) return;
			if (complete) { Begin(); Goto(0, true); }
			alive = false;
		}
	}

	public class Tweener : Tween { }

	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();
		static Runner runner;

		internal class Runner : MonoBehaviour
		{
			void Update()
			{
				for (int i = 0; i < tweens.Count; i++)
				{
					var t = tweens[i];
					if (!t.alive) continue;
					try { t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
					catch (System.Exception e) { t.alive = false; Debug.LogWarning("DOTween: a tween callback failed and the tween was killed: " + e); }
				}
				tweens.RemoveAll(t => !t.alive);
			}
		}

		internal static Tweener Add(Tweener t)
		{
			if (runner == null)
			{
				tweens.Clear();
				var go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			tweens.Add(t);
			return t;
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
			ShortcutExtensions.Make(null, () => getter(), v => setter(v), duration, (f, e) => f + (endValue - f) * e);

		public static bool IsTweening(object target) => tweens.Exists(t => t.alive && t.target == target);
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback) =>
			DOTween.Add(new Tweener { duration = delay, unscaled = true, onComplete = callback });
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
		{
			t.ease = ease; t.amplitude = amplitude; t.period = period; return t;
		}
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops; t.loopType = loopType; return t;
		}
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		// A tween of a value read at its start (after the delay): at(start, easedProgress) is written each frame.
		internal static Tweener Make<T>(object target, System.Func<T> get, System.Action<T> set, float duration, System.Func<T, float, T> at)
		{
			T from = default;
			var t = new Tweener { target = target, duration = duration };
			t.startup = () => from = get();
			t.apply = e => set(at(from, e));
			return DOTween.Add(t);
		}

		static Tweener To(Transform t, System.Func<Vector3> get, System.Action<Vector3> set, Vector3 end, float d) =>
			Make(t, get, set, d, (f, e) => Vector3.LerpUnclamped(f, end, e));

		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
			To(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
			To(t, () => t.localScale, v => t.localScale = v, endValue, duration);

		public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
			Make(t, () => t.localEulerAngles, v => t.localEulerAngles = v, duration, (f, e) =>
				new Vector3(f.x + Turn(f.x, endValue.x) * e, f.y + Turn(f.y, endValue.y) * e, f.z + Turn(f.z, endValue.z) * e));

		static float Turn(float from, float to)
		{
			float d = (to - from) % 360;
			return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
		}

		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution) =>
			Make(t, () => t.position, v => t.position = v, duration, CatmullRom(path, resolution));

		// The path starts where the target is; it moves along it at constant speed.
		static Func CatmullRom(Vector3[] wps, int res)
		{
			List<Vector3> pts = null;
			List<float> len = null;
			return (from, e) =>
			{
				if (pts == null)
				{
					var p = new List<Vector3> { from };
					p.AddRange(wps);
					pts = new List<Vector3> { from };
					len = new List<float> { 0 };
					for (int i = 0; i < p.Count - 1; i++)
					{
						Vector3 a = p[System.Math.Max(i - 1, 0)], b = p[i], c = p[i + 1], d = p[System.Math.Min(i + 2, p.Count - 1)];
						for (int s = 1; s <= res; s++)
						{
							float u = (float)s / res;
							var q = 0.5f * (2 * b + (c - a) * u + (2 * a - 5 * b + 4 * c - d) * (u * u) + (3 * b - a - 3 * c + d) * (u * u * u));
							len.Add(len[len.Count - 1] + Vector3.Distance(pts[pts.Count - 1], q));
							pts.Add(q);
						}
					}
				}
				float target = Mathf.Clamp01(e) * len[len.Count - 1];
				int k = 1;
				while (k < len.Count - 1 && len[k] < target) k++;
				if (k >= len.Count) return pts[0];
				float seg = len[k] - len[k - 1];
				return Vector3.LerpUnclamped(pts[k - 1], pts[k], seg > 0 ? (target - len[k - 1]) / seg : 1);
			};
		}

		public static Tweener DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration) =>
			Make(t, () => t.localPosition, v => t.localPosition = v, duration, (f, e) =>
			{
				var p = Vector3.LerpUnclamped(f, endValue, e);
				float u = e * numJumps;
				u -= Mathf.Floor(u);
				p.y += jumpPower * 4 * u * (1 - u);
				return p;
			});

		public static Tweener DOShakeScale(this Transform t, float duration, float strength) =>
			Make(t, () => t.localScale, v => t.localScale = v, duration, Shake(duration, Vector3.one * strength, 10, 90, true));

		public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, float strength, int vibrato, float randomness, bool snapping)
		{
			// The snapping argument is ignored here; in DOTween, true rounds the tweened values to
			// integers.
			var shake = Shake(duration, Vector3.one * strength, vibrato, randomness, false);
			return Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, duration, (f, e) => (Vector2)shake(f, e));
		}

		// Offsets at vibrato * duration points, each turned roughly against the last by randomness and shrinking to zero.
		static Func Shake(float duration, Vector3 strength, int vibrato, float randomness, bool in3D)
		{
			int n = System.Math.Max(2, (int)(vibrato * duration));
			var pts = new Vector3[n + 1];
			float angle = UnityEngine.Random.Range(0f, 360f);
			for (int i = 1; i < n; i++)
			{
				angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
				float r = angle * Mathf.Deg2Rad, decay = 1 - (float)i / n;
				var dir = new Vector3(Mathf.Cos(r), Mathf.Sin(r), in3D ? UnityEngine.Random.Range(-1f, 1f) : 0);
				pts[i] = Vector3.Scale(dir, strength) * decay;
			}
			return (f, e) =>
			{
				float x = Mathf.Clamp01(e) * n;
				int i = System.Math.Min((int)x, n - 1);
				return f + Vector3.LerpUnclamped(pts[i], pts[i + 1], x - i);
			};
		}

		// Swings the scale out by punch and back, vibrato half-waves fading out; swings back are scaled by elasticity.
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity) =>
			Make(t, () => t.localScale, v => t.localScale = v, duration, (f, e) =>
			{
				float w = Mathf.Sin(e * Mathf.PI * vibrato);
				return f + punch * ((1 - e) * (w < 0 ? w * elasticity : w));
			});

		public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
			Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, duration, (f, e) => Vector2.LerpUnclamped(f, endValue, e));

		public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
			Make(g, () => g.color, v => g.color = v, duration, (f, e) => Color.LerpUnclamped(f, endValue, e));

		public static Tweener DOColor(this SpriteRenderer s, Color endValue, float duration) =>
			Make(s, () => s.color, v => s.color = v, duration, (f, e) => Color.LerpUnclamped(f, endValue, e));

		public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
			Make(g, () => g.color.a, v => { var c = g.color; c.a = v; g.color = c; }, duration, (f, e) => f + (endValue - f) * e);

		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) =>
			Make(g, () => g.alpha, v => g.alpha = v, duration, (f, e) => f + (endValue - f) * e);

		public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
			Make(c, () => c.orthographicSize, v => c.orthographicSize = v, duration, (f, e) => f + (endValue - f) * e);

		/// <summary>
		/// Returns nothing here, unlike DOTween, whose DOKill returns the number of tweens it
		/// killed.
		/// </summary>
		public static void DOKill(this Component target, bool complete = false)
		{
			foreach (var t in DOTween.tweens.FindAll(x => x.alive && x.target == target)) t.Kill(complete);
		}
	}
}

namespace DG.Tweening.Core.Easing
{
	public static class EaseManager
	{
		public static EaseFunction ToEaseFunction(Ease ease) => (t, d, a, p) => Evaluate(ease, null, t, d, a, p);

		// The eased progress (0 at the start, 1 at the end) at time of duration; period is in time units (0 = default).
		public static float Evaluate(Ease ease, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
		{
			if (duration <= 0) return 1;
			float t = time / duration, a = overshootOrAmplitude, u = 1 - t;
			switch (ease)
			{
				case Ease.OutQuad: return 1 - u * u;
				case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * u * u;
				case Ease.InCubic: return t * t * t;
				case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * u * u * u;
				case Ease.InCirc: return 1 - Sqrt(1 - t * t);
				case Ease.OutCirc: return Sqrt(1 - u * u);
				case Ease.InOutCirc: return t < 0.5f ? (1 - Sqrt(1 - 4 * t * t)) / 2 : (1 + Sqrt(1 - 4 * u * u)) / 2;
				case Ease.OutExpo: return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
				case Ease.InOutExpo:
					if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
					return t < 0.5f ? Mathf.Pow(2, 20 * t - 10) / 2 : 1 - Mathf.Pow(2, 10 - 20 * t) / 2;
				case Ease.OutBack: return 1 + u * u * (-(a + 1) * u + a);
				case Ease.OutElastic:
					if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
					float pn = period == 0 ? 0.3f : period / duration, s;
					if (a < 1) { a = 1; s = pn / 4; }
					else s = pn / (2 * Mathf.PI) * Mathf.Asin(1 / a);
					return a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * 2 * Mathf.PI / pn) + 1;
				default: return t;
			}
		}

		static float Sqrt(float f) => Mathf.Sqrt(f > 0 ? f : 0);
	}
}
