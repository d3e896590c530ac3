/*
 * Turns a deep-link URL into a command for AppManager. The URI host becomes the command name and
 * the query string becomes a name-to-value map. An empty URL, or a link with no host, adds
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavoTo;

public class DeeplinksManager : SingletonMonoBehaviour<DeeplinksManager>
{

    void Start()
    {
    }

    public void ParseLink(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        var uri = new Uri(url);

        // result: subdir
        var command = uri.Host;

        // result: query string (after starting symbol "?")
        var query = uri.Query.TrimStart(new char[] { '?' });
        var queryParam = new Dictionary<string, string>();

        if (0 < query.Length)
        {
            // Example: "?a=1&b" gives a="1" and b=null, and "a=x=y" keeps only "x". A repeated
            // name makes ToDictionary throw.
            queryParam = query.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p.Length <= 1 ? null : Uri.UnescapeDataString(p[1]));
        }

        if (!string.IsNullOrEmpty(command))
        {
            AppManager.Instance.AddCommand(command, queryParam);
        }
    }

    public void onDeeplink(string deeplink)
    {
    }
}
