/*
 * Plays a clip chosen by Util.SelectRandom from Sounds on start and on each Play call. It uses
 * this object's AudioSource if there is one, otherwise a one-off sound at this position.
 */
using UnityEngine;
using ZallaRex.Utility;

public class PlayRandomSound : MonoBehaviour
{
    public AudioClip[] Sounds;
    private AudioSource AS;

    void Start()
    {
        AS = GetComponent<AudioSource>();
        Play();
    }

    public void Play()
    {
        if (AS == null)
        {
            AudioSource.PlayClipAtPoint(Util.SelectRandom(Sounds), transform.position);
        }
        else
        {
            AS.PlayOneShot(Util.SelectRandom(Sounds));
        }
    }

    void Update()
    {

    }
}
