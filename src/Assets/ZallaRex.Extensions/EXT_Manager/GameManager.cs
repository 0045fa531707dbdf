/*
 * A scene MonoBehaviour that tracks the current objective marker and a shared, capped list of
 * decal objects. SetObjective swaps the marker for a new object tagged "Objective" and broadcasts
 * it through the static ObjReg event. UnsetObj destroys it and broadcasts null.
 */
using ZallaRex.Utility;
using ZallaRex.Events;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    // Objective Registry
    public static event ObjectiveReg ObjReg;

    public GameObject CurrentObjectiveTag;
    public static List<GameObject> Decals;

    string currentConsoleCommand = "";
    bool ConsoleOpen = false;
    int loggedline = 0;

    void Start()
    {
        // The list is static but created here, so RegDecal needs some instance's Start to have run
        // first. Each later Start replaces the list with an empty one.
        Decals = new List<GameObject>();
    }
    
    public static void RegDecal(GameObject G)
    {
        if (G == null) return;
        Decals.Add(G);
        // Adding the 2049th decal destroys and removes the oldest, which keeps the count at 2048.
        if (Decals.Count > 2048)
        {
            Destroy(Decals[0]);
            Decals.RemoveAt(0);
        }
    }
    
    void Update()
    {
        
    }

    public void SetObjective(string name, Vector3 WorldPos)
    {
        if (CurrentObjectiveTag != null) Destroy(CurrentObjectiveTag);
        
        GameObject TargetPos = new GameObject();

        TargetPos.name = name;
        TargetPos.tag = "Objective";
        TargetPos.transform.position = WorldPos;

        ObjReg?.Invoke(TargetPos);
        CurrentObjectiveTag = TargetPos;
    }
    public void UnsetObj()
    {
        Destroy (CurrentObjectiveTag);
        ObjReg?.Invoke(null);
    }

    private void OnDestroy()
    {
        // Only the instance GM_Backend currently holds clears the backend's reference, so FrontGM
        // builds a fresh one on next access.
        if (this == GM_Backend.Instance.FrontGM) GM_Backend.Instance.UnloadFrontGM();
    }
}
