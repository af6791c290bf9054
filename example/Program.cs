// The host's part of the example: serves the site on 127.0.0.1.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using Microsoft.SharePoint;
using Telerik.SharePoint;
using Telerik.Web.UI;

namespace Example
{
	/// <summary>
	/// Serves the example site over HTTP on the loopback address. It finds the checkout, starts the
	/// site's own ASP.NET application domain through Host and fills it with sample content. It then
	/// answers each HttpListener request by passing its verb, raw URL, Host header, content type
	/// and body to Host.Process, and copying back the status, headers and body. Requests are
	/// handled one at a time on this thread.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			// The first argument wins over the Port app setting; int.Parse throws when neither
			// holds a number.
			int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"]);
			string sourceRoot = Host.FindSourceRoot(AppDomain.CurrentDomain.BaseDirectory);
			Host host = Host.Start<Host>(sourceRoot, typeof(Host), typeof(SPSite), typeof(RadEditor), typeof(SPRadEditor));
			host.Setup(sourceRoot);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("Serving the example on http://127.0.0.1:{0}/Default.aspx", port);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					MemoryStream body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					Response response = host.Process(context.Request.HttpMethod, context.Request.RawUrl, context.Request.Headers["Host"], context.Request.ContentType, body.ToArray());
					context.Response.StatusCode = response.Status;
					foreach (string name in response.Headers)
					{
						// These framing headers are left to the listener, which writes the body
						// itself.
						if (name != "Content-Length" && name != "Transfer-Encoding" && name != "Connection" && name != "Keep-Alive")
						{
							context.Response.AddHeader(name, response.Headers[name]);
						}
					}
					context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
				}
				catch (Exception e)
				{
					// A browser that left before the answer came, or a failed request.
					Console.WriteLine(e.Message);
					context.Response.Abort();
					// The response is already aborted, so the Close below is skipped.
					continue;
				}
				context.Response.Close();
			}
		}
	}
}
