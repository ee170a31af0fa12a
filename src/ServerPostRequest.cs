/*
 * An HTTP POST of a receipt to a validator, run in a coroutine on the GameController. The Google
 * Play validator also needs the product id, which goes in the query string.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class ServerPostRequest
{
    public void StartAsync(string _url, string _data, Action<string> _response, Action<string> _error, string _item_id)
    {
        if (!string.IsNullOrEmpty(_item_id))
        {
            _url += "?product_id=" + Uri.EscapeDataString(_item_id);
        }

        GameController.instance.StartCoroutine(Request(_url, _data, _response, _error));
    }

    private IEnumerator Request(string _url, string _data, Action<string> _response, Action<string> _error)
    {
        WWW www = new WWW(_url, Encoding.UTF8.GetBytes(_data));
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
