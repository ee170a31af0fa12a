/*
 * Holds the on-screen state of a dialogue menu. Each button's sprites swap with its state, and
 * ChoiceUIData scales the buttons and fires a choice's handler. A press records the active choice
 * and shrinks its button, and Choose releases it, which enlarges the button and calls its handler.
 * Destroy removes the buttons together with any linked objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class ChoiceInteractableOject {
  public Image ImageComp;

  public Sprite[] States;

  public ChoiceInteractableOject(Image _im_comp, Sprite _idle, Sprite _pressed, Sprite _released) {
    this.ImageComp = _im_comp;
    // The sprite order must match ChoiceEntryUIState (idle, pressed, released), because SetState
    // indexes this array with the state's integer value.
    this.States = new Sprite[3] { _idle, _pressed, _released };
  }

  public void SetState(ChoiceEntryUIState _state) {
    this.ImageComp.sprite = this.States[(int) _state];
  }
}

public class ChoiceUIEntry {
  public GameObject RootGO;

  public System.Action Handler;

  private List<ChoiceInteractableOject> InteractableObjects;

  public ChoiceUIEntry(GameObject _entry_go, List<ChoiceInteractableOject> _int_objects, System.Action _handler) {
    this.Handler = _handler;
    this.InteractableObjects = _int_objects;
    this.RootGO = _entry_go;
  }

  public void SetState(ChoiceEntryUIState _state) {
    // Every sprite-bearing part of the button switches state together.
    for(int i = 0; i < this.InteractableObjects.Count; i++) {
      this.InteractableObjects[i].SetState(_state);
    }
  }
}

public class ChoiceUIData {
  private List<ChoiceUIEntry> Entries;

  private List<GameObject> LinkedObjects;

  /// <summary>
  /// Index of the button currently held down, or -1 when none is.
  /// </summary>
  private int ActiveChoice = -1;

  public ChoiceUIData() {
    this.Entries = new List<ChoiceUIEntry>();
    this.LinkedObjects = new List<GameObject>();
  }

  public void AddChoice(ChoiceUIEntry _entry) {
    this.Entries.Add(_entry);
  }

  public void AddLinkedObj(GameObject _obj) {
    this.LinkedObjects.Add(_obj);
  }

  /// <summary>
  /// Does nothing unless a press is pending, so a release without a prior press never calls a
  /// handler.
  /// </summary>
  public void Choose() {
    if(this.ActiveChoice != -1) {
      this.SetState(this.ActiveChoice, ChoiceEntryUIState.Released);
    }
  }

  public void SetState(int _id, ChoiceEntryUIState _state) {
    for(int i = 0; i < this.Entries.Count; i++) {
      // All buttons go back to normal size first. Only the target is then set to 0.98 when pressed
      // or 1.02 when released.
      Vector3 new_loc_scale = new Vector3(1f, 1f, 1f);
      if(i == _id && _state != ChoiceEntryUIState.Idle) {
        new_loc_scale = _state == ChoiceEntryUIState.Pressed ? 
          new Vector3(0.98f, 0.98f, 0.98f) : new Vector3(1.02f, 1.02f, 1.02f);
      }
      this.Entries[i].RootGO.transform.localScale = new_loc_scale;
    }
    if (_state == ChoiceEntryUIState.Pressed) {
      this.ActiveChoice = _id;
    } else {
      this.ActiveChoice = -1;
    }
    // The handler runs after ActiveChoice has been cleared, so a handler that calls Choose again
    // has no effect.
    if (_state == ChoiceEntryUIState.Released) {
      this.Entries[_id].Handler();
    }
  }

  public void Destroy() {
    for(int i = 0; i < this.Entries.Count; i++) {
      GameObject.Destroy(this.Entries[i].RootGO);
    }
    for(int i = 0; i < this.LinkedObjects.Count; i++) {
      GameObject.Destroy(this.LinkedObjects[i]);
    }
  }
}
