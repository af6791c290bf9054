// The host's part of the example: SharePoint's place, taken by a small program. It lays out the
// site in a temporary folder, runs it through ASP.NET in an application domain of its own, and
// sets up there what a SharePoint install would have.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint.Utilities;

namespace Example
{
	/// <summary>
	/// What a request got back.
	/// </summary>
	[Serializable]
	public class Response
	{
		public int Status;
		public NameValueCollection Headers = new NameValueCollection();
		public byte[] Body;

		public string Text
		{
			get { return System.Text.Encoding.UTF8.GetString(Body); }
		}
	}

	/// <summary>
	/// A request handed to ASP.NET, with its body, and the response it writes.
	/// </summary>
	public class WorkerRequest : SimpleWorkerRequest
	{
		private readonly string _page;
		private readonly string _verb;
		private readonly string _host;
		private readonly string _contentType;
		private readonly byte[] _body;
		private readonly MemoryStream _output = new MemoryStream();
		internal readonly Response Response = new Response();
		internal readonly System.Threading.ManualResetEvent Ended = new System.Threading.ManualResetEvent(false);

		public WorkerRequest(string page, string query, string verb, string host, string contentType, byte[] body)
			: base(page, query, TextWriter.Null)
		{
			_page = page;
			_verb = verb;
			_host = host;
			_contentType = contentType;
			_body = body ?? new byte[0];
			Response.Status = 200;
		}

		// The page's path is all of the URL's path: it may name a folder.
		public override string GetUriPath() { return "/" + _page; }
		public override string GetFilePath() { return "/" + _page; }
		public override string GetPathInfo() { return string.Empty; }
		public override string GetFilePathTranslated() { return Path.Combine(GetAppPathTranslated(), _page); }
		public override string GetRawUrl() { return "/" + _page + (GetQueryString().Length > 0 ? "?" + GetQueryString() : string.Empty); }
		public override string GetHttpVerbName() { return _verb; }
		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override int GetPreloadedEntityBodyLength() { return _body.Length; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override string GetServerName() { return _host.Split(':')[0]; }
		public override int GetLocalPort() { return _host.Contains(":") ? int.Parse(_host.Split(':')[1]) : 80; }

		public override string GetKnownRequestHeader(int index)
		{
			switch (index)
			{
				case HeaderContentType: return _contentType;
				case HeaderContentLength: return _body.Length.ToString();
				case HeaderHost: return _host;
				default: return base.GetKnownRequestHeader(index);
			}
		}

		public override void SendStatus(int statusCode, string statusDescription) { Response.Status = statusCode; }
		public override void SendKnownResponseHeader(int index, string value) { Response.Headers[GetKnownResponseHeaderName(index)] = value; }
		public override void SendUnknownResponseHeader(string name, string value) { Response.Headers[name] = value; }
		public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (FileStream file = File.OpenRead(filename))
			{
				file.Seek(offset, SeekOrigin.Begin);
				byte[] data = new byte[length < 0 ? file.Length - offset : length];
				file.Read(data, 0, data.Length);
				_output.Write(data, 0, data.Length);
			}
		}

		public override void EndOfRequest()
		{
			Response.Body = _output.ToArray();
			Ended.Set();
		}
	}

	/// <summary>
	/// Lives in the site's application domain: serves its requests.
	/// </summary>
	public class Host : MarshalByRefObject
	{
		/// <summary>
		/// The hive folder of SharePoint's control templates, as the receivers compute it.
		/// </summary>
		public static string ControlTemplates
		{
			get { return Path.GetFullPath(SPUtility.GetGenericSetupPath(@"TEMPLATE\CONTROLTEMPLATES").Replace('\\', '/')); }
		}

		/// <summary>
		/// The folder of the checkout, found above <paramref name="start"/>.
		/// </summary>
		public static string FindSourceRoot(string start)
		{
			string folder = start;
			while (!Directory.Exists(Path.Combine(folder, "src", "Resources")))
			{
				folder = Path.GetDirectoryName(folder);
			}
			return folder;
		}

		/// <summary>
		/// Lays out the site in a new temporary folder (its pages, the plug-in's resources, the
		/// control templates of the hive, the assemblies in bin) and starts ASP.NET over it.
		/// </summary>
		public static T Start<T>(string sourceRoot, params Type[] binTypes) where T : MarshalByRefObject
		{
			// The stand-in writes the site's web.config: ASP.NET must not restart on it.
			Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
			string site = Path.Combine(Path.GetTempPath(), "radeditor-example-" + System.Diagnostics.Process.GetCurrentProcess().Id + "-" + typeof(T).Name);
			Copy(Path.Combine(sourceRoot, "example", "site"), site);
			Copy(Path.Combine(sourceRoot, "src", "Resources"), Path.Combine(site, "wpresources", "RadEditorSharePoint", "Resources"));
			Directory.CreateDirectory(ControlTemplates);
			string templates = Path.Combine(site, "_controltemplates");
			if (!Directory.Exists(templates))
			{
				System.Diagnostics.Process.Start("ln", string.Format("-s \"{0}\" \"{1}\"", ControlTemplates, templates)).WaitForExit();
			}
			Directory.CreateDirectory(Path.Combine(site, "bin"));
			foreach (Type type in binTypes)
			{
				File.Copy(type.Assembly.Location, Path.Combine(site, "bin", Path.GetFileName(type.Assembly.Location)), true);
			}
			return (T)ApplicationHost.CreateApplicationHost(typeof(T), "/", site);
		}

		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			}
			foreach (string folder in Directory.GetDirectories(from))
			{
				Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Setup(string sourceRoot)
		{
			SampleSite.Create(sourceRoot);
		}

		/// <summary>
		/// Serves one request: <paramref name="url"/> is server-relative, with its query.
		/// </summary>
		public Response Process(string verb, string url, string host, string contentType, byte[] body)
		{
			string[] parts = url.Split(new char[] { '?' }, 2);
			WorkerRequest request = new WorkerRequest(parts[0].TrimStart('/'), parts.Length > 1 ? parts[1] : string.Empty, verb, host, contentType, body);
			HttpRuntime.ProcessRequest(request);
			request.Ended.WaitOne();
			return request.Response;
		}
	}
}
