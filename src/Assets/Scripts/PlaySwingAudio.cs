/*
 * Plays the swing sound through AudioManager whenever PlaySound is called.
 */
using UnityEngine;

public class PlaySwingAudio : MonoBehaviour
{
    public void PlaySound()
    {
        AudioManager.Play(SoundType.SWING);
    }
}
