// Stand-in for NGUI (Tasharen): only the members the game calls, doing their work plainly.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary> A method to call by name on a target script, as set up in the inspector. </summary>
[System.Serializable]
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName = "";

	public EventDelegate() { }

	public EventDelegate( MonoBehaviour target, string methodName )
	{
		this.target = target;
		this.methodName = methodName;
	}

	public bool isValid
	{
		get { return target != null && !string.IsNullOrEmpty( methodName ); }
	}

	/// <summary> Calls the parameterless method named methodName on the target. True when it was called. </summary>
	public bool Execute()
	{
		if ( !isValid ) return false;

		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for ( System.Type t = target.GetType(); t != null; t = t.BaseType )
		{
			MethodInfo method = t.GetMethod( methodName, flags | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null );
			if ( method == null ) continue;
			try { method.Invoke( target, null ); }
			catch ( TargetInvocationException ex ) { ExceptionDispatchInfo.Capture( ex.InnerException ).Throw(); }
			return true;
		}
		Debug.LogError( "EventDelegate: no method " + methodName + "() on " + target.GetType().Name );
		return false;
	}

	/// <summary> Executes every delegate of the list, in order. </summary>
	public static void Execute( List<EventDelegate> list )
	{
		if ( list == null ) return;
		foreach ( EventDelegate del in list.ToArray() )
			if ( del != null ) del.Execute();
	}
}

/// <summary> A clickable button: runs its onClick delegates when it gets the OnClick message while it can be clicked. </summary>
public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary> Clickable while this script is enabled and a collider on its object is enabled. </summary>
	public bool isEnabled
	{
		get
		{
			if ( !enabled ) return false;
			BoxCollider2D box = GetComponent<BoxCollider2D>();
			if ( box != null && box.enabled ) return true;
			Collider col = GetComponent<Collider>();
			return col != null && col.enabled;
		}
	}

	void OnClick()
	{
		if ( isEnabled ) EventDelegate.Execute( onClick );
	}
}
