/*
 * Relays calls to CBase: clips, footsteps for either foot, and on Enemy-tagged objects a ZombieAI
 * attack using its AtkDamage.
 */
using UnityEngine;

public class AnimatorToCBase : MonoBehaviour
{
    public CharacterBase CBase;

    public void PlayClip(string name){CBase.PlayClip(name);}
    public void FootL() { CBase.FootStep(); }
    public void FootR() { CBase.FootStep(); }

    public void Hit()
    {
        if(tag == "Enemy")
        {
            ZombieAI Zom = (ZombieAI)CBase;
            Zom.AttackApply(Zom.AtkDamage);
        }
    }
}
