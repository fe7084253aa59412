// Stand-in for the uTools tween library: scale, position, colour and alpha tweens with from/to, duration and easing.
using UnityEngine;
using UnityEngine.UI;

namespace uTools
{
	public enum EaseType { linear, easeOutBack, easeInOutBack }

	public enum PlayDirection { Reverse = -1, Toggle = 0, Forward = 1 }

	/// <summary>Moves a factor between 0 (from) and 1 (to) over duration seconds; Toggle plays towards the other end.</summary>
	public abstract class uTweener : MonoBehaviour
	{
		public float duration = 1f;
		public EaseType easeType = EaseType.linear;
		private float factor;
		private PlayDirection direction = PlayDirection.Reverse;
		private bool playing;

		public void Reset()
		{
			this.factor = 0f;
			this.playing = false;
		}

		public void Play(PlayDirection dir)
		{
			this.direction = (dir == PlayDirection.Toggle) ? (PlayDirection)(-(int)this.direction) : dir;
			this.playing = true;
		}

		public void Toggle() { this.Play(PlayDirection.Toggle); }

		void Update()
		{
			if (!this.playing) return;
			float step = (this.duration > 0f) ? Time.deltaTime / this.duration : 1f;
			this.factor = Mathf.Clamp01(this.factor + step * (int)this.direction);
			this.playing = (this.direction == PlayDirection.Forward) ? this.factor < 1f : this.factor > 0f;
			this.Apply(Ease(this.easeType, this.factor));
		}

		protected abstract void Apply(float t);

		private static float Ease(EaseType type, float t)
		{
			const float c1 = 1.70158f, c2 = c1 * 1.525f;
			switch (type) {
			case EaseType.easeOutBack:
				return 1f + (c1 + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
			case EaseType.easeInOutBack:
				return t < 0.5f
					? (2f * t) * (2f * t) * ((c2 + 1f) * 2f * t - c2) / 2f
					: ((2f * t - 2f) * (2f * t - 2f) * ((c2 + 1f) * (2f * t - 2f) + c2) + 2f) / 2f;
			default:
				return t;
			}
		}
	}

	public class uTweenScale : uTweener
	{
		public Vector3 from = Vector3.one, to = Vector3.one;
		protected override void Apply(float t) { this.transform.localScale = Vector3.LerpUnclamped(this.from, this.to, t); }
	}

	public class uTweenPosition : uTweener
	{
		public Vector3 from, to;
		protected override void Apply(float t) { this.transform.localPosition = Vector3.LerpUnclamped(this.from, this.to, t); }
	}

	public class uTweenColor : uTweener
	{
		public Color from = Color.white, to = Color.white;
		protected override void Apply(float t)
		{
			Graphic g = this.GetComponent<Graphic>();
			if (g != null) g.color = Color.LerpUnclamped(this.from, this.to, t);
		}
	}

	public class uTweenAlpha : uTweener
	{
		public float from = 1f, to = 1f;
		protected override void Apply(float t)
		{
			Graphic g = this.GetComponent<Graphic>();
			if (g != null) g.color = new Color(g.color.r, g.color.g, g.color.b, this.from + (this.to - this.from) * t);
		}
	}
}
