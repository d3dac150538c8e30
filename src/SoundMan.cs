using UnityEngine;

public class SoundMan : MonoBehaviour
{
    public AudioSource bgm;
    public AudioSource sfx;
    public AudioClip[] clips;

    // Plays once, on the effects source, the clip of that name.
    public void PlaySFX(string clipName)
    {
        foreach (AudioClip clip in clips)
        {
            if (clip.name == clipName)
            {
                sfx.PlayOneShot(clip);
            }
        }
    }
}
