// Stand-in for Easy Decal (Sycoforge): only the members the game calls, doing their work plainly.
// A decal is its prefab placed on a surface; no mesh is projected.
using UnityEngine;

namespace ch.sycoforge.Decal
{
	/// <summary> A decal on a surface. </summary>
	public class EasyDecal : MonoBehaviour
	{
		/// <summary>
		/// Places a copy of the decal prefab at the position, its forward along the surface normal and turned
		/// by angle degrees about that normal. Returns the EasyDecal of the copy (null when it has none).
		/// </summary>
		public static EasyDecal Project( GameObject decalPrefab, Vector3 position, Vector3 normal, float angle = 0 )
		{
			if ( decalPrefab == null ) return null;
			Quaternion rotation = Quaternion.AngleAxis( angle, normal ) * Quaternion.LookRotation( normal );
			GameObject decal = Instantiate( decalPrefab, position, rotation );
			return decal.GetComponent<EasyDecal>();
		}
	}
}
