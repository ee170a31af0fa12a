/*
 * Asks the time server for the current UTC time, as milliseconds since 1900-01-01 in the response
 * text. Runs on the TimersController, which is the only caller.
 */
using System;
using System.Collections;
using UnityEngine;

public class ServerTimeRequest
{
    public void StartAsync(string _url, Action<long> _response, Action<string> _error)
    {
        TimersController.Instance.StartCoroutine(Request(_url, _response, _error));
    }

    private IEnumerator Request(string _url, Action<long> _response, Action<string> _error)
    {
        WWW www = new WWW(_url);
        yield return www;

        long _mills;
        if (!string.IsNullOrEmpty(www.error))
        {
            _error(www.error);
        }
        else if (long.TryParse(www.text.Trim(), out _mills))
        {
            _response(_mills);
        }
        else
        {
            _error("wrong time format: " + www.text);
        }
    }
}
