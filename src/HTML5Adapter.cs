/*
 * Injects JavaScript into the hosting web page once per process: a CallBackend function that
 * relays each POST's response text to a named Unity listener, plus the Socket.IO client script
 * when no io object exists yet. The constructor triggers the injection, and the finalizer closes
 * the page's socket.
 */
using UnityEngine;
using System;
using Assets.intern.scripts.backend;
using Newtonsoft.Json;

partial class HTML5Adapter : GenericAdapter
{
    public HTML5Adapter(Assets.intern.scripts.backend.Backend backend, Action ready)
        : base(backend, ready)
    {
        loadFrameworks();
    }

    /// <summary>
    /// Static, so all instances share it and only the first one injects the script.
    /// </summary>
    static bool frameworksLoaded = false;

    /// <summary>
    /// Gives the page CallBackend, which posts the params form-encoded and answers the listener
    /// with the response text, and the Socket.IO client script from the server serving the page.
    /// </summary>
    private void loadFrameworks()
    {
        if (frameworksLoaded) return;
        // Set before evaluating, so a failing ExternalEval is never retried.
        frameworksLoaded = true;

        // Completion at readyState 4 includes HTTP errors, so the listener also receives error
        // bodies or empty text.
        Application.ExternalEval(@"
            function CallBackend(url, params, listenerName)
            {
                var body = [];
                for (var key in params) body.push(encodeURIComponent(key) + '=' + encodeURIComponent(params[key]));
                var request = new XMLHttpRequest();
                request.open('POST', url, true);
                request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
                request.onreadystatechange = function()
                {
                    if (request.readyState == 4) InvokeUnityMessage(listenerName, [request.responseText]);
                };
                request.send(body.join('&'));
            }

            if (typeof io == 'undefined')
            {
                var script = document.createElement('script');
                script.src = '/socket.io/socket.io.js';
                document.head.appendChild(script);
            }
        ");
    }

    /// <summary>
    /// Runs whenever the garbage collector finalizes an instance, so timing varies, and every
    /// instance closes the same page-level socket.
    /// </summary>
    ~HTML5Adapter()
    {
        Application.ExternalEval("socket.close();");
    }
}
