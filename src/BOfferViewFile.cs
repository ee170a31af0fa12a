/*
 * Serializable look settings for an offer's views: sprite name prefixes, text and outline colours,
 * and a font size multiplier.
 */
using UnityEngine;
using System;


[Serializable]
public class BOfferViewFile
{
    public bool ParadiseException;

    // main window
    public string BackgroundSpritePrefix;
    public string BuyButtonSpritePrefix;

    // slider
    public string SliderSpritePrefix;

    public Color OMainTextColor;
    public Color ODescTextColor;
    public Color OTimerTextColor;
    public Color OTimerOutlineColor;

    public Color SMainTextColor;
    public Color SDescTextColor;
    public Color SDescOutlineColor;

    public float FontSizeMultiplier;
}
