/*
 * Static entry for interface sounds, so any class can play one through the game's SoundController.
 */

public static class SoundC
{
    public static void Play(GameSoundE _sound)
    {
        GameController.instance.SoundC.Play(_sound);
    }
}
