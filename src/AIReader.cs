/*
 * Automatically plays through every branch of a story chapter as a depth-first search over choice
 * points, driving a BookController. When a new choice appears it is pushed onto Stack and its
 * snapshot is restored; when that same choice shows again after the restore, the option at the
 * point's NextChoice is played. At a chapter end or finished jump, exhausted points are popped
 * into PassedChoices, the top point advances and restores its snapshot, and an empty stack closes
 * the book. Update counts Timer down and calls BC.Continue when it runs out, and the handlers set
 * Timer to pace this. StartReading must run first, since it creates the lists and finds the
 * BookController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One search node: the choice's root id, the snapshot to return to, the index of the option to try
/// next, the option count, and whether the option is picked through ChooseChoiceEntryHandler or
/// FlowPlayer.Play.
/// </summary>
public class ChoicePoint
{
    public string RootAID;
    public StorySnapshot Snapshot;
    public int NextChoice;
    public int ChoicesCount;
    public bool Simple;

    public ChoicePoint(bool _simple, string _root_aid, StorySnapshot _snapshot, int _choices_count)
    {
        NextChoice = 0;
        RootAID = _root_aid;
        Snapshot = _snapshot;
        ChoicesCount = _choices_count;
        Simple = _simple;
    }

    /// <summary>
    /// Only restores the snapshot; the option at NextChoice is played once the restore brings this
    /// choice back to ChoiceHasBeenShownHandler.
    /// </summary>
    public void PlayNextChoice(BookController _bc)
    {
        _bc.AIReaderLoadSnapshot(Snapshot);
    }
}

public class AIReader : MonoBehaviour {
    static private AIReader instance = null;

    private BookController BC;

    private float Timer;

    private ChoicePoint CurrentChoicePoint;

    /// <summary>
    /// Path of open choice points, from the outermost at index 0 to the one being explored at the
    /// end.
    /// </summary>
    private List<ChoicePoint> Stack;

    [HideInInspector]
    public bool Working;//instead of uninteractive point turn on AIReader

    [HideInInspector]
    public bool ViewerMode;

    private List<string> AIDsWhichHaveBeenRead;

    /// <summary>
    /// Root ids whose options have all been tried.
    /// </summary>
    private List<string> PassedChoices;

    public static AIReader Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        AIDsWhichHaveBeenRead = new List<string>();
    }

    public bool isActive()
    {
        return Working;
    }

	public void StartReading()
    {
        if (!Working)
        {
            return;
        }

        Debug.Log("!AIR StartReading");
        Stack = new List<ChoicePoint>();
        CurrentChoicePoint = null;
        PassedChoices = new List<string>();
        AIDsWhichHaveBeenRead = new List<string>();
        BC = FindObjectOfType<BookController>();
        // The first Continue fires about one second of frames later.
        Timer = 1.0f;
    }

    public void ChoiceHasBeenShownHandler(bool _simple, string _root_aid, StorySnapshot _snapshot, int _choices_count)
    {
        if(!Working)
        {
            return;
        }
        // Zero stops Update from calling Continue while the choice is handled.
        Timer = 0.0f;
        Debug.Log("!AIR ChoiceHasBeenShownHandler");
        //skip choice points that have already been fully explored
        if (PassedChoices.Contains(_root_aid))
        {
            // A fully explored choice counts as the end of a branch, so the reader backtracks to
            // the next untried option instead of walking it again.
            EndChapterOrFinishJumpHandler();
            return;
        }

        StartCoroutine(GameController.instance.DelaySmth(() =>
        {
            //if task is show choicepoint which is shown first step back
            if (CurrentChoicePoint != null && _root_aid == CurrentChoicePoint.RootAID)
            {
                if (CurrentChoicePoint.Simple)
                {
                    BC.ChooseChoiceEntryHandler(CurrentChoicePoint.NextChoice, false);
                } else
                {
                    BC.FlowPlayer.Play(CurrentChoicePoint.NextChoice);
                }
            }
            else//else add to stack new choicepoint and go into it's snapshot
            {
                ChoicePoint cp = new ChoicePoint(_simple, _root_aid, _snapshot, _choices_count);
                CurrentChoicePoint = cp;
                Stack.Add(cp);
                cp.PlayNextChoice(BC);
            }
            return;
        }, ViewerMode ? 1.0f : 0.03f));
        
    }

    /// <summary>
    /// The first call for an id records it and returns false; later calls return true and stop the
    /// Continue countdown. It returns true when not working.
    /// </summary>
    public bool HasDFBeenShown(string _aid)
    {
        if (!Working)
        {
            return true;
        }
        Debug.Log("!AIR DFCheckHandler");

        if (!AIDsWhichHaveBeenRead.Contains(_aid))
        {
            AIDsWhichHaveBeenRead.Add(_aid);
            return false;
        }

        Timer = 0.0f;
        return true;
    }

    public void DFHasBeenShownHandler()
    {
        if (!Working)
        {
            return;
        }
        Debug.Log("!AIR DFHasBeenShownHandler");
        // The next Continue comes after 0.5 s in ViewerMode, 0.03 s otherwise.
        Timer = ViewerMode ? 0.5f : 0.03f;
    }

    public void EndChapterOrFinishJumpHandler()
    {
        if (!Working)
        {
            return;
        }
        Timer = 0.0f;

        //throw out all choice points whose last choice has already been played
        while (Stack.Count > 0 && Stack[Stack.Count - 1].ChoicesCount - 1 == Stack[Stack.Count - 1].NextChoice)
        {
            PassedChoices.Add(Stack[Stack.Count - 1].RootAID);
            Stack.RemoveAt(Stack.Count - 1);
        }

        if (Stack.Count > 0)
        {
            // The advanced option is played when the restored snapshot shows this choice again.
            Stack[Stack.Count - 1].NextChoice++;
            CurrentChoicePoint = Stack[Stack.Count - 1];
            CurrentChoicePoint.PlayNextChoice(BC);
        }
        else
        {
            // An empty stack means every branch of the chapter has been read.
            Debug.Log("!AIR Chapter is finished");
            BC.IncCurrentChapter();
            BC.CloseBook(true);
            BC.NullCurrentChoice();
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        if (!Working)
        {
            return;
        }

        if (Timer > 0.0f)
        {
            Timer -= Time.deltaTime;
            if (Timer <= 0.0f)
            {
                if (BC != null)
                {
                    Timer = 0.0f;
                    Debug.Log("!AIR CONTINUE");
                    BC.Continue();
                }  
            }
        }

        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Input.GetKeyUp(KeyCode.I))
            {
                BC.IncCurrentChapter();
                BC.CloseBook(true);
            }
        }
    }
}
