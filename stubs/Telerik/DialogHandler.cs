// Stand-in for the rich-text editor library's dialog pages: the page that serves the editor's
// dialogs and the file browser it shows over a content provider, in plain HTML forms.
// Written from the plug-in's calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using Telerik.Web.UI.FileExplorer;
using Telerik.Web.UI.Widgets;

namespace Telerik.Web.UI
{
	public static class DialogHandlerNoSession
	{
		internal static string Serialize(DialogParameters parameters)
		{
			// The parameters travel as plain JSON in the dp value of the address, unlike the
			// library, which encrypts the dialog parameters it puts there.
			return new JavaScriptSerializer().Serialize(parameters.Values);
		}

		/// <summary>
		/// The parameters the editor put in the dialog's address; null when it has none.
		/// </summary>
		public static DialogParameters GetDialogParameters(Page page)
		{
			string data = page.Request.QueryString["dp"];
			if (string.IsNullOrEmpty(data))
			{
				return null;
			}
			DialogParameters parameters = new DialogParameters();
			foreach (KeyValuePair<string, object> entry in new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(data))
			{
				ArrayList list = entry.Value as ArrayList;
				parameters[entry.Key] = list == null ? entry.Value : list.ToArray(typeof(string));
			}
			return parameters;
		}
	}

	/// <summary>
	/// The page behind the editor's dialog address. A request with a checkHandler value only
	/// answers that the handler is there.
	/// </summary>
	public class DialogHandler : Page
	{
		private FileBrowser _browser;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!string.IsNullOrEmpty(Request.QueryString["checkHandler"]))
			{
				Response.ContentType = "text/plain";
				Response.Write("DialogHandler");
				Response.End();
				return;
			}

			DialogParameters parameters = DialogHandlerNoSession.GetDialogParameters(this);
			string typeName = parameters == null ? null : (string)parameters["FileBrowserContentProviderTypeName"];
			if (string.IsNullOrEmpty(typeName))
			{
				return;
			}
			string[] viewPaths = (string[])parameters["ViewPaths"];
			FileBrowserContentProvider provider = (FileBrowserContentProvider)Activator.CreateInstance(Type.GetType(typeName, true),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { Context, (string[])parameters["SearchPatterns"], viewPaths, (string[])parameters["UploadPaths"], (string[])parameters["DeletePaths"], string.Empty, string.Empty },
				null);
			_browser = new FileBrowser(this, provider, Request.QueryString["DialogName"]);
			_browser.Process();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<!DOCTYPE html><html><head><title>{0}</title></head><body>", HttpUtility.HtmlEncode(Request.QueryString["DialogName"]));
			if (_browser != null)
			{
				_browser.Render(writer);
			}
			writer.Write("</body></html>");
		}
	}
}

namespace Telerik.Web.UI.FileExplorer
{
	/// <summary>
	/// The file browser of a file manager dialog: lists the view paths' folders and files, opens
	/// a file, and uploads, creates folders, deletes, moves and renames where the provider allows.
	/// The image editor dialog also resizes images and saves them through the provider.
	/// </summary>
	public class FileBrowser
	{
		private readonly Page _page;
		private readonly FileBrowserContentProvider _provider;
		private readonly string _dialogName;
		private string _message = string.Empty;

		public FileBrowser(Page page, FileBrowserContentProvider provider, string dialogName)
		{
			_page = page;
			_provider = provider;
			_dialogName = dialogName;
		}

		private HttpRequest Request
		{
			get { return _page.Request; }
		}

		private string CurrentPath
		{
			get { return Request["path"] ?? (_provider.ViewPaths.Length > 0 ? _provider.ViewPaths[0].TrimEnd('/') + "/" : string.Empty); }
		}

		/// <summary>
		/// Carries out what the request asks: opening a file, or the posted change.
		/// </summary>
		public void Process()
		{
			string open = Request.QueryString["open"];
			if (!string.IsNullOrEmpty(open))
			{
				Stream stream = _provider.GetFile(open);
				if (stream == null)
				{
					_message = "FileNotFound";
					return;
				}
				HttpResponse response = _page.Response;
				response.Clear();
				response.ContentType = MimeMapping.GetMimeMapping(open);
				response.AddHeader("Content-Disposition", "inline; filename=" + _provider.GetFileName(open));
				byte[] content = new byte[stream.Length];
				stream.Read(content, 0, content.Length);
				response.OutputStream.Write(content, 0, content.Length);
				response.End();
				return;
			}
			if (Request.HttpMethod != "POST")
			{
				return;
			}

			string path = CurrentPath;
			string item = Request.Form["item"];
			switch (Request.Form["command"])
			{
				case "upload":
					HttpPostedFile file = Request.Files["file"];
					if (!_provider.CheckWritePermissions(path))
					{
						_message = "NoPermissionsToUpload";
					}
					else if (file != null && file.ContentLength > 0)
					{
						UploadedFile uploaded = UploadedFile.FromHttpPostedFile(file);
						_message = _provider.StoreFile(uploaded, path, uploaded.FileName);
					}
					break;
				case "newfolder":
					string name = Request.Form["name"];
					_message = string.IsNullOrWhiteSpace(name) ? "EmptyFolderName" : _provider.CheckWritePermissions(path) ? _provider.CreateDirectory(path, name) : "NoPermissionsToCreateFolder";
					break;
				case "delete":
					if (!_provider.CheckDeletePermissions(item.EndsWith("/") ? item : _provider.GetPath(item)))
					{
						_message = "NoPermissionsToDelete";
					}
					else
					{
						_message = item.EndsWith("/") ? _provider.DeleteDirectory(item) : _provider.DeleteFile(item);
					}
					break;
				case "move":
					string target = Request.Form["target"];
					_message = item.EndsWith("/") ? _provider.MoveDirectory(item, target) : _provider.MoveFile(item, target);
					break;
				case "resize":
					_message = Resize(item, int.Parse(Request.Form["width"]), int.Parse(Request.Form["height"]));
					break;
			}
		}

