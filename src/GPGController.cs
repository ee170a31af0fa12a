/*
 * Google Play Games: signs the player in and hands the cloud save, when there is one, to the callback.
 */
using System;
using UnityEngine;
using GooglePlayGames;

public class GPGController : MonoBehaviour
{
    public void Initialize(Action<string> _cloud_save_loaded)
    {
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.Instance.Authenticate((_success) =>
        {
            if (!_success)
            {
                return;
            }

            PlayGamesPlatform.Instance.LoadCloudSave((_found, _text) =>
            {
                if (_found)
                {
                    _cloud_save_loaded(_text);
                }
            });
        });
    }
}
