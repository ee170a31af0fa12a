/*
 * An HTTP GET run in a coroutine on the GameController; hands over the response text or the error.
 */
using System;
using System.Collections;
using UnityEngine;

public class ServerGetRequest
{
    public void StartAsync(string _url, Action<string> _response, Action<string> _error)
    {
        GameController.instance.StartCoroutine(Request(_url, _response, _error));
    }

    private IEnumerator Request(string _url, Action<string> _response, Action<string> _error)
    {
        WWW www = new WWW(_url);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            _response(www.text);
        }
        else
        {
            _error(www.error);
        }
    }
}