		private string Resize(string url, int width, int height)
		{
			Stream stream = _provider.GetFile(url);
			if (stream == null)
			{
				return "FileNotFound";
			}
			using (Image image = Image.FromStream(stream))
			using (Bitmap bitmap = new Bitmap(image, width, height))
			{
				ImageFormat format = image.RawFormat.Equals(ImageFormat.Jpeg) ? ImageFormat.Jpeg : image.RawFormat.Equals(ImageFormat.Gif) ? ImageFormat.Gif : ImageFormat.Png;
				return _provider.StoreBitmap(bitmap, url, format);
			}
		}

		private string Link(string name, string value, string text)
		{
			string url = _page.Request.Path + "?DialogName=" + HttpUtility.UrlEncode(_dialogName) + "&dp=" + HttpUtility.UrlEncode(Request.QueryString["dp"]) + "&" + name + "=" + HttpUtility.UrlEncode(value);
			return string.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(url), HttpUtility.HtmlEncode(text));
		}

		private string Form(string command, string item, string fields, string button)
		{
			return string.Format("<form method=\"post\" enctype=\"multipart/form-data\" style=\"display:inline\"><input type=\"hidden\" name=\"command\" value=\"{0}\" /><input type=\"hidden\" name=\"item\" value=\"{1}\" />{2}<input type=\"submit\" value=\"{3}\" /></form>",
				command, HttpUtility.HtmlAttributeEncode(item), fields, button);
		}

		public void Render(HtmlTextWriter writer)
		{
			writer.Write("<h1>{0}</h1>", HttpUtility.HtmlEncode(_dialogName));
			if (!string.IsNullOrEmpty(_message))
			{
				writer.Write("<p class=\"message\">{0}</p>", HttpUtility.HtmlEncode(_message));
			}

			writer.Write("<ul class=\"tree\">");
			foreach (string viewPath in _provider.ViewPaths)
			{
				DirectoryItem root = _provider.ResolveRootDirectoryAsTree(viewPath);
				if (root == null)
				{
					continue;
				}
				writer.Write("<li>{0}<ul>", root.FullPath.Length > 0 ? Link("path", root.FullPath, root.Name) : HttpUtility.HtmlEncode(root.Name));
				foreach (DirectoryItem child in root.Directories)
				{
					writer.Write("<li>{0}</li>", Link("path", child.FullPath, child.Name));
				}
				writer.Write("</ul></li>");
			}
			writer.Write("</ul>");

			string path = CurrentPath;
			DirectoryItem current = path.Length > 0 && _provider.CheckReadPermissions(path) ? _provider.ResolveDirectory(path) : null;
			if (current == null)
			{
				return;
			}
			string move = "<input name=\"target\" />";
			bool canDelete = (current.Permissions & PathPermissions.Delete) != 0;
			writer.Write("<h2 class=\"path\">{0}</h2><table class=\"files\">", HttpUtility.HtmlEncode(current.FullPath));
			foreach (DirectoryItem folder in current.Directories)
			{
				writer.Write("<tr><td>{0}/</td><td></td><td>{1}{2}</td></tr>", Link("path", folder.FullPath, folder.Name),
					canDelete ? Form("delete", folder.FullPath, string.Empty, "Delete") : string.Empty, Form("move", folder.FullPath, move, "Move/Rename"));
			}
			foreach (FileItem file in current.Files)
			{
				writer.Write("<tr><td>{0}</td><td>{1}</td><td>{2}{3}{4}</td></tr>", Link("open", file.Url, file.Name), file.Length,
					canDelete ? Form("delete", file.Url, string.Empty, "Delete") : string.Empty, Form("move", file.Url, move, "Move/Rename"),
					_dialogName == "ImageEditor" ? Form("resize", file.Url, "<input name=\"width\" size=\"4\" />x<input name=\"height\" size=\"4\" />", "Resize") : string.Empty);
			}
			writer.Write("</table>");
			if ((current.Permissions & PathPermissions.Upload) != 0)
			{
				writer.Write(Form("upload", string.Empty, "<input type=\"file\" name=\"file\" />", "Upload"));
				if (_provider.CanCreateDirectory)
				{
					writer.Write(Form("newfolder", string.Empty, "<input name=\"name\" />", "New Folder"));
				}
			}
		}
	}
}

namespace Telerik.WebControls.Dialogs
{
	using Telerik.Web.UI;

	/// <summary>
	/// The older dialog page: its parameters are those of the request, read as the dialog
	/// handler reads them.
	/// </summary>
	public class DialogLoaderSession : Page
	{
		private DialogParameters _parameters;

		protected DialogParameters DialogParameters
		{
			get
			{
				if (_parameters == null)
				{
					_parameters = DialogHandlerNoSession.GetDialogParameters(this) ?? new DialogParameters();
				}
				return _parameters;
			}
		}
	}

	public class DialogLoaderJavascript : DialogLoaderSession
	{
	}
}
