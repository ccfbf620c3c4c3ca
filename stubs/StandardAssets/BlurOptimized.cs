// Stand-in for Unity's Standard Assets image effect UnityStandardAssets.ImageEffects.BlurOptimized: a camera effect,
// so a plain state holder; enabled says whether the camera's view is blurred. Nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour { }
}
