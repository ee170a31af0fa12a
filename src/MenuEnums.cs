//  Enums of the menu screens (VIP window, main slider) and of the keys controller

public enum EVIPWindowReferer
{
	MainScreen = 0,
	EndChapterWindow = 1
}

//  Member names are data: each slider plate holds a child "<Name>Mode"
public enum EMainSliderMode
{
	PromoteVIP = 0,
	PromoteVIPStories = 1,
	PromoteOffers = 2
}

public enum KeyCNeedToE
{
	None = 0,
	SetRecoveringTimer = 1,
	CheckRecoveringTimer = 2
}

public enum EKeysTimerBlockState
{
	Disabled = 0,
	Timer = 1,
	Update = 2,
	NoInternet = 3
}

public enum ReduceKeysWaitingResultE
{
	Error = 0,
	GettingTicket = 1,
	OneKeyReduced = 2
}
