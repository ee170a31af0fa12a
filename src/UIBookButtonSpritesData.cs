using UnityEngine;
using UnityEngine.UI;
using Articy.TheSeedsOfTime;

[System.Serializable]
public class UIBookButtonSpritesData
{
    public Sprite[] States;
}
