//  Enums of the dialogue choices and their entries

//  CommonEntry and WithoutCondition are other names of Normal
public enum EChoiceEntryType
{
	Normal = 0,
	WithCondition = 1,
	WithPrice = 2,
	WithMultiCondition = 3,
	CommonEntry = Normal,
	WithoutCondition = Normal
}

//  Same order as the signs { "==", "!=", "<=", "<", ">=", ">" } of ACondition and ChoiceEntry
public enum EChoiceEntryCompareType
{
	Equal = 0,
	NonEqual = 1,
	LessOrEqual = 2,
	Less = 3,
	MoreOrEqual = 4,
	More = 5
}

//  Same order as the signs { "-=", "+=" } of ChoiceEntryWithPrice
public enum EChoiceEntryPriceType
{
	Variations = 0,
	Increase = 1
}

//  Default is another name of Normal
public enum EDialogChoiceType
{
	Normal = 0,
	WithTimer = 1,
	Default = Normal
}

//  Indexes the sprites { idle, pressed, released } of ChoiceInteractableOject
public enum ChoiceEntryUIState
{
	Idle = 0,
	Pressed = 1,
	Released = 2
}
