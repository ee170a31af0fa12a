/*
 * Shows the start-up screen with a fill bar that GameController advances, and the first-story
 * chooser whose buttons forward the pick to GameController. Closing slides the top and bottom
 * panels apart before hiding the root. Open scales the root by screen aspect first, and isOpened
 * stays true until the closing animation finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameLoadingScreenUI : MonoBehaviour
{
    public GameObject RootGO;
    public RectTransform TopPanel;
    public RectTransform BottomPanel;
    public Image FillLine;
    public RectTransform ChooseFirstStoryWindow;

    private bool isOpenedState = false;

    #region Opening/Closing

    public void Open()
    {
        Adapt();

        RootGO.SetActiveRecursively(true);
        SetLoadingLevel(0);

        isOpenedState = true;
    }

    /// <summary>
    /// The scale is the screen's height-to-width ratio divided by 4:3; a 1920 by 1080 portrait
    /// screen gives 1.778 / 1.333, about 1.33.
    /// </summary>
    private void Adapt()
    {
        const float perfect_aspect = (320 / 240f);             //1,333333333333

        float _my_aspect = (float)Screen.height / (float)Screen.width;
        float _my_aspect_height = perfect_aspect / _my_aspect;
        float _my_aspect_multiplier = 1f / _my_aspect_height;

        RootGO.transform.localScale = (new Vector3(_my_aspect_multiplier, _my_aspect_multiplier, _my_aspect_multiplier));
    }

    public void SetLoadingLevel(float _value)
    {
        FillLine.fillAmount = _value;
    }

    /// <summary>
    /// Hides the fill bar's parent, then fills the window's title, "or" label and both button
    /// captions from the general localisation dictionary.
    /// </summary>
    public void OpenChooseFirstStoryWindow()
    {
        FillLine.transform.parent.gameObject.SetActive(false);
        ChooseFirstStoryWindow.gameObject.SetActiveRecursively(true);

        HelpUI.ChildTxt(ChooseFirstStoryWindow, "Title").text = LocalizController.instance.GetGeneralDictString(
            "ChooseFirstStoryTitle");

        HelpUI.ChildTxt(ChooseFirstStoryWindow, "OrLabel").text = LocalizController.instance.GetGeneralDictString(
            "ChooseFirstStoryOrLabel");

        HelpUI.ChildTxt(ChooseFirstStoryWindow.transform.Find("FantasyButton"), "Text").text =
            LocalizController.instance.GetGeneralDictString("ChooseFirstStoryFantasy");

        HelpUI.ChildTxt(ChooseFirstStoryWindow.transform.Find("AdventureButton"), "Text").text =
            LocalizController.instance.GetGeneralDictString("ChooseFirstStoryAdventure");
    }

    public void CloseChooseFirstStoryWindow()
    {
        ChooseFirstStoryWindow.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Forwards the choice unchanged; GameController maps 0 to Shism_1 and any other value to
    /// Paradise_1.
    /// </summary>
    public void ChooseFirstStoryHandler(int _id)
    {
        GameController.instance.ChooseFirstStoryHandler(_id);
    }

    public void Close()
    {
        FillLine.transform.parent.gameObject.SetActive(false);
        List<RT_UIAnimComb> _anims = new List<RT_UIAnimComb>();
        Vector2 _top_panel_start = TopPanel.anchoredPosition;
        Vector2 _btm_panel_start = BottomPanel.anchoredPosition;

        // Eased progress moves the top panel up and the bottom panel down by up to 400 units from
        // where they started.
        _anims.Add(new RT_UIAnimComb((p) =>
        {
            float _new_p = Easings.CubicEaseIn(p);

            TopPanel.anchoredPosition = _top_panel_start + new Vector2(0, (_new_p) * 400);
            BottomPanel.anchoredPosition = _btm_panel_start - new Vector2(0, (_new_p) * 400);
        },
            0.1f,
            1f));

        StartCoroutine(AnimHelper.PlanAnimCombination(_anims, () =>
        {
            isOpenedState = false;

            RootGO.SetActive(false);
        }));
    }

    #endregion

    #region Misc

    public bool isOpened()
    {
        return isOpenedState;
    }

    #endregion
}
