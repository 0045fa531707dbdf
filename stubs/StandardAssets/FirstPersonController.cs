// Stand-in for Unity Standard Assets' FirstPersonController (Characters/FirstPerson), with this project's
// own mod_ switches: only the members the game calls, doing their work plainly (mouse look, walking,
// running, staying on the ground; no jumping, head bob or footstep sounds).
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
	[RequireComponent( typeof( CharacterController ) )]
	public class FirstPersonController : MonoBehaviour
	{
		/// <summary> The project's switches: no running, no moving, no looking around. </summary>
		public bool mod_LockSprint, mod_CantMove, mod_CantLook;

		public float walkSpeed = 5f;
		public float runSpeed = 10f;
		/// <summary> Degrees turned per unit of mouse axis. </summary>
		public float lookSensitivity = 2f;
		/// <summary> Downward speed that keeps the controller pressed on the ground. </summary>
		public float stickToGroundForce = 1f;

		[System.NonSerialized] CharacterController m_Controller;
		[System.NonSerialized] Camera m_Camera;
		[System.NonSerialized] float m_Pitch;

		void Start()
		{
			m_Controller = GetComponent<CharacterController>();
			m_Camera = GetComponentInChildren<Camera>();
			if ( m_Camera != null )
			{
				float x = m_Camera.transform.localEulerAngles.x;
				m_Pitch = x > 180f ? x - 360f : x;
			}
		}

		void Update()
		{
			if ( !mod_CantLook ) Look();
			if ( !mod_CantMove ) Move();
		}

		void Look()
		{
			transform.Rotate( 0f, Input.GetAxis( "Mouse X" ) * lookSensitivity, 0f );

			if ( m_Camera == null ) return;
			float pitch = Mathf.Clamp( m_Pitch - Input.GetAxis( "Mouse Y" ) * lookSensitivity, -90f, 90f );
			m_Camera.transform.Rotate( pitch - m_Pitch, 0f, 0f );
			m_Pitch = pitch;
		}

		void Move()
		{
			Vector3 input = new Vector3( Input.GetAxis( "Horizontal" ), 0f, Input.GetAxis( "Vertical" ) );
			if ( input.sqrMagnitude > 1f ) input.Normalize();

			float speed = ( Input.GetButton( "Sprint" ) && !mod_LockSprint ) ? runSpeed : walkSpeed;
			Vector3 motion = ( transform.forward * input.z + transform.right * input.x ) * speed;
			motion.y = -stickToGroundForce;

			m_Controller.Move( motion * Time.deltaTime );
		}
	}
}
