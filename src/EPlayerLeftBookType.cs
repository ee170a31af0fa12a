/*
 * How a player left a story in the middle of a chapter (MOC), for the left-book analytics event.
 */

public enum EPlayerLeftBookType
{
    PlayerLeftStoryInTheMOC = 0,
    PlayerChangedStoryInTheMOC = 1
}
