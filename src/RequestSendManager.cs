/*
 * Builds small JSON bodies and posts them through NetworkManager.instance. Watch time and finished
 * downloads go to addresses ending in the file id. Related-product and search clicks post a
 * product id with its position to a fixed address. Send prefixes each logged reply or error with
 * the address it posted to.
 */
using SimpleJSON;

/// <summary>
/// Fire-and-forget reports to the server; replies and failures are only logged.
/// </summary>
public static class RequestSendManager
{
    public static void sendWatched(string avFileid, int seconds)
    {
        var data = new JSONObject();
        // The seconds value is sent as a JSON number under watch_length.
        data.Add("watch_length", seconds);
        Send(NetworkManager.FILMWATCH + avFileid, data);
    }

    public static void sendDLCompleted(string avFileid)
    {
        Send(NetworkManager.DOWNLOADFINISH + avFileid, new JSONObject());
    }

    public static void sendProductRelated(string id, int counter)
    {
        Send(NetworkManager.PRODUCTRR, Position(id, counter));
    }

    public static void SearchResponse(string id, int counter)
    {
        Send(NetworkManager.SEARCHRESPONSE, Position(id, counter));
    }

    static JSONObject Position(string id, int counter)
    {
        var data = new JSONObject();
        data.Add("product", id);
        data.Add("position", counter);
        return data;
    }

    static void Send(string add, JSONObject data)
    {
        NetworkManager.instance.Post(add, data.ToString(), (text) =>
        {
            UtilityClass.Log(add + " " + text);
        }, (err) =>
        {
            UtilityClass.Log(add + " " + err);
        });
    }
}
