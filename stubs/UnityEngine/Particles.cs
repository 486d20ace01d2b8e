// Stand-in for the Unity engine: particle systems and their modules, gradients and curves. They
// keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Adding the system also adds its renderer; its modules are created with it, so settings
	/// written through them stay on the system.
	/// </summary>
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool loop = true;
		public float startLifetime = 5;
		public float startSize = 1;
		public float startSpeed = 5;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;
		public ForceOverLifetimeModule forceOverLifetime = new ForceOverLifetimeModule();
		public ShapeModule shape = new ShapeModule();
		public EmissionModule emission = new EmissionModule();
		public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
		public RotationOverLifetimeModule rotationOverLifetime = new RotationOverLifetimeModule();
		public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();

		/// <summary>
		/// Only isPlaying changes; unlike Unity, no particles are emitted.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		internal override void OnAdded() { gameObject.AddComponent<ParticleSystemRenderer>(); }

		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
			public AnimationCurve curve;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
			public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = multiplier; this.curve = curve; }
		}

		public struct MinMaxGradient
		{
			public Gradient gradient;
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
		}

		// The modules are handles on the system's settings, as in the engine.
		public class ForceOverLifetimeModule { public bool enabled; public ParticleSystemSimulationSpace space; public MinMaxCurve x, y, z; }
		public class ShapeModule { public bool enabled = true; public float angle = 25, radius = 1; }
		public class EmissionModule { public bool enabled = true; public MinMaxCurve rate; }
		public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size; }
		public class RotationOverLifetimeModule { public bool enabled, separateAxes; public MinMaxCurve x, y, z; }
		public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode;
		public bool receiveShadows = true;
		public float maxParticleSize = 0.5f;
		public float minParticleSize;
	}

	public class AnimationCurve
	{
		public readonly List<Vector2> keys = new List<Vector2>();
		/// <summary>
		/// Appends with no time sort or duplicate check, unlike Unity, which keeps keys ordered by
		/// time and returns -1 for a key at an existing time.
		/// </summary>
		public int AddKey(float time, float value) { keys.Add(new Vector2(time, value)); return keys.Count - 1; }
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public class Gradient
	{
		public GradientColorKey[] colorKeys = new GradientColorKey[0];
		public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
		public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
	}

	public class UnityException : System.Exception
	{
		public UnityException(string message) : base(message) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
