/*
 * Drives the in-book reading screen of a Unity story game. Init finds the scene hierarchy, adapts
 * it to the screen aspect, loads book-specific sprites and fonts from the book's UI asset bundle
 * and wires pointer handlers; after that the book controller DC pushes dialogue fragments, choice
 * menus, location changes, resource popups and windows into it. Dialogue display is staged: a
 * pending location change delays fragments, a new speaker gets a slide-in, and then a coroutine
 * types the text out, with CheckFinalizationBuildingDialogFrag letting a tap jump to the end of
 * either step. Update does the per-frame work: background parallax, the subchapter fade, the
 * notification and popup timers, and the location wait. Separate sections handle the intro (name
 * entry, look choosing, fade), the end-of-chapter window, premium purchase prompts, the wardrobe
 * and offer windows.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

public class UIBookInfo : MonoBehaviour
{
    /// <summary>
    /// Starts ChooseLookMode at -1, the value that means no look-choosing screen is open;
    /// FillChPentagon and BuildCharacterSpritesList branch on it.
    /// </summary>
    public UIBookInfo()
    {
        ChooseLookMode = -1;
    }

    public Transform RootTF;
    /// <summary>
    /// Resource count labels in a fixed order, filled by InitUISprites: index 0 keys, index 1
    /// premium, then the book's own currencies in UI order, and, with karma, the karma value last.
    /// </summary>
    public List<Text> CurrenciesValues;
    /// <summary>
    /// One popup sprite per book currency left after the first two entries of GetBookCurrencies are
    /// dropped; ShowIncreaseResourcesBlock uses its resource id as a direct index into this array.
    /// </summary>
    public Sprite[] IncrResPlateSprites;
    public UIBookButtonSpritesData BlockedChoiceFrame;
    public UIBookButtonSpritesData PremiumChoiceFrame;
    public UIBookButtonSpritesData RegularChoice;
    /// <summary>
    /// Button sprite sets for choice entries priced in book currencies. GetChoiceSpriteState reads
    /// entry _type - 1, so type 1 is the first currency after keys and premium. When karma is
    /// active, the karma currency gets no entry.
    /// </summary>
    public UIBookButtonSpritesData[] CurrenciesChoices;
    public UIBookButtonSpritesData PremiumChoice;
    public UIBookButtonSpritesData KeyChoice;
    /// <summary>
    /// Five character plate sprites, loaded in a fixed color order; ShowDialogueFragment indexes
    /// them by the integer value of EChEmotion.
    /// </summary>
    public Sprite[] EmotionHexagons;
    /// <summary>
    /// When true, locked choice entries use BlockedChoiceTextColor. InitTransformsVariables sets it
    /// from the book ID or from the book meta.
    /// </summary>
    public bool OverrridedBlockedChoiceTextColor;
    public Color BlockedChoiceTextColor;

    private BookController DC;
    private BundlesController BC;
    private string BookID;

    private Transform WindowsRoot;
    private Transform EndChapterWindowTF;
    private Transform BuyResWindowTF;
    private Transform SmallWindowTF;
    private Transform NotificationTF;

    private Transform TypeYourNameTF;
    private Transform ChooseYourLookTF;
    private Transform WardrobeTF;
    private List<Transform> ChooseLookPentagons;
    private List<Transform> WardrobePentagons;

    private Transform MainHeroBlockTF;
    private Transform MainHeroTextBlockTF;
    private Transform MainHeroChoiceBlockTF;
    private Transform MainCharacterRoot;
    private Transform MainCharacterSpriteRoot;
    private Image MainCharacterEmHex;
    private Transform ChoiceTimerBlock;
    private Text ChoiceTimerValueLabel;
    private Text MainHeroSimpleTextLabel;
    private Text MainHeroChoiceTextLabel;
    private Text MainHeroNameLabel;
    private GameObject[] ChoicesBackgrounds;
    private RectTransform ChoiceEntryPattern;
    private RectTransform SecondChoiceEntryPattern;
    /// <summary>
    /// Vertical distance between the two pattern lines in the choice block, read once at init.
    /// Entry a is placed at PatternLine1's y minus a times this value.
    /// </summary>
    private float ChoiceLineOffset;

    private Transform SecondHeroBlockTF;
    private Transform SecondCharacterRoot;
    private Transform SecondCharacterSpriteRoot;
    private Image SecondCharacterEmHex;
    private Text SecondHeroNameLabel;
    private Text SecondHeroTextLabel;

    private Transform TellerBlockTF;
    private Text TellerTextLabel;

    private Image LocationImage;
    private RectTransform LocationRTF;
    private Transform ConsequencesBlock;
    private RectTransform IncreaseResBlockPattern;
    private List<IncreaseResEvent> IncResEvents;

    private GameObject ContinueHandlerWrapper;

    /// <summary>
    /// Local position and scale of the first sprite under the second character's root. They are
    /// captured before FillChPentagon destroys those children, and every generated layer reuses
    /// them.
    /// </summary>
    private Vector3 ChStansartLP;
    private Vector3 ChStansartLS;

    /// <summary>
    /// Runtime state of the choice entries currently on screen. It is null when no choice is shown,
    /// and the pointer callbacks check for that before touching it.
    /// </summary>
    private ChoiceUIData ChoiceUIStruct;

    /// <summary>
    /// True only in the standardized UI when the meta names a karma currency. It gates
    /// UpdateKarmaState and shortens CurrenciesChoices by one.
    /// </summary>
    private bool KarmaActive;
    public KarmaUIInfo KarmaInfo;

    /// <summary>
    /// Resting positions and scales of both character pentagons. They are recorded after
    /// AdaptToScreen, so the slide-in animation ends at the adapted placement.
    /// </summary>
    private Vector3 Main5AngleLP;
    private Vector3 Sec5AngleLP;

    private Vector3 Main5AngleLS;
    private Vector3 Sec5AngleLS;

    private int LookChoosedHair;
    private int LookChoosedClothes;
    /// <summary>
    /// -1 outside look choosing, 0 while choosing hair, 1 while choosing clothes.
    /// BuildCharacterSpritesList and FillChPentagon change sprites and layering based on it.
    /// </summary>
    private int ChooseLookMode;

    /// <summary>
    /// Set in Init. It lets the first non-intro ChangleLocation call swap the picture without
    /// hiding dialogue or starting the wait.
    /// </summary>
    private bool FirstLocationChanginInBook;
    /// <summary>
    /// Seconds left of the pause after a location change. While it is positive, new dialogue
    /// fragments and choice menus are deferred; Update counts it down.
    /// </summary>
    private float ChangeLocationTimer;
    /// <summary>
    /// The deferred fragment or choice routine. It is kept so SkipChangeLocationWaiting can run it
    /// at once instead of waiting for the delay coroutine.
    /// </summary>
    private Action ChangeLocationWaitingAct;
    private Coroutine ChangeLocationWaitingCor;

    private Coroutine CurrentTextType;
    private Coroutine BuildDialogFragCoroutine;
    /// <summary>
    /// Jumps the speaker slide-in to its end state and shows the text blocks.
    /// CheckFinalizationBuildingDialogFrag calls it when the player taps during the animation.
    /// </summary>
    private Action FinalizeBuildingDialogFrag;
    private Action FinalizeTextTyping;
    /// <summary>
    /// True while the slide-in coroutine runs, just as WhildeTypeingText is true while PlayText
    /// types. Together they tell CheckFinalizationBuildingDialogFrag whether a tap should finish
    /// the current step.
    /// </summary>
    private bool WhildeBuildingDialogFrag;
    private bool WhildeTypeingText;

    /// <summary>
    /// BaseNameInAtlas of the last speaker. The slide-in plays only when the next non-teller
    /// speaker differs from it.
    /// </summary>
    private String CurChID;

    private Vector2 DL_BasePos; //сдвиг на начало координат
    private Vector2 DL_OffsetSize; //реальное смещение размера фона локации
    private Vector2 DL_BaseOffsetCur; //текущее смещение и его направление
    private Vector2 DL_BaseOffsetReach; //целевое смещение
    private Vector2 DL_AccelOffset; //смещение, которое берем из гравитации



    /// <summary>
    /// Set by Init, Show and Hide. Update moves the parallax background only while it is true.
    /// </summary>
    public bool BookIsOpened;

    /// <summary>
    /// One-shot flag: the next non-choice fragment shows the reputation notice before its text and
    /// then clears this flag.
    /// </summary>
    public bool ApplyKarmaNoticeToNextDialogFrag;


    /// <summary>
    /// Selects the standardized layout: resource plates with an optional karma slot, themed sprites
    /// and fonts from the bundle, and meta-driven colors.
    /// </summary>
    public bool StandartizedUI;

    /// <summary>
    /// Copied from the book meta. When set, hair choosing forces clothes 1, and clothes 0 of the
    /// main hero get no hair layer.
    /// </summary>
    public bool FirstClothesOfMHIsWithHat;

    /// <summary>
    /// Order of the choice button sprite states. Books whose ID lacks the prefix tested in
    /// InitUISprites do not load the Blocked sprite, so GetChoiceSpriteState subtracts 1 from these
    /// values for them.
    /// </summary>
    public enum ESpriteState
    {
        Blocked = 0,
        Idle = 1,
        Pressed = 2,
        Released = 3
    };

    /// <summary>
    /// Set while a modal step is on screen (name entry, look choosing, divider fade, purchase or
    /// end-chapter window); exposed through GetLockEscapeHandlerState.
    /// </summary>
    private bool LockEscapeHandlerState;

    private bool TestingNewUI;
    /// <summary>
    /// Index 0 to 2 of the highlighted wardrobe variant; it is passed to DC on accept.
    /// </summary>
    private int WardrobeChosenVariant;

    private Action SubChapterDividerHandler;
    private Image SubChapterDivider;
    private float SubchapterDividerTimer;
    /// <summary>
    /// 1 while the divider fades to black, -1 while it fades back out.
    /// </summary>
    private int SubchapterDividerDirection;

    private GameObject OfferWindowGO;
    private GameObject OfferOpenBtnGO;
    private Text OfferOpenBtnTimerLabel;
    private Text OfferMainTimerLabel;
    private bool OfferWindowIsOpened;
    /// <summary>
    /// True once GenerateUIForOffers has built the offer window and button; DestroyOffersUI does
    /// nothing while it is false.
    /// </summary>
    private bool OfferUIIsBuilded;
    /// <summary>
    /// Pending delayed opening of a new offer window; CheckDelayedOfferCoroutines cancels it and
    /// opens the window at once.
    /// </summary>
    private Coroutine DelayedOfferWindowOpening;


    /// <summary>
    /// Must run before anything else, because DC, BC and BookID are used by every loader below. The
    /// order matters: transforms are looked up and adapted to the screen before the end-chapter
    /// window is extended, sprites and handlers need those transforms, and InitDynamicLocation
    /// enlarges the background after AdaptToScreen has sized it.
    /// </summary>
    public void Init(string _book_id, BookController _dc, bool _standartized_ui)
    {
        BookIsOpened = true;
        StandartizedUI = _standartized_ui;
        BookID = _book_id;
        DC = _dc;
        BC = DC.BC;
        FirstLocationChanginInBook = true;

        LookChoosedHair = 0;
        LookChoosedClothes = 0;

        // Runs before InitTransformsVariables. It clears the escape lock, and it disables the
        // divider image only if one was already found.
        HideSubchapterDivider();

        RootTF = transform;
        // SetActiveRecursively activates every descendant, so the Find and GetComponent calls
        // below reach the whole hierarchy, including windows that HideAllWindows hides later.
        RootTF.gameObject.SetActiveRecursively(true);

        InitTransformsVariables();

        ImproveEndChapterWindow();

        InitUISprites();

        LocalizLabelsInsideBook();

        // The pattern plate is only a template for the clones made by ShowIncreaseResourcesBlock,
        // so it stays hidden.
        IncreaseResBlockPattern.gameObject.SetActive(false);
        HideConsequencesBlock();

        InitDynamicLocation();
    }


    /// <summary>
    /// Resolves every transform and label by its name in the hierarchy. Renaming a child in the
    /// prefab makes the matching Find here return null.
    /// </summary>
    public void InitTransformsVariables()
    {
        if (RootTF.Find("CoverCanvas") != null)
        {
            // Destroy is deferred to the end of the frame, so the cover canvas is still present
            // for the rest of this call.
            Destroy(RootTF.Find("CoverCanvas").gameObject);
        }

        Transform TopAndCh = RootTF.Find("TopAndCharacter");
        Transform RootTAC = RootTF.Find("TopAndCharacter").Find("Root");
        Transform TopBlock = RootTAC.Find("TopBlock");
        Transform RootTaC = RootTF.Find("TextAndChoices").Find("Root");

        LocationImage = RootTAC.Find("LocationBackground").gameObject.GetComponent<Image>();

        ConsequencesBlock = TopBlock.Find("WarningBlock");
        IncreaseResBlockPattern = TopBlock.Find("IncreaseResources").gameObject.GetComponent<RectTransform>();
        // Moves the resource popup template to y = -220. Clones made in ShowIncreaseResourcesBlock
        // stack upward from here by 40 per active popup.
        Vector2 t_pos = IncreaseResBlockPattern.anchoredPosition;
        t_pos.y = -220f;
        IncreaseResBlockPattern.anchoredPosition = t_pos;
        IncResEvents = new List<IncreaseResEvent>();

        //======================================================================

        MainHeroBlockTF = RootTaC.Find("MainHeroBlock");
        MainHeroTextBlockTF = MainHeroBlockTF.Find("TextBlock");
        MainHeroChoiceBlockTF = MainHeroBlockTF.Find("ChoiceBlock");

        ChoiceTimerBlock = MainHeroChoiceBlockTF.Find("TimerBlock");
        ChoiceTimerValueLabel = ChoiceTimerBlock.GetChild(0).GetChild(0).gameObject.GetComponent<Text>();

        MainHeroSimpleTextLabel = MainHeroTextBlockTF.Find("Text").gameObject.GetComponent<Text>();
        MainHeroChoiceTextLabel = MainHeroChoiceBlockTF.Find("Text").gameObject.GetComponent<Text>();
        MainHeroNameLabel = MainHeroBlockTF.Find("CharacterNameBlock").Find("Name").gameObject.GetComponent<Text>();

        ContinueHandlerWrapper = RootTAC.Find("ContinueHandlerWrapper").gameObject;

        // Fixes the tap area that calls DC.Continue at 515 by 850.
        HelpUI.RTF(ContinueHandlerWrapper.transform).sizeDelta = new Vector2(515, 850);

        ChoiceEntryPattern = MainHeroChoiceBlockTF.Find("PatternLine1").gameObject.GetComponent<RectTransform>();
        SecondChoiceEntryPattern = MainHeroChoiceBlockTF.Find("PatternLine2").gameObject.GetComponent<RectTransform>();
        ChoicesBackgrounds = new[]
        {
            MainHeroChoiceBlockTF.Find("ChoiceWith2Lines").gameObject,
            MainHeroChoiceBlockTF.Find("ChoiceWith3Lines").gameObject,
            MainHeroChoiceBlockTF.Find("ChoiceWith4Lines").gameObject
        };

        // Example: PatternLine1 at y 0 and PatternLine2 at y -70 give an offset of 70, so the
        // third entry (a = 2) goes to y -140.
        ChoiceLineOffset = ChoiceEntryPattern.localPosition.y - SecondChoiceEntryPattern.localPosition.y;

        //======================================================================

        SecondHeroBlockTF = RootTaC.Find("SecondRoleBlock");
        SecondHeroNameLabel = SecondHeroBlockTF.Find("CharacterNameBlock").Find("Name").gameObject.GetComponent<Text>();
        SecondHeroTextLabel = SecondHeroBlockTF.Find("Text").gameObject.GetComponent<Text>();

        //======================================================================

        TellerBlockTF = RootTaC.Find("TellerBlock");
        TellerTextLabel = TellerBlockTF.Find("Text").gameObject.GetComponent<Text>();

        //======================================================================

        MainCharacterRoot = RootTAC.Find("MainHeroRolBlock");
        Transform MainCharacter5Angle = MainCharacterRoot.Find("5Agnle");
        MainCharacterSpriteRoot = MainCharacter5Angle.Find("Character");
        MainCharacterEmHex = MainCharacter5Angle.Find("Emotion5Angle").gameObject.GetComponent<Image>();

        SecondCharacterRoot = RootTAC.Find("SecondRoleBlock");
        Transform SecondCharacter5Angle = SecondCharacterRoot.Find("5Agnle");
        SecondCharacterSpriteRoot = SecondCharacter5Angle.Find("Character");
        SecondCharacterEmHex = SecondCharacter5Angle.Find("Emotion5Angle").gameObject.GetComponent<Image>();

        //======================================================================

        WindowsRoot = RootTF.Find("TextAndChoices").Find("WindowsAndNotifications");

        // Blocked choice text color. One hard-coded book uses a fixed gray. The standardized UI
        // uses the meta RGBA list when the meta overrides text colors, and a fixed default
        // otherwise. Any other book keeps the prefab color.
        if ( BookID == "Kondotieri_1" ) {
            OverrridedBlockedChoiceTextColor = true;
            BlockedChoiceTextColor = new Color32( 108, 108, 108, 255 );
        }
        else if (StandartizedUI)
        {
            OverrridedBlockedChoiceTextColor = true;
            if (BC.Meta.UIOverridedTextColor)
            {
                var color = BC.Meta.UIBlockedTextColor;
                // Meta values are ints, cast to byte for Color32, one per channel in RGBA order.
                BlockedChoiceTextColor = new Color32((byte)color[0], (byte)color[1], (byte)color[2], (byte)color[3]);
            }
            else
            {
                BlockedChoiceTextColor = new Color32(153,146,132,255);    
            }
        }
        else
        {
            OverrridedBlockedChoiceTextColor = false;
        }


        // Read before any FillChPentagon call, while the prefab's own sprite child is still in
        // place.
        ChStansartLP = SecondCharacterSpriteRoot.GetChild(0).localPosition;
        ChStansartLS = SecondCharacterSpriteRoot.GetChild(0).localScale;

        // AdaptToScreen moves and scales the pentagons, so their resting values below are read
        // after it.
        AdaptToScreen();

        Main5AngleLP = MainCharacter5Angle.localPosition;
        Sec5AngleLP = SecondCharacter5Angle.localPosition;

        Main5AngleLS = MainCharacter5Angle.localScale;
        Sec5AngleLS = SecondCharacter5Angle.localScale;

        if (WindowsRoot != null)
        {
            EndChapterWindowTF = WindowsRoot.Find("EndChapterWindow");
            BuyResWindowTF = WindowsRoot.Find("BuyResWindow");
            SmallWindowTF = WindowsRoot.Find("SmallWindow");
            NotificationTF = WindowsRoot.Find("Notification");

            TypeYourNameTF = WindowsRoot.Find("TypeYourName");
            ChooseYourLookTF = WindowsRoot.Find("ChooseYourLook");
            WardrobeTF = WindowsRoot.Find("Wardrobe");

            ChooseLookPentagons = new List<Transform>();
            // Pentagons are found by the names 1Variant to 3Variant; ChooseLookWithN and
            // WardrobeChoose index these lists 0 to 2.
            for (int a = 0; a < 3; a++)
            {
                ChooseLookPentagons.Add(ChooseYourLookTF.Find((a + 1) + "Variant"));
            }

            if (WardrobeTF != null)
            {
                WardrobePentagons = new List<Transform>();
                for (int a = 0; a < 3; a++)
                {
                    WardrobePentagons.Add(WardrobeTF.Find((a + 1) + "Variant"));
                }
            }

            // Every child of WindowsRoot starts inactive, and each window is switched on by its
            // own Show method.
            HideAllWindows();
        }
    }

    /// <summary>
    /// Builds the currency labels, loads every choice button, frame, popup and plate sprite from
    /// the book's UI bundle, then wires the handlers. It relies on GetBookCurrencies listing keys
    /// and premium first: those two are dropped here and handled by fixed labels and sprite sets.
    /// </summary>
    public void InitUISprites()
    {
        var _bundle = BC.GetUIBundle();
        var _root = "Assets/Bundles/" + BookID + "/BaseResources/UI/Root";

        List<string> __currencies = new List<string>(GetBookCurrencies());
        // Drops keys and premium, the first two entries; what remains is the book's own
        // currencies, in UI order.
        __currencies.RemoveRange(0, 2);

        if (TestingNewUI)
        {
            __currencies = new List<string> {"good", "rebel"};
        }

        Transform TopAndCh = RootTF.Find("TopAndCharacter");
        Transform RootTAC = TopAndCh.Find("Root");
        Transform TopBlock = RootTAC.Find("TopBlock");

        Transform ResPlate = TopBlock.Find("PremiumResPlate");
        Transform ResPlatesR = TopBlock.Find("ResourcesPlate");

        var __states = new List<string> {"blocked", "idle", "pressed", "released"};

        CurrenciesValues = new List<Text>
        {
            ResPlate.Find("res_keys").gameObject.GetComponent<Text>(),
            ResPlate.Find("res_premium").gameObject.GetComponent<Text>()
        };

        if (StandartizedUI)
        {
            Transform tob = TopBlock;
            string krcr = BC.Meta.KarmaCurrency;
            // A karma currency counts as configured when the meta value is neither empty nor a
            // dash. It selects the plate variant with a karma slot and destroys the other variant.
            bool addkr = !string.IsNullOrEmpty(krcr) && krcr != "-";

            if (addkr)
            {
                Destroy(tob.Find("ResourcesPlateType1").gameObject);
                ResPlatesR = tob.Find("ResourcesPlateType2");
            }
            else
            {
                Destroy(tob.Find("ResourcesPlateType2").gameObject);
                ResPlatesR = tob.Find("ResourcesPlateType1");
            }

            var rtf = HelpUI.ChildRTF(ResPlatesR, "res_template");

            var res_text_color = BC.Meta.UIResTextColor;
            // A color list whose first value is 0 counts as unset and leaves the prefab colors.
            if (res_text_color != null && res_text_color.Count > 0 && res_text_color[0] > 0)
            {
                Color res_color = new Color(
                    res_text_color[0] / 255f,
                    res_text_color[1] / 255f,
                    res_text_color[2] / 255f,
                    res_text_color[3] / 255f);
                HelpUI.ChildTxt(tob.Find("IncreaseResources"), "Value").color = res_color;
                HelpUI.ChildTxt(rtf, "value").color = res_color;
            }

            // Walks the shown currencies from last to first; with karma, the last one is skipped
            // because it gets the dynamic slot below. Index 0 reuses the template itself; the
            // others are clones shifted left by their index times the template width. Inserting
            // each label at index 2 in reverse order leaves them ascending: for currencies A, B
            // and karma K the loop visits B then A, giving keys, premium, A, B, and the karma
            // label is appended after them.
            for (int a = __currencies.Count - (addkr ? 2 : 1); a >= 0; a--)
            {
                string cn = __currencies[a];
                string path = _root + "/Others/RecourcesPlates/" + "resources_" + cn + "_plate.png";

                RectTransform _res_rtf = a == 0 ? rtf : HelpUI.DuplicateTF(rtf);
                _res_rtf.anchoredPosition -= new Vector2(rtf.sizeDelta.x * a, 0);

                _res_rtf.gameObject.GetComponent<Image>().sprite = _bundle.LoadAsset<Sprite>(path);

                CurrenciesValues.Insert(2, HelpUI.ChildTxt(_res_rtf, "value"));
                if (TestingNewUI)
                    CurrenciesValues.Insert(2, HelpUI.ChildTxt(_res_rtf, "value"));
            }

            // With no book currencies the loop never runs, and the unused template is removed.
            if (__currencies.Count == 0)
            {
                Destroy(rtf.gameObject);
            }

            if (addkr)
            {
                KarmaActive = true;
                KarmaInfo = new KarmaUIInfo();
                // The flow variable name is "Currency." plus the currency name with its first
                // letter upper-cased; a currency called honor would give Currency.Honor, which
                // UpdateKarmaState reads. The sprite folder uses the lower-cased name.
                KarmaInfo.KarmaVariable = "Currency." + krcr.Substring(0, 1).ToUpper() + krcr.Substring(1, krcr.Length - 1);
                KarmaInfo.KarmaImg = HelpUI.ChildImg(ResPlatesR, "dynamic");
                KarmaInfo.GoodBorder = BC.Meta.KarmaGoodBorder;
                KarmaInfo.BadBorder = BC.Meta.KarmaBadBorder;
                KarmaInfo.TopLimit = BC.Meta.KarmaTopLimit;

                // Order matters: UpdateKarmaState picks index 0 for bad, 1 for normal and 2 for
                // good.
                KarmaInfo.States = new Sprite[]
                {
                    _bundle.LoadAsset<Sprite>(_root + "/Others/RecourcesPlates/"+krcr.ToLower() +"/dynamic_bad.png"),
                    _bundle.LoadAsset<Sprite>(_root + "/Others/RecourcesPlates/"+krcr.ToLower() +"/dynamic_normal.png"),
                    _bundle.LoadAsset<Sprite>(_root + "/Others/RecourcesPlates/"+krcr.ToLower() +"/dynamic_good.png")
                };

                CurrenciesValues.Add(HelpUI.ChildTxt(ResPlatesR.Find("dynamic"), "value"));

                Debug.Log("!!  KarmaInfo.KarmaVariable = " + KarmaInfo.KarmaVariable);
            }

        }
        else
        {
            for (int a = 0; a < __currencies.Count; a++)
            {
                // The classic layout has a prebuilt label for each currency, named res_ plus the
                // currency name.
                CurrenciesValues.Add(ResPlatesR.Find("res_" + __currencies[a]).gameObject.GetComponent<Text>());
            }
        }

        //============ClothesFirstWithHat==
        FirstClothesOfMHIsWithHat = DC.BC.Meta.FirstClothesIsWithHat;
        //============



        if (!BookID.Contains("Paradise_"))
        {
            // Books without the prefix have no blocked button sprite, so their arrays hold only
            // idle, pressed and released; GetChoiceSpriteState compensates by subtracting 1.
            __states.RemoveAt(0);
        }


        // Loads one sprite for each remaining state from the ChoiceButtons folder named after the
        // currency.
        Func<string, Sprite[]> adapt_btn_sprites = (string _cur_name) =>
        {
            List<Sprite> LS = new List<Sprite>();
            for (int a = 0; a < __states.Count; a++)
            {
                string path = _root + "/Choice/ChoiceButtons/" + _cur_name + "/btn_" + __states[a] + ".png";
                LS.Add(_bundle.LoadAsset<Sprite>(path));
            }
            return LS.ToArray();
        };

        RegularChoice = new UIBookButtonSpritesData();
        PremiumChoice = new UIBookButtonSpritesData();
        KeyChoice = new UIBookButtonSpritesData();
        RegularChoice.States = adapt_btn_sprites("default");
        PremiumChoice.States = adapt_btn_sprites("premium");
        KeyChoice.States = adapt_btn_sprites("keys");

        List<UIBookButtonSpritesData> B1 = new List<UIBookButtonSpritesData>();
        
        // With karma active, the last currency is taken as the karma one and gets no choice button
        // set.
        for (int a = 0; a < (KarmaActive ? __currencies.Count - 1 : __currencies.Count); a++)
        {
            UIBookButtonSpritesData C1 = new UIBookButtonSpritesData();
            C1.States = adapt_btn_sprites(__currencies[a]);
            B1.Add(C1);
        }

        CurrenciesChoices = B1.ToArray();

        // Blocked frames are loaded for the same books that lack the blocked button state.
        // BuildDialogEntries reads their first sprite for one hard-coded book.
        if (!BookID.Contains("Paradise_"))
        {
            List<Sprite> LS = new List<Sprite>();

            for (int a = 0; a < __states.Count; a++)
            {
                string path = _root + "/Choice/Frames/blocked_choice_frame_" + __states[a] + ".png";
                LS.Add(_bundle.LoadAsset<Sprite>(path));
            }
            BlockedChoiceFrame = new UIBookButtonSpritesData();
            BlockedChoiceFrame.States = LS.ToArray();
        }

        //~~~~~~~~~~~~~~~~~~~
        if (BookID == "Kondotieri_1")
        {
            List<Sprite> LS = new List<Sprite>();

            for (int a = 0; a < __states.Count; a++)
            {
                string path = _root + "/Choice/Frames/premium_choice_frame_" + __states[a] + ".png";
                LS.Add(_bundle.LoadAsset<Sprite>(path));
            }
            PremiumChoiceFrame = new UIBookButtonSpritesData();
            PremiumChoiceFrame.States = LS.ToArray();
        }
        //~~~~~~~~~~~~~~~~~~~


        List<Sprite> LS2 = new List<Sprite>();

        // One popup sprite per currency in the trimmed list, karma included, so a resource id in
        // ShowIncreaseResourcesBlock is a position in that list.
        for (int a = 0; a < __currencies.Count; a++)
        {
            LS2.Add(_bundle.LoadAsset<Sprite>(_root + "/Others/ChangingResourcesPopups/changing_" + __currencies[a] +"_popup.png"));
        }
        IncrResPlateSprites = LS2.ToArray();

        List<Sprite> LS3 = new List<Sprite>();

        string[] _cs_names = new[] {"red", "green", "purple", "yellow", "blue"};
        for (int a = 0; a < _cs_names.Length; a++)
        {
            LS3.Add(_bundle.LoadAsset<Sprite>(_root + "/CharacterPlates/" + _cs_names[a] + "_character_plate.png"));
        }
        EmotionHexagons = LS3.ToArray();

        // Idle, pressed and released sprites of the home button; AssignHandlers uses them in this
        // order.
        Sprite[] _hm_btn_states_sprites = new[]
        {
            _bundle.LoadAsset<Sprite>(_root + "/Others/HomeButton/home_btn_idle.png"),
            _bundle.LoadAsset<Sprite>(_root + "/Others/HomeButton/home_btn_pressed.png"),
            _bundle.LoadAsset<Sprite>(_root + "/Others/HomeButton/home_btn_released.png"),
        };

        // Handlers are wired once the sprites are ready. The standardized pass then retextures
        // plates and fonts over the prefab defaults.
        AssignHandlers(_hm_btn_states_sprites);
        if(StandartizedUI)
            InitStandartizedUI();
    }

    public void BuildWardrobe(List<WardrobeEntry> _entries)
    {
        WardrobeShow(_entries);
    }
    /// <summary>
    /// Shows three wardrobe variants for the main hero from entries 0 to 2, so the list needs at
    /// least three items. Premium entries get a price plate with a diamond icon, the premium
    /// hexagon and the Happy emotion; the others use the blue hexagon and Standart. Clothes come
    /// straight from each entry's ClothID through wardrobe mode.
    /// </summary>
    private void WardrobeShow(List<WardrobeEntry> _entries)
    {
        HideDialogueFragments();

        AssetBundle _bundle = BC.GetUIBundle();
        string _root = "Assets/Bundles/" + BookID + "/BaseResources/UI/Root";

        Func<string, Sprite> LoadSprite2 = (_path) => {
            return _bundle.LoadAsset<Sprite>(_path);
        };

        Sprite STANDART = LoadSprite2(_root + "/CharacterPlates/blue_character_plate.png");
        Sprite PREMIUM = LoadSprite2(_root + "/CharacterPlates/premium_character_plate.png");
        Sprite PRICEPLATE =  LoadSprite2(_root + "/Others/Wardrobe/price_plate.png");
        Sprite DIAMOND =  LoadSprite2(_root + "/Others/Shared/shared_diamond_icon.png");

        //======================================================================
        Transform _textF = WardrobeTF.Find("TextBlock");
        HelpUI.ChildTxt(_textF, "Text").text = Localiz.G("InBookChooseClothesTitle");
        HelpUI.ChildTxt(_textF, "Text").horizontalOverflow = HorizontalWrapMode.Overflow;

        Transform _acceptBtnF = WardrobeTF.Find("AcceptButton");
        HelpUI.ChildTxt(_acceptBtnF, "Text").text = Localiz.G("InBookChooseLookAcceptButton");
        //======================================================================

        WardrobeTF.gameObject.SetActiveRecursively(true);

        var meta_mhero = BC.Meta.Characters.Find(_ch => _ch.BaseNameInAtlas == "Main");

        for (int a = 0; a < 3; a++)
        {
            var entry = _entries[a];
            bool _premium = entry.IsItPremium();

            Transform _pentagon = WardrobePentagons[a];
            _pentagon.Find("WardrobePricePlate").gameObject.SetActiveRecursively(_premium);

            if (_premium)
            {
                HelpUI.ChildImg(_pentagon, "WardrobePricePlate").sprite = PRICEPLATE;
                HelpUI.ChildTxt(_pentagon.Find("WardrobePricePlate"), "Value").text = entry.PriceInPremium.ToString();
                HelpUI.ChildImg(_pentagon.Find("WardrobePricePlate"), "Image").sprite = DIAMOND;
            }


            HelpUI.ChildImg(_pentagon, "Emotion5Angle").sprite = _premium ? PREMIUM : STANDART;
            // Wardrobe mode makes BuildCharacterSpritesList use ClothID as the clothes sprite
            // suffix, and makes FillChPentagon give the layers sorting orders starting at 5.
            FillChPentagon(WardrobePentagons[a].Find("Character"), BuildCharacterSpritesList(meta_mhero, _premium ? "Happy" : "Standart", entry.ClothID, true).ToArray(), true);


        }

        // Highlights the first variant by default.
        WardrobeChoose(0);
    }

    /// <summary>
    /// The chosen pentagon is drawn at 0.71 and the others at 0.45; the negative x scale mirrors
    /// every pentagon horizontally.
    /// </summary>
    public void WardrobeChoose(int _n)
    {
        for (int a = 0; a < 3; a++)
        {
            float _scale = a == _n ? 0.71f : 0.45f;
            WardrobePentagons[a].localScale = new Vector3(-_scale, _scale, _scale);
        }

        WardrobeChosenVariant = _n;
    }

    public void WardrobeAccept()
    {
        // DC receives only the variant index. If a purchase is needed first,
        // SuccessPurchaseHandler later passes the stored index back through the same DC call.
        DC.WardrobeAcceptHandler(WardrobeChosenVariant);
    }

    public void WardrobeClose()
    {
        WardrobeTF.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Unlike WardrobeClose, this toggles only the root, so the children keep their own active
    /// states. HideBuyPremiumWindow uses it to bring the wardrobe back after a cancelled purchase.
    /// </summary>
    public void WardrobeSetVisibility(bool _visible)
    {
        WardrobeTF.gameObject.SetActive(_visible);
    }

    /// <summary>
    /// The lock is a single flag, not a counter, so any unlock clears it even if several steps
    /// locked it.
    /// </summary>
    private void LockEscapeHandler()
    {
        LockEscapeHandlerState = true;
    }

    public bool GetLockEscapeHandlerState()
    {
        return LockEscapeHandlerState;
    }

    private void UnlockEscapeHandler()
    {
        LockEscapeHandlerState = false;
    }

    /// <summary>
    /// Adds the premium info prefab to the end-chapter window under the name TimerBlock, which
    /// ShowChapterEndWindow looks up. It also renames the restart button so the VIP lookups find
    /// it. Needs EndChapterWindowTF, so it runs after InitTransformsVariables.
    /// </summary>
    private void ImproveEndChapterWindow()
    {
        GameObject InfoBlock = Instantiate(Resources.Load<GameObject>("UI/EndChapterPremiumInfo"));
        RectTransform RTF = InfoBlock.GetComponent<RectTransform>();
        RTF.gameObject.name = "TimerBlock";
        // Setting parent keeps the world position, so the anchored position and scale are reset
        // explicitly afterwards.
        RTF.parent = EndChapterWindowTF;
        RTF.SetAsLastSibling();
        RTF.anchoredPosition3D = new Vector3(12.5f, -104f, 0);
        RTF.localScale = Vector3.one;

        GameObject Right = EndChapterWindowTF.Find("RestartButtonRight").gameObject;
        Right.name = "BecomeVIPButtonRight";
    }

    /// <summary>
    /// Picks the karma plate sprite from the current value of the flow variable. Values between
    /// BadBorder and GoodBorder inclusive show the normal sprite, lower values bad, higher values
    /// good. With borders 3 and 7, a value of 8 shows good and a value of 3 shows normal.
    /// </summary>
    public void UpdateKarmaState()
    {
        if (KarmaActive)
        {
            int Karma = DC.FlowPlayer.GetVariableValueByName(KarmaInfo.KarmaVariable);
            int frame = Karma >= KarmaInfo.BadBorder && Karma <= KarmaInfo.GoodBorder ? 1 :
                        Karma < KarmaInfo.BadBorder ? 0 : 2;
            KarmaInfo.KarmaImg.sprite = KarmaInfo.States[frame];
        }
    }


    /// <summary>
    /// Fonts and colors loaded once by InitializeFontsAndTextColors and applied by
    /// AssignFontsRecursively; the two colors are applied only when _overrided_text_color is set.
    /// </summary>
    private Font _main_font;
    private Font _ch_name_font;
    private Font _prem_res_font;
    private bool _overrided_text_color;
    private Color _main_text_color;
    private Color _outline_text_color;

    /// <summary>
    /// A font missing from the bundle loads as null; AssignFontsRecursively checks the name and
    /// premium fonts for null before using them. Without the meta override, the function returns
    /// before the color fields are set, and they are not applied.
    /// </summary>
    private void InitializeFontsAndTextColors()
    {
        AssetBundle _bundle = BC.GetUIBundle();

        string _root = "Assets/Bundles/" + BookID + "/BaseResources/UI/Root";
        string _fonts_folder = "Assets/Bundles/" + BookID + "/BaseResources/UI/Root/Others/Fonts/";

        _main_font = _bundle.LoadAsset<Font>(_fonts_folder + "main_font.ttf");
        _ch_name_font = _bundle.LoadAsset<Font>(_fonts_folder + "character_name_font.ttf");
        _prem_res_font = _bundle.LoadAsset<Font>(_fonts_folder + "premium_res_font.ttf");

        if (!BC.Meta.UIOverridedTextColor)
            return;
        _overrided_text_color = true;

        var c1 = BC.Meta.UITextColor;
        var c2 = BC.Meta.UIOutlineColor;

        // Meta colors are 0 to 255 RGBA lists scaled to Unity's 0 to 1 range, so 255 becomes 1 and
        // 128 about 0.5.
        _main_text_color = new Color(c1[0] / 255f, c1[1] / 255f, c1[2] / 255f, c1[3] / 255f);
        _outline_text_color = new Color(c2[0] / 255f, c2[1] / 255f, c2[2] / 255f, c2[3] / 255f);
    }

    /// <summary>
    /// Depth-first walk that sets the font of every Text by object name and, when
    /// _color_and_outline is true, also applies the meta colors. The color pass stops below the
    /// listed subtrees, so their descendants keep their prefab colors.
    /// </summary>
    private void AssignFontsRecursively(Transform _tf, bool _color_and_outline)
    {
        Text _text = _tf.gameObject.GetComponent<Text>();
        if (_text != null)
        {
            var oname = _tf.gameObject.name;
            // Character name labels use the name font when the bundle has one. Resource counters
            // use the premium font, falling back to the main font.
            if (oname == "Name" && _ch_name_font != null)
            {
                _text.font = _ch_name_font;
            }
            else if (oname == "res_keys" || oname == "res_premium")
            {
                if (_prem_res_font != null)
                {
                    _text.font = _prem_res_font;
                }
                else
                {
                    _text.font = _main_font;
                }
            }
            else
            {
                _text.font = _main_font;
            }


            if (_color_and_outline)
            {
                // Choice entry counters named ResCountText take the resource color instead of the
                // main text color.
                bool InResSection = oname == "ResCountText";
                if (InResSection)
                {
                    if (BC.Meta.UIResTextColor != null && BC.Meta.UIResTextColor.Count > 0 && BC.Meta.UIResTextColor[0] > 0)
                        _text.color = new Color(BC.Meta.UIResTextColor[0] / 255f, BC.Meta.UIResTextColor[1] / 255f, BC.Meta.UIResTextColor[2] / 255f, BC.Meta.UIResTextColor[3] / 255f);
                }
                else
                {
                    if (_overrided_text_color)
                    {
                        _text.color = _main_text_color;
                        Outline _ol_comp = _tf.gameObject.GetComponent<Outline>();
                        if (_ol_comp != null)
                        {
                            // A fully transparent outline color in the meta removes the Outline
                            // component instead of drawing an invisible outline.
                            if (_outline_text_color.a == 0f)
                            {
                                Destroy(_ol_comp);
                            }
                            else
                            {
                                _ol_comp.effectColor = _outline_text_color;
                            }
                        }
                    }
                }
            }
        }

        var namesorNotToBeChanged = new List<string> {
            "CharacterNameBlock", "InputField", "TimerBlock", "WardrobePricePlate", "Notification"
        };

        var name = _tf.gameObject.name;

        // The listed object itself was already processed above; only its descendants lose the
        // color pass. For a character name block, its Name child is tinted with the meta name
        // color instead.
        if (_color_and_outline && namesorNotToBeChanged.Contains(_tf.gameObject.name))
        {
            _color_and_outline = false;

            if (name == "CharacterNameBlock"
                && BC.Meta.UIChNameTextColor != null && BC.Meta.UIChNameTextColor.Count > 0 && BC.Meta.UIChNameTextColor[0] > 0)
            {
                var ch_name_rgba = BC.Meta.UIChNameTextColor;

                Color ch_name_color = new Color(ch_name_rgba[0] / 255f, ch_name_rgba[1] / 255f, ch_name_rgba[2] / 255f, ch_name_rgba[3] / 255f);
                HelpUI.ChildTxt(_tf, "Name").color = ch_name_color;
            }
        }

        // The recursion passes the possibly cleared flag down, so once a subtree is excluded, all
        // of its descendants stay excluded.
        for (int a = 0; a < _tf.childCount; a++)
        {
            AssignFontsRecursively(_tf.GetChild(a), _color_and_outline);
        }
    }

    /// <summary>
    /// Applies the book's bundle theme to the standardized prefab: fonts and colors first, then
    /// every plate, button, icon and frame sprite. The paths are fixed inside the bundle root, and
    /// an asset missing from the bundle loads as null, leaving that image without a sprite.
    /// </summary>
    public void InitStandartizedUI()
    {
        var _bundle = BC.GetUIBundle();
        var _root = "Assets/Bundles/" + BookID + "/BaseResources/UI/Root";

        Func<string, Sprite> LoadSprite2 = (_path) => {
            return _bundle.LoadAsset<Sprite>(_path);
        };

        //===============================================
        InitializeFontsAndTextColors();
        // The top area gets fonts only; the text and choices area also gets the meta colors.
        AssignFontsRecursively(RootTF.Find("TopAndCharacter"), false);
        AssignFontsRecursively(RootTF.Find("TextAndChoices"), true);
        //===============================================

        Transform TopBlock = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock");
        //===============================================
        HelpUI.ChildImg(ConsequencesBlock, "WarnIcon").sprite = LoadSprite2(_root + "/Others/ConsequensesIcon/consequences_icon.png");
        HelpUI.ChildImg(TopBlock, "PremiumResPlate").sprite = LoadSprite2(_root + "/Others/PremiumResourcesPlate/prem_resources_plate.png");

        Transform PRP = TopBlock.Find("PremiumResPlate");
        for (int a = 0; a < PRP.childCount; a++)
        {
            if (PRP.GetChild(a).gameObject.name == "plus_icon")
            {
                PRP.GetChild(a).gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/Others/Shared/shared_plus_icon.png");
            }
        }
        
        
        HelpUI.ChildImg(TopBlock, "PremiumResPlate").sprite = LoadSprite2(_root + "/Others/PremiumResourcesPlate/prem_resources_plate.png");
        //===============================================

        Transform RootTaC = RootTF.Find("TextAndChoices").Find("Root");
        HelpUI.ChildImg(RootTaC.Find("SecondRoleBlock"), "CharacterNameBlock").sprite = LoadSprite2(_root + "/TextPlates/character_name_plate.png");
        HelpUI.ChildImg(RootTaC.Find("MainHeroBlock"), "CharacterNameBlock").sprite = LoadSprite2(_root + "/TextPlates/character_name_plate.png");

        Transform _sec = RootTaC.Find("SecondRoleBlock").Find("Backgrounds");
        Transform _main = RootTaC.Find("MainHeroBlock").Find("TextBlock").Find("Backgrounds");
        Transform _teller = RootTaC.Find("TellerBlock");

        // Images grouped by the size of plate they should show; each group below gets one shared
        // sprite from TextPlates.
        Transform[] _small = new Transform[]
        {
            _sec.Find("BackgroundSmall"),
            _main.Find("BackgroundSmall"),
            _teller.Find("BackgroundSmall"),
            RootTaC.Find("MainHeroBlock").Find("ChoiceBlock").Find("TextBackground"),
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").Find("TypeYourName").Find("InputParent"),
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").Find("ChooseYourLook").Find("TextBlock")
        };

        Transform[] _medium = new Transform[]
        {
            _sec.Find("BackgroundMedium"),
            _main.Find("BackgroundMedium"),
            _teller.Find("BackgroundMedium"),
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").Find("SmallWindow").Find("BackgroundHuge")
        };

        Transform[] _big = new Transform[]
        {
            _sec.Find("BackgroundBig"),
            _main.Find("BackgroundBig"),
            _teller.Find("BackgroundBig")
        };

        Transform[] _huge = new Transform[]
        {
            _sec.Find("BackgroundHuge"),
            _main.Find("BackgroundHuge"),
            _teller.Find("BackgroundHuge"),
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").Find("EndChapterWindow").Find("BackgroundHuge").gameObject.transform,
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").Find("BuyResWindow").Find("BackgroundHuge").gameObject.transform
        };

        HelpUI.ChildImg(RootTaC.Find("MainHeroBlock").Find("ChoiceBlock").Find("TimerBlock"), "TimerIcon").sprite = LoadSprite2(_root + "/Choice/Timer/choice_timer_background.png");

        // Background sprites for menus of 4, 3 and 2 entries, matching the ChoicesBackgrounds
        // objects.
        for (int a = 4; a >= 2; a--)
        {
            HelpUI.ChildImg(RootTaC.Find("MainHeroBlock").Find("ChoiceBlock"), "ChoiceWith" + a + "Lines").sprite = LoadSprite2(_root + "/Choice/ChoiceBackgrounds/choice_" + a + "_variants_background.png");
        }


        HelpUI.ChildImg(RootTaC.Find("MainHeroBlock").Find("ChoiceBlock").Find("PatternLine1").Find("Background"), "BlockedBack").sprite = LoadSprite2(_root + "/Choice/Frames/blocked_choice_frame_idle.png");
        HelpUI.ChildImg(RootTaC.Find("MainHeroBlock").Find("ChoiceBlock").Find("PatternLine1"), "LockIcon").sprite = LoadSprite2(_root + "/Choice/Lock/choice_lock.png");

        var _windows = RootTF.Find("TextAndChoices").Find("WindowsAndNotifications");
        HelpUI.ChildImg(_windows.Find("EndChapterWindow"), "DiamondIcon").sprite = LoadSprite2(_root + "/Others/Shared/shared_diamond_icon.png");
        HelpUI.ChildImg(_windows.Find("EndChapterWindow").Find("ContinueButtonRight").Find("Button"), "KeyIcon").sprite = LoadSprite2(_root + "/Others/Shared/shared_key_icon.png");


        Transform[] _small_btns = new Transform[]
        {
            _windows.Find("EndChapterWindow").Find("SmallButtonLeft"),
            _windows.Find("BuyResWindow").Find("SmallButtonLeft"),
            _windows.Find("BuyResWindow").Find("SmallButtonRight"),
            _windows.Find("SmallWindow").Find("SmallButtonLeft")
        };

        Transform[] _big_btns = new Transform[]
        {
            _windows.Find("EndChapterWindow").Find("ContinueButtonRight"),
            _windows.Find("EndChapterWindow").Find("BecomeVIPButtonRight")
        };

        Transform[] _full_btns = new Transform[]
        {
            _windows.Find("TypeYourName").Find("AcceptButton"),
            _windows.Find("ChooseYourLook").Find("AcceptButton"),
            _windows.Find("Wardrobe").Find("AcceptButton"),
        };

        Transform[] _angles = new Transform[]
        {
            _windows.Find("ChooseYourLook").Find("1Variant").Find("Emotion5Angle"),
            _windows.Find("ChooseYourLook").Find("2Variant").Find("Emotion5Angle"),
            _windows.Find("ChooseYourLook").Find("3Variant").Find("Emotion5Angle")
        };

        HelpUI.ChildImg(_windows, "Notification").sprite = LoadSprite2(_root + "/Others/MessagePopups/message_popup_background.png");
        HelpUI.ChildImg(_windows.Find("TypeYourName").Find("InputParent"), "InputField").sprite = LoadSprite2(_root + "/Others/InputField/input_bar_background.png");

        if (BC.Meta.WardrobeEnabled)
        {
            _windows.Find("Wardrobe").Find("TextBlock").gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/Others/Wardrobe/text_plate.png");
        }

        for (int a = 0; a < _small.Length; a++)
        {
            _small[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/TextPlates/small_text_plate.png");
        }

        for (int a = 0; a < _medium.Length; a++)
        {
            _medium[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/TextPlates/medium_text_plate.png");
        }

        for (int a = 0; a < _big.Length; a++)
        {
            _big[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/TextPlates/big_text_plate.png");
        }

        for (int a = 0; a < _huge.Length; a++)
        {
            _huge[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/TextPlates/huge_text_plate.png");
        }

        for (int a = 0; a < _small_btns.Length; a++)
        {
            _small_btns[a].Find("Button").gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/Windows/SmallButton/small_wnd_btn_idle.png");
        }

        for (int a = 0; a < _big_btns.Length; a++)
        {
            _big_btns[a].Find("Button").gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/Windows/WideButton/wide_wnd_btn_idle.png");
        }

        for (int a = 0; a < _full_btns.Length; a++)
        {
            _full_btns[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/Choice/ChoiceButtons/default/btn_idle.png");
        }

        for (int a = 0; a < _angles.Length; a++)
        {
            _angles[a].gameObject.GetComponent<Image>().sprite = LoadSprite2(_root + "/CharacterPlates/blue_character_plate.png");
        }

        //===============================================
    }

    /// <summary>
    /// Reactivates the book root and resumes the parallax in Update; Hide does the reverse.
    /// </summary>
    public void Show()
    {
        BookIsOpened = true;
        RootTF.gameObject.SetActive(true);
    }

    public void Hide()
    {
        BookIsOpened = false;
        RootTF.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops the three coroutines this class keeps handles to and removes the offer UI.
    /// </summary>
    public void Destroy()
    {
        if (ChangeLocationWaitingCor != null)
        {
            StopCoroutine(ChangeLocationWaitingCor);
        }
        if (CurrentTextType != null)
        {
            StopCoroutine(CurrentTextType);
        }
        if (BuildDialogFragCoroutine != null)
        {
            StopCoroutine(BuildDialogFragCoroutine);
        }
        DestroyOffersUI();
    }

    /// <summary>
    /// Adds a PointerUp entry to the object's EventTrigger, creating the component if needed. Each
    /// call adds another entry, so assigning twice to the same object runs both handlers. With
    /// _need_to_scale, a ButtonScaleStates component is also added.
    /// </summary>
    public void _assignHandler(bool _need_to_scale, Transform _tf, Action _handler)
    {
        EventTrigger ET = _tf.gameObject.GetComponent<EventTrigger>();
        if (ET == null)
        {
            ET = _tf.gameObject.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((eventData) => { _handler(); });
        ET.triggers.Add(entry);

        if (_need_to_scale)
        {
            _tf.gameObject.AddComponent<ButtonScaleStates>();
        }
    }

    /// <summary>
    /// Connects every static button of the book UI to its handler. Called from InitUISprites, after
    /// the transforms exist.
    /// </summary>
    private void AssignHandlers(Sprite[] _hm_btn_states_sprites)
    {
        //  Evecute for character form
        if (ChooseYourLookTF.childCount > 0)
        {
            // Look-choosing handlers are added only when ChooseYourLook has children.
            _assignHandler(false, ChooseYourLookTF.Find("1Variant"), () => { ChooseLookWithN(0); });
            _assignHandler(false, ChooseYourLookTF.Find("2Variant"), () => { ChooseLookWithN(1); });
            _assignHandler(false, ChooseYourLookTF.Find("3Variant"), () => { ChooseLookWithN(2); });

            _assignHandler(true, ChooseYourLookTF.Find("AcceptButton"), () => { AcceptChoosingLook(); SoundC.Play(GameSoundE.M_DefaultClick); });
        }


        //  Evecute for wardrobe
        if (BC.Meta.WardrobeEnabled)
        {
            _assignHandler(false, WardrobeTF.Find("1Variant"), () => { WardrobeChoose(0); });
            _assignHandler(false, WardrobeTF.Find("2Variant"), () => { WardrobeChoose(1); });
            _assignHandler(false, WardrobeTF.Find("3Variant"), () => { WardrobeChoose(2); });

            _assignHandler(true, WardrobeTF.Find("AcceptButton"), () => { WardrobeAccept(); SoundC.Play(GameSoundE.M_DefaultClick); });
        }


        //  Type your name form
        _assignHandler(true, TypeYourNameTF.Find("AcceptButton"), () => { AcceptNameHandler(); });

        //  SmallWindow
        _assignHandler(true, SmallWindowTF.Find("SmallButtonLeft").Find("Button"), () => { CloseinformationWindow(); SoundC.Play(GameSoundE.M_DefaultClick); });

        //  EndChapterWindow
        _assignHandler(true, EndChapterWindowTF.Find("SmallButtonLeft").Find("Button"), () => { HideEndChapterWindow(); SoundC.Play(GameSoundE.M_DefaultClick); });

        _assignHandler(true, EndChapterWindowTF.Find("ContinueButtonRight").Find("Button"), () => { ContinueChapterEndWindow(); SoundC.Play(GameSoundE.M_DefaultClick); });

        _assignHandler(true, EndChapterWindowTF.Find("BecomeVIPButtonRight").Find("Button"), () => { BecomeVIPButtonHandler(); SoundC.Play(GameSoundE.M_DefaultClick); });

        // The end-chapter action buttons get a bounce animation; the check keeps a second copy
        // from being added.
        Transform[] _btns = new[] { EndChapterWindowTF.Find("ContinueButtonRight"), EndChapterWindowTF.Find("BecomeVIPButtonRight") };
        for (int a = 0; a < _btns.Length; a++)
        {
            if (_btns[a].gameObject.GetComponent<BounceButtonAnim>() == null)
            {
                _btns[a].gameObject.AddComponent<BounceButtonAnim>();
            }
        }

        //  Buy Resourses Form
        _assignHandler(true, BuyResWindowTF.Find("SmallButtonLeft").Find("Button"), () => { HideBuyPremiumWindow(true); SoundC.Play(GameSoundE.M_DefaultClick); });
        _assignHandler(true, BuyResWindowTF.Find("SmallButtonRight").Find("Button"), () => { AcceptBuyPremiumWindow(); SoundC.Play(GameSoundE.M_DefaultClick); });

        //  Continue hander
        _assignHandler(false, RootTF.Find("TopAndCharacter").Find("Root").Find("ContinueHandlerWrapper"), () => { DC.Continue(); });

        //  HomeButton
        {
            Transform ButtonTf = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("HomeButton");

            Button3States BTNscript = ButtonTf.gameObject.GetComponent<Button3States>();
            if (BTNscript == null)
            {
                BTNscript = ButtonTf.gameObject.AddComponent<Button3States>();
            }

            BTNscript.IdleState = _hm_btn_states_sprites[0];
            BTNscript.PressedState = _hm_btn_states_sprites[1];
            BTNscript.ReleasedState = _hm_btn_states_sprites[2];


            UnityEngine.UI.Button _cmp = ButtonTf.gameObject.GetComponent<UnityEngine.UI.Button>();
            if (_cmp != null)
            {
                _cmp.transition = UnityEngine.UI.Selectable.Transition.None;
            }

            // Nudges the home button half a unit left and 0.2 up in local space.
            ButtonTf.localPosition -= new Vector3(0.5f, -0.2f, 0f);
            ButtonTf.gameObject.GetComponent<Image>().sprite = BTNscript.IdleState;

            _assignHandler(false, RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("HomeButton"),
                () =>
                {
                    // In tester builds with skipping allowed, the home button ends the chapter
                    // instead of closing the book.
                    if (GameController.AllowSkipChapterByHomeButton && GameController.BuildForTesters)
                    {
                        DC.EndCurrentChapter();
                    }
                    else
                    {
                        DC.CloseBook(true);
                        SoundC.Play(GameSoundE.M_CloseOrReturnClick);
                    }
                });
        }

        //  Coins / Keys
        {

            Transform PRP = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("PremiumResPlate");

            GameObject __BuyKey = UnityEngine.Resources.Load<GameObject>("UI/OpenShopInBookWrapper");

            // The first plus icon under the premium plate opens the keys shop, and any later one
            // opens the diamonds shop. The flag is copied into _diamonds for each icon because the
            // lambda would otherwise read was_key after the loop, when it is true.
            bool was_key = false;

            for (int a = 0; a < PRP.childCount; a++)
            {
                if (PRP.GetChild(a).gameObject.name == "plus_icon")
                {
                    var plusik = PRP.GetChild(a);
                    Transform kk = UnityEngine.Object.Instantiate(__BuyKey).transform;
                    kk.parent = plusik;
                    kk.localPosition = Vector3.zero;
                    kk.localScale = Vector3.one;

                    bool _diamonds = was_key;

                    _assignHandler(false, kk, () => { DC.OpenShop(_diamonds); });

                    was_key = true;
                }
            }

        }

    }

    /// <summary>
    /// Called on a tap while a fragment is being built. It cuts the slide-in short and shows the
    /// blocks, and it completes any typing in progress. Returns true when either was running, so
    /// the caller can treat the tap as used.
    /// </summary>
    public bool CheckFinalizationBuildingDialogFrag()
    {
        bool ret = false;
        if (WhildeBuildingDialogFrag)
        {
            if (BuildDialogFragCoroutine != null)
            {
                StopCoroutine(BuildDialogFragCoroutine);
            }
            if (FinalizeBuildingDialogFrag != null)
            {
                FinalizeBuildingDialogFrag();
            }
            ret = true;
            WhildeBuildingDialogFrag = false;
        }
        if (WhildeTypeingText)
        {
            if (CurrentTextType != null)
            {
                StopCoroutine(CurrentTextType);
            }
            // FillFlexibleTextBlock sets FinalizeTextTyping before it starts PlayText, so it is
            // assigned whenever typing is flagged.
            FinalizeTextTyping();
            ret = true;
            WhildeTypeingText = false;
        }
        return ret;
    }

    private void LocalizLabelsInsideBook()
    {
        HelpUI.ChildTxt(ConsequencesBlock, "Text").text = Localiz.G("InBookWarBlockLabel");
    }

    /// <summary>
    /// Enlarges the background by 10% and keeps 85% of that growth as the parallax range. For a
    /// 1000 by 2000 image, it grows to 1100 by 2200 and DL_OffsetSize becomes 85 by 170.
    /// </summary>
    private void InitDynamicLocation()
    {
        DL_BaseOffsetCur = new Vector2();
        DL_BaseOffsetReach = new Vector2();

        RectTransform loc_rtf = LocationImage.rectTransform;
        DL_OffsetSize = loc_rtf.sizeDelta * 0.1f;
        loc_rtf.sizeDelta += DL_OffsetSize;
        DL_OffsetSize *= 0.85f;
        DL_BasePos = loc_rtf.anchoredPosition;
        Debug.Log("DL_BasePos " + DL_BasePos);
        Debug.Log("DL_OffsetSize " + DL_OffsetSize);
        LocationRTF = loc_rtf;
    }

    /// <summary>
    /// Each frame, the base offset moves toward its target at 8 units per second, so swinging from
    /// -1 to +1 takes 0.25 s. On phones, device tilt adds a second offset. Both stay within [-1,
    /// 1], are averaged, and are multiplied by half of DL_OffsetSize. With the 85 by 170 range
    /// above, the picture moves at most 42.5 by 85 from its base, less than half of the 100 by 200
    /// it grew.
    /// </summary>
    private void UpdateDynamicLocation()
    {
        if (LocationRTF == null)
        {
            return;
        }

        DL_BaseOffsetCur = Vector2.MoveTowards(DL_BaseOffsetCur, DL_BaseOffsetReach, Time.deltaTime * 8f);

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
                // Tilt is inverted and x is weighted 1.4. Changes of 0.1 or less on both axes are
                // ignored, so small variations do not move the picture; larger ones are followed
                // at 2 units per second.
                Vector2 NewAccelOffset = new Vector2(-Input.acceleration.x * 1.4f, -Input.acceleration.y * 1f);
                Vector2 delta = NewAccelOffset - DL_AccelOffset;
                if (Mathf.Abs(delta.x) > 0.1f || Mathf.Abs(delta.y) > 0.1f)
                {
                    DL_AccelOffset = Vector2.MoveTowards(DL_AccelOffset, NewAccelOffset, Time.deltaTime * 2f);
                }
                break;
            default:
                break;
        }

        DL_AccelOffset.x = Mathf.Clamp(DL_AccelOffset.x, -1f, 1f);
        DL_AccelOffset.y = Mathf.Clamp(DL_AccelOffset.y, -1f, 1f);

        Vector2 Summary = new Vector2(DL_BaseOffsetCur.x * 0.5f + DL_AccelOffset.x * 0.5f,
                                        DL_BaseOffsetCur.y * 0.5f + DL_AccelOffset.y * 0.5f);

        Summary.Scale(DL_OffsetSize / 2f);

        Vector2 reachPos = DL_BasePos + Summary;
        LocationRTF.anchoredPosition = reachPos;
    }

    /// <summary>
    /// ShowDialogueFragment passes true for the main hero, which shifts toward -1, and false for
    /// other speakers, which shifts toward +1.
    /// </summary>
    private void SetDynamicLocationBaseOffset(bool _left)
    {
        DL_BaseOffsetReach = new Vector2(_left ? -1f : 1f, 0);
    }

    /// <summary>
    /// Starts the black fade: Update raises alpha from 0 to 1, runs _act at full black, then fades
    /// back out and unlocks escape. The divider is found by its global name on first use. At 1.7
    /// per second, each half takes about 0.59 s.
    /// </summary>
    public void ShowSubchapterDivider(Action _act)
    {
        LockEscapeHandler();

        if (SubChapterDivider == null)
        {
            SubChapterDivider = GameObject.Find("SubchapterDivider").GetComponent<Image>();
        }
        HideDialogueFragments();

        SubChapterDivider.enabled = true;
        SubchapterDividerTimer = 1f;
        SubchapterDividerDirection = 1;
        SubChapterDividerHandler = _act;
    }

    /// <summary>
    /// Init calls this before the divider has been found; in that case it only clears the escape
    /// lock.
    /// </summary>
    private void HideSubchapterDivider()
    {
        UnlockEscapeHandler();

        if (SubChapterDivider != null)
        {
            SubChapterDivider.enabled = false;
        }
    }

    private void UpdateSubchapterDivider()
    {
        if (SubChapterDivider != null && SubChapterDivider.enabled)
        {
            // Alpha is 1 - timer while fading in and timer while fading out. The handler is
            // cleared after it runs, so it fires once per divider.
            SubChapterDivider.color = new Color(0f, 0f, 0f, SubchapterDividerDirection == 1 ? 1f - SubchapterDividerTimer : SubchapterDividerTimer);
            SubchapterDividerTimer -= Time.deltaTime * 1.7f;
            if (SubchapterDividerTimer <= 0f)
            {
                if (SubchapterDividerDirection == 1)
                {
                    if (SubChapterDividerHandler != null)
                    {
                        SubChapterDividerHandler();
                        SubChapterDividerHandler = null;
                    }
                    SubchapterDividerDirection = -1;
                    SubchapterDividerTimer = 1f;
                }
                else
                {
                    HideSubchapterDivider();
                }
            }
        }
    }

    /// <summary>
    /// Compares the screen to a 9:16 portrait reference: _aratio_diff = (16/9) / (height/width). A
    /// 1080 by 1920 screen gives 1.0 and returns at once (within 3%); 1080 by 2340 gives about
    /// 0.82; a 1536 by 2048 tablet gives about 1.33. Edge elements are then pinned to the top
    /// screen corners, and below 1.09 the HUD, pentagons and text areas are scaled by the ratio.
    /// </summary>
    public void AdaptToScreen()
    {
        float raspect = (float)Screen.height / Screen.width;
        float _aratio_diff = (float)16 / 9 / raspect;

        if (Mathf.Abs(_aratio_diff - 1f) < 0.03f)
        {
            return;
        }

        bool _is_landscape = _aratio_diff < 1.09f;

        RectTransform LI_RTF = LocationImage.transform.gameObject.GetComponent<RectTransform>();
        // Only screens wider than the reference enlarge the background so it still covers them; a
        // ratio of 1.33 makes it 33% larger on both axes.
        if (_aratio_diff > 1f) LI_RTF.sizeDelta *= _aratio_diff;

        Transform ResPlates = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("ResourcesPlate");
        string krcr = BC.Meta.KarmaCurrency;
        // Picks the same resource plate variant that InitUISprites keeps, using the same karma
        // test. When this runs from InitTransformsVariables, InitUISprites has not yet destroyed
        // the other variant.
        bool addkrc = krcr != null && krcr != "" && krcr != "-";
        if (!StandartizedUI)
        {
            ResPlates = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("ResourcesPlate");
        }
        else
        {
            if (addkrc)
            {
                ResPlates = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("ResourcesPlateType2");
            }
            else
            {
                ResPlates = RootTF.Find("TopAndCharacter").Find("Root").Find("TopBlock").Find("ResourcesPlateType1");
            }
        }

        Transform TopAndCh = RootTF.Find("TopAndCharacter");
        Transform RootTAC = TopAndCh.Find("Root");
        Transform TopBlock = RootTAC.Find("TopBlock");

        // ATF1 is pinned to the top-left corner and ATF2 to the top-right. The position b selects
        // per-element tweaks: 0 for the corner widgets, 2 for the character roots.
        RectTransform[] ATF1 = new[]
        {
            HelpUI.RTF(TopBlock.Find("HomeButton")),
            HelpUI.RTF(ConsequencesBlock),
            HelpUI.RTF(MainCharacterRoot)
        };

        RectTransform[] ATF2 = new[]
        {
            HelpUI.RTF(IncreaseResBlockPattern),
            HelpUI.RTF(TopBlock.Find(ResPlates.gameObject.name)),
            HelpUI.RTF(SecondCharacterRoot)
        };

        Debug.Log("aspect diff " + _aratio_diff);

        Camera main_cam = FindObjectOfType<Camera>();

        // The two top screen corners in world space; group a of the loop uses corner a.
        Vector3[] SCVS = new[]
        {
            main_cam.ScreenToWorldPoint(new Vector3(0, Screen.height, 0)),
            main_cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0))
        };

        List<RectTransform[]> ATFS = new List<RectTransform[]> {ATF1, ATF2};

        for (int a = 0; a < SCVS.Length; a++)
        {
            Vector3 _v = SCVS[a];

            for (int b = 0; b < ATFS[a].Length; b++)
            {
                // Moving an element to the corner and then subtracting its negated original
                // anchored position keeps its original offset, now measured from the real screen
                // corner. For corner widgets that offset is divided by the ratio, the corner's y
                // is scaled by 1.007, and for the left one x is scaled by 1.02. Character roots
                // keep their own y, so only x is pinned, and they move 30 up when the ratio is
                // under 0.88.
                Vector2 _delta = -ATFS[a][b].anchoredPosition;
                _v.z = ATFS[a][b].position.z;

                if (b == 0)
                {
                    _delta /= _aratio_diff;
                    _v.y *= 1.007f;

                    if (a == 0)
                    {
                        _v.x *= 1.02f;
                    }
                }

                if (b == 2)
                {
                    _v.y = ATFS[a][b].position.y;
                    if (_aratio_diff < 0.88f)
                    {
                        _delta.y = -30f;
                    }
                    else
                    {
                        _delta.y = 0f;
                    }
                }

                ATFS[a][b].position = _v;
                ATFS[a][b].anchoredPosition -= _delta;
            }
        }

        // Below 1.09, which includes tall phones such as the 0.82 example, the home button,
        // resource plate, pentagons and both text areas are scaled by the ratio.
        if (_is_landscape)
        {
            RectTransform RTF1 = HelpUI.RTF(TopBlock.Find("HomeButton"));
            RTF1.localScale = RTF1.localScale * _aratio_diff;

            RectTransform RTF2 = HelpUI.RTF(TopBlock.Find(ResPlates.gameObject.name));
            RTF2.localScale *= _aratio_diff;

            MainCharacterRoot.Find("5Agnle").localScale *= _aratio_diff;
            SecondCharacterRoot.Find("5Agnle").localScale *= _aratio_diff;
            RootTF.Find("TextAndChoices").Find("WindowsAndNotifications").localScale *= _aratio_diff;
            RootTF.Find("TextAndChoices").Find("Root").localScale *= _aratio_diff;
        }

        if (_is_landscape)
        {
            RectTransform RTF = HelpUI.RTF(TopBlock.Find("PremiumResPlate"));
            RTF.localScale *= _aratio_diff;
        }
    }

    /// <summary>
    /// Deactivates only direct children; nested objects keep their own state for the next time a
    /// window is shown.
    /// </summary>
    private void HideAllWindows()
    {
        for (int a = 0; a < WindowsRoot.childCount; a++)
        {
            WindowsRoot.GetChild(a).gameObject.SetActive(false);
        }
    }

    //================================== username =============================

    public void ShowTypeYourNameWindow()
    {
        // First intro step. It hides every window, the text area and every top-area object except
        // the background, then shows the intro location. The intro flag keeps ChangleLocation from
        // hiding fragments or starting the location wait.
        LockEscapeHandler();
        HideAllWindows();

        RootTF.Find("TextAndChoices").Find("Root").gameObject.SetActive(false);

        Transform toc_r = RootTF.Find("TopAndCharacter").Find("Root");
        for (int a = 0; a < toc_r.childCount; a++)
        {
            Transform _o = toc_r.GetChild(a);
            _o.gameObject.SetActive(_o.gameObject.name == "LocationBackground");
        }

        ChangleLocation(DC.GetIntroLocation(), true);

        TypeYourNameTF.gameObject.SetActiveRecursively(true);

        Transform AcceptButton = TypeYourNameTF.Find("AcceptButton");
        Transform Container = TypeYourNameTF.Find("InputParent");
        Transform InputField = Container.Find("InputField");

        HelpUI.ChildTxt(Container, "TypeNameLabel").text = Localiz.G("InBookTypeNameTitle");
        HelpUI.ChildTxt(InputField, "Placeholder").text = LocalizController.instance.GetBookLocalizString("DefaultPlayerName");
        HelpUI.ChildTxt(AcceptButton, "Text").text = Localiz.G("InBookTypeNameAcceptButton");
    }

    /// <summary>
    /// Reads the typed text from the input's Text child; an empty entry falls back to the localized
    /// default name. Then moves on to hair choosing.
    /// </summary>
    public void AcceptNameHandler()
    {
        Transform Container = TypeYourNameTF.Find("InputParent");
        Transform InputField = Container.Find("InputField");

        string _name = HelpUI.ChildTxt(InputField, "Text").text;

        if (_name == string.Empty)
        {
            _name = LocalizController.instance.GetBookLocalizString("DefaultPlayerName");
        }

        DC.SavePlayerName(_name);

        TypeYourNameTF.gameObject.SetActiveRecursively(false);
        ShowChooseYourLook(0);
    }

    //====================== customization ============================

    public void ChooseLookWithN(int _n)
    {
        // _n is a hair variant in mode 0 and a clothes variant otherwise. The selected pentagon is
        // scaled to 0.71 and the others to 0.45, mirrored like the wardrobe.
        if (ChooseLookMode == 0)
        {
            LookChoosedHair = _n;
        }
        else
        {
            LookChoosedClothes = _n;
        }

        for (int a = 0; a < 3; a++)
        {
            float _scale = a == _n ? 0.71f : 0.45f;
            ChooseLookPentagons[a].localScale = new Vector3(-_scale, _scale, _scale);
        }
    }

    /// <summary>
    /// Sets both look indexes directly, without showing the look-choosing window.
    /// </summary>
    public void SetCustmizationChoices(int _hair, int _clothes)
    {
        LookChoosedHair = _hair;
        LookChoosedClothes = _clothes;
    }

    /// <summary>
    /// Mode 0 shows three hair variants and mode 1 three clothes variants, each built with look
    /// index 0 to 2. With neither hair nor clothes customisation, it goes straight to
    /// AcceptChoosingLook while the mode is still -1, which ends the intro.
    /// </summary>
    private void ShowChooseYourLook(int _mode)
    {
        if (BC.Meta.CustomClothesCount == 0 && BC.Meta.CustomHairCount == 0)
        {
            AcceptChoosingLook();
            return;
        }

        ChooseLookMode = _mode;

        Transform _textF = ChooseYourLookTF.Find("TextBlock");
        HelpUI.ChildTxt(_textF, "Text").text = _mode == 0 ? Localiz.G("InBookChooseHairTitle") : Localiz.G("InBookChooseClothesTitle");
        HelpUI.ChildTxt(_textF, "Text").horizontalOverflow = HorizontalWrapMode.Overflow;

        Transform _acceptBtnF = ChooseYourLookTF.Find("AcceptButton");
        HelpUI.ChildTxt(_acceptBtnF, "Text").text = Localiz.G("InBookChooseLookAcceptButton");

        ChooseYourLookTF.gameObject.SetActiveRecursively(true);

        for (int a = 0; a < 3; a++)
        {
            // BuildCharacterSpritesList treats look a as the hair number in mode 0 and as the
            // clothes name in mode 1, and FillChPentagon sorts these layers from order 2.
            FillChPentagon(ChooseLookPentagons[a].Find("Character"), BuildCharacterSpritesList(BC.Meta.Characters.Find(_ch => _ch.BaseNameInAtlas == "Main"), "Standart", a).ToArray());
        }

        ChooseLookWithN(0);
    }

    /// <summary>
    /// From hair mode, moves on to clothes when the book has custom clothes. Otherwise, and after
    /// the clothes step, it hides the window and runs the fade, finishing the intro at full black.
    /// Example: with 3 hair variants and 0 clothes, the first accept goes straight to the fade.
    /// </summary>
    public void AcceptChoosingLook()
    {
        if (ChooseLookMode == 0 && BC.Meta.CustomClothesCount > 0)
        {
            ShowChooseYourLook(1);
            return;
        }

        ChooseYourLookTF.gameObject.SetActiveRecursively(false);
        ShowSubchapterDivider(() => FinishIntroMode());
    }

    /// <summary>
    /// Runs under the black divider: saves the chosen look, restores the reading UI hidden by
    /// ShowTypeYourNameWindow, and resets ChooseLookMode so later character builds take the normal
    /// path.
    /// </summary>
    private void FinishIntroMode()
    {
        UnlockEscapeHandler();

        DC.SaveCustomizationChoicee(LookChoosedHair, LookChoosedClothes);

        RootTF.Find("TopAndCharacter").Find("Root").gameObject.SetActiveRecursively(true);
        RootTF.Find("TextAndChoices").Find("Root").gameObject.SetActive(true);

        IncreaseResBlockPattern.gameObject.SetActive(false);
        HideConsequencesBlock();

        ChooseLookMode = -1;

        DC.FinishIntroMode();
    }

    //========================== premium buy ==============================

    public bool BuyPremiumDiamondMode;
    /// <summary>
    /// Set by ShowBuyPremiumWindow and read by AcceptBuyPremiumWindow, HideBuyPremiumWindow and
    /// SuccessPurchaseHandler. A window choice ID of -1 marks the out-of-keys prompt from the
    /// end-chapter window, as opposed to a choice entry or a wardrobe variant.
    /// </summary>
    public int BuyPremiumItemGameID;
    public int BuyPremiumWindowChoiceID;

    /// <summary>
    /// Chooses the pack to offer. Keys always offer pack 0. Diamonds take the first of packs 0, 1
    /// and 2 whose count covers the shortfall, or pack 2 when none does. Example: need 30, have 12,
    /// so 18 are missing; if pack 0 gives 15 and pack 1 gives 40, pack 1 is offered.
    /// </summary>
    public void ShowBuyPremiumWindow(bool _diamond, int _id, int _need_value)
    {
        LockEscapeHandler();

        BuyPremiumWindowChoiceID = _id;
        BuyPremiumDiamondMode = _diamond;

        bool dontEnoughTickets = _id == -1;

        int CurrentResourceValue = DC.GetPremCurrencyValue(_diamond);
        int MissingValue = _need_value - CurrentResourceValue;

        Purchaser pcomp = ShopInfo.GetPurchaserComp();
        InAppData _target_data;

        if (_diamond)
        {
            _target_data = pcomp.GetItemData(EShopSection.Diamonds, 0);
            if (_target_data.NewCount < MissingValue)
            {
                _target_data = pcomp.GetItemData(EShopSection.Diamonds, 1);
                if (_target_data.NewCount < MissingValue)
                {
                    _target_data = pcomp.GetItemData(EShopSection.Diamonds, 2);
                }
            }
        }
        else
        {
            _target_data = pcomp.GetItemData(EShopSection.Keys, 0);
        }
        BuyPremiumItemGameID = _target_data.GameID;

        BuyResWindowTF.gameObject.SetActiveRecursively(true);
        HelpUI.ChildImg(BuyResWindowTF, "DarkBackground").color = new Color(0f, 0f, 0f, 0.7f);

        int _font_size, _left_button_font_size;
        float _line_spacing;
        string text1 = string.Empty;
        string buttonText = string.Empty;
        Vector2 itemAnchoredPos;

        // The out-of-keys text uses smaller fonts and tighter spacing, with sizes set per layout;
        // the left-button font size is also passed as a format argument into the localized text.
        // On Android, one A/B duration group gets an extra explanation line.
        if (dontEnoughTickets)
        {
            _font_size = 28;
            _left_button_font_size = 22;
            _line_spacing = 0.85f;
            text1 = "\n";
            if (StandartizedUI)
            {
                _font_size = 25;
                _left_button_font_size = 20;
            }
            else if ( BookID == "Kondotieri_1" )
            {
                text1 = string.Empty;
                _font_size = 24;
                _left_button_font_size = 20;
            }
            text1 += string.Format(Localiz.G("DontEnoughTicketsText"), _left_button_font_size);

            if (GameController.GetPlatform() == RuntimePlatform.Android
                && AB_Controller.GetABAndroidRecoveringKeysDuration() == AB_AndroidRecoveringKeysDurationValues.D3Hours)
            {
                text1 += Localiz.G("DontEnoughTicketsExplanation");
            }


            text1 += Localiz.G("DontEnoughTicketsExplanation2");

            buttonText = Localiz.G("DontEnoughTicketsWaitButton");
            itemAnchoredPos = new Vector2(-16f, -60.4f);
        }
        else
        {
            _font_size = 32;
            _line_spacing = 1f;
            text1 = Localiz.G("DontEnoughResourcesToCompleteChoice");
            buttonText = Localiz.G("InBookBuyResWindowCloseButton");
            itemAnchoredPos = new Vector2(-16f, -35.4f);
        }


        HelpUI.ChildTxt(BuyResWindowTF, "Text1").text = text1;
        HelpUI.ChildTxt(BuyResWindowTF, "Text1").fontSize = _font_size;
        HelpUI.ChildTxt(BuyResWindowTF, "Text1").lineSpacing = _line_spacing;
        HelpUI.ChildTxt(BuyResWindowTF.Find("SmallButtonLeft").Find("Button"), "Text").text = buttonText;

        string MarketID = _target_data.MarketID;
        HelpUI.ChildTxt(BuyResWindowTF.Find("SmallButtonRight").Find("Button"), "Text").text = Localiz.Price(ShopInfo.GetPurchaserComp().GetPriceByID(MarketID));
        HelpUI.ChildTxt(BuyResWindowTF, "PremiumCount").text = _target_data.NewCount.ToString();
        RectTransform icon_rtf = HelpUI.ChildRTF(BuyResWindowTF, "KeyIcon");

        icon_rtf.sizeDelta = new Vector2(200, 200);
        icon_rtf.anchoredPosition = itemAnchoredPos;
        HelpUI.ChildRTF(BuyResWindowTF, "PremiumCount").anchoredPosition = new Vector2(116f, -81f);

        // The icon is loaded from Resources by currency kind and pack GameID, for example
        // diamonds_2 for the diamond pack with GameID 2.
        string _icon_path = (_diamond ? "diamonds" : "tickets") + "_" + _target_data.GameID;
        icon_rtf.gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/NotEnoughResourcesIcons/" + _icon_path);
        BuyResWindowTF.Find("DiamondIcon").gameObject.SetActive(false);
    }

    /// <summary>
    /// FailedPurchaseHandler uses it for the failure message; the left button closes it through
    /// CloseinformationWindow.
    /// </summary>
    public void ShowInformationWindow(string _text)
    {
        SmallWindowTF.gameObject.SetActiveRecursively(true);
        HelpUI.ChildTxt(SmallWindowTF, "Text").text = _text;
    }

    public void CloseinformationWindow()
    {
        SmallWindowTF.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// _cancel is true when the player declined. With the wardrobe active, a decline shows the
    /// wardrobe again. Otherwise, declining the out-of-keys prompt (choice ID -1) closes the end
    /// window and the book.
    /// </summary>
    public void HideBuyPremiumWindow(bool _cancel)
    {
        UnlockEscapeHandler();

        BuyResWindowTF.gameObject.SetActiveRecursively(false);

        if (DC.IsWardrobeActive())
        {
            if (_cancel)
                WardrobeSetVisibility(true);
        }
        else
        {
            if (_cancel && BuyPremiumWindowChoiceID == -1)
            {
                HideEndChapterWindow();
                DC.CloseBook(true);
            }
        }
    }

    /// <summary>
    /// Starts the store purchase for the pack and currency chosen in ShowBuyPremiumWindow.
    /// </summary>
    public void AcceptBuyPremiumWindow()
    {
        ShopInfo.ActivatePurchaseHandler(BuyPremiumDiamondMode ? EShopSection.Diamonds : EShopSection.Keys, BuyPremiumItemGameID, PurchaseSourceEnum.PremiumChoiceOrEndChapterWindow);
    }

    /// <summary>
    /// Credits the purchased count to diamonds or keys and closes the window without cancel. It
    /// then repeats the action that needed the currency: the wardrobe variant, or the choice entry
    /// with its second argument true. The out-of-keys prompt (ID -1) repeats nothing.
    /// </summary>
    public void SuccessPurchaseHandler(bool _diamonds, int _count)
    {
        ChangeCurrencies(_diamonds ? _count : 0, !_diamonds ? _count : 0);

        HideBuyPremiumWindow(false);

        if (BuyPremiumWindowChoiceID != -1)
        {
            if (DC.IsWardrobeActive())
            {
                DC.WardrobeAcceptHandler(BuyPremiumWindowChoiceID);
            }
            else
            {
                DC.ChooseChoiceEntryHandler(BuyPremiumWindowChoiceID, true);
            }
        }
    }

    public void FailedPurchaseHandler()
    {
        ShowInformationWindow(Localiz.G("PuchaseFailText"));
    }

    /// <summary>
    /// Update counts NotificationTimer down and hides the notification after 2 seconds; a new call
    /// restarts the count.
    /// </summary>
    public void ShowNotification(string _text)
    {
        NotificationTF.gameObject.SetActiveRecursively(true);
        HelpUI.ChildTxt(NotificationTF, "Text").text = _text;
        NotificationTimer = 2f;
    }

    public void HideNotification()
    {
        NotificationTF.gameObject.SetActiveRecursively(false);
    }

    public float NotificationTimer;

    //========================= end chapter ========================

    public void ShowChapterEndWindow(bool end_of_book = false, bool _reopen = false)
    {
        // Shows the end-of-chapter or end-of-book window unless the AI reader is active, and
        // grants the chapter reward on first display. With _reopen, the window describes the
        // chapter before DC's current one and pays nothing; otherwise the reward is 2 diamonds for
        // VIP players and 1 for the rest. The AI reader and rating prompts run on first display
        // even when the window itself is skipped.
        LockEscapeHandler();

        DC.StopSoundsAndMusic();

        if (!AIReader.Instance.isActive())
        {
            EndChapterWindowTF.gameObject.SetActiveRecursively(true);

            // With _reopen, this is one less than DC's current chapter; the reward text and the
            // chapter description both use it.
            int _this_chapter_n = DC.GetCurrentChapterN() + ( _reopen ? -1 : 0 );
            bool vip_state = ShopInfo.GetVIPSubscriptionState();
            AvailableBookInfo _data = GameController.instance.ServerM.getBookInfoByID(BookID);
            int AvailableChapters = _data.Profile.GetAvailableChaptersCount(vip_state);
            int AbsMaxCharCount = _data.Profile.GetAvailableChaptersCount(true);

            HelpUI.ChildImg(EndChapterWindowTF, "DarkBackground").color = new Color(0f, 0f, 0f, 1f);

            string _text1 = string.Empty, _text2 = string.Empty;

            int _reward_diamonds = vip_state && !_reopen ? 2 : 1;

            //================

            Text _text2_tf = HelpUI.ChildTxt(EndChapterWindowTF, "Text2");
            _text2_tf.fontSize = 24;
            _text2_tf.alignment = TextAnchor.UpperCenter;
            _text2_tf.verticalOverflow = VerticalWrapMode.Overflow;

            _text2_tf.rectTransform.anchoredPosition3D = new Vector3(6.5f, -26f, -2f);

            RectTransform _timer_block = HelpUI.ChildRTF(EndChapterWindowTF, "TimerBlock");
            _timer_block.gameObject.SetActive(false);

            EndChapterWindowTF.Find("BecomeVIPButtonRight").gameObject.SetActive(false);
            EndChapterWindowTF.Find("ContinueButtonRight").gameObject.SetActive(!end_of_book);

            if (end_of_book)
            {
                DC.FinishBook();
                string _book_name = GameController.instance.LocalizC.GetBookName(BookID);
                _text1 = string.Format(Localiz.G("EndStoryRewardText"), _book_name, _reward_diamonds);
                _text2 = string.Empty;
                HelpUI.ChildTxt(EndChapterWindowTF, "Text1").alignment = TextAnchor.UpperCenter;
                HelpUI.ChildImg(EndChapterWindowTF, "DiamondIcon").enabled = false;
                GameController.instance.AskAboutPushTrigger(GameController.AskAboutPushTypeE.NewBooks);
                DC.IncCurrentChapter();
            }
            else
            {
                _text1 = string.Format(Localiz.G("EndChapterRewardText"), _this_chapter_n.ToString(), _reward_diamonds);
                _text2 = GameController.instance.LocalizC.GetBookChapterDescription(BookID, _this_chapter_n);

                // When the finished chapter is the last one available for the player's VIP state,
                // Continue is replaced by the VIP button. VIP players see the update timer on it
                // and handler type 0, which does nothing; the others see the timer block and type
                // 1, which opens the VIP offer. Example: with 5 chapters available without VIP,
                // finishing chapter 5 enters this branch.
                if (_this_chapter_n == AvailableChapters)
                {
                    EndChapterWindowTF.Find("BecomeVIPButtonRight").gameObject.SetActive(true);
                    EndChapterWindowTF.Find("ContinueButtonRight").gameObject.SetActive(false);
                    Text _become_vip_button_text = HelpUI.ChildTxt(EndChapterWindowTF.Find("BecomeVIPButtonRight").Find("Button"), "Text");


                    DateTime _next_update_date = _data.Profile.GetNextUpdateDate(vip_state);

                    if (vip_state)
                    {
                        string _text = LocalizController.instance.GetLocalizedBookUpdateTimer(_next_update_date, true);
                        _become_vip_button_text.text = _text;
                        BecomeVIPButtonHandlerType = 0;
                        BounceButtonAnim _comp = EndChapterWindowTF.Find("BecomeVIPButtonRight").gameObject.GetComponent<BounceButtonAnim>();
                        if (_comp != null)
                        {
                            _comp.ReturnToStartLS();
                            Destroy(_comp);
                        }
                    }
                    else
                    {
                        _timer_block.gameObject.SetActive(true);
                        _text2_tf.rectTransform.anchoredPosition3D = new Vector3(6.5f, -42.5f, -2f);
                        _text2_tf.fontSize = 22;
                        _text2_tf.verticalOverflow = VerticalWrapMode.Truncate;

                        string _title = Localiz.G("TimerToNextChapterFullText");
                        _title = string.Format(_title, LocalizController.instance.GetLocalizedBookUpdateTimerVariant2(_next_update_date));

                        HelpUI.ChildTxt(_timer_block, "Text").text = _title;
                        _become_vip_button_text.text = Localiz.G("BecomeVIPButtonText");
                        BecomeVIPButtonHandlerType = 1;
                    }
                }
            }

            HelpUI.ChildRTF(EndChapterWindowTF, "DiamondIcon").anchoredPosition = new Vector2(140f, 62f);
            HelpUI.ChildRTF(EndChapterWindowTF, "DiamondIcon").sizeDelta = new Vector2(43.7f, 46.3f);

            HelpUI.ChildTxt(EndChapterWindowTF, "Text1").text = _text1;
            HelpUI.ChildTxt(EndChapterWindowTF, "Text2").text = _text2;

            // A/B flag: hides the close button after chapter 1 of the player's first story while
            // they still have keys.
            if (GameController.instance.ServerM.JSONData.AB_HideExitButtonBetween1And2Chapters)
            {
                if (_this_chapter_n == 1 && (int)GameController.instance.DataC.Keys > 0
                    && BookID == GameController.instance.DataC.Data.Stats.PlayerFirstStory)
                {
                    EndChapterWindowTF.Find("SmallButtonLeft").gameObject.SetActive(false);
                }
            }

            HelpUI.ChildTxt(EndChapterWindowTF.Find("SmallButtonLeft").Find("Button"), "Text").text = Localiz.G("InBookEndChapterCloseButton");
            HelpUI.ChildTxt(EndChapterWindowTF.Find("ContinueButtonRight").Find("Button"), "Text").text = Localiz.G("InBookEndChapterNCButton");

            // Books unlocked with diamonds show no key price; the leading spaces push the label
            // into the room left by the hidden icon and amount.
            if (_data.UnlockingForDiamonds)
            {
                Transform _next_b = EndChapterWindowTF.Find("ContinueButtonRight").Find("Button");
                HelpUI.ChildTxt(_next_b, "Amount").text = string.Empty;
                HelpUI.ChildImg(_next_b, "KeyIcon").enabled = false;
                HelpUI.ChildTxt(_next_b, "Text").text = "              " + Localiz.G("InBookEndChapterNCButton");
            }

            // Finishing the chapter and paying the reward happen only when _reopen is false, so
            // reopening the window does not pay again.
            if (!_reopen)
            {
                DC.FinishCurrentChapter();
                ChangeCurrencies(_reward_diamonds, 0);
            }

            if ((int)GameController.instance.DataC.Keys == 0 && !GameController.instance.DataC.Data.Stats.PlayerConfirmedPush)
            {
                GameController.instance.AskAboutPushTrigger(GameController.AskAboutPushTypeE.RestoringKeys);
            }
        }

        if (!_reopen)
        {
            AIReader.Instance.EndChapterOrFinishJumpHandler();
            GameController.instance.AskAboutRateTrigger();
            GameController.instance.AskAboutSocialTrigger();
        }
    }

    public int BecomeVIPButtonHandlerType;

    /// <summary>
    /// Type 0 is set for VIP players, whose button only shows a timer, so tapping it does nothing.
    /// </summary>
    public void BecomeVIPButtonHandler()
    {
        if (BecomeVIPButtonHandlerType == 1)
        {
            DC.OpenVIP();
        }
    }

    /// <summary>
    /// Closes the end window and the book together.
    /// </summary>
    public void HideEndChapterWindow()
    {
        UnlockEscapeHandler();
        EndChapterWindowTF.gameObject.SetActive(false);
        DC.CloseBook(true);
    }

    public void SetNextDFragKarmaNotice()
    {
        ApplyKarmaNoticeToNextDialogFrag = true;
    }

    /// <summary>
    /// Runs through the internet check. Continuing needs one key unless the book unlocks with
    /// diamonds. Without a key, it opens the buy window in out-of-keys mode (ID -1, need 1);
    /// otherwise it closes this book session and reopens the pre-book UI to load the next chapter.
    /// </summary>
    public void ContinueChapterEndWindow()
    {
        GameController.instance.ActionThroughCheckingInternet(() =>
        {
            AvailableBookInfo _data = GameController.instance.ServerM.getBookInfoByID(BookID);
            int _keys = (int) GameController.instance.DataC.Keys;

            if (_keys < 1 && !_data.UnlockingForDiamonds)
            {
                ShowBuyPremiumWindow(false, -1, 1);
            }
            else
            {
                AnalyticsC.Instance.SendMCSPlayerContinuedBook(BookID, DC.GetCurrentChapterN());

                DC.CloseBook(false);
                LoadNextChapter();
                UnlockEscapeHandler();
                EndChapterWindowTF.gameObject.SetActiveRecursively(false);
            }
        }, true);
    }

    public void LoadNextChapter()
    {
        GameController GC = GameController.instance;
        GC.MenuUI.PreBookUI.Open(BookID, true);
        GC.MenuUI.PreBookUI.LoadNextChapter(false);
    }

    /// <summary>
    /// Changes the saved currencies with the third argument true, then makes DC refresh the
    /// displayed values.
    /// </summary>
    public void ChangeCurrencies(int _diamonds, int _keys)
    {
        GameController.instance.DataC.ChangeCurrencies(_diamonds, _keys, true);
        DC.SyncCurrenciesValues();
    }

    /// <summary>
    /// Returns the sprite layers of a character portrait from back to front, each named sprite
    /// prefix + BaseNameInAtlas + "_" + part. Characters whose name contains Sec_ are a single
    /// sprite. The others get Base, the emotion (falling back to Emotions_Standart), the resolved
    /// clothes, hair for the main hero at a book-dependent position, and optionally a weapon. A
    /// _look_n of -1 means the clothes come from the flow; otherwise it is the variant of a
    /// look-choosing or wardrobe pentagon.
    /// </summary>
    public List<Sprite> BuildCharacterSpritesList(AJMetaCharacterData _ch, string _emotion, int _look_n = -1, bool _wardrobe_mode = false)
    {
        List<Sprite> LS = new List<Sprite>();

        if (_ch.BaseNameInAtlas.Contains("Sec_"))
        {
            LS.Add(BC.GetCharacterSprite(_ch.BaseNameInAtlas));
            return LS;
        }

        string _clothes_var_name = string.Empty;
        int _cloth_id = 0;

        // Without a look index, the clothes come from the global flow variable
        // Clothes.<ClothesVariableName>, or stay 0 when that variable does not exist. With a look
        // index, they default to 0, or to 2 for one hard-coded book.
        if (_look_n == -1)
        {
            _clothes_var_name = _ch.ClothesVariableName;
            if (DC.FlowPlayer.IsGlobalVariableExist("Clothes." + _clothes_var_name))
            {
                _cloth_id = DC.FlowPlayer.GetVariableValueByName("Clothes." + _clothes_var_name);
            }
        }
        else
        {
            if (BookID == "Kondotieri_1")
            {
                _cloth_id = 2;
            }
        }

        // In wardrobe mode the look index itself is the clothes ID.
        if (_wardrobe_mode && _look_n != -1)
        {
            _cloth_id = _look_n;
        }

        //============ClothesFirstWithHat==
        if ( FirstClothesOfMHIsWithHat ) {

            // With the hat-first setting, hair choosing always shows clothes 1, whatever the flow
            // or the look index say. The look index renames clothes through GetClothesNames only
            // while choosing clothes (mode 1).
            if( ChooseLookMode == 0 ) {
                // no matter which character picked - we used always one clothes and then let him choose hairs
                _cloth_id = 1;
            }
        }        
        //============

        string[] ClothesNames = GetClothesNames(_ch.BaseNameInAtlas, _look_n != -1 && ChooseLookMode ==1 ? _look_n : -1);

        string _sprite_pref = BC.Meta.SpritePrefix;


        List<string> _needs_sprites = new List<string>();

        _sprite_pref = _sprite_pref + _ch.BaseNameInAtlas + "_";

        _needs_sprites.Add("Base");

        // Main hero hair. In hair mode it is the pentagon's own variant (look 0 gives Hair1);
        // otherwise it is the saved hair choice. With the hat-first setting, clothes 0 get no hair
        // layer.
        Action _append_hair = () =>
        {
            if (_ch.BaseNameInAtlas == "Main" && BC.Meta.CustomHairCount > 0)
            {
                //=========== ClothesFirstWithHat=
                if ( ChooseLookMode == 0 )
                {
                    _needs_sprites.Add("Hair" + (_look_n + 1));
                }
                else if ( _cloth_id != 0 || !FirstClothesOfMHIsWithHat )
                {
                    _needs_sprites.Add("Hair" + (LookChoosedHair + 1));
                }
                //============
            }
        };

        List<string> biForLogic = new List<string>() { "Kondotieri_1", "Pirates_1", "Pirates_NY_1" };

        // For the three listed books, hair sits right after Base, below emotion and clothes; for
        // every other book it is appended after the clothes.
        if ( biForLogic.Contains ( BookID ) )
        {
            _append_hair();
        }

        if (BC.IsCharacterSpriteExist(_sprite_pref + "Emotions_" + _emotion.ToString()))
        {
            _needs_sprites.Add("Emotions_" + _emotion.ToString());
        }
        else
        {
            _needs_sprites.Add("Emotions_Standart");
        }

        string _cl;

        // In wardrobe mode, and for the main hero of books with the wardrobe enabled, the clothes
        // number itself is the sprite suffix. Other cases ask BC for a matching clothes name,
        // which comes back empty when none exists.
        if (!_wardrobe_mode)
        {
            if (BC.Meta.WardrobeEnabled && _ch.BaseNameInAtlas == "Main")
            {
                _cl = _cloth_id.ToString();
            }
            else
            {
                _cl = BC.IsCharacterClothesExist(_sprite_pref, _cloth_id, ClothesNames);
            }
        }
        else
        {
            _cl = _cloth_id.ToString();
        }

        if (!string.IsNullOrEmpty(_cl))
        {
            _needs_sprites.Add(_cl);
        }
        else if (BC.Meta.UndefinedClothesFuncVariant == 1)
        {
            // Fallback variant 1: step the ID down by one, treat 1 as 0, then search upward until
            // a clothes sprite exists. Example: a missing ID 3 tries 2, then 3, 4 and so on up to
            // the end of ClothesNames; a missing ID 2 becomes 1, then 0, and the search starts
            // from 0.
            if (_cloth_id > 0)
            {
                _cloth_id--;
            }
            if (_cloth_id == 1)
            {
                _cloth_id = 0;
            }
            _cl = BC.IsCharacterClothesExist(_sprite_pref, _cloth_id, ClothesNames);
            while (_cloth_id < ClothesNames.Length - 1 && String.IsNullOrEmpty(_cl))
            {
                _cloth_id++;
                _cl = BC.IsCharacterClothesExist(_sprite_pref, _cloth_id, ClothesNames);
            }
            if (!string.IsNullOrEmpty(_cl))
            {
                _needs_sprites.Add(_cl);
            }
            else
            {
                Debug.LogError("clothes aren't exist");
            }
        }
        else
        {
            // Default fallback: search upward from clothes 0; t keeps the requested ID for the
            // error message.
            int t = _cloth_id;
            _cloth_id = 0;
            _cl = BC.IsCharacterClothesExist(_sprite_pref, _cloth_id, ClothesNames);
            while (_cloth_id < ClothesNames.Length - 1 && String.IsNullOrEmpty(_cl))
            {
                _cloth_id++;
                _cl = BC.IsCharacterClothesExist(_sprite_pref, _cloth_id, ClothesNames);
            }
            if (!string.IsNullOrEmpty(_cl))
            {
                _needs_sprites.Add(_cl);
            }
            else
            {
                Debug.LogError("clothes aren't exist " + _cl + " " + _sprite_pref + " " + t);
            }
        }

        if (!biForLogic.Contains(BookID))
        {
            _append_hair();
        }

        // With weapon exceptions enabled, clothes 0 and 2 get a Weapon layer on top when that
        // sprite exists; the check uses the ID the fallback resolved.
        if (BC.Meta.ExceptionsWeaponLayer)
        {
            if (_cloth_id == 0 || _cloth_id == 2)
            {
                if (BC.IsCharacterSpriteExist(_sprite_pref + "Weapon"))
                {
                    _needs_sprites.Add("Weapon");
                }
            }
        }

        for (int a = 0; a < _needs_sprites.Count; a++)
        {
            LS.Add(BC.GetCharacterSprite(_sprite_pref + _needs_sprites[a]));
        }

        return LS;
    }

    /// <summary>
    /// Clothes names used to look up sprites: taken from the meta, or 0 to 4 when the meta lists
    /// fewer than two. For a customised main hero, prefixed books rename slot 0 to Standart plus
    /// the one-based variant and slot 3 to the same name plus _Blood; other books put the look
    /// index in slot 0. Example: variant 1 in a prefixed book gives Standart2 and Standart2_Blood.
    /// </summary>
    public string[] GetClothesNames(string _ch, int _look_n)
    {
        var _clothes_names_list = new List<string>(BC.Meta.ClothesSpriteNames.ToArray());

        if (BC.Meta.ClothesSpriteNames.Count < 2)
        {
            _clothes_names_list = new List<string>(new [] { "0", "1", "2", "3", "4" });
        }

        if (BC.Meta.CustomClothesCount > 0 && _ch == "Main")
        {
            if (BookID.Contains("Paradise_"))
            {
                string _standart_cl_name = "Standart";
                if (_look_n != -1)
                {
                    _standart_cl_name += (_look_n + 1).ToString();
                }
                else
                {
                    _standart_cl_name += (LookChoosedClothes + 1).ToString();
                }
                _clothes_names_list[0] = _standart_cl_name;
                // Slot 3 is written, so the list needs at least four entries; the default list has
                // five.
                _clothes_names_list[3] = _standart_cl_name + "_Blood";
            }
            else
            {
                if (_look_n != -1)
                {
                    _clothes_names_list[0] = _look_n.ToString();
                }
            }
        }

        return _clothes_names_list.ToArray();
    }

    /// <summary>
    /// Picks the plate size from the text length, starts typing (or writes the text at once for the
    /// AI reader), and fits the label to the chosen plate.
    /// </summary>
    public void FillFlexibleTextBlock(string _text, Text _label, Transform _plates_parent, bool _karma_notice)
    {
        if (CurrentTextType != null)
        {
            StopCoroutine(CurrentTextType);
        }

        _label.fontSize = BC.Meta.UITextBlockFontSize;

        string _karma_notice_text = _karma_notice ? Localiz.G("ReputationAffectExplanation") + "\n\n" : string.Empty;

        FinalizeTextTyping = () => { _label.text = _karma_notice_text + _text; };

        if (!AIReader.Instance.isActive())
        {
            CurrentTextType = StartCoroutine(PlayText(_label, _text, _karma_notice_text));
        }
        else
        {
            FinalizeTextTyping();
        }

        List<GameObject> _backs = new List<GameObject> {
            _plates_parent.Find("BackgroundSmall").gameObject,
            _plates_parent.Find("BackgroundMedium").gameObject,
            _plates_parent.Find("BackgroundBig").gameObject
        };

        if (_plates_parent.Find("BackgroundHuge") != null)
        {
            _backs.Add(_plates_parent.Find("BackgroundHuge").gameObject);
        }

        // Each meta limit is scaled by 0.9 for prefixed books (tested on the meta's UniqueID here)
        // and by 0.8 otherwise; the first threshold the length stays under selects the plate.
        // Example with limits 60, 120, 200 at 0.8: the thresholds are 48, 96 and 160, so 100
        // characters select plate 2 (Big) and 170 characters match none and keep 3 (Huge).
        int _show_n = 3;
        int[] _limits = BC.Meta.UITextPlateLimits.ToArray();
        int __l = _text.Length;

        // Here the text already carries color tags around its first letter, so 22 is taken off the
        // measured length.
        if (BC.Meta.UIPaintFirstLetterInRedException)
        {
            __l -= 22;
        }

        for (int a = 0; a < _limits.Length; a++)
        {
            int __th = Mathf.RoundToInt(_limits[a] * (BC.Meta.UniqueID.Contains("Paradise_") ? 0.9f : 0.8f));
            if (__l < __th)
            {
                _show_n = a;
                break;
            }
        }

        // The reputation notice adds text, so it forces the largest plate.
        if (_karma_notice)
        {
            _show_n = 3;
        }

        // Plates without a Huge background fall back to Big.
        if (_show_n >= _backs.Count)
        {
            _show_n = _backs.Count - 1;
        }

        RectTransform _targer_tf = null;
        for (int a = 0; a < _backs.Count; a++)
        {
            _backs[a].SetActive(_show_n == a);
            if (_show_n == a)
            {
                _targer_tf = _backs[a].GetComponent<RectTransform>();
            }
        }

        // The label is centered on the plate, moved up by half the meta offset and shortened by
        // the full offset; an offset of 20 moves it up 10 and removes 20 of height.
        if (_targer_tf != null)
        {
            float _offset = 0f;
            _offset = BC.Meta.UITextPlateOffset;

            _label.rectTransform.position = _targer_tf.position;
            _label.rectTransform.localPosition += new Vector3(0, _offset / 2, 0);
            Vector3 __s = _label.rectTransform.sizeDelta;
            __s.y = _targer_tf.sizeDelta.y - _offset;
            _label.rectTransform.sizeDelta = __s;

            _label.alignment = TextAnchor.MiddleCenter;
        }
    }

    /// <summary>
    /// Replaces the pentagon's layers with one SpriteRenderer per sprite. Destroy takes effect at
    /// the end of the frame, so the old children still exist this frame, but the new ones are
    /// separate objects. Layer a gets z = -(a + 2), so later sprites are in front: Base at -2, the
    /// next at -3. Sorting order is 2 + a while choosing a look, 5 + a in wardrobe mode, and the
    /// default otherwise.
    /// </summary>
    public void FillChPentagon(Transform _ch_root, Sprite[] _sprites, bool _wardrobe_mode = false)
    {
        for (int a = 0; a < _ch_root.childCount; a++)
        {
            Destroy(_ch_root.GetChild(a).gameObject);
        }

        for (int a = 0; a < _sprites.Length; a++)
        {
            Transform _o = new GameObject(_sprites[a].name).transform;
            _o.parent = _ch_root;
            Vector3 P = ChStansartLP;
            P.z = -(a + 2);
            _o.localPosition = P;
            _o.localScale = ChStansartLS;

            SpriteRenderer _sp = _o.gameObject.AddComponent<SpriteRenderer>();
            if (ChooseLookMode != -1)
            {
                _sp.sortingOrder = 2 + a;
            }
            else if (_wardrobe_mode)
            {
                _sp.sortingOrder = 5 + a;
            }
            _sp.sprite = _sprites[a];
        }
    }

    /// <summary>
    /// Also disables the continue tap area, so taps do nothing until the next fragment reactivates
    /// it.
    /// </summary>
    public void HideDialogueFragments()
    {
        ContinueHandlerWrapper.SetActive(false);

        MainHeroBlockTF.gameObject.SetActive(false);
        SecondHeroBlockTF.gameObject.SetActive(false);
        TellerBlockTF.gameObject.SetActive(false);

        MainCharacterRoot.gameObject.SetActiveRecursively(false);
        SecondCharacterRoot.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Shows one dialogue line or choice prompt. While a location change is pending, the whole
    /// routine is deferred by the remaining wait plus 0.1 s and kept for SkipChangeLocationWaiting.
    /// A change of speaker plays a slide-in before the text blocks appear; otherwise they appear at
    /// once. _end_handler runs after the blocks are filled, and BuildDialogEntries uses it to add
    /// the choice lines.
    /// </summary>
    public void ShowDialogueFragment(string _dname, AJMetaCharacterData _ch, EChEmotion _emotion, string _text, bool _choice = false, Action _end_handler = null)
    {
        // Stops the previous fragment's slide-in, so its completion callback cannot show that
        // fragment's blocks.
        if (BuildDialogFragCoroutine != null)
        {
            StopCoroutine(BuildDialogFragCoroutine);
        }

        Action _show_routine = () =>
        {
            // The speaker decides the layout. Teller uses the narrator block; DC's main person
            // uses the main hero block and the left pentagon; anyone else uses the second role
            // block and the right pentagon. A teller with a choice reuses the main hero choice
            // block.
            bool _teller = _ch.BaseNameInAtlas == "Teller";
            bool _mainHero = _ch.BaseNameInAtlas == DC.GetMainPersonID();
            bool _secondHero = !(_teller || _mainHero);
            bool _tellerChoiceMode = _teller && _choice;

            ContinueHandlerWrapper.SetActive(true);

            MainHeroBlockTF.gameObject.SetActive(false);
            SecondHeroBlockTF.gameObject.SetActive(false);
            TellerBlockTF.gameObject.SetActive(false);

            MainCharacterRoot.gameObject.SetActiveRecursively(_mainHero);
            SecondCharacterRoot.gameObject.SetActiveRecursively(_secondHero);

            // Digits and hyphens are removed from the display name, so Guard-2 becomes Guard.
            _dname = Regex.Replace(_dname, @"[\d-]", string.Empty);

            if (!_teller)
            {
                if (_mainHero)
                {
                    MainCharacterEmHex.sprite = EmotionHexagons[(int)_emotion];
                    FillChPentagon(MainCharacterSpriteRoot, BuildCharacterSpritesList(_ch, _emotion.ToString()).ToArray());
                }
                else
                {
                    SecondCharacterEmHex.sprite = EmotionHexagons[(int)_emotion];
                    FillChPentagon(SecondCharacterSpriteRoot, BuildCharacterSpritesList(_ch, _emotion.ToString()).ToArray());
                }
            }

            if (!_teller)
            {
                SetDynamicLocationBaseOffset(_mainHero);
            }

            // When the meta enables it, wraps the first character in a fixed color tag; strings of
            // length 1 or less are returned unchanged.
            Func<string,string> _paintFirstLetter = ( str ) => {
                if ( !BC.Meta.UIPaintFirstLetterInRedException ) {
                    return str;
                }
                
                if ( str != null && str.Length > 1 ) {
                    return "<color=#e85959>" + str[0] + "</color>" + str.Substring(1);
                }
                return str;
            };

            Action _show_blocks = () =>
            {
                // Recursive activation also brings back the name plate that teller choice mode
                // switched off earlier.
                MainHeroBlockTF.gameObject.SetActiveRecursively(_mainHero || _tellerChoiceMode);
                MainHeroTextBlockTF.gameObject.SetActiveRecursively(_mainHero && !_choice);
                MainHeroChoiceBlockTF.gameObject.SetActiveRecursively((_mainHero && _choice) || _tellerChoiceMode);
                SecondHeroBlockTF.gameObject.SetActiveRecursively(_secondHero);
                TellerBlockTF.gameObject.SetActiveRecursively(_teller && !_tellerChoiceMode);

                // Strips one specific opening color tag and every closing color tag from the
                // script text before any first-letter tag is added.
                _text = _text.Replace("<color=#ff351aff>", string.Empty).Replace("</color>", string.Empty);
                _text = _paintFirstLetter(_text);

                // The karma notice is used up by the first non-choice fragment after
                // SetNextDFragKarmaNotice.
                bool _kn = ApplyKarmaNoticeToNextDialogFrag && !_choice;
                if (_kn)
                {
                    ApplyKarmaNoticeToNextDialogFrag = false;
                }
                if (_teller && !_tellerChoiceMode)
                {
                    FillFlexibleTextBlock(_text, TellerTextLabel, TellerBlockTF, _kn);
                }
                else if (_mainHero || _tellerChoiceMode)
                {
                    if (_choice)
                    {
                        MainHeroChoiceTextLabel.text = _text;
                        MainHeroChoiceTextLabel.fontSize = BC.Meta.UITextBlockFontSize;
                    }
                    else
                    {
                        FillFlexibleTextBlock(_text, MainHeroSimpleTextLabel, MainHeroTextBlockTF.Find("Backgrounds"), _kn);
                    }
                    if (_tellerChoiceMode)
                    {
                        MainHeroNameLabel.transform.parent.gameObject.SetActive(false);
                    }
                    else
                    {
                        MainHeroNameLabel.text = _paintFirstLetter(_dname);
                    }
                }
                else
                {
                    SecondHeroNameLabel.text = _paintFirstLetter(_dname);
                    FillFlexibleTextBlock(_text, SecondHeroTextLabel, SecondHeroBlockTF.Find("Backgrounds"), _kn);
                }

                if (_end_handler != null)
                {
                    _end_handler();
                }

                // The AI reader is told only about plain lines; choices report through
                // ChoiceHasBeenShownHandler in BuildDialogEntries.
                if(!_choice)
                    AIReader.Instance.DFHasBeenShownHandler();
            };
            Transform MainCharacter5Angle = MainCharacterRoot.Find("5Agnle");
            Transform SecondCharacter5Angle = SecondCharacterRoot.Find("5Agnle");
            Transform _5agnle_tf = _mainHero ? MainCharacter5Angle : SecondCharacter5Angle;

            // The slide-in runs only when the non-teller speaker changes and the AI reader is off.
            // The pentagon grows from 50% to full scale while sliding in from 400 units out, from
            // the left for the main hero and from the right for others; at p = 0.5 it is at 75%
            // scale and 200 units out.
            if (!_teller && CurChID != _ch.BaseNameInAtlas && !AIReader.Instance.isActive())
            {
                List<RT_UIAnimComb> _comb = new List<RT_UIAnimComb>();

                Action<float> _anim_func = (p) =>
                {
                    _5agnle_tf.localScale = (_mainHero ? Main5AngleLS : Sec5AngleLS) * (0.5f + p * 0.5f);
                    _5agnle_tf.localPosition = (_mainHero ? Main5AngleLP : Sec5AngleLP) + new Vector3(400f * (_mainHero ? -1f : 1f), 0, 0) * (1f - p);
                };

                // If the player taps mid-animation, CheckFinalizationBuildingDialogFrag stops the
                // coroutine and runs this to reach the same end state.
                FinalizeBuildingDialogFrag = () =>
                {
                    _anim_func(1f);
                    _show_blocks();
                };

                _comb.Add(new RT_UIAnimComb((p) => { _anim_func(p); }, 0f, 0.3f));
                WhildeBuildingDialogFrag = true;
                BuildDialogFragCoroutine = StartCoroutine(AnimHelper.PlanAnimCombination(
                    _comb,
                    () =>
                    {
                        _show_blocks();
                        WhildeBuildingDialogFrag = false;
                    }));
            }
            else
            {
                // No animation: both handles are cleared, so a later tap cannot re-run an old
                // finalizer.
                BuildDialogFragCoroutine = null;
                FinalizeBuildingDialogFrag = null;
                _show_blocks();
            }
            CurChID = _ch.BaseNameInAtlas;
        };

        // The delay is the remaining location wait plus 0.1 s.
        if (ChangeLocationTimer > 0f)
        {
            Debug.Log("ChangeLocationTimer > 0f");
            ChangeLocationWaitingCor = StartCoroutine(GameController.instance.DelaySmth(_show_routine, ChangeLocationTimer + 0.1f));
            ChangeLocationWaitingAct = _show_routine;
        }
        else
        {
            _show_routine();
        }
    }

    /// <summary>
    /// Reveals text by moving a split point. The part before it is shown normally, and the rest is
    /// wrapped in a fully transparent color, so the layout and line breaks match the final text.
    /// The notice prefix appears at once. The speed is about 150 characters per second: at 30 fps
    /// each step adds round(150 × 0.033) = 5 characters.
    /// </summary>
    private IEnumerator PlayText(Text _textc, string _text, string _karma_notice_text)
    {
        WhildeTypeingText = true;
        int _total_chars_counter = _karma_notice_text.Length;

        // Starts past the first-letter color markup, so the split does not fall inside those tags.
        if (BC.Meta.UIPaintFirstLetterInRedException)
        {
            _total_chars_counter += 25;
        }

        int _total_chars_count = _text.Length + _karma_notice_text.Length;
        string _whole_text = _karma_notice_text + _text;

        while (_total_chars_counter < _total_chars_count)
        {
            _total_chars_counter += Mathf.RoundToInt(150 * Time.deltaTime);
            if (_total_chars_counter >= _total_chars_count)
            {
                _total_chars_counter = _total_chars_count;
                _textc.text = _whole_text;
                WhildeTypeingText = false;
                break;
            }
            // Typing counts as finished once fewer than 5 characters remain, so a tap at that
            // point does not count as a skip in CheckFinalizationBuildingDialogFrag.
            if (_total_chars_count - _total_chars_counter < 5 && WhildeTypeingText)
            {
                WhildeTypeingText = false;
            }
            _textc.text = string.Format("{0}<color=#00000000>{1}</color>", _whole_text.Substring(0, _total_chars_counter), _whole_text.Substring(_total_chars_counter, _total_chars_count - _total_chars_counter));
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    /// <summary>
    /// Destroys the entry objects through ChoiceUIStruct and hides both patterns. Resetting the
    /// field to null makes the pointer callbacks of old entries ignore input.
    /// </summary>
    public void ClearDialogEntries()
    {
        ChoiceEntryPattern.gameObject.SetActive(false);
        SecondChoiceEntryPattern.gameObject.SetActive(false);
        if (ChoiceUIStruct != null)
        {
            ChoiceUIStruct.Destroy();
        }
        ChoiceUIStruct = null;
    }

    public void UpdateTimer(int _timer)
    {
        ChoiceTimerValueLabel.text = _timer.ToString();
    }

    /// <summary>
    /// _type -2 means keys, -1 premium, 0 a plain entry, and n ≥ 1 the n-th book currency, read
    /// from CurrenciesChoices[n - 1]. The state index drops by 1 for books without the blocked
    /// sprite, so Idle (1) reads slot 0 there.
    /// </summary>
    public Sprite GetChoiceSpriteState(int _type, ESpriteState _state)
    {
        int state = (int)_state;
        if (!BookID.Contains("Paradise_"))
        {
            state -= 1;
        }
        if (_type == -2)
        {
            return KeyChoice.States[state];
        }
        else if (_type == -1)
        {
            return PremiumChoice.States[state];
        }
        else if (_type == 0)
        {
            return RegularChoice.States[state];
        }
        else
        {
            return CurrenciesChoices[_type - 1].States[state];
        }
    }

    /// <summary>
    /// Full currency list in UI order; InitUISprites and BuildDialogEntries expect keys and premium
    /// at positions 0 and 1.
    /// </summary>
    public string[] GetBookCurrencies()
    {
        return BC.Meta.CurrenciesInOrderOfUI.ToArray();
    }

    /// <summary>
    /// Builds the choice menu after showing its prompt through ShowDialogueFragment. Each entry is
    /// cloned from PatternLine1, given its currency type, lock state and price, and wired to
    /// pointer events that drive ChoiceUIStruct. Like fragments, the whole routine waits out a
    /// pending location change.
    /// </summary>
    public void BuildDialogEntries(DialogChoice _choice)
    {
        var _root_tech_id = _choice.RootTechID;

        Debug.Log("BuildDialogEntries");
        Action _show_routine = () =>
        {
            ChoiceEntry[] _entries = _choice.Entries;
            int _count = _choice.Entries.Length;

            ChoiceUIStruct = new ChoiceUIData();

            bool _choice_contains_premium = false;

            Action _line_building = () =>
            {
                ChoiceEntryPattern.gameObject.SetActive(true);

                for (int a = 0; a < 3; a++)
                {
                    // Background index is _count - 2: 2 entries use ChoiceWith2Lines and 4 use
                    // ChoiceWith4Lines; any other count shows none.
                    ChoicesBackgrounds[a].SetActive(a == _count - 2);
                }

                List<string> _condition_currencies_for_offers = new List<string>();

                for (int a = 0; a < _count; a++)
                {
                    ChoiceEntry _entry = _entries[a];

                    RectTransform _line_RTF = Instantiate(ChoiceEntryPattern.gameObject).GetComponent<RectTransform>();
                    _line_RTF.parent = ChoiceEntryPattern.parent;
                    _line_RTF.localScale = ChoiceEntryPattern.localScale;

                    Vector3 _p = ChoiceEntryPattern.localPosition;
                    _p.y -= ChoiceLineOffset * a;

                    _line_RTF.localPosition = _p;
                    _line_RTF.name = a.ToString();

                    Transform LockIcon = _line_RTF.Find("LockIcon");
                    Image _BG = _line_RTF.Find("Background").gameObject.GetComponent<Image>();
                    Text _msg_text = _BG.transform.Find("PhraseText").gameObject.GetComponent<Text>();
                    Text _condition_value = _BG.transform.Find("ResCountText").gameObject.GetComponent<Text>();

                    string localizedText = _entry.Text;
                    // Both the lower-case and capitalised name placeholders are replaced with the
                    // player name.
                    localizedText = localizedText.Replace("pname", DC.GetPlayerName()).Replace("Pname", DC.GetPlayerName());
                    _msg_text.text = localizedText;
                    _msg_text.fontSize = BC.Meta.UIChoiceBlockFontSize;

                    _msg_text.horizontalOverflow = HorizontalWrapMode.Overflow;

                    var _res_text_size = _msg_text.rectTransform.sizeDelta;
                    // Priced or conditioned entries get a narrower text area, 290 instead of 380,
                    // leaving room for the count.
                    _res_text_size.x = _entry.Type == EChoiceEntryType.CommonEntry ? 380f : 290f;
                    _msg_text.rectTransform.sizeDelta = _res_text_size;

                    int _currency_n;
                    bool _interactable = false;
                    List<ChoiceInteractableOject> LO = new List<ChoiceInteractableOject>();

                    if (_entry.Type == EChoiceEntryType.CommonEntry)
                    {
                        _currency_n = 0;
                        _condition_value.text = "";
                    }
                    else
                    {
                        List<string> __currencies = new List<string>(GetBookCurrencies());

                        int _require_value = _entry.Type == EChoiceEntryType.WithCondition ? ((ChoiceEntryWithCondition)_entry).CompareDisplayValue : ((ChoiceEntryWithPrice)_entry).PriceValue;
                        string _require_currency = (_entry.Type == EChoiceEntryType.WithCondition ? ((ChoiceEntryWithCondition)_entry).CompareCurrency : ((ChoiceEntryWithPrice)_entry).PriceCurrency).ToLower();

                        // Maps the currency's index in the full list to a sprite type: index 0
                        // (keys) gives -2, index 1 (premium) gives -1, and index n ≥ 2 gives n -
                        // 1. Example: with the full list keys, premium, A, B, an entry costing B
                        // has index 3 and type 2, which reads CurrenciesChoices[1].
                        int __n = __currencies.IndexOf(_require_currency);

                        if (__n == 0)
                        {
                            _currency_n = -2;
                        }
                        else if (__n == 1)
                        {
                            _currency_n = -1;
                            _choice_contains_premium = true;
                        }
                        else
                        {
                            _currency_n = __n - 1;
                        }

                        bool _has_resources = _entry.Type == EChoiceEntryType.WithCondition ? ((ChoiceEntryWithCondition)_entry).CompareResult : ((ChoiceEntryWithPrice)_entry).EnoughResources;

                        // A book-currency entry the player cannot afford or meet is locked. It
                        // shows the lock icon, the blocked background or frame and the blocked
                        // text color, and its currency is reported for offers. Keys and premium
                        // entries stay unlocked here.
                        if (!_has_resources && _currency_n >= 0)
                        {
                            _interactable = true;
                        }

                        if (_interactable)
                        {
                            _condition_currencies_for_offers.Add(_require_currency);
                        }
                            

                        _condition_value.text = _require_value.ToString();
                    }

                    // Only prefixed books use the Blocked sprite for locked entries; the others
                    // show Idle plus the lock overlay.
                    Sprite _target_sprite = GetChoiceSpriteState(_currency_n, BookID.Contains("Paradise_") && _interactable ? ESpriteState.Blocked : ESpriteState.Idle);

                    _BG.sprite = _target_sprite;
                    LockIcon.gameObject.SetActive(_interactable);

                    if (_interactable && OverrridedBlockedChoiceTextColor)
                    {
                        _msg_text.color = BlockedChoiceTextColor;
                    }

                    // One hard-coded book marks entries with frames: the blocked frame for locked
                    // entries, the premium frame for premium entries, and none otherwise. The
                    // standardized UI toggles a BlockedBack image instead.
                    if (BookID == "Kondotieri_1")
                    {
                        Image FrameImg = _line_RTF.Find("Frame").gameObject.GetComponent<Image>();
                        if (_interactable)
                        {
                            FrameImg.sprite = BlockedChoiceFrame.States[0];
                        }
                        else if (_currency_n == -1)
                        {
                            FrameImg.sprite = PremiumChoiceFrame.States[0];
                        }
                        else
                        {
                            FrameImg.enabled = false;
                        }
                    }
                    else if (StandartizedUI)
                    {
                        _BG.transform.Find("BlockedBack").gameObject.SetActive(_interactable);
                    }



                    //============================
                    if (_choice_contains_premium)
                    {
                        var currencies_snapshot = DC.GetCurrenciesSnapshot();
                        AnalyticsC.Instance.RegisterPremiumChoiceAnalyze(BookID, BC.Meta.Version.BinVersion, _root_tech_id, currencies_snapshot);
                    }
                    //============================

                    EventTrigger ET = _line_RTF.gameObject.AddComponent<EventTrigger>();
                    // Copy of the loop index for the closures; capturing a directly would give
                    // every entry its final value.
                    int _n = a;

                    ChoiceUIEntry UIE = new ChoiceUIEntry(_line_RTF.gameObject, LO, () => { DC.ChooseChoiceEntryHandler(_n, false); });

                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerDown;
                    // Pointer-down presses the entry, leaving returns it to idle, re-entering
                    // while the button is held presses it again, and release asks ChoiceUIStruct
                    // to choose.
                    entry.callback.AddListener((eventData) =>
                    {
                        if (ChoiceUIStruct != null)
                        {
                            ChoiceUIStruct.SetState(_n, ChoiceEntryUIState.Pressed);
                        }
                    });

                    EventTrigger.Entry entry1 = new EventTrigger.Entry();
                    entry1.eventID = EventTriggerType.PointerExit;
                    entry1.callback.AddListener((eventData) =>
                    {
                        if (ChoiceUIStruct != null)
                        {
                            ChoiceUIStruct.SetState(_n, ChoiceEntryUIState.Idle);
                        }
                    });

                    EventTrigger.Entry entry2 = new EventTrigger.Entry();
                    entry2.eventID = EventTriggerType.PointerEnter;
                    entry2.callback.AddListener((eventData) =>
                    {
                        if (ChoiceUIStruct != null)
                        {
                            ChoiceUIStruct.SetState(_n, Input.GetMouseButton(0) ? ChoiceEntryUIState.Pressed : ChoiceEntryUIState.Idle);
                        }
                    });

                    EventTrigger.Entry entry3 = new EventTrigger.Entry();
                    entry3.eventID = EventTriggerType.PointerUp;
                    entry3.callback.AddListener((eventData) =>
                    {
                        if (ChoiceUIStruct != null)
                        {
                            ChoiceUIStruct.Choose();
                        }
                    });

                    ET.triggers.Add(entry);
                    ET.triggers.Add(entry1);
                    ET.triggers.Add(entry2);
                    ET.triggers.Add(entry3);

                    ChoiceUIStruct.AddChoice(UIE);
                }

                // The timer block is shown only for timed choices; UpdateTimer writes its value.
                ChoiceTimerBlock.gameObject.SetActiveRecursively(_choice.Type == EDialogChoiceType.WithTimer);
                ChoiceEntryPattern.gameObject.SetActive(false);
                SecondChoiceEntryPattern.gameObject.SetActive(false);


                AIReader.Instance.ChoiceHasBeenShownHandler(true, _root_tech_id, DC.GetLastPointSnapshot(), _count);

                // Locked currency entries can trigger a book offer through the offers controller.
                if (_condition_currencies_for_offers.Count > 0)
                {
                    DC.BOffersC.CheckChoiceCondition(BookID, DC.GetCurrentChapterN(), _condition_currencies_for_offers);
                }
            };

            string _name;
            AJMetaCharacterData __speaker = _choice.SpeakerData;

            string ActId = DC.GetMainPersonID();

            // When DC's main person is Main, the prompt is headed with the player's typed name;
            // otherwise it uses the speaker's localized name.
            if (ActId == "Main")
            {
                _name = DC.GetPlayerName();
            }
            else
            {
                _name = _choice.SpeakerLocalizedName;
            }

            ShowDialogueFragment(_name, __speaker, EChEmotion.Standart, _choice.MenuText, true, _line_building);
        };

        // Same deferral as in ShowDialogueFragment, with the remaining wait plus 0.1 s.
        if (ChangeLocationTimer > 0f)
        {
            Debug.Log("ChangeLocationTimer > 0f");
            ChangeLocationWaitingCor = StartCoroutine(GameController.instance.DelaySmth(_show_routine, ChangeLocationTimer + 0.1f));
            ChangeLocationWaitingAct = _show_routine;
        }
        else
        {
            _show_routine();
        }
    }

    /// <summary>
    /// Sets the background. The intro call and the first call in a book only swap the picture.
    /// Later calls also hide the dialogue and start a 1.5 s wait, during which new fragments are
    /// deferred; the wait is not started for the AI reader. The old sprite is cleared first.
    /// </summary>
    public void ChangleLocation(string _aid, bool _intro = false)
    {
        Debug.Log("ChangleLocation " + _aid);

        LocationImage.sprite = null;
        LocationImage.sprite = BC.GetLocationImage(_aid);

        if (_intro)
        {
            return;
        }

        if (FirstLocationChanginInBook)
        {
            FirstLocationChanginInBook = false;
            return;
        }

        HideDialogueFragments();

        if(!AIReader.Instance.isActive())
            ChangeLocationTimer = 1.5f;
    }

    /// <summary>
    /// Runs the skip 0.1 s later, through the game controller's delay coroutine.
    /// </summary>
    public void SkipChangeLocationWaitingWithDelay()
    {
        StartCoroutine(GameController.instance.DelaySmth(() => { SkipChangeLocationWaiting(); }, 0.1f));
    }

    /// <summary>
    /// Ends the location wait at once: stops the delay coroutine, runs the deferred routine here,
    /// and clears it.
    /// </summary>
    public void SkipChangeLocationWaiting()
    {
        ChangeLocationTimer = 0f;
        if (ChangeLocationWaitingCor != null)
        {
            StopCoroutine(ChangeLocationWaitingCor);
        }
        if (ChangeLocationWaitingAct != null)
        {
            ChangeLocationWaitingAct();
            ChangeLocationWaitingAct = null;
        }
    }

    public void ShowConsequencesBlock()
    {
        ConsequencesBlock.gameObject.SetActiveRecursively(true);
    }

    public void HideConsequencesBlock()
    {
        ConsequencesBlock.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Clones the popup template for one resource change. Negative ids are ignored. A positive
    /// value gets a plus sign; zero and negative values are shown as they are. Each active popup
    /// pushes the new one 40 higher, so a third concurrent popup sits 80 above the template. Each
    /// popup is given a 3-second timer for Update.
    /// </summary>
    public void ShowIncreaseResourcesBlock(int _res_id, int _value)
    {
        if (IncResEvents == null || IncreaseResBlockPattern == null)
        {
            return;
        }

        Debug.Log("ShowInvreaseResourcesBlock " + _res_id);

        if (_res_id < 0)
        {
            return;
        }

        RectTransform _plate_tf = HelpUI.DuplicateTF(IncreaseResBlockPattern);
        Image _plate_img = _plate_tf.gameObject.GetComponent<Image>();
        _plate_img.sprite = IncrResPlateSprites[_res_id];

        Text _text_value = HelpUI.ChildTxt(_plate_tf, "Value");
        _text_value.text = (_value > 0 ? "+" : string.Empty) + _value.ToString();

        if (IncResEvents.Count > 0)
        {
            _plate_tf.anchoredPosition += new Vector2(0f, 40f * (IncResEvents.Count));
        }

        _plate_tf.gameObject.SetActiveRecursively(true);

        IncResEvents.Add(new IncreaseResEvent(_plate_tf, 3f));
    }

    /// <summary>
    /// Per-frame driver for the parallax (only while the book is open), the subchapter fade, the
    /// notification timer, resource popup expiry, the location wait and editor-only shortcuts.
    /// </summary>
    public void Update()
    {
        if (BookIsOpened)
        {
            UpdateDynamicLocation();
        }

        UpdateSubchapterDivider();

        //==============
        if (NotificationTimer > 0f)
        {
            NotificationTimer -= Time.deltaTime;
            if (NotificationTimer <= 0f)
            {
                HideNotification();
            }
        }
        //==============

        //===============
        if (IncResEvents != null && IncResEvents.Count > 0)
        {
            List<int> _to_del = new List<int>();

            // Popups count down from the newest; the loop stops at the first expired one, which is
            // destroyed and removed from the list.
            for (int a = IncResEvents.Count - 1; a >= 0; a--)
            {
                IncResEvents[a].Timer -= Time.deltaTime;
                if (IncResEvents[a].Timer <= 0f)
                {
                    Destroy(IncResEvents[a].PlateTF.gameObject);
                    _to_del.Add(a);
                    break;
                }
            }

            if (_to_del.Count > 0)
            {
                for (int a = 0; a < _to_del.Count; a++)
                {
                    IncResEvents.RemoveAt(_to_del[a]);
                }
            }
        }
        //===============

        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Windows editor shortcuts: R ends the chapter, E opens the end-of-book window, and O
            // runs an offer check with test values.
            if (Input.GetKeyUp(KeyCode.R))
            {
                DC.EndCurrentChapter();
            }
        }

        if (Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyUp(KeyCode.E))
        {
            ShowChapterEndWindow(true, false);
        }

        if (ChangeLocationTimer > 0f)
        {
            // A mouse or touch release during the wait skips it and shows the deferred content.
            if (ChangeLocationTimer < 2.5f && Input.GetMouseButtonUp(0))
            {
                SkipChangeLocationWaiting();
            }
            ChangeLocationTimer -= Time.deltaTime;
        }


        if ( Application.platform == RuntimePlatform.WindowsEditor && Input.GetKeyUp(KeyCode.O) ) {
            if ( BookID.Contains("Paradise_") ) {
                DC.BOffersC.CheckChoiceCondition(BookID, 10, new List<string> { "fear", "friendship" });
            }
            else {
                DC.BOffersC.CheckChoiceCondition(BookID, 2, new List<string> { "good", "rebel" });
            }
        }
    }

    /// <summary>
    /// Gives every Text in the offer window the offer's font, recursively.
    /// </summary>
    private void AssignFontsInOfferWindowRecursively(Transform _tf, Font _font) {
        Text _text = _tf.gameObject.GetComponent<Text>();
        if (_text != null) {
            _text.font = _font;
        }

        for (int i = 0; i < _tf.childCount; i++) {
            AssignFontsInOfferWindowRecursively(_tf.GetChild(i), _font);
        }
    }

    #region OffersSection

    public bool IsOfferWindowShowed() {
        return OfferWindowIsOpened;
    }
    /// <summary>
    /// Hides the story UI and turns the text canvas into a screen overlay at sorting order 7,
    /// scaled by the main menu canvas and pre-book window scales, so the offer window can appear
    /// over the menu.
    /// </summary>
    public void IsolateOfferWindowToMainMenu() {
        RootTF.Find("TopAndCharacter").gameObject.SetActive(false);
        Canvas TextAndChoicesCanvas = RootTF.Find("TextAndChoices").gameObject.GetComponent<Canvas>();
        TextAndChoicesCanvas.transform.Find("Root").gameObject.SetActive(false);
        TextAndChoicesCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        TextAndChoicesCanvas.sortingOrder = 7;
        TextAndChoicesCanvas.scaleFactor = GameController.instance.MenuUI.MainCanvasTF.localScale.x * GameController.instance.MenuUI.PreBookUI.WindowGO.transform.localScale.x;
    }
    public void SetOpenOfferBtnVisibility(bool _vis) {
        OfferOpenBtnGO.SetActive(_vis);
    }
    /// <summary>
    /// Unregisters from the offers controller first, then destroys the window and its button.
    /// </summary>
    public void DestroyOffersUI() {
        if (!OfferUIIsBuilded) return;

        DC.BOffersC.UnregisterBookUI();

        if (OfferWindowGO == null || OfferOpenBtnGO == null) {
            Debug.LogError("there is nothing to destroy in offers UI");
            return;
        }
        Destroy(OfferWindowGO);
        Destroy(OfferOpenBtnGO);

        OfferUIIsBuilded = false;
    }
    /// <summary>
    /// Stops the pending delayed opening and opens the window now.
    /// </summary>
    public void CheckDelayedOfferCoroutines() {
        if (DelayedOfferWindowOpening != null) {
            Debug.Log("Destroy DelayedOfferWindowOpening coroutine");
            StopCoroutine(DelayedOfferWindowOpening);
            OpenOfferWindow();
            DelayedOfferWindowOpening = null;
        }
    }
    /// <summary>
    /// Builds the offer window from the offers bundle (or the default prefab) together with its
    /// open button, then registers for timer updates. A rebuild first tears down the previous UI.
    /// New offers open after the meta delay and launch the slider; existing ones only show the open
    /// button.
    /// </summary>
    public void GenerateUIForOffers(string _offer_id, bool _new) {
        if (OfferUIIsBuilded) {
            DestroyOffersUI();
        }

        //======================================

        BOfferGameData offer_data = DC.BOffersC.GetActiveOfferForThisBook(BookID);
        BOffer meta_data_offer = DC.BOffersC.GetOfferDataForActiveBook(_offer_id);
        // An offer gone from the server data has just been deactivated: there is nothing to show.
        if (meta_data_offer == null) {
            return;
        }
        BOfferUISliderData slider_offer_data = GameController.instance.ServerM.getBookInfoByID(BookID).PreviewInfo.GetSliderOfferData(meta_data_offer.SpriteName, offer_data.ViewFilename);

        //======================================

        AssetBundle _offers_bundle = DC.BC.GetOfferBundle();
        if (_offers_bundle == null) {
            Debug.LogError("Отсуствует бандл с офферами.");
            return;
        }

        GameObject _offer_prefab = _offers_bundle.LoadAsset<GameObject>("OverridedUI");
        if (_offer_prefab == null) {
            _offer_prefab = Resources.Load<GameObject>("UI/StandartOfferWindow");
        }

        string _root = "Assets/Bundles/" + BookID + "/Offers/";

        Func<string, Sprite> LoadSprite2 = (_path) => {
            return _offers_bundle.LoadAsset<Sprite>(_root + _path);
        };

        BOfferViewFile view_json = slider_offer_data.ViewJSON;

        Transform cur_w = HelpUI.DuplicateTFtoNewParent(_offer_prefab.transform, WindowsRoot);

        AssignFontsInOfferWindowRecursively(cur_w, slider_offer_data.Font);

        // Sprite names combine prefixes from the view file with the offer's sprite name, inside
        // the offers bundle root.
        HelpUI.ChildImg(cur_w, "Background").sprite = LoadSprite2(string.Format("{0}bckg_offer_{1}.png", view_json.BackgroundSpritePrefix, meta_data_offer.SpriteName));
        HelpUI.ChildImg(cur_w, "BuyButton").sprite = LoadSprite2(string.Format("{0}buy_btn.png", view_json.BuyButtonSpritePrefix));

        Text _title = HelpUI.ChildTxt(cur_w, "Title");
        Text _description = HelpUI.ChildTxt(cur_w, "Description");
        Text _timer = HelpUI.ChildTxt(cur_w, "Timer");

        _title.text = Localiz.G("BookOfferTitle");
        _title.color = view_json.OMainTextColor;

        _description.text = Localiz.G("BookOfferDescription");
        _description.color = view_json.ODescTextColor;

        _timer.text = Localiz.G("BookOfferTimerLabel");
        _timer.color = view_json.OTimerTextColor;

        if (view_json.OTimerOutlineColor.a > 0f) {
            Outline shadow = _timer.gameObject.AddComponent<Outline>();
            shadow.effectColor = view_json.OTimerOutlineColor;
            shadow.effectDistance = new Vector2(2f, 2f);
            shadow.useGraphicAlpha = true;
        }

        Image DarkBack = HelpUI.ChildImg(cur_w, "DarkBack");
        DarkBack.raycastTarget = true;
        DarkBack.transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        string _market_id = ShopInfo.GetPurchaserComp().GetItemData(EShopSection.Offers, meta_data_offer.PriceID).MarketID;
        Text _price_label = HelpUI.ChildTxt(cur_w.Find("BuyButton"), "PriceValue");
        _price_label.font = Resources.Load<Font>("MyriadPro-Regular");
        _price_label.text = ShopInfo.GetPurchaserComp().GetPriceByID(_market_id);

        Transform _cur_one = cur_w.Find("OneCurrency");
        Transform _cur_pair = cur_w.Find("TwoCurrencies");

        List<int> _values = offer_data.CalculatedResults.CalculatedValues;

        // Two or more calculated values use the two-currency layout with the first two values;
        // otherwise the single layout shows value 0.
        if (_values.Count > 1) {
            Destroy(_cur_one.gameObject);
            HelpUI.ChildTxt(_cur_pair, "FirstCurrencyValue").text = _values[0].ToString();
            HelpUI.ChildTxt(_cur_pair, "SecondCurrencyValue").text = _values[1].ToString();
        }
        else {
            Destroy(_cur_pair.gameObject);
            HelpUI.ChildTxt(_cur_one, "CurrencyValue").text = _values[0].ToString();
        }

        // button assign

        _assignHandler(false, cur_w.Find("CloseButtonWrapper"), () => { CloseOfferWindow(); });
        _assignHandler(true, cur_w.Find("BuyButton"), () => { DC.InitializeOfferPurchase(); });

        //====================================================

        Transform RootTAC = RootTF.Find("TopAndCharacter").Find("Root");
        Transform TopBlock = RootTAC.Find("TopBlock");

        GameObject button_prefab = Resources.Load<GameObject>("UI/OpenOfferButton");
        RectTransform w_btn_RTF = HelpUI.RTF(HelpUI.DuplicateTFtoNewParent(button_prefab.transform, TopBlock));

        float raspect = (float)Screen.height / Screen.width;
        float _aratio_diff = (float)16 / 9 / raspect;

        Debug.Log("aratio diff = " + _aratio_diff);

        // The open button's x follows the aspect ratio at 252 units per unit of ratio difference;
        // a ratio of 0.82 gives 2 + (-0.18 × 252) ≈ -43.4.
        w_btn_RTF.anchoredPosition = new Vector2(2f + (_aratio_diff - 1f) * 252f, -208f);
        w_btn_RTF.sizeDelta = new Vector2(126.5f, 115.7f);
        w_btn_RTF.localScale = Vector3.one;
        w_btn_RTF.SetParent(TopBlock.parent);
        w_btn_RTF.SetAsLastSibling();

        HelpUI.Img(w_btn_RTF).sprite = LoadSprite2("open_btn.png");

        _assignHandler(false, w_btn_RTF, () => { OpenOfferWindow(); });

        OfferOpenBtnGO = w_btn_RTF.gameObject;

        OfferWindowGO = cur_w.gameObject;

        OfferMainTimerLabel = _timer;
        OfferOpenBtnTimerLabel = HelpUI.ChildTxt(w_btn_RTF, "TimerValue");

        // Visibility sequence: hidden here, then shown by HideOfferWindow. A new offer hides it
        // again until the delayed opening, and closing the window shows it again.
        SetOpenOfferBtnVisibility(false);

        //==================

        HideOfferWindow();

        if (_new) {
            SetOpenOfferBtnVisibility(false);
            DelayedOfferWindowOpening = StartCoroutine(GameController.instance.DelaySmth(() => { OpenOfferWindow(); DelayedOfferWindowOpening = null; }, meta_data_offer.DelayAfterChoiceAppears));
            GameController.instance.MenuUI.SliderUI.Launch();
        }

        DC.BOffersC.RegisterBookUI(UpdateTimersOfferHandler, offer_data);

        if (_new)
            AnalyticsC.Instance.SendBookOfferActivatedEvent(BookID,
                DC.GetCurrentChapterN(), 
                DC.FlowPlayer.GetCurrentObjectTechId(), 
                offer_data.OfferID, 
                offer_data.SystemName);

        OfferUIIsBuilded = true;
    }
    /// <summary>
    /// Receives the remaining seconds from the offers controller; does nothing until the labels
    /// exist.
    /// </summary>
    private void UpdateTimersOfferHandler(int _seconds) {
        if (OfferOpenBtnTimerLabel == null || OfferMainTimerLabel == null) return;

        string _local_time = Localiz.Time(_seconds);
        OfferOpenBtnTimerLabel.text = _local_time;
        OfferMainTimerLabel.text = string.Format(Localiz.G("BookOfferTimerLabel"), _local_time);
    }
    /// <summary>
    /// Opening hides the small open button; HideOfferWindow shows it again.
    /// </summary>
    public void OpenOfferWindow() {
        if (OfferWindowGO != null) {
            OfferWindowIsOpened = true;
            OfferWindowGO.gameObject.SetActive(true);
            SetOpenOfferBtnVisibility(false);
        }
        else {
            Debug.LogError("try to open offer non-existant offer window");
        }
    }
    public void HideOfferWindow() {
        OfferWindowIsOpened = false;
        OfferWindowGO.gameObject.SetActive(false);
        SetOpenOfferBtnVisibility(true);
    }
    /// <summary>
    /// In the controller's invisible mode, closing the window also notifies DC.
    /// </summary>
    public void CloseOfferWindow() {
        HideOfferWindow();

        if (BookController.IsInvisibleModeActive()) {
            DC.CloseOfferDuringInvisibleMode();
        }
    }

#endregion
    
};
