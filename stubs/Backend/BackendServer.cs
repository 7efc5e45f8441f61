// Stand-in for the game's server: a small HTTP server on 127.0.0.1. POST /login {deviceId} gives the
// device's user id; POST /save {userId, save} keeps the save with the higher stamp and answers with the
// save it keeps. Everything is kept in memory. The host starts it; it holds no static state.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public class BackendServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();

		/// <summary>User id of each device.</summary>
		public readonly ConcurrentDictionary<string, string> Users = new ConcurrentDictionary<string, string>();

		/// <summary>The save kept for each user id.</summary>
		public readonly ConcurrentDictionary<string, JObject> Saves = new ConcurrentDictionary<string, JObject>();

		public string Url { get; private set; }

		public BackendServer(int port)
		{
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			Task.Run(Serve);
		}

		/// <summary>A server on a free port.</summary>
		public static BackendServer OnFreePort()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return new BackendServer(port);
		}

		async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				int status = 200;
				JObject answer;
				try
				{
					JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
					answer = Handle(context.Request.Url.AbsolutePath, request, ref status);
				}
				catch (Exception e)
				{
					status = 400;
					answer = new JObject { ["error"] = e.Message };
				}
				byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		JObject Handle(string path, JObject request, ref int status)
		{
			if (path == "/login")
			{
				string deviceId = (string)request["deviceId"];
				if (string.IsNullOrEmpty(deviceId)) throw new ArgumentException("deviceId missing");
				return new JObject { ["userId"] = Users.GetOrAdd(deviceId, d => "user" + (Users.Count + 1)) };
			}
			if (path == "/save")
			{
				string userId = (string)request["userId"];
				var save = (JObject)request["save"];
				if (!Users.Values.Contains(userId) || save == null)
				{
					status = 403;
					return new JObject { ["error"] = "unknown user" };
				}
				JObject kept = Saves.AddOrUpdate(userId, save, (u, old) => (long)save["stamp"] > (long)old["stamp"] ? save : old);
				return new JObject { ["save"] = kept };
			}
			status = 404;
			return new JObject { ["error"] = "no such call" };
		}

		public void Dispose()
		{
			_listener.Stop();
			_listener.Close();
		}
	}
}
