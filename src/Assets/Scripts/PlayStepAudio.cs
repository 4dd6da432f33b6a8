/*
 * Plays the footstep sound through AudioManager whenever PlaySound is called.
 */
using UnityEngine;

public class PlayStepAudio : MonoBehaviour
{
    public void PlaySound()
    {
        AudioManager.Play(SoundType.FOOTSTEP);
    }
}
