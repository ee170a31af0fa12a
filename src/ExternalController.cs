/*
 * Links to outside services: the light internet check behind every online action, and the
 * Facebook SDK, whose app link may name the book a new player starts with.
 */
using System;
using UnityEngine;
using Facebook.Unity;

public class ExternalController : MonoBehaviour
{
    // Runs after GameController.Start, which sets GameController.instance, and long before the
    // catalogue arrives and the first-story chooser reads the deep link.
    void Start()
    {
        FB.Init(OnFBInitComplete);
    }

    private void OnFBInitComplete()
    {
        FB.ActivateApp();
        FB.GetAppLink(GameController.instance.DeepLinkActivated);
    }

    /// <summary>
    /// Runs _success when TimersController reaches a time server, else _fail. With _need_loading
    /// the light loading screen covers the check.
    /// </summary>
    public void LightCheckInternetWrapper(Action _success, Action _fail, bool _need_loading)
    {
        MenuUIController _menu = GameController.instance.MenuUI;
        if (_need_loading)
        {
            _menu.VisibleLightLoading(true);
        }

        TimersController.Instance.CheckInternet((_online) =>
        {
            if (_need_loading)
            {
                _menu.VisibleLightLoading(false);
            }

            if (_online)
            {
                _success();
            }
            else
            {
                _fail();
            }
        });
    }
}
