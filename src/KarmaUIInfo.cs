/*
 * Plain data: a variable name, an image, its sprites and three integer limits.
 */
using UnityEngine;
using UnityEngine.UI;


public class KarmaUIInfo
{
    public string KarmaVariable;

    public Image KarmaImg;
    public Sprite[] States;

    public int GoodBorder;
    public int BadBorder;

    public int TopLimit;
}
