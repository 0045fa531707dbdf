// Stand-in for Unity Standard Assets' ParticleSystemDestroyer (Utility): only the members the game calls,
// doing their work plainly. Once enabled, it waits for the particle systems under it to finish, then
// destroys its object.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class ParticleSystemDestroyer : MonoBehaviour
	{
		/// <summary> Seconds after which the object goes if its particles never played. </summary>
		public float maxDuration = 2f;

		[System.NonSerialized] float m_Elapsed;
		[System.NonSerialized] bool m_Played;

		void Update()
		{
			m_Elapsed += Time.deltaTime;

			foreach ( ParticleSystem system in GetComponentsInChildren<ParticleSystem>() )
			{
				if ( system.isPlaying )
				{
					m_Played = true;
					return;
				}
			}

			if ( m_Played || m_Elapsed >= maxDuration ) Destroy( gameObject );
		}
	}
}
