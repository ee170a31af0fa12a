//  Enums of the story player: snapshots, music, opening modes and book loading errors

//  Stored in saves (StorySnapshot.Type)
public enum ESnapshotType
{
	LastDialogPhrase = 0,
	LastChapterStart = 1,
	LastCheckpoint = 2
}

//  Tracks 1..5 are loaded by their lower-case names from the BaseResources bundle
public enum EMusicType
{
	Silence = 0,
	Adventure = 1,
	Battle = 2,
	Drama = 3,
	Fear = 4,
	Romantic = 5
}

public enum BCOpeningModeE
{
	FirstLaunchOrAnotherBook = 0,
	NewChapter = 1,
	Continue = 2
}

public enum DelayedOpenOfferModeE
{
	None = 0,
	ShowOfferWindowAfterBookOpening = 1
}

public enum LoadBookExceptionTypeE
{
	FailBookLoading = 0,
	NoAObjectInBundle = 1,
	NoChapterInABundles = 2
}

//  0..3 follow the DialogueFragment colours red, green, purple, orange and the hexagons order;
//  the names are parts of the character sprite names ("<Base>_Emotions_<Name>")
public enum EChEmotion
{
	Angry = 0,
	Happy = 1,
	Sad = 2,
	Surprised = 3,
	Standart = 4
}
