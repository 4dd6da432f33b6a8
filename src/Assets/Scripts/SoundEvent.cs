/*
 * Serializable settings for one sound, listed in SoundsSO: its clips, mixer group, spatial blend,
 * volume and an optional random pitch range.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class SoundEvent
{
    [HideInInspector]
    public string name;

    [Header("Clips")]
    public AudioClip[] clips;

    [Header("Mixer")]
    public AudioMixerGroup mixer;

    [Header("Spatial")]
    [Range(0f,1f)]
    public float spatialBlend;

    [Header("Volume")]
    [Range(0f,1f)]
    public float volume = 1f;

    [Header("Pitch Randomization")]
    public bool randomPitch = true;
    [Range(0.5f,2f)]
    public float pitchMin = 0.95f;
    [Range(0.5f,2f)]
    public float pitchMax = 1.05f;
}
