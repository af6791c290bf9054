using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Example;
using Microsoft.SharePoint;
using Telerik.SharePoint;
using Telerik.Web.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The example site, served in-process by the example host in its own application domain.
	/// </summary>
	public class Site : MarshalByRefObject
	{
		private static Site _instance;
		private Host _host;

		public static Site Instance
		{
			get
			{
				if (_instance == null)
				{
					string root = Host.FindSourceRoot(AppDomain.CurrentDomain.BaseDirectory);
					_instance = Host.Start<Site>(root, typeof(Host), typeof(SPSite), typeof(RadEditor), typeof(SPRadEditor), typeof(Site));
					_instance.Setup(root);
				}
				return _instance;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Setup(string root)
		{
			_host = new Host();
			_host.Setup(root);
		}

		public Response Process(string verb, string url, string contentType, byte[] body)
		{
			return _host.Process(verb, url, "127.0.0.1:8080", contentType, body);
		}

		/// <summary>
		/// Runs <paramref name="code"/> in the site's domain; what it throws comes back as text.
		/// </summary>
		public string Run(Func<string, string> code, string argument)
		{
			try
			{
				return code(argument);
			}
			catch (Exception e)
			{
				throw new Exception(e.ToString());
			}
		}
	}
}

namespace Tests
{
	/// <summary>
	/// Requests as a browser makes them.
	/// </summary>
	public static class Browser
	{
		public static Response Get(string url)
		{
			return Site.Instance.Process("GET", url, null, null);
		}

		/// <summary>
		/// Posts the form of <paramref name="page"/>: its inputs and text areas as they are, then
		/// the name and value pairs given.
		/// </summary>
		public static Response Post(string url, string page, params string[] values)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input type=\"(?:hidden|text)\" name=\"([^\"]+)\"(?:[^>]*? value=\"([^\"]*)\")?[^>]*>"))
			{
				fields[input.Groups[1].Value] = HttpUtility.HtmlDecode(input.Groups[2].Value);
			}
			foreach (Match textarea in Regex.Matches(page, "<textarea[^>]* name=\"([^\"]+)\"[^>]*>([^<]*)</textarea>"))
			{
				fields[textarea.Groups[1].Value] = HttpUtility.HtmlDecode(textarea.Groups[2].Value);
			}
			for (int i = 0; i < values.Length; i += 2)
			{
				fields[values[i]] = values[i + 1];
			}
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in fields)
			{
				body.Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value)).Append('&');
			}
			return Site.Instance.Process("POST", url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
		}

		/// <summary>
		/// Posts a multipart form: the name and value pairs, and a file when a name is given.
		/// </summary>
		public static Response PostFile(string url, string fileName, byte[] content, params string[] values)
		{
			string boundary = "----boundary";
			StringBuilder head = new StringBuilder();
			for (int i = 0; i < values.Length; i += 2)
			{
				head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, values[i], values[i + 1]);
			}
			head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, fileName);
			List<byte> body = new List<byte>(Encoding.UTF8.GetBytes(head.ToString()));
			body.AddRange(content);
			body.AddRange(Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n"));
			return Site.Instance.Process("POST", url, "multipart/form-data; boundary=" + boundary, body.ToArray());
		}

		/// <summary>
		/// Runs <paramref name="test"/> with a feature activated on the features page.
		/// </summary>
		public static void WithFeature(string manifest, Action test)
		{
			Feature(manifest, "Activate");
			try
			{
				test();
			}
			finally
			{
				Feature(manifest, "Deactivate");
			}
		}

		/// <summary>
		/// Presses a button of a feature on the features page.
		/// </summary>
		public static string Feature(string manifest, string action)
		{
			return Post("/Features.aspx", string.Empty, "manifest", manifest, "action", action).Text;
		}
	}
}
