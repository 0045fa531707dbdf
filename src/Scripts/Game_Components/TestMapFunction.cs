/*
 * Runs a test zombie spawner. Start collects the child objects tagged spawn_hidden and starts a
 * coroutine that adds one basic zombie per second at a random spot while fewer than 30 are
 * tracked. Pressing P drops a fixed mixed group at ZombieSpawnPosition. A static death event
 * removes the dead from the tracked list, which frees room for the loop to spawn more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class TestMapFunction : MonoBehaviour {

	public GameObject ZombieSpawnPosition;

	//Spawn positions for Regular zombies (Always looking at the camera)
	List <GameObject> FixedSpawnSpots;

	//Spawn positions for jump out zombies.
	List <GameObject> HiddenSpawnSpots;

	//A list of currently live zombies.
	List < GameObject > Zombies;

	// Use this for initialization
	void Start () {
		FixedSpawnSpots = new List<GameObject>();
		HiddenSpawnSpots= new List<GameObject>();
		Zombies = new List<GameObject>();

		CharacterBase.DeathEv  += new CharacterBase.EvDeath( CharacterDead );
			for ( int x = 0; x < transform.childCount; x++ )
			{
				GameObject target = transform.GetChild(x).gameObject;
				if ( target.tag == "spawn_hidden" )
				{
					HiddenSpawnSpots.Add( target );
				}
			}
		StartCoroutine( SpawnConstant() );
	}

	IEnumerator SpawnConstant()
	{
		while(true)
		{
			// The cap counts only zombies in the list. These are added by SpawnOne and removed
			// when the death event arrives.
			if ( Zombies.Count < 30 )
			{
				GameObject TargetSpawnSpot = ZallaRex.Utility.Util.SelectRandom<GameObject>( HiddenSpawnSpots );
				SpawnOne( GM_Backend.SResource.Zombie_Basic, TargetSpawnSpot.transform );
			}
			yield return new WaitForSeconds(1f);
		}
	}

	void OnDestroy()
	{
		CharacterBase.DeathEv  -= new CharacterBase.EvDeath( CharacterDead );
	}

	private void CharacterDead ( object o, bool ObjDestroyed  )
	{
		GameObject Target = ((CharacterBase)o).gameObject;
		// Every CharacterBase death reaches this handler. Removing an object that is not in the
		// list leaves the list unchanged.
		Zombies.Remove( Target );
		
		//	Object destroyed vs despawn
		if ( ObjDestroyed == false ) StartCoroutine( ((CharacterBase)o).Despawn(200) );
		
	}

	public void SpawnOne( GameObject Prefab, Transform  Position)
	{
		//Spawn one new zombie 
		GameObject NewZ = Instantiate( Prefab );
		// The random offset is up to one unit on x and z, so zombies sharing a spot do not stack
		// exactly.
		NewZ.GetComponent<ZombieAI>().Warp( Position.position + new Vector3(UnityEngine.Random.Range(-1f,1f),0f,UnityEngine.Random.Range(-1f,1f)) );
		NewZ.GetComponent<ZombieAI>().DummieToggle( true );
		Zombies.Add( NewZ );
	}

	public void SpawnOneBunch()
	{
		// The group is four basic zombies, one ghost and one hydra. All six are spawned at the
		// same point.
		GameObject[] TestZombies = new GameObject[] 
		{
			GM_Backend.SResource.Zombie_Basic,
			GM_Backend.SResource.Zombie_Basic,
			GM_Backend.SResource.Zombie_Basic,
			GM_Backend.SResource.Zombie_Basic,
			GM_Backend.SResource.Zombie_Ghost,
			GM_Backend.SResource.Zombie_Hydra,
		};

		foreach ( var Value in TestZombies ) SpawnOne( Value, ZombieSpawnPosition.transform );
	}

	// Update is called once per frame
	void Update () {
		if ( Input.GetKeyDown(KeyCode.P ) )
		{
			SpawnOneBunch();
		}
	}
}
