// Stand-in for SharePoint (the host program): folders and files holding bytes, kept in memory,
// with their check-out, publish and approval state.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
	public enum SPFileLevel
	{
		Published = 1,
		Draft = 2,
		Checkout = 255
	}

	public class SPFolder
	{
		private readonly SPWeb _web;
		private readonly SPList _list;
		private readonly SPFolderCollection _subFolders;
		private readonly SPFileCollection _files;
		private readonly bool _exists;

		internal SPFolder(SPWeb web, SPList list, SPFolder parent, string name, bool exists)
		{
			_web = web;
			_list = list;
			ParentFolder = parent;
			Name = name;
			_exists = exists;
			_subFolders = new SPFolderCollection(this);
			_files = new SPFileCollection(this);
		}

		public string Name { get; internal set; }
		public SPFolder ParentFolder { get; internal set; }

		public bool Exists
		{
			get { return _exists; }
		}

		public SPWeb ParentWeb
		{
			get { return _web; }
		}

		/// <summary>
		/// The list that holds the folder; a web's own folder is in none.
		/// </summary>
		public Guid ParentListId
		{
			get { return List == null ? Guid.Empty : List.ID; }
		}

		internal SPList List
		{
			get { return _list ?? (ParentFolder == null ? null : ParentFolder.List); }
		}

		public string ServerRelativeUrl
		{
			get
			{
				if (ParentFolder == null)
				{
					return _exists ? _web.ServerRelativeUrl : Urls.Combine(_web.ServerRelativeUrl, Name);
				}
				return Urls.Combine(ParentFolder.ServerRelativeUrl, Name);
			}
		}

		public SPFolderCollection SubFolders
		{
			get { return _subFolders; }
		}

		public SPFileCollection Files
		{
			get { return _files; }
		}

		/// <summary>
		/// Moves or renames the folder within its web; throws when the target exists or its
		/// parent folder does not.
		/// </summary>
		public void MoveTo(string strNewUrl)
		{
			int slash = strNewUrl.TrimEnd('/').LastIndexOf('/');
			SPFolder target = _web.GetFolder(strNewUrl.TrimEnd('/'));
			SPFolder parent = _web.GetFolder(slash > 0 ? strNewUrl.Substring(0, slash) : string.Empty);
			if (target.Exists || !parent.Exists || parent.List == null)
			{
				throw new SPException("Cannot move the folder to " + strNewUrl + ".");
			}
			ParentFolder.SubFolders.Detach(this);
			Name = strNewUrl.TrimEnd('/').Substring(slash + 1);
			parent.SubFolders.Attach(this);
		}
	}

	public class SPFolderCollection : IEnumerable
	{
		private readonly SPFolder _owner;
		private readonly List<SPFolder> _folders = new List<SPFolder>();

		internal SPFolderCollection(SPFolder owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Creates a folder, given its name or its server-relative URL in this folder.
		/// </summary>
		public SPFolder Add(string strUrl)
		{
			string name = ItemName.Of(_owner, strUrl);
			if (name == null || Find(name) != null)
			{
				throw new SPException("Cannot create the folder " + strUrl + ".");
			}
			SPFolder folder = new SPFolder(_owner.ParentWeb, null, _owner, name, true);
			_folders.Add(folder);
			return folder;
		}

		public void Delete(string strUrl)
		{
			SPFolder folder = Find(ItemName.Of(_owner, strUrl));
			if (folder == null)
			{
				throw new ArgumentException("The folder " + strUrl + " does not exist.");
			}
			_folders.Remove(folder);
		}

		internal SPFolder Find(string name)
		{
			return _folders.Find(delegate(SPFolder f) { return string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase); });
		}

		internal void Attach(SPFolder folder)
		{
			folder.ParentFolder = _owner;
			_folders.Add(folder);
		}

		internal void Detach(SPFolder folder)
		{
			_folders.Remove(folder);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<SPFolder>(_folders).GetEnumerator();
		}
	}

	internal static class ItemName
	{
		/// <summary>
		/// The name that <paramref name="url"/> gives an item of <paramref name="folder"/>: the
		/// URL itself when it is a name, its last segment when it is a URL in that folder, else
		/// null.
		/// </summary>
		internal static string Of(SPFolder folder, string url)
		{
			if (url == null)
			{
				return null;
			}
			int slash = url.LastIndexOf('/');
			if (slash < 0)
			{
				return url;
			}
			string parent = url.Substring(0, slash);
			return string.Equals(Urls.Normalize(parent), folder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase) ? url.Substring(slash + 1) : null;
		}
	}

	public class SPFile
	{
		public enum SPCheckOutType
		{
			Online,
			Offline,
			None
		}

		private byte[] _content;
		private readonly bool _exists;

		internal SPFile(SPFolder folder, string name, byte[] content)
		{
			ParentFolder = folder;
			Name = name;
			_content = content;
			_exists = true;
			CheckOutType = SPCheckOutType.None;
			SetCheckedInLevel();
		}

		/// <summary>
		/// A file that is not there.
		/// </summary>
		internal SPFile(SPFolder folder, string name)
		{
			ParentFolder = folder;
			Name = name;
			CheckOutType = SPCheckOutType.None;
		}

		public string Name { get; internal set; }
		public SPFolder ParentFolder { get; internal set; }
		public SPCheckOutType CheckOutType { get; private set; }

		/// <summary>
		/// Published when readers see the last change; Draft while it waits for publishing or
		/// approval; Checkout while checked out.
		/// </summary>
		public SPFileLevel Level { get; private set; }

		public bool Exists
		{
			get { return _exists; }
		}

		public long Length
		{
			get { return _content == null ? 0 : _content.Length; }
		}

		public string ServerRelativeUrl
		{
			get { return Urls.Combine(ParentFolder.ServerRelativeUrl, Name); }
		}

		private SPList List
		{
			get { return ParentFolder.List; }
		}

		public byte[] OpenBinary()
		{
			return (byte[])_content.Clone();
		}

		public void SaveBinary(byte[] file)
		{
			_content = (byte[])file.Clone();
		}

		public void CheckOut()
		{
			if (CheckOutType != SPCheckOutType.None)
			{
				throw new SPException("The file " + ServerRelativeUrl + " is checked out.");
			}
			CheckOutType = SPCheckOutType.Online;
			Level = SPFileLevel.Checkout;
		}

		public void CheckIn(string comment)
		{
			if (CheckOutType == SPCheckOutType.None)
			{
				throw new SPException("The file " + ServerRelativeUrl + " is not checked out.");
			}
			CheckOutType = SPCheckOutType.None;
			SetCheckedInLevel();
		}

		/// <summary>
		/// A checked-in change is a draft in a list with minor versions or content approval.
		/// </summary>
		private void SetCheckedInLevel()
		{
			Level = List.EnableMinorVersions || List.EnableModeration ? SPFileLevel.Draft : SPFileLevel.Published;
		}

		public void Approve(string comment)
		{
			if (!List.EnableModeration)
			{
				throw new SPException("Content approval is not enabled for " + List.Title + ".");
			}
			Level = SPFileLevel.Published;
		}

		public void Publish(string comment)
		{
			if (!List.EnableMinorVersions)
			{
				throw new SPException("Minor versions are not enabled for " + List.Title + ".");
			}
			if (!List.EnableModeration)
			{
				Level = SPFileLevel.Published;
			}
		}

		/// <summary>
		/// Moves or renames the file within its web; throws when the target exists and
		/// <paramref name="bOverwrite"/> is false, or when its folder does not exist.
		/// </summary>
		public void MoveTo(string newUrl, bool bOverwrite)
		{
			SPWeb web = ParentFolder.ParentWeb;
			SPFile target = web.GetFile(newUrl);
			if ((target.Exists && !bOverwrite) || !target.ParentFolder.Exists || target.ParentFolder.List == null)
			{
				throw new SPException("Cannot move the file to " + newUrl + ".");
			}
			if (target.Exists)
			{
				target.ParentFolder.Files.Delete(target.Name);
			}
			ParentFolder.Files.Detach(this);
			Name = target.Name;
			target.ParentFolder.Files.Attach(this);
		}
	}

	public class SPFileCollection : IEnumerable
	{
		private readonly SPFolder _owner;
		private readonly List<SPFile> _files = new List<SPFile>();

		internal SPFileCollection(SPFolder owner)
		{
			_owner = owner;
		}

		public int Count
		{
			get { return _files.Count; }
		}

		/// <summary>
		/// A file, given its name or its server-relative URL in this folder; throws
		/// ArgumentException when there is none.
		/// </summary>
		public SPFile this[string urlOfFile]
		{
			get
			{
				SPFile file = Find(ItemName.Of(_owner, urlOfFile));
				if (file == null)
				{
					throw new ArgumentException("The file " + urlOfFile + " does not exist.");
				}
				return file;
			}
		}

		public SPFile Add(string urlOfFile, byte[] file)
		{
			string name = ItemName.Of(_owner, urlOfFile);
			if (name == null || _owner.List == null)
			{
				throw new ArgumentException("Cannot add " + urlOfFile + " to " + _owner.ServerRelativeUrl + ".");
			}
			if (Find(name) != null)
			{
				throw new SPException("A file named " + name + " already exists.");
			}
			SPFile added = new SPFile(_owner, name, (byte[])file.Clone());
			_files.Add(added);
			return added;
		}

		public void Delete(string urlOfFile)
		{
			_files.Remove(this[urlOfFile]);
		}

		internal SPFile Find(string name)
		{
			return _files.Find(delegate(SPFile f) { return string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase); });
		}

		internal void Attach(SPFile file)
		{
			file.ParentFolder = _owner;
			_files.Add(file);
		}

		internal void Detach(SPFile file)
		{
			_files.Remove(file);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<SPFile>(_files).GetEnumerator();
		}
	}
}
