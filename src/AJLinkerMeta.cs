/*
 * Book settings from Bin/Meta.json: ids, chapter entry points, characters, locations, currencies
 * (lower-case names in the order of the top bar, "keys" and "premium" first) and the look of the
 * book UI. Colours are RGBA lists of 0-255.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AJLinkerMeta
{
	public string UniqueID;
	public BookVersionInfo Version;
	public List<string> ChaptersEntryPoints;
	public List<AJMetaCharacterData> Characters;
	public List<AJMetaLocationData> Locations;
	public List<string> CurrenciesInOrderOfUI;
	public List<string> ClothesSpriteNames;

	// 1-based index into Locations
	public int IntroLocation;

	public string SpritePrefix;
	public int CustomClothesCount;
	public int CustomHairCount;
	public bool FirstClothesIsWithHat;
	public bool ExceptionsWeaponLayer;
	public bool WardrobeEnabled;
	public bool StandartizedUI;
	public int UndefinedClothesFuncVariant;

	// "-" or empty when the book has no karma
	public string KarmaCurrency;
	public int KarmaGoodBorder;
	public int KarmaBadBorder;
	public int KarmaTopLimit;

	public bool UIOverridedTextColor;
	public bool UIPaintFirstLetterInRedException;
	public List<int> UITextColor;
	public List<int> UIOutlineColor;
	public List<int> UIBlockedTextColor;
	public List<int> UIResTextColor;
	public List<int> UIChNameTextColor;
	public int UITextBlockFontSize;
	public int UIChoiceBlockFontSize;
	public List<int> UITextPlateLimits;
	public float UITextPlateOffset;
}
