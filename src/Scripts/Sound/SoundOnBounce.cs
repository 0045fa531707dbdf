/*
 * Plays an impact sound on collision, chosen by the body's speed. Below LightBounceThres it stays
 * silent. Up to HardBounceThres it picks a random light clip. At or above it, it picks a hard
 * clip, falling back to a light clip when no hard clips are set. For example, with thresholds of
 * 0.1 and 0.5, a speed of 0.3 plays a light clip and 0.7 plays a hard one.
 */
using UnityEngine;

using ZallaRex.Utility;


public class SoundOnBounce : MonoBehaviour {

	public float LightBounceThres = 0.1f;
	public AudioClip [] LightBounce;

	public float HardBounceThres  = 0.5f;
	public AudioClip [] HardBounce;

	Rigidbody  RBod;
	AudioSource AS;

	// Use this for initialization
	void Start () {
		RBod = GetComponent<Rigidbody>();
		AS   = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	private void OnCollisionEnter ( Collision collision )
	{
		//What is the Ball's currect speed?
		float value    = RBod.velocity.magnitude;

		if ( value >= LightBounceThres && value < HardBounceThres )
		{
			AudioClip target = null;
			if ( LightBounce.Length > 0 ) target = Util.SelectRandom<AudioClip>( LightBounce );
			// With no AudioSource, the clip is played as a one-off sound at the object's current
			// position.
			if ( AS != null && target != null ) AS.PlayOneShot( target );
			else if ( target != null )  AudioSource.PlayClipAtPoint( target, transform.position );
		}
		else if ( value >= HardBounceThres )
		{
			AudioClip target = null;
			if ( HardBounce.Length > 0 ) target = Util.SelectRandom<AudioClip>( HardBounce );
			else if ( LightBounce.Length > 0 ) target = Util.SelectRandom<AudioClip>( LightBounce );
			if ( AS != null && target != null ) AS.PlayOneShot( target );
			else if ( target != null ) AudioSource.PlayClipAtPoint( target, transform.position );
		}
	}
	
}
