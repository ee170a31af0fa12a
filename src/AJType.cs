//  Type of a story object (AJObj.EType); written by name in the exported JSON

public enum AJType
{
	Root = 0,
	Dialogue = 1,
	DialogueFragment = 2,
	Instruction = 3,
	Condition = 4,
	Jump = 5,
	Parking = 6,
	Location = 7,
	Entity = 8
}
