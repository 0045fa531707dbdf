/*
 * Passes a method name on to MessageTarget via SendMessage, doing nothing without a target.
 */
using UnityEngine;

public class AnimMessageRedirect : MonoBehaviour
{
    public GameObject MessageTarget;
    public void Send(string Methodname){
        if(MessageTarget != null){
            MessageTarget.SendMessage(Methodname);
        }
    }
}
