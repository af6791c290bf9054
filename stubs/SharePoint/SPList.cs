// Stand-in for SharePoint (the host program): lists, their fields and items, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace Microsoft.SharePoint
{
	public enum SPBaseType
	{
		GenericList = 0,
		DocumentLibrary = 1
	}

	public enum SPListTemplateType
	{
		GenericList = 100,
		DocumentLibrary = 101
	}

	[Flags]
	public enum SPBasePermissions : long
	{
		EmptyMask = 0,
		ViewListItems = 1,
		AddListItems = 2,
		EditListItems = 4,
		DeleteListItems = 8,
		FullMask = 0x7FFFFFFFFFFFFFFF
	}

	public enum SPRichTextMode
	{
		Compatible,
		FullHtml,
		HtmlAsXml
	}

	public class SPList
	{
		private readonly SPFieldCollection _fields;
		private readonly SPListItemCollection _items;

		internal SPList(SPWeb web, string title, SPBaseType baseType)
		{
			ID = Guid.NewGuid();
			ParentWeb = web;
			Title = title;
			BaseType = baseType;
			// Every list starts with FullMask, and the setter lets a caller lower it; in
			// SharePoint this property is read-only and comes from the current user's rights.
			EffectiveBasePermissions = SPBasePermissions.FullMask;
			RootFolder = new SPFolder(web, this, web.RootFolder, title, true);
			_fields = new SPFieldCollection(this);
			_items = new SPListItemCollection();
		}

		public Guid ID { get; private set; }
		public string Title { get; set; }
		public SPBaseType BaseType { get; private set; }
		public SPWeb ParentWeb { get; private set; }
		public SPFolder RootFolder { get; private set; }
		public bool EnableModeration { get; set; }
		public bool EnableMinorVersions { get; set; }
		public bool EnableVersioning { get; set; }

		/// <summary>
		/// What the current user may do in this list.
		/// </summary>
		public SPBasePermissions EffectiveBasePermissions { get; set; }

		public SPFieldCollection Fields
		{
			get { return _fields; }
		}

		public SPListItemCollection Items
		{
			get { return _items; }
		}

		public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
		{
			return (EffectiveBasePermissions & permissionMask) == permissionMask;
		}

		public SPListItem GetItemById(int id)
		{
			SPListItem item = _items.Find(id);
			if (item == null)
			{
				throw new ArgumentException("Item does not exist.");
			}
			return item;
		}
	}

	public class SPListCollection : IEnumerable
	{
		private readonly SPWeb _web;
		private readonly List<SPList> _lists;
		private readonly SPBaseType? _baseType;

		internal SPListCollection(SPWeb web)
		{
			_web = web;
			_lists = new List<SPList>();
		}

		/// <summary>
		/// The web's lists of one base type.
		/// </summary>
		internal SPListCollection(SPWeb web, SPBaseType baseType)
		{
			_web = web;
			_lists = web.Lists._lists;
			_baseType = baseType;
		}

		/// <summary>
		/// When set, only the lists whose items the current user may view are enumerated.
		/// </summary>
		public bool ListsForCurrentUser { get; set; }

		public bool IncludeRootFolder { get; set; }

		public SPList this[Guid uniqueID]
		{
			get
			{
				SPList list = _lists.Find(delegate(SPList l) { return l.ID == uniqueID; });
				if (list == null)
				{
					throw new SPException("List does not exist.");
				}
				return list;
			}
		}

		public SPList this[string strListName]
		{
			get
			{
				SPList list = _lists.Find(delegate(SPList l) { return string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase); });
				if (list == null)
				{
					throw new ArgumentException("List does not exist.");
				}
				return list;
			}
		}

		/// <summary>
		/// The description is ignored here; SharePoint stores it on the new list.
		/// </summary>
		public Guid Add(string title, string description, SPListTemplateType templateType)
		{
			SPList list = new SPList(_web, title, templateType == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList);
			_lists.Add(list);
			_web.RootFolder.SubFolders.Attach(list.RootFolder);
			return list.ID;
		}

		public IEnumerator GetEnumerator()
		{
			return _lists.FindAll(delegate(SPList l)
			{
				return (_baseType == null || l.BaseType == _baseType) && (!ListsForCurrentUser || l.DoesUserHavePermissions(SPBasePermissions.ViewListItems));
			}).GetEnumerator();
		}

		/// <summary>
		/// The list whose root folder holds a server-relative URL.
		/// </summary>
		internal SPList FindByUrl(string url)
		{
			return _lists.Find(delegate(SPList l) { return Urls.IsUnder(url, l.RootFolder.ServerRelativeUrl); });
		}
	}

	public class SPException : Exception
	{
		public SPException(string message)
			: base(message)
		{
		}
	}

	public class SPField
	{
		public SPField(SPFieldCollection fields, string fieldName)
		{
			InternalName = fieldName;
		}

		public string InternalName { get; private set; }
		public bool Required { get; set; }

		/// <summary>
		/// A value as HTML: plain text is encoded.
		/// </summary>
		public virtual string GetFieldValueAsHtml(object value)
		{
			return HttpUtility.HtmlEncode(Convert.ToString(value));
		}
	}

	public class SPFieldMultiLineText : SPField
	{
		public SPFieldMultiLineText(SPFieldCollection fields, string fieldName)
			: base(fields, fieldName)
		{
			NumberOfLines = 6;
		}

		public int NumberOfLines { get; set; }
		public bool RichText { get; set; }
		public SPRichTextMode RichTextMode { get; set; }
		public bool AppendOnly { get; set; }

		/// <summary>
		/// Rich text is HTML already; plain text keeps its line breaks.
		/// </summary>
		public override string GetFieldValueAsHtml(object value)
		{
			return RichText ? Convert.ToString(value) : base.GetFieldValueAsHtml(value).Replace("\n", "<br/>");
		}
	}

	public class SPFieldCollection
	{
		private readonly List<SPField> _fields = new List<SPField>();

		internal SPFieldCollection(SPList list)
		{
		}

		public string Add(SPField field)
		{
			_fields.Add(field);
			return field.InternalName;
		}

		public SPField GetFieldByInternalName(string strName)
		{
			SPField field = _fields.Find(delegate(SPField f) { return f.InternalName == strName; });
			if (field == null)
			{
				throw new ArgumentException("Field " + strName + " does not exist.");
			}
			return field;
		}
	}

	public class SPListItem
	{
		private readonly Hashtable _values = new Hashtable();
		private readonly Hashtable _saved = new Hashtable();

		internal SPListItem(int id)
		{
			ID = id;
		}

		public int ID { get; private set; }

		/// <summary>
		/// The value of a field: the one last saved by Update, or the one set since.
		/// </summary>
		public object this[string fieldName]
		{
			// A field that was never set or saved gives null here, unlike SharePoint, which throws
			// ArgumentException for a field name the list does not have.
			get { return _values.ContainsKey(fieldName) ? _values[fieldName] : _saved[fieldName]; }
			set { _values[fieldName] = value; }
		}

		public void Update()
		{
			foreach (DictionaryEntry entry in _values)
			{
				_saved[entry.Key] = entry.Value;
			}
			_values.Clear();
		}
	}

	public class SPListItemCollection
	{
		private readonly List<SPListItem> _items = new List<SPListItem>();

		public SPListItem Add()
		{
			// The ID is given at once as the count plus one, so the first item is 1; in SharePoint
			// a new item has ID 0 until Update saves it.
			SPListItem item = new SPListItem(_items.Count + 1);
			_items.Add(item);
			return item;
		}

		internal SPListItem Find(int id)
		{
			return _items.Find(delegate(SPListItem i) { return i.ID == id; });
		}
	}
}
