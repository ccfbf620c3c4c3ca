// Stand-in for Pigeon Coop's trail renderer (PigeonCoopToolkit.Effects.Trails.Trail): a renderer effect, so a plain
// state holder of its settings; nothing is drawn.
using System;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	[Serializable]
	public class PCTrailRendererData
	{
		public bool UsingSimpleSize;
		public float SimpleSizeOverLifeStart = 1, SimpleSizeOverLifeEnd;
	}

	public class Trail : MonoBehaviour
	{
		public PCTrailRendererData TrailData = new PCTrailRendererData();

		/// <summary>Clears the trail's points; emit says whether it goes on emitting.</summary>
		public void ClearSystem(bool emitState) { Emit = emitState; }

		public bool Emit { get; set; } = true;
	}
}
