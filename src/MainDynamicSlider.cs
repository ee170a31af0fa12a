/*
 * Runs a swipeable carousel that also advances on its own, showing VIP sales plates, the player's
 * in-progress books, or books with active offers, depending on the mode. Launch chooses the mode,
 * fills PlatesSprites (and SlidersBookIDs for the book modes), then builds the plates and the
 * indicator dots. Only three plate copies (previous, centre, next) exist at a time. Update
 * advances the slideshow every 2.5 s and polls dragging through FingerCheck. On release, Slide
 * animates the plates, then RegenerateSliderPlates replaces the plate at the far end. A non-null
 * SlideCoroutine means an animation is running, which blocks drags and the slideshow timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MainDynamicSlider : MonoBehaviour
{
	// Fields---------------------------------------------------------------------
	public GameObject RootGO;
	public RectTransform PlatesRoot;
	public RectTransform PlatePattern;
	public RectTransform WhitePointTF;
	public RectTransform BlackPointPatternTF;
	public Sprite[] CarouselFreePlates;
	
	private List<GameObject> DuplicatedBlackPoints;
	/// <summary>
	/// Spacing between indicator dots in anchored units; the dots are centred on
	/// BlackPointPatternTF's x.
	/// </summary>
	private float BlackPointOffset = 10.5f;
	
	private bool IsActive;
	private EMainSliderMode Mode;
	
	/// <summary>
	/// Index into PlatesSprites and SlidersBookIDs of the centred plate; Slide wraps it within
	/// 0..PlatesCount-1.
	/// </summary>
	private int CurrentPlateIndex;
	/// <summary>
	/// Direction (-1, 0, 1) of the finished slide, read once by RegenerateSliderPlates to pick
	/// which end to recycle, then reset to 0.
	/// </summary>
	private int LastPerfomedOffset;
	private float SlideshowTimer;
	/// <summary>
	/// Always ordered left, centre, right; GeneratedPlatesStartPos keeps their resting positions so
	/// drag and animation offsets are applied from a fixed base instead of adding up.
	/// </summary>
	private List<RectTransform> GeneratedPlates;
	private List<Vector2> GeneratedPlatesStartPos;
	private Coroutine SlideCoroutine;
	
	public bool FingerActive;
	private Vector2 FingerStartPos;
	private Vector2 FingerLastPos;
	/// <summary>
	/// Horizontal drag displacement in anchored units, negative when dragged left; kept after
	/// release so Slide animates on from where the finger left the plates.
	/// </summary>
	private float ForcedOffset;
	
	private List<Sprite> PlatesSprites;
	private List<string> SlidersBookIDs;
	private List<BOfferUISliderData> SlidersStyleExceptions;
	private int PlatesCount;
	
	/// <summary>
	/// Seconds after a swipe release during which FingerClick ignores taps.
	/// </summary>
	private float AfterSlideTimer;
	
	// Don't allow a plate is cliked after sliding through it. This bool should fix it.
	private bool BlockSlideHappened;
	/// <summary>
	/// Set to 1 by a touch during an animation and counted down in Update; FingerClick swallows the
	/// click once more than about 0.2 s have passed since that touch.
	/// </summary>
	private float BlockSlideHappenedTimer;
	
	/// <summary>
	/// True only with two or more plates; with fewer, swiping and auto-advance are off.
	/// </summary>
	private bool SlideShowActive;
	
	
	// Methods ------------------------------------------------------------------
	public void Launch()
	{
		IsActive = true;
		
		// Active offers take priority over both VIP modes; subscribers otherwise see their
		// in-progress books, and everyone else sees the VIP pitch.
		Mode = ShopInfo.GetVIPSubscriptionState() ? EMainSliderMode.PromoteVIPStories : EMainSliderMode.PromoteVIP;
		BookOffersController offers_ctrl = GameController.instance != null ? GameController.instance.BOffersC : null;
		if (offers_ctrl != null && offers_ctrl.HasAnyActiveOffer() )
			Mode = EMainSliderMode.PromoteOffers;
		
		if (Mode == EMainSliderMode.PromoteVIP)
		{
			PlatesCount = 5;
			PlatesSprites = new List<Sprite>(CarouselFreePlates);
			if (ShopInfo.HasPlayerEverHadSubscription())//Last plate removed if player once had subscription
			{
				// Needs at least five sprites in CarouselFreePlates; FillPlate's text keys use
				// index+1, so the plates that remain keep keys 1 to 4.
				PlatesSprites.RemoveAt(4);
				PlatesCount = 4;
			}
		}
		else if (Mode == EMainSliderMode.PromoteVIPStories)
		{
			ServerManager serv_m = GameController.instance.ServerM;
			// Leaving here skips clearing old plates and resetting counters.
			if (serv_m == null)
				return;
			
			List<string> books_in_progress = serv_m.GetBooksInProgress();
			SlidersBookIDs = books_in_progress;
			PlatesSprites = new List<Sprite>();
			foreach(var book_id in books_in_progress)
			{
				AvailableBookInfo book = serv_m.getBookInfoByID(book_id);
				Sprite plate_sprite = book.PreviewInfo.GetSliderBanner();
				PlatesSprites.Add(plate_sprite);
			}
			PlatesCount = PlatesSprites.Count;
		}
		else if (Mode == EMainSliderMode.PromoteOffers)
		{
			// offers_ctrl cannot be null here, because this mode is only chosen when it has an
			// active offer.
			List<string> books_active_offers = offers_ctrl.GetBooksListWithActiveOffers();
			SlidersBookIDs = books_active_offers;
			PlatesSprites = new List<Sprite>();
			SlidersStyleExceptions = new List<BOfferUISliderData>();
			ServerManager serv_m = GameController.instance.ServerM;
			if (serv_m == null)
				return;
			foreach(var book_id in books_active_offers)
			{
				AvailableBookInfo book = serv_m.getBookInfoByID(book_id);
				BOfferGameData offer = offers_ctrl.GetActiveOfferForThisBook(book_id);
				// The style record supplies the plate background and text styling;
				// SlidersStyleExceptions stays index-aligned with PlatesSprites for FillPlate.
				BOfferUISliderData slider_style_exception = book.PreviewInfo.GetSliderOfferData(offer.SpriteName, offer.ViewFilename);
				
				SlidersStyleExceptions.Add(slider_style_exception);
				
				Sprite plate_sprite = slider_style_exception.SlideBckg;
				PlatesSprites.Add(plate_sprite);
			}
			PlatesCount = PlatesSprites.Count;
		}
		
		SlideShowActive = PlatesCount > 1;
		
		// Plates and dots from an earlier Launch are destroyed first, so Launch can run again.
		if (GeneratedPlates != null)
			for(int i=0; i<GeneratedPlates.Count; i++)
				Destroy(GeneratedPlates[i].gameObject);
		
		if (DuplicatedBlackPoints != null)
			for(int i=0; i<DuplicatedBlackPoints.Count; i++)
				Destroy(DuplicatedBlackPoints[i]);
		
		DuplicatedBlackPoints = new List<GameObject>();
		GeneratedPlates = new List<RectTransform>();
		CurrentPlateIndex = 0;
		LastPerfomedOffset = 0;
		ForcedOffset = 0;
		SlideshowTimer = 0;
		// The pattern stays hidden; only its duplicates are shown.
		PlatePattern.gameObject.SetActiveRecursively(false);
		
		// A VIP player with no books in progress has no plates to show.
		if (PlatesCount == 0)
			return;
		
		RegenerateSliderPlates();
		UpdateWhitePointPosition();
	}
	
	public void FingerDown()
	{
		if (!SlideShowActive)
			return;
		
		// A touch during an animation starts no drag; it only arms BlockSlideHappened for the next
		// click.
		if (SlideCoroutine != null)
		{
			BlockSlideHappened = true;
			BlockSlideHappenedTimer = 1f;
			return;
		}
		
		FingerActive = true;
		FingerStartPos = Input.mousePosition;
		FingerLastPos = FingerStartPos;
	}
	
	public void FingerUp()
	{
		Debug.Log("FingerUp");
		if (!SlideShowActive)
			return;
		
		if (!FingerActive)
			return;
		
		FingerActive = false;
		
		// With no drag past 1% of the screen, ForcedOffset is 0, so no slide runs and the tap is
		// left to FingerClick.
		if (ForcedOffset != 0)
		{
			float normalized_offset = Mathf.Abs(ForcedOffset) / GetPlateWidth();
			
			// Example: plate width 600, ForcedOffset -90 gives 0.15, so Slide(1) goes to the next
			// plate; -30 gives 0.05, so Slide(0) springs back.
			if (normalized_offset > 0.1f)
				Slide(ForcedOffset < 0 ? 1 : -1);
			else
				Slide(0);
			
			AfterSlideTimer = 0.2f;
		}
	}
	
	public void FingerCheck()
	{
		if (!SlideShowActive)
			return;
		
		if (FingerActive)
		{
			Vector2 current_mouse_pos = Input.mousePosition;
			if (current_mouse_pos != FingerLastPos)
			{
				// Measures from the start to the previous sample, so the plates trail one move
				// behind. Example: 54 px on a 1080 px screen is 0.05, so the offset is 0.05 plate
				// widths.
				float drag_promile = Mathf.Abs(FingerLastPos.x - FingerStartPos.x) / Screen.width;
				int drag_sign = FingerLastPos.x < FingerStartPos.x ? -1 : 1;
				
				float plate_width = GetPlateWidth();
				
				if (drag_promile > 0.01f)
				{
					ForcedOffset = plate_width * drag_promile * drag_sign;
					MoveAllPlatesFromStartOffset(ForcedOffset);
				}
				else
				{
					ForcedOffset = 0;
				}
				
				FingerLastPos = current_mouse_pos;
			}
		}
	}
	
	private float GetPlateWidth()
	{
		return PlatePattern.sizeDelta.x;
	}
	
	private void UpdateWhitePointPosition()
	{
		Vector2 pos = WhitePointTF.anchoredPosition;
		// Example: 5 plates at 10.5 spacing span x-21..x+21; index 2 puts the white dot at the
		// pattern's x.
		pos.x = BlackPointPatternTF.anchoredPosition.x - (PlatesCount-1)*BlackPointOffset/2 + BlackPointOffset * CurrentPlateIndex;
		WhitePointTF.anchoredPosition = pos;
	}
	
	private void MoveAllPlatesFromStartOffset(float _offset)
	{
		for(int i=0; i<GeneratedPlates.Count; i++)
		{
			RectTransform plate = GeneratedPlates[i];
			Vector2 start_pos = GeneratedPlatesStartPos[i];
			
			plate.anchoredPosition = start_pos + new Vector2(_offset, 0);
		}
	}
	
	
	private void Slide(int _offset)
	{
		List<RT_UIAnimComb> comb = new List<RT_UIAnimComb>();
		
		float width = GetPlateWidth();
		// Going past either end wraps around, e.g. index -1 becomes PlatesCount-1.
		CurrentPlateIndex += _offset;
		
		if (CurrentPlateIndex < 0)
			CurrentPlateIndex = PlatesCount-1;
		else if (CurrentPlateIndex > PlatesCount - 1)
			CurrentPlateIndex = 0;
		
		bool white_point_moved = false;
		//move plates
		comb.Add(new RT_UIAnimComb(delegate(float p)
		{
			float interpolated01 = Easings.Interpolate(p, Easings.Functions.QuadraticEaseOut);
			if (_offset != 0)
			{
				// Eases from the drag offset to one full width against _offset. Example: width
				// 600, ForcedOffset -90, _offset 1 gives -90 - 510 = -600.
				MoveAllPlatesFromStartOffset(ForcedOffset + (width - Mathf.Abs(ForcedOffset)) * interpolated01 * -_offset);
			}
			else
			{
				// Slide(0) eases the plates back from ForcedOffset to their start positions.
				MoveAllPlatesFromStartOffset(ForcedOffset - ForcedOffset * interpolated01);
			}
			
			// The white dot jumps once, when the eased progress passes halfway.
			if (interpolated01 > 0.5f && !white_point_moved)
			{
				UpdateWhitePointPosition();
				white_point_moved = true;
			}
			
		}, 0, 0.5f));
		
		SlideCoroutine = StartCoroutine( AnimHelper.PlanAnimCombination( comb, delegate()
		{
			LastPerfomedOffset = _offset;
			// The plates now sit one width over; regenerating re-snapshots them, so the shifted
			// positions become the new base and the drag offset can reset to 0.
			RegenerateSliderPlates();
			ForcedOffset = 0;
			SlideshowTimer = 0;
			SlideCoroutine = null;
		}));
	}
	
	private void RegenerateSliderPlates()
	{
		// Neighbours wrap; with two plates, prev and next are the same index.
		int prev_plate_index = CurrentPlateIndex - 1;
		int next_plate_index = CurrentPlateIndex + 1;
		
		if (prev_plate_index < 0)
			prev_plate_index = PlatesCount-1;
		
		if (next_plate_index > PlatesCount - 1)
			next_plate_index = 0;
		
		int[] plates_to_show = new int[] {prev_plate_index, CurrentPlateIndex, next_plate_index} ;
		
		
		// On the first build, plates go at -width, 0 and +width from the pattern, with one dot per
		// plate.
		if (GeneratedPlates.Count == 0)
		{
			for(int i=0; i<plates_to_show.Length; i++)
			{
				RectTransform new_plate = HelpUI.DuplicateTF(PlatePattern);
				new_plate.gameObject.SetActiveRecursively(true);
				new_plate.anchoredPosition += Vector2.right * (i-1) * PlatePattern.sizeDelta.x;
				FillPlate(plates_to_show[i], new_plate);
				GeneratedPlates.Add(new_plate);
			}
			
			BlackPointPatternTF.gameObject.SetActive(true);
			float bp_start_pos_x = BlackPointPatternTF.anchoredPosition.x;
			float bp_offset = BlackPointOffset;
			bp_start_pos_x -= (PlatesCount-1) * BlackPointOffset/2;
			for(int i=0; i<PlatesCount; i++)
			{
				RectTransform new_bp = HelpUI.DuplicateTF(BlackPointPatternTF);
				Vector2 new_bp_pos = new_bp.anchoredPosition;
				new_bp_pos.x = bp_start_pos_x + i * bp_offset;
				new_bp.anchoredPosition = new_bp_pos;
				DuplicatedBlackPoints.Add(new_bp.gameObject);
				
				new_bp.SetSiblingIndex(BlackPointPatternTF.GetSiblingIndex());
			}
			BlackPointPatternTF.gameObject.SetActive(false);
		}
		else if (LastPerfomedOffset != 0)
		{
			RectTransform new_plate = HelpUI.DuplicateTF(PlatePattern);
			new_plate.gameObject.SetActiveRecursively(true);
			// After Slide(-1) the new plate goes on the left; after Slide(1) on the right. The
			// plate at the opposite end is destroyed, and the other two are kept.
			new_plate.anchoredPosition += Vector2.right * (LastPerfomedOffset == -1 ? -1 : 1) * PlatePattern.sizeDelta.x;
			int index_to_place = LastPerfomedOffset == -1 ? 0 : 2;
			FillPlate(plates_to_show[index_to_place], new_plate);
			
			if (LastPerfomedOffset == -1)
			{
				Destroy(GeneratedPlates[2].gameObject);
				GeneratedPlates.RemoveAt(2);
				GeneratedPlates.Insert(0, new_plate);
			}
			else
			{
				Destroy(GeneratedPlates[0].gameObject);
				GeneratedPlates.RemoveAt(0);
				GeneratedPlates.Add(new_plate);
			}
		}
		
		GeneratedPlatesStartPos = new List<Vector2>();
		for(int i=0; i<GeneratedPlates.Count; i++)
		{
			GeneratedPlatesStartPos.Add(GeneratedPlates[i].anchoredPosition);
		}
		
		// Cleared so that a later call with plates present does not recycle again.
		LastPerfomedOffset = 0;
	}
	
	public void FingerClick()
	{
		// Ignores the tap that ends a swipe.
		if (AfterSlideTimer > 0f)
			return;
		
		if (BlockSlideHappened)
		{
			BlockSlideHappened = false;
			if (BlockSlideHappenedTimer < 0.8f)
			{
				BlockSlideHappenedTimer = 0f;
				return;
			}
		}
		
		Debug.Log("FingerClick");
		SoundC.Play(GameSoundE.M_DefaultClick);
		
		string current_slider_bookid = string.Empty;
		switch(Mode)
		{
			case EMainSliderMode.PromoteVIP:
				GameController.instance.MenuUI.VIPUI.Open(EVIPWindowReferer.MainScreen);
				break;
			case EMainSliderMode.PromoteVIPStories:
				// SlidersBookIDs follows the same order as the sprites built in Launch, so
				// CurrentPlateIndex picks the shown book.
				current_slider_bookid = SlidersBookIDs[CurrentPlateIndex];
				GameController.instance.MenuUI.PreBookUI.Open(current_slider_bookid, false);
				break;
			
			case EMainSliderMode.PromoteOffers:
				current_slider_bookid = SlidersBookIDs[CurrentPlateIndex];
				GameController.instance.MenuUI.PreBookUI.OpenOfferWindowFromSlider(current_slider_bookid);
				break;
		}
	}
	
	#region construct_plate
	//Turn all others off / set text
	//Depends on mode
	private void FillPlate(int _index, RectTransform _plate)
	{
		// One-based, e.g. plate 0 reads the keys ending in "1".
		string index_str = (_index + 1).ToString();
		
		Image img_comp = _plate.gameObject.GetComponent<Image>();
		img_comp.sprite = PlatesSprites[_index];
		
		Transform mode_object_that_should_spread = null;
		
		// Every plate needs a child named after each enum value plus "Mode"; all except the
		// current mode's are destroyed.
		var modes = System.Enum.GetValues(typeof(EMainSliderMode)) as EMainSliderMode[];
		foreach(var mode in modes)
		{
			Transform mode_object = _plate.Find(mode.ToString() + "Mode");
			
			if (mode == Mode)
				mode_object_that_should_spread = mode_object;
			else
				Destroy(mode_object.gameObject);
		}
		
		if (Mode == EMainSliderMode.PromoteVIP)
		{
			Text title = HelpUI.ChildTxt(mode_object_that_should_spread, "OfferTitle");
			Text description = HelpUI.ChildTxt(mode_object_that_should_spread, "OfferDescription");
			title.text = LocalizController.instance.GetGeneralDictString("VIPSubsriptionOfferTitle" + index_str);
			description.text = LocalizController.instance.GetGeneralDictString("VIPSubsriptionOfferDescription" + index_str);
		}
		else if (Mode == EMainSliderMode.PromoteVIPStories)
		{
			string book_id = SlidersBookIDs[_index];
			AvailableBookInfo book = GameController.instance.ServerM.getBookInfoByID(book_id);
			string updates_weekly_text = string.Empty;
			if (book != null)
			{
				// If the book's info is not found, the label stays empty.
				updates_weekly_text = Localiz.GetUpdatesWeeklyLabel(book.UpdateWeeklyDays, false);
			}
			
			Text next_updates_text = HelpUI.ChildTxt(mode_object_that_should_spread, "OfferDescription");
			next_updates_text.text = updates_weekly_text;
		}
		else if (Mode == EMainSliderMode.PromoteOffers)
		{
			Text title = HelpUI.ChildTxt(mode_object_that_should_spread, "OfferTitle");
			Text description = HelpUI.ChildTxt(mode_object_that_should_spread, "OfferDescription");
			
			
			BOfferUISliderData exc_data = SlidersStyleExceptions[_index];
			title.font = description.font = exc_data.Font;
			
			title.text = Localiz.G("BookOfferTitle");
			title.color = exc_data.ViewJSON.SMainTextColor;
			description.text = Localiz.G("BookOfferDescription");
			description.color = exc_data.ViewJSON.SDescTextColor;
			
			// The outline is added only when the style gives a visible outline colour.
			if (exc_data.ViewJSON.SDescOutlineColor.a > 0)
			{
				Outline outline = description.gameObject.AddComponent<Outline>();
				outline.effectColor = exc_data.ViewJSON.SDescOutlineColor;
				outline.effectDistance = Vector2.one * 2;
				outline.useGraphicAlpha = true;
			}
		}
	}
	#endregion
	
	void Update()
	{
		if (!IsActive)
			return;
		
		if (BlockSlideHappenedTimer > 0f)
			BlockSlideHappenedTimer -= Time.deltaTime;
		
		if (AfterSlideTimer > 0f)
			AfterSlideTimer -= Time.deltaTime;
		
		// Auto-advance pauses while dragging or animating; Slide's completion resets the timer.
		if (SlideShowActive && !FingerActive && SlideCoroutine == null)
		{
			SlideshowTimer += Time.deltaTime;
			if (SlideshowTimer > 2.5f)
			{
				SlideshowTimer = 0;
				Slide(1);
			}
		}
		
		
		// Drag polling runs here, so it stops with IsActive.
		FingerCheck();
	}
	
	public void Stop()
	{
		// Stops timers, auto-advance and drag polling; the plates stay on screen.
		IsActive = false;
	}
}
