// Stand-in for the Unity engine: ParticleSystem as a data holder of its main module's start lifetime; nothing is
// emitted or drawn.
namespace UnityEngine
{
	public partial class ParticleSystem : Component
	{
		/// <summary>The main module, as the view sets it: { "startLifetime": { "constant": seconds } }.</summary>
		public MainModule main;

		public struct MainModule
		{
			public MinMaxCurve startLifetime;
		}

		public struct MinMaxCurve
		{
			public float constant;
		}
	}
}
