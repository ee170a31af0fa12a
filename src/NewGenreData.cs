/*
 * A genre known only from the newgenres bundle: its name and header sprite.
 */
using UnityEngine;

public class NewGenreData
{
    public string ID;
    public string Name;
    public Sprite BckgSprite;
}
