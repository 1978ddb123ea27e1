/*
 * Browser transport for the backend adapter. It builds JavaScript strings for
 * Application.ExternalEval that call the page's CallBackend function or a socket.io socket. C#
 * callbacks are registered with MessageListener, whose returned names the page uses to call back.
 * OnReady opens the socket and routes its events to handlers that resend filters, report
 * connection state or forward pushes. API calls, server time and the backend config all go through
 * CallBackend with a listener for the reply.
 */
using System.Collections.Specialized;
using System.Text;
using UnityEngine;
using SimpleJSON;
using System;
using System.Globalization;

partial class HTML5Adapter : GenericAdapter
{
    protected override void OnReady()
    {
        var handleConnectName = MessageListener.Create(handleConnect);
        var handleDisconnectName = MessageListener.Create(handleDisconnect);

        var handleFilterReceivedName = MessageListener.Create(handleFilterReceived);
        var handleReceiveName = MessageListener.Create(handleReceive);
                
        // The socket URL is the configured one with its socket.io/ segment removed; SendFilters
        // later emits on this same socket name.
        string jsCall = @"
            var socket = io.connect(""" + escapeJs(SocketURL.Replace("socket.io/", string.Empty)) + @""");
            socket.on(""connect"", function(){InvokeUnityMessage(""" + handleConnectName + @""");});
            socket.on(""disconnect"", function(){InvokeUnityMessage(""" + handleDisconnectName + @""");});
            socket.on(""filterReceived"", function(){InvokeUnityMessage(""" + handleFilterReceivedName + @""");});
            socket.on(""receive"", function(data){InvokeUnityMessage(""" + handleReceiveName + @""", [data]);});
        ";
        Application.ExternalEval(jsCall);
    }

    protected override void SendToApi(RequestInfo info)
    {
        // Params become a flat JSON object of string values, so a=1 and b=x give
        // {"a":"1","b":"x"}. Keys and values are escaped so quotes or newlines stay inside the
        // string literals.
        var requestParamsFormatted = new StringBuilder("{");

        foreach (var key in info.requestParams.AllKeys)
        {
            // A length above 1 means an entry already follows the brace, so each pair after the
            // first gets a comma.
            if (requestParamsFormatted.Length > 1) requestParamsFormatted.Append(",");
            requestParamsFormatted.Append("\"" + escapeJs(key) + "\":\"" + escapeJs(info.requestParams[key]) + "\"");
        }

        requestParamsFormatted.Append("}");

        // The listener hands the raw reply text, together with the original request, to
        // ReceiveAPIResponse.
        var handleResult = MessageListener.Create(
            (string response) =>
            {
                ReceiveAPIResponse(info, response);
            }
        );
        
        string jsCall = "CallBackend(\"" + escapeJs(ApiURL) + "\"," + requestParamsFormatted.ToString() + ",\"" + handleResult + "\");";

        Application.ExternalEval(jsCall);
    }

    /// <summary>
    /// Null becomes empty. Backslashes are escaped first, so the ones added for quotes and line
    /// breaks are not doubled; for example, a"b becomes a\"b. U+2028 and U+2029 are escaped because
    /// JavaScript has treated them as line terminators.
    /// </summary>
    static string escapeJs(string value)
    {
        if (value == null) return string.Empty;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
    }

    
    public override void SendFilters(NameValueCollection filters)
    {
        // The base handling runs first. FilterData's text is pasted into the script as is, so it
        // must already be a valid JavaScript expression.
        base.SendFilters(filters);

        // send filter to socket
        Application.ExternalEval("socket.emit(\"filter\","+FilterData(filters)+");");
    }

    public override void RequestServerTime(Action<double> callback)
    {
        var handleResponse = MessageListener.Create(
            (response) =>
            {
                if (callback != null)
                {
                    // The time endpoint answers with a bare number; a failed request or any other
                    // text gives NaN, which the backend takes as a failed sync.
                    double time;
                    callback(double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out time) ? time : double.NaN);
                }
            }
        );

        Application.ExternalEval("CallBackend(\"" + escapeJs(TimeURL) + "\", {},\"" + handleResponse + "\");");
    }

    protected override void LoadBackendConfig(Action<BackendConfig> callback)
    {
        loadFrameworks();

        var handleResult = MessageListener.Create(
            (response) =>
            {
                    // The reply is a comma-separated list with all whitespace stripped. Its first
                    // three entries are read, in order, as the API, time and socket URLs, so it
                    // must hold at least three.
                    string[] urls = response.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty).Split(',');
                    if (callback != null)
                    {
                        callback(new BackendConfig()
                        {
                            ApiURL = urls[0],
                            TimeURL = urls[1],
                            SocketURL = urls[2]
                        });
                    }
            }
        );

        // Country, language and payment platform are escaped into the JSON object sent with the
        // config request.
        string paramsString = @"{
            ""country"": """ + escapeJs(Root.I.LanguageManager.Country) + @""",
            ""language"": """ + escapeJs(Root.I.LanguageManager.Language) + @""",
            ""platform"": """ + escapeJs(Root.I.Payment.Platform) + @""",
            ""version"": """ + 1 + @"""
        }";

        // The server-info URL comes from the SERVERINFO_URL environment variable, with a built-in
        // default when it is unset.
        Application.ExternalEval("CallBackend(\"" + (Environment.GetEnvironmentVariable("SERVERINFO_URL") ?? "http://api.backend.example/serverinfo.php") + "\", "+paramsString+",\"" + handleResult + "\");");
    }

    // called by brower over js function
    void handleReceive(string data)
    {
        // Each socket receive payload is parsed as JSON and passed to the shared push dispatch.
        JSONNode node = JSON.Parse(data);
        ReceivePush(node);
    }

    void handleFilterReceived()
    {
        // The connection counts as established only once the filterReceived event arrives, not at
        // socket connect.
        NotifyConnect();
    }

    // called by html5 socket
    void handleConnect()
    {
        // Filters are resent on every socket connect, including reconnects.
        SendFilters();
    }

    void handleDisconnect()
    {
        NotifyDisconnect();
    }
}
