/*
 * Hands its GameObject to GameManager.RegDecal once, when it starts.
 */
using UnityEngine;

public class RegisterGameDecal : MonoBehaviour
{
    void Start()
    {
        GameManager.RegDecal(this.gameObject);        
    }
}
