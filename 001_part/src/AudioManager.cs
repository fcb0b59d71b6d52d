/*
 * Plays the listed clip whose name matches exactly through one AudioSource; whichever instance
 * woke last is the one reached through the static Instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by name.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [SerializeField]
    private AudioSource sfxSource;
    [SerializeField]
    private List<AudioClip> sfxClips;

    private void Awake()
    {
        Instance = this;
    }

    public void PlaySFX(string clipName)
    {
        sfxSource.PlayOneShot(sfxClips.Find(clip => clip.name == clipName));
    }
}
