/*
 * Interface sounds. M_* are menu sounds, B_* are in-book sounds; each name is also the file name of
 * its clip under Resources/Sounds.
 */

public enum GameSoundE
{
    M_DefaultClick = 0,
    M_CloseOrReturnClick = 1,
    M_OpenSettingsClick = 2,
    M_OpenPreBookWindowClick = 3,
    B_PhraseClick = 4,
    B_DialogChoiceClickRegular = 5,
    B_DialogChoiceClickRegularTimer = 6,
    B_DialogChoiceClickPremium = 7
}
