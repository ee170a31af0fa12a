/*
 * Plays the interface sounds through one AudioSource on its object. Clips are loaded at Init from
 * Resources/Sounds by the names of GameSoundE; the settings' sound switch turns them on and off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundController : MonoBehaviour
{
    private AudioSource Source;
    private Dictionary<GameSoundE, AudioClip> Clips;
    private bool SoundEnabled = true;

    public void Init()
    {
        Source = gameObject.GetComponent<AudioSource>();
        Clips = new Dictionary<GameSoundE, AudioClip>();

        foreach (GameSoundE _sound in Enum.GetValues(typeof(GameSoundE)))
        {
            Clips[_sound] = Resources.Load<AudioClip>("Sounds/" + _sound.ToString());
        }
    }

    public void UpdateSoundStatesFromSettings(bool _sound_enabled)
    {
        SoundEnabled = _sound_enabled;
    }

    public void Play(GameSoundE _sound)
    {
        if (!SoundEnabled)
        {
            return;
        }

        Source.clip = Clips[_sound];
        Source.Play();
    }
}
