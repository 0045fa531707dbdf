/*
 * Keeps game-wide state in a singleton. It holds a resource manager prefab loaded from Resources,
 * a cached player object with its DJunglePlayer component, and static flags for death and pausing.
 * The constructor loads the resource manager and subscribes to CharacterBase.DeathEv, so a dying
 * character tagged "Player" sets PlayerDead. It also creates the front GameManager from a prefab.
 * FrontGM makes a new instance whenever its reference is null, and GameManager hands it back
 * through UnloadFrontGM when destroyed.
 */
using ZallaRex.Utility;

using UnityEngine;
using UnityEngine.SceneManagement;

public class GM_Backend : Singleton<GM_Backend> 
{
    GameManager _FrontGM = null;
    public GameManager FrontGM
    {
        get
        {
            if (_FrontGM == null) MakeFrontGM();
            return _FrontGM;
        }
    }

    GameObject GMRsc;

    static ResourceManager _SResource;
    /// <summary>
    /// Retrieve Resource Manager (Static).
    /// </summary>
    public static ResourceManager SResource
    {
        get
        {
            if (_SResource == null) _SResource = ((GameObject)Resources.Load("Rsc_RscMan")).GetComponent<ResourceManager>();
            return _SResource;
        }
    }

    static GameObject _pObj = null;
    public static GameObject PlayerObject
    {
        get
        {
            // The first object tagged "Player" is cached, so later lookups skip the search until
            // Unity's null check reports that object destroyed.
            if (_pObj == null) _pObj = GameObject.FindWithTag("Player");
            return _pObj;
        }
        set
        {
            // The setter only fills an empty cache. Once a player object is cached, assigning
            // another one has no effect.
            if (value != null)
            {
                if (_pObj == null) _pObj = value;
            }
        }
    }

    static DJunglePlayer _PlayerComp = null;
    public static DJunglePlayer PlayerComp { 
        get
        {
            if (_PlayerComp == null) _PlayerComp = PlayerObject.GetComponent<DJunglePlayer>();
            return _PlayerComp;
        }
    }

    public static bool PlayerDead = false;
    public static bool GamePaused = false;
    public static bool ConsolePause = false;

    public void UnloadFrontGM()
    {
        _FrontGM = null;
    }
    public void MakeFrontGM()
    {
        if (GMRsc == null) GMRsc = (GameObject)Resources.Load("Rsc_GameManager");
        GameObject G = Instantiate(GMRsc);
        _FrontGM = G.GetComponent<GameManager>();
    }

    /// <summary>
    /// The resource manager is loaded before the front GameManager is created, so SResource is
    /// ready for whatever that instance uses.
    /// </summary>
    public GM_Backend()
    {
        LoadResource();
        CharacterBase.DeathEv += CharacterBase_DeathEv;
        MakeFrontGM();
    }

    private void CharacterBase_DeathEv(object Target, bool ObjDestroyed)
    {
        var Cbase = (CharacterBase)Target;
        if (Cbase.tag != "Player") return;
        PlayerDead = true;
    }

    /// <summary>
    /// Reload Scene (Backend)
    /// </summary>
    public void ForceReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadResource()
    {
        // Unlike the SResource getter, this always reloads the prefab and replaces the cached
        // manager.
        _SResource = ((GameObject)Resources.Load("Rsc_RscMan")).GetComponent<ResourceManager>();
    }


}
