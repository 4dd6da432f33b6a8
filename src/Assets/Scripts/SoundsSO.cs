/*
 * A ScriptableObject asset that holds the array of SoundEvent entries.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundsSO", menuName = "Scriptable Objects/SoundsSO")]
public class SoundsSO : ScriptableObject
{
    public SoundEvent[] sounds;
}
