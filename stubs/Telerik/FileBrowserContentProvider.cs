// Stand-in for the rich-text editor library: the file browser's provider contract and items,
// written from the plug-in's calls only.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace Telerik.Web.UI.Widgets
{
	[Flags]
	public enum PathPermissions
	{
		Read = 1,
		Upload = 2,
		Delete = 4
	}

	public class FileItem
	{
		public FileItem(string name, string extension, long length, string location, string url, string tag, PathPermissions permissions)
		{
			Name = name;
			Extension = extension;
			Length = length;
			Location = location;
			Url = url;
			Tag = tag;
			Permissions = permissions;
		}

		public string Name { get; private set; }
		public string Extension { get; private set; }
		public long Length { get; private set; }
		public string Location { get; private set; }
		public string Url { get; private set; }
		public string Tag { get; private set; }
		public PathPermissions Permissions { get; private set; }
	}

	public class DirectoryItem
	{
		public DirectoryItem(string name, string location, string fullPath, string tag, PathPermissions permissions, FileItem[] files, DirectoryItem[] directories)
		{
			Name = name;
			Location = location;
			FullPath = fullPath;
			Tag = tag;
			Permissions = permissions;
			Files = files;
			Directories = directories;
		}

		public string Name { get; private set; }
		public string Location { get; private set; }
		public string FullPath { get; private set; }
		public string Tag { get; private set; }
		public PathPermissions Permissions { get; private set; }
		public FileItem[] Files { get; private set; }
		public DirectoryItem[] Directories { get; private set; }
	}

	/// <summary>
	/// Serves a file browsing dialog: the dialog page creates it by type name with the dialog's
	/// paths and calls it for every listing and change.
	/// </summary>
	public abstract class FileBrowserContentProvider
	{
		protected FileBrowserContentProvider(HttpContext context, string[] searchPatterns, string[] viewPaths, string[] uploadPaths, string[] deletePaths, string selectedUrl, string selectedItemTag)
		{
			Context = context;
			SearchPatterns = searchPatterns;
			ViewPaths = viewPaths;
			UploadPaths = uploadPaths;
			DeletePaths = deletePaths;
			SelectedUrl = selectedUrl;
			SelectedItemTag = selectedItemTag;
		}

		public HttpContext Context { get; private set; }
		public string[] SearchPatterns { get; private set; }
		public string[] ViewPaths { get; private set; }
		public string[] UploadPaths { get; private set; }
		public string[] DeletePaths { get; private set; }
		public string SelectedUrl { get; private set; }
		public string SelectedItemTag { get; private set; }

		public virtual bool CanCreateDirectory
		{
			get { return false; }
		}

		public abstract DirectoryItem ResolveRootDirectoryAsTree(string path);
		public abstract DirectoryItem ResolveDirectory(string path);
		public abstract string GetFileName(string url);
		public abstract string GetPath(string url);
		public abstract Stream GetFile(string url);
		public abstract string StoreBitmap(Bitmap bitmap, string url, ImageFormat format);
		public abstract string StoreFile(UploadedFile file, string path, string name, params string[] arguments);
		public abstract string DeleteFile(string path);
		public abstract string DeleteDirectory(string path);
		public abstract string CreateDirectory(string path, string name);
		public abstract bool CheckReadPermissions(string folderPath);
		public abstract bool CheckWritePermissions(string folderPath);
		public abstract bool CheckDeletePermissions(string folderPath);
		public abstract string MoveDirectory(string path, string newPath);
		public abstract string MoveFile(string path, string newPath);
	}
}

namespace Telerik.Web.UI
{
	/// <summary>
	/// A file posted to a dialog.
	/// </summary>
	public class UploadedFile
	{
		private readonly HttpPostedFile _file;

		private UploadedFile(HttpPostedFile file)
		{
			_file = file;
		}

		public static UploadedFile FromHttpPostedFile(HttpPostedFile file)
		{
			return new UploadedFile(file);
		}

		public Stream InputStream
		{
			get { return _file.InputStream; }
		}

		public string FileName
		{
			get { return Path.GetFileName(_file.FileName); }
		}
	}
}
