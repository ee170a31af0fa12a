/*
 * Defines the data shapes read from the exported story JSON, plus a component that walks the story
 * graph built from them. AJFlowPlayer holds two dictionaries: every object of the current chapter
 * keyed by Id, and integer story variables keyed by "Namespace.Variable". Start must run first,
 * then Init, then LoadChapterObjects, then Load: Init fills the variables and sets the callbacks,
 * and Load needs the object dictionary. Every move, whether from Load, Play or ReplayCurrentObj,
 * goes through SetCurrentObj, which rebuilds the branch list and fires the branch and pause
 * callbacks in that order. ApplyInstruction changes variables, clamping karma to its limits and
 * currency to zero or more.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class AJNamespace
{
	// Fields
	public string Namespace;
	public string Description;
	public List<AJVariable> Variables;
}


[Serializable]
public class AJVariable
{
	// Fields
	public string Variable;
	/// <summary>
	/// Init reads only "Integer" and "Boolean" here; any other type is logged as an error and
	/// stored as 0.
	/// </summary>
	public string Type;
	/// <summary>
	/// Kept as text and parsed by Init with int.Parse or bool.Parse, so a malformed value throws a
	/// FormatException during Init.
	/// </summary>
	public string Value;
	public string Description;
}

[Serializable]
public class AJPackage
{
	// Fields
	public string Name;
	public string Description;
	public bool IsDefaultPackage;
	public List<AJObj> Models;
}

[Serializable]
public class AJFile
{
	// Fields
	public List<AJNamespace> GlobalVariables;
	public List<AJPackage> Packages;
}


[Serializable]
public class AJObj
{
	// Fields
	public string Type;
    public AJType EType;
	public AJObjProps Properties;

    public override string ToString()
    {
        return Properties.Id + " " + Properties.DisplayName + " " + Type;
    }
}

[Serializable]
public class AJConnection
{
	// Fields
	public string Label;
	public string TargetPin;
	[JsonProperty("Target")]
	public string Target;
}


[Serializable]
public class AJPin
{
	// Fields
	public string Text;
	[JsonProperty("Id")]
	public string Id;
	public string Owner;
	public List<AJConnection> Connections;
}
[Serializable]
public class AJObjProps
{
	// Fields
	public string TechnicalName;
	[JsonProperty("Id")]
	public string Id;
	public string DisplayName;
	public string Parent;
	public List<string> Attachments;
	public Color Color;
	public string Text;
	public string ExternalId;
	public string ShortId;
	public List<AJPin> InputPins;
	public List<AJPin> OutputPins;
	public string MenuText;
	public string StageDirections;
	public string Speaker;
	public string Expression;

    //Jump
    [JsonProperty("TargetPin")]
    public string TargetPin;
    [JsonProperty("Target")]
    public  string Target;
}


[System.Serializable]
public class AJLinkerOutputBase
{
    public List<AJNamespace> GlobalVariables;
    public List<AJObj> SharedObjs;
}

[System.Serializable]
public class AJLinkerOutputChapterFlow
{
    public List<AJObj> Objects;
}

[System.Serializable]
public class AJMetaCharacterData
{
    public string AID;
    public string DisplayName;
    public string ClothesVariableName;
    public string AtlasFileName;
    public string BaseNameInAtlas;
}

[System.Serializable]
public class AJMetaLocationData
{
    public string AID;
    public int ID;
    public string DisplayName;
    public string SpriteName;
    public string SoundIdleName;
}

/// <summary>
/// Names and IDs are kept in parallel lists, and AddCh and AddLoc append to both lists together, so
/// index i of a name list pairs with index i of its ID list.
/// </summary>
public class AJChapterAsset
{
    //Для инфы из Articy по ассетам глав (локации + персонажи)
    public int ChapterN;
    public List<string> CharacterIDs;
    public List<string> CharacterNames; //для дебага
    public List<string> LocationIDs;
    public List<string> LocationNames; //для дебага
    
    public AJChapterAsset(int _chapter_n)
    {
        ChapterN = _chapter_n;
        CharacterIDs = new List<string>();
        LocationIDs = new List<string>();
        CharacterNames = new List<string>();
        LocationNames = new List<string>();
    }

    public void AddCh(string _name, string _aid)
    {
        CharacterNames.Add(_name);
        CharacterIDs.Add(_aid);
    }

    public void AddLoc(string _name, string _aid)
    {
        LocationNames.Add(_name);
        LocationIDs.Add(_aid);
    }
}

[System.Serializable]
public class AJGridAssetChapterJSON
{
    public List<string> CharactersIDs;
    public List<string> LocationsIDs;
	
    public AJGridAssetChapterJSON()
    {
        CharactersIDs = new List<string>();
        LocationsIDs = new List<string>();
    }
   
    /// <summary>
    /// Builds new lists so that changes to the copy's lists never reach the source; the ID strings
    /// are shared, which needs no copying because strings are immutable.
    /// </summary>
    public AJGridAssetChapterJSON Copy()
    {
        AJGridAssetChapterJSON newGridAssetChapterJSON = new AJGridAssetChapterJSON();
        newGridAssetChapterJSON.CharactersIDs.AddRange(CharactersIDs.ToArray());
        newGridAssetChapterJSON.LocationsIDs.AddRange(LocationsIDs.ToArray());
        return newGridAssetChapterJSON;
    }
}

[System.Serializable]
public class AJGridAssetJSON
{
    public List<AJGridAssetChapterJSON> Chapters;

    public AJGridAssetJSON()
    {
        Chapters = new List<AJGridAssetChapterJSON>();
    }

    /// <summary>
    /// Copies each chapter through its own Copy, so the result shares no lists with this object.
    /// </summary>
    public AJGridAssetJSON Copy()
    {
        AJGridAssetJSON newGridAssetJSON = new AJGridAssetJSON();
        foreach (AJGridAssetChapterJSON chapter in Chapters)
        {
            newGridAssetJSON.Chapters.Add(chapter.Copy());
        }
        return newGridAssetJSON;
    }
}

[System.Serializable]
public class AJLocalizInJSONFile
{
	public Dictionary<string, string> Data;
}

public class AJFlowPlayer : MonoBehaviour
{
    public static AJFlowPlayer instance = null;

    public Dictionary<string, AJObj> ObjectsList;
    /// <summary>
    /// ObscuredInt converts implicitly to and from int, which is how every method below reads and
    /// writes these values.
    /// </summary>
    public Dictionary<string, ObscuredInt> GlobalVariablesList;

    private AJObj CurrentObj;
    /// <summary>
    /// Rebuilt on every SetCurrentObj; for objects other than Condition and Jump, Play picks the
    /// next object from this list by index.
    /// </summary>
    private List<AJObj> CurrentObjBranches;

    private System.Action<AJObj> OnFlowPlayerPausedHandler;
    private System.Action<List<AJObj>> OnBranchesUpdatedHandler;

    BundlesController BC;
   
    BookController DC;

    void Start()
    {
        if (instance == null) instance = this;
        else if (instance != this) { Destroy(this.gameObject); return; }

        // Init and LoadChapterObjects read data through BC, so they need Start to have run first.
        BC = BundlesController.instance;
    }

    public void Init(string _book_id, BookController _dc, System.Action<AJObj> _onFlowPlayerPaused, System.Action<List<AJObj>> _onBranchesUpdated, SafeCurrenciesData _currencies)
    {
        DC = _dc;

        OnFlowPlayerPausedHandler = _onFlowPlayerPaused;
        OnBranchesUpdatedHandler = _onBranchesUpdated;
        
        GlobalVariablesList = new Dictionary<string, ObscuredInt>();       

        AJLinkerOutputBase BaseJSON = BC.GetBaseJSONFile();

        // Keys are built as namespace plus "." plus variable name; the same key format is used by
        // UpdateBookVariables, ApplyInstruction and the "Currency." checks.
        foreach (AJNamespace _namespace in BaseJSON.GlobalVariables)
        {
            foreach (AJVariable var in _namespace.Variables)
            {
                int currValue = 0;
                if (var.Type == "Integer")
                {
                    currValue = int.Parse(var.Value);
                }
                else if (var.Type == "Boolean")
                {
                    // Booleans are stored as 1 for true and 0 for false, so all variables share
                    // one integer dictionary.
                    currValue = bool.Parse(var.Value) ? 1 : 0;
                } else
                {
                    Debug.LogError("UNEXPECTED VARIABLE TYPE");
                }

                // Add throws on a duplicate "Namespace.Variable" key, which stops Init partway
                // through.
                GlobalVariablesList.Add(_namespace.Namespace + "." + var.Variable, currValue);
            }
        }

        // Runs after the file values are loaded, so the live currency amounts replace whatever the
        // base file set for Currency.Keys and Currency.Premium.
        SetPremiumVars(_currencies);
    }

   public void LoadChapterObjects()
    {
        // Chapter objects and shared objects are merged into one dictionary, so a Jump or
        // connection can target either set.
        List<AJObj> ObjectsList_jsonL = BC.GetChapterFlowJSONFile().Objects;

        ObjectsList_jsonL.AddRange(BC.GetBaseJSONFile().SharedObjs);

        ObjectsList = new Dictionary<string, AJObj>();

        foreach (AJObj item in ObjectsList_jsonL)
        {
            // Add throws if a shared object has the same Id as a chapter object or as another
            // entry.
            ObjectsList.Add(item.Properties.Id, item);
        }
    }

    public void Load(string _entry_id)
    {
        try
        {
            // An Id missing from ObjectsList throws KeyNotFoundException, which is passed to
            // BookLoadSolver with the book and chapter and then thrown again.
            SetCurrentObj(ObjectsList[_entry_id]);
        }
        catch (Exception e)
        {
            BookLoadSolver.Activate(DC.BookID, new LoadBookException(DC.BookID, DC.GetCurrentChapterN(), "", LoadBookExceptionTypeE.NoAObjectInBundle, e));
            throw e;
        }
    }

    public void UpdateBookVariables(Dictionary<string, int> _vars, SafeCurrenciesData _premium)
    {
        if (_vars != null)
        {
            // Only names that Init already created are overwritten; unknown names in _vars are
            // silently dropped.
            List<string> varsKeys = new List<string>(_vars.Keys);
            foreach (string a in varsKeys)
            {
                if (GlobalVariablesList.ContainsKey(a))
                {
                    GlobalVariablesList[a] = _vars[a];
                }
            }
        }
        // Runs even when _vars is null, so the currency amounts are always refreshed.
        SetPremiumVars(_premium);
    }

    public void SetPremiumVars(SafeCurrenciesData _premium)
    {
        // Before Init the dictionary does not exist, so this call does nothing.
        if (GlobalVariablesList == null) return;
        GlobalVariablesList["Currency.Keys"] = _premium.Keys;
        GlobalVariablesList["Currency.Premium"] = _premium.Diamonds;
    }

    public int[] GetPremiumVars()
    {
        // Order is fixed: index 0 is keys and index 1 is the premium currency.
        return new int[2] { GlobalVariablesList["Currency.Keys"], GlobalVariablesList["Currency.Premium"] };
    }

    public string GetCurrentObjectId()
    {
        return CurrentObj.Properties.Id;
    }

    public string GetCurrentObjectTechId()
    {
        return CurrentObj.Properties.TechnicalName;
    }

    public Dictionary<string, ObscuredInt> GetBookVariables()
    {
        return GlobalVariablesList;
    }

    void SetCurrentObj(AJObj _object)
    {
        // Reached when moving from an object whose Parent is this Dialogue back to that Dialogue.
        // Instead of entering the dialogue again, play moves on along its first output pin's first
        // connection.
        if (CurrentObj != null && _object.EType == AJType.Dialogue && CurrentObj.Properties.Parent == _object.Properties.Id)
        {
            _object = ObjectsList[_object.Properties.OutputPins[0].Connections[0].Target];
            if (_object.EType == AJType.Parking)
            {
                // If that next object is Parking, the chapter ends and CurrentObj, the branches
                // and the callbacks are all left unchanged.
                DC.EndCurrentChapter();
                return;
            }
        }
        
        CurrentObj = _object;
        CurrentObjBranches = new List<AJObj>();

        List<AJPin> _pins = _object.Properties.OutputPins;
        // Dialogue and Parking objects list their successors on their first input pin rather than
        // their output pin.
        if (_object.EType == AJType.Dialogue || _object.EType == AJType.Parking)
        {
            _pins = _object.Properties.InputPins;
        }
        // With no pins or no connections the branch list stays empty, and the callbacks still
        // fire.
        if (_pins != null && _pins.Count > 0 && _pins[0].Connections != null)
        {
            foreach (AJConnection connection in _pins[0].Connections)
            {
                CurrentObjBranches.Add(ObjectsList[connection.Target]);
            }
        }

        // Branch listeners are notified before the pause listener, so the branches are ready when
        // the pause handler runs.
        OnBranchesUpdatedHandler(CurrentObjBranches);
        OnFlowPlayerPausedHandler(_object);

    }

    public void ReplayCurrentObj()
    {
        SetCurrentObj(CurrentObj);
    }

    public void Play(int _id = 0)
    {
        if (CurrentObj.EType == AJType.Condition)
        {
            // For a Condition, _id chooses the output pin, and that pin's first connection is
            // followed.
            SetCurrentObj(ObjectsList[CurrentObj.Properties.OutputPins[_id].Connections[0].Target]);
        }
        else if (CurrentObj.EType == AJType.Jump)
        {
            //ПРО ТАРГЕТ ПИН В ДЖАМПЕ ВООБЩЕ НЕТ ДАННЫХ
            SetCurrentObj(ObjectsList[CurrentObj.Properties.Target]);
        }
        else
        {
            // A _id outside CurrentObjBranches throws ArgumentOutOfRangeException.
            SetCurrentObj(CurrentObjBranches[_id]);
        }
    }

    public string GetSpeakerDisplayName(string _id)
    {
        return ObjectsList[_id].Properties.DisplayName;
    }

    public string GetLoactionDisplayName(string _id)
    {
        return ObjectsList[_id].Properties.DisplayName;
    }

    public AJType GetETypeByID(string _id)
    {
        return ObjectsList[_id].EType;
    }

    public void ApplyInstruction(AInstruction _instr)
    {
        // An instruction naming an unknown variable throws KeyNotFoundException before anything
        // changes.
        int val = GlobalVariablesList[_instr.Variable];
        if (_instr.ActionType == DInstuctionAction.Plus)
        {
            val = val + _instr.Value;
        }
        else if (_instr.ActionType == DInstuctionAction.Minus)
        {
            val = val - _instr.Value;
        }
        else if (_instr.ActionType == DInstuctionAction.Divide)
        {
            Debug.Log("divide " + val + " to " + _instr.Value);
            // Division rounds up: 7 divided by 2 gives 3.5, stored as 4, and -7 divided by 2 gives
            // -3.5, stored as -3.
            val = Mathf.CeilToInt(val / (float)_instr.Value);
            Debug.Log("result " + val);
        }
        else
        {
            // Any action other than Plus, Minus or Divide assigns the instruction value directly.
            val = _instr.Value;
        }

        //------------
        KarmaUIInfo karmaInfo = DC.GetBookUIC().KarmaInfo;
        // The karma variable is clamped to the range 0 to TopLimit; for example, a result of 120
        // with a TopLimit of 100 is stored as 100.
        if (karmaInfo != null)
        {
            if (_instr.Variable == karmaInfo.KarmaVariable)
            {
                if (val < 0) val = 0;
                if (val > karmaInfo.TopLimit) val = karmaInfo.TopLimit;
            }
        }
        //------------
        
        //-----------
        //тот самый анти эксплоит для премиум валюты, надежно, быстро, но некрасиво
        int negativeValue = 0;
        // Any variable whose name contains "Currency." is floored at 0. For example,
        // Currency.Premium at 3 minus 5 gives -2: 0 is stored and -2 is kept for the report.
        if (_instr.Variable.Contains("Currency."))
        {
            if (val < 0)
            {
                negativeValue = val;
                val = 0;
            }
        }
        //-------

        GlobalVariablesList[_instr.Variable] = val;       

        //аналитика выполняется после установки прогресса на val.
        if (negativeValue < 0)
        {
            // The report names the current object's TechnicalName and the chapter version, and it
            // is sent only after the clamped value is stored.
            string objIdInArticyBundle = DC.FlowPlayer.GetCurrentObjectTechId();
            
            BookLoadData bld = GameController.instance.DataC.GetBookData(BC.Meta.UniqueID);
            string chapterVersion = bld.GetChapterVersion(DC.GetCurrentChapterN());

            AnalyticsC.Instance.SendNegativeVariableEvent(BC.Meta.UniqueID, chapterVersion, _instr.Variable, negativeValue, objIdInArticyBundle);
        }
    }

    public int GetVariableValueByName(string _name)
    {
        // Unknown names give 0 instead of throwing, so callers cannot tell a missing variable from
        // one set to 0.
        if (!GlobalVariablesList.ContainsKey(_name)) return 0;
        return GlobalVariablesList[_name];
    }

    //хак для опер на фоне главного меню
    public bool IsGlobalVariableExist(string _name)
    {
        return GlobalVariablesList.ContainsKey(_name);
    }
}
