using System;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;

// POSTs form fields to "<server url>/<method>" and hands the JSON answer, parsed as T, to the callback on the main
// thread. The callback always gets an Error (type None on success); failures also go to the client's error handler.
public class ApiClient
{
    private const int TIMEOUT_SECONDS = 15;
    private const int CONNECT_TIMEOUT_SECONDS = 10;

    private readonly string m_url;
    private readonly Action<Error> m_onError;

    public string url
    {
        get { return m_url; }
    }

    public ApiClient(string url, Action<Error> onError = null)
    {
        m_url = url ?? "";
        m_onError = onError;
    }

    public void CallPost<T>(string method, Action<T, Error> callback, Dictionary<string, string> header = null,
        Dictionary<string, string> parameters = null, Dictionary<string, string> fields = null)
    {
        var request = new HTTPRequest(new Uri(m_url.TrimEnd('/') + "/" + method), HTTPMethods.Post, (req, resp) => Finish(req, resp, callback));
        request.Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS);
        request.ConnectTimeout = TimeSpan.FromSeconds(CONNECT_TIMEOUT_SECONDS);
        AddAll(header, request.AddHeader);
        AddAll(parameters, request.AddField);
        AddAll(fields, request.AddField);
        request.Send();
    }

    private static void AddAll(Dictionary<string, string> values, Action<string, string> add)
    {
        if (values == null)
            return;
        foreach (var kv in values)
            add(kv.Key, kv.Value);
    }

    private void Finish<T>(HTTPRequest request, HTTPResponse response, Action<T, Error> callback)
    {
        T result = default(T);
        Error error;
        if (response == null)
        {
            string reason = request.Exception != null ? request.Exception.Message : request.State.ToString();
            error = new Error(Error.EType.Network, 0, reason, LocalizationKeys.no_server_connection.Localized());
        }
        else if (!response.IsSuccess)
        {
            string message = ServerMessage(response.DataAsText);
            error = new Error(Error.EType.Server, response.StatusCode, message, message);
        }
        else
        {
            try
            {
                result = Parse<T>(response.DataAsText);
                error = new Error();
            }
            catch (Exception e)
            {
                error = new Error(Error.EType.Parse, response.StatusCode, e.Message, LocalizationKeys.unknown_error.Localized());
            }
        }

        if (error.type != Error.EType.None && m_onError != null)
            m_onError(error);
        if (callback != null)
            callback(result, error);
    }

    // A string result is the text itself (a JSON string literal is unquoted).
    private static T Parse<T>(string text)
    {
        if (typeof(T) == typeof(string))
        {
            string trimmed = text.Trim();
            object value = trimmed.Length >= 2 && trimmed[0] == '"' ? System.Text.Json.JsonSerializer.Deserialize<string>(trimmed) : text;
            return (T)value;
        }
        return JSON.Parse<T>(text);
    }

    // Error bodies are {"code", "message"}; anything else is shown as it is.
    private static string ServerMessage(string body)
    {
        try
        {
            var answer = JSON.Parse<ServerError>(body);
            if (answer != null && !string.IsNullOrEmpty(answer.message))
                return answer.message;
        }
        catch (Exception)
        {
        }
        return body;
    }

    private class ServerError
    {
        public int code;
        public string message;
    }
}
