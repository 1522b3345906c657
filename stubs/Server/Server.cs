// Stand-in for the game's server: a small HTTP server on 127.0.0.1 answering the commands the game sends
// (a POST to .../commands/ whose JSON body is {method, api, header, params}) from a data file of its own:
// getEnvars, readMessages, logEvents and getContent. Every answer is {"header": the request's header,
// "params": {...}}; an unknown command, or content it does not hold, is an HTTP error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

public class GameServer
{
	private HttpListener listener = new HttpListener ();
	private JsonData data;
	private string eventsFile;

	/// <summary>Each request received, as {"path", "authorization", "body"}.</summary>
	public List<JsonData> requests = new List<JsonData> ();
	public List<JsonData> events = new List<JsonData> ();

	public GameServer (int port, JsonData data, string eventsFile)
	{
		this.data = data;
		this.eventsFile = eventsFile;
		listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
		listener.Start ();
		new Thread (Serve) { IsBackground = true }.Start ();
	}

	public static void Main (string[] args)
	{
		string dataFile = args.Length > 1 ? args [1] : Path.Combine (AppContext.BaseDirectory, "data.json");
		new GameServer (int.Parse (args [0]), JsonMapper.ToObject (File.ReadAllText (dataFile)), args.Length > 2 ? args [2] : "events.json");
		Console.WriteLine ("Server stand-in listening on http://127.0.0.1:" + args [0] + "/");
		Thread.Sleep (Timeout.Infinite);
	}

	public void Stop ()
	{
		listener.Close ();
	}

	private void Serve ()
	{
		while (true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext ();
			} catch (Exception) {
				return;
			}
			try {
				Handle (context);
			} catch (Exception e) {
				Console.WriteLine ("Server: " + e.Message);
			}
		}
	}

	private void Handle (HttpListenerContext context)
	{
		JsonData request = JsonMapper.ToObject (new StreamReader (context.Request.InputStream).ReadToEnd ());
		string path = context.Request.Url.AbsolutePath;
		JsonData received = new JsonData ();
		received ["path"] = path;
		received ["authorization"] = context.Request.Headers ["Authorization"];
		received ["body"] = request;
		requests.Add (received);
		Console.WriteLine ("Server: " + path + " " + request ["method"]);
		JsonData answer = path.EndsWith ("/commands/") ? Answer ((string)request ["method"], request.ContainsKey ("params") ? request ["params"] : null) : null;
		if (answer == null) {
			context.Response.StatusCode = 404;
		} else {
			JsonData reply = new JsonData ();
			reply ["header"] = request ["header"];
			reply ["params"] = answer;
			byte[] bytes = Encoding.UTF8.GetBytes (reply.ToJson ());
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write (bytes, 0, bytes.Length);
		}
		context.Response.Close ();
	}

	private static JsonData NewJson (JsonType type)
	{
		JsonData json = new JsonData ();
		json.SetJsonType (type);
		return json;
	}

	/// <summary>
	/// The params of the answer, or null for a command or content id that it does not hold.
	/// </summary>
	private JsonData Answer (string method, JsonData parameters)
	{
		JsonData answer = NewJson (JsonType.Object);
		switch (method) {
		case "getEnvars":
			answer ["envars"] = data ["envars"];
			return answer;
		case "readMessages":
			// Each stored message of the asked types is handed out once.
			List<string> types = new List<string> ();
			for (int i = 0; i < parameters ["types"].Count; i++) {
				types.Add ((string)parameters ["types"] [i]);
			}
			JsonData messages = NewJson (JsonType.Array);
			JsonData kept = NewJson (JsonType.Array);
			for (int i = 0; i < data ["messages"].Count; i++) {
				JsonData message = data ["messages"] [i];
				(types.Contains ((string)message ["ty"]) ? messages : kept).Add (message);
			}
			data ["messages"] = kept;
			answer ["messages"] = messages;
			return answer;
		case "logEvents":
			for (int i = 0; i < parameters ["events"].Count; i++) {
				JsonData ev = parameters ["events"] [i];
				events.Add (ev);
				File.AppendAllText (eventsFile, ev.ToJson () + "\n");
				Console.WriteLine ("Server: event " + ev.ToJson ());
			}
			return answer;
		case "getContent":
			string id = (string)parameters ["id"];
			if (!data ["content"].ContainsKey (id)) {
				return null;
			}
			answer ["content"] = data ["content"] [id];
			return answer;
		}
		return null;
	}
}
