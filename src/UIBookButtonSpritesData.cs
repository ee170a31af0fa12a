/*
 * Serializable sprite array holder, editable as a field in Unity's inspector.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIBookButtonSpritesData
{
    public Sprite[] States;
}
