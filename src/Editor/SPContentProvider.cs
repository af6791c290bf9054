/*
 * Serves the editor's file browser from SharePoint document libraries. It maps server-relative
 * paths to SPFolder and SPFile objects, turns them into DirectoryItem and FileItem trees, and
 * carries out uploads, deletes, folder creation, moves and permission checks against them.
 * GetSPFolderFromPath is the hub: it walks the site's webs segment by segment to find the deepest
 * web in the path, then asks that web for the remaining folder path, while GetSPFileFromPath tries
 * the current web and then each parent web. Permissions come from the list behind a folder. Stored
 * files pass through StoreFileInSP, and then PublishFileChanges approves or publishes them
 * according to SharePointContext.Current.Options.
 */
using System;
using Microsoft.SharePoint;
using Telerik.Web.UI.Widgets;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Telerik.Web.UI;

using System.Web;

namespace Telerik.SharePoint.Editor
{
   internal class SPContentProvider : FileBrowserContentProvider
    {
        public override bool CanCreateDirectory
        {
            get { return true; }
        }

        public SPContentProvider(HttpContext context, string[] searchPatterns, string[] viewPaths, string[] uploadPaths, string[] deletePaths
            , string selectedUrl, string selectedItemTag)
            : base(context, searchPatterns, viewPaths, uploadPaths, deletePaths, selectedUrl, selectedItemTag)
        {
        }

        /// <summary>
        /// The root is resolved like any other folder, so the tree holds the folder's files and one
        /// level of subfolders.
        /// </summary>
        public override DirectoryItem ResolveRootDirectoryAsTree(string path)
        {
            if (string.IsNullOrEmpty(path)) { return null; }
            return ResolveDirectory(path);

        }

        public override DirectoryItem ResolveDirectory(string path)
        {
            // A null or empty path returns null before any SharePoint lookup.
            if (string.IsNullOrEmpty(path)) { return null; }

            SPFolder folder = GetSPFolderFromPath(path);
            if (folder != null && folder.Exists)
            {
                // CreateDirectoryItem reads the folder's files and immediate subfolders while the
                // folder's web is still open, so the item must be built before the web is
                // disposed.
                DirectoryItem item = CreateDirectoryItem(folder);
                SPWeb web = folder.ParentWeb;
                web.Dispose();
                return item;
            }
            // A missing folder becomes either a "NOT FOUND" placeholder or null, depending on the
            // DisplayNotFoundLibraries option passed in through the dialog parameters.
            if (SharePointContext.Current.Options.DisplayNotFoundLibraries)
            {
                return EmptyDirectoryItem();
            }
            return null;
        }

        public override string GetFileName(string url)
        {

                // Returns an empty string when no web from the current one upward hands back a
                // file object.
                SPFile file = GetSPFileFromPath(url);
                return file == null ? string.Empty : file.Name;
        }

        public override string GetPath(string url)
        {
            // The trailing slash is trimmed first, so both "/site/lib/a.png" and "/site/lib/sub/"
            // give their parent with its slash, "/site/lib/". A URL without any slash gives an
            // empty string, because LastIndexOf returns -1 and the Substring length becomes 0.
            url = url.TrimEnd('/');
            string parentPath = url.Substring(0, url.LastIndexOf("/") + 1);
            return parentPath;
        }

        public override Stream GetFile(string url)
        {
            SPFile file = GetSPFileFromPath(url);
            // The whole file is loaded into memory through OpenBinary and wrapped in a
            // MemoryStream.
            if (file == null || !file.Exists) { return null; }
            
                return new MemoryStream(file.OpenBinary());
        }

        public override string StoreBitmap(Bitmap bitmap, string url, ImageFormat format)
        {
            // The folder is everything before the last slash, so "/site/lib/img.png" resolves
            // "/site/lib", and the URL must contain a slash. The full URL is passed as the file
            // name, and the method returns an empty string whether or not anything was stored.
            SPFolder folder = GetSPFolderFromPath(url.Substring(0, url.LastIndexOf("/")));
            if (folder != null)
            {
                MemoryStream memoryStream = new MemoryStream();
                // A null format falls back to BMP encoding.
                bitmap.Save(memoryStream, format ?? ImageFormat.Bmp);
                StoreFileInSP(folder, url, memoryStream.ToArray());
            }

            return string.Empty;
        }

        public override string StoreFile(UploadedFile file, string path, string name, params string[] arguments)
        {
            return StoreFileInternal(file.InputStream, path, name);
        }

        private string StoreFileInternal(Stream inputStream, string path, string name)
        {
            // The upload is copied into a buffer sized by the stream's Length, and the stream is
            // closed before SharePoint is touched.
            byte[] content = new byte[inputStream.Length];
            inputStream.Read(content, 0, (int)inputStream.Length);
            inputStream.Close();

            // The path is expected to end with a slash: "/site/lib/" resolves "/site/lib", and the
            // returned URL is path plus name, for example "/site/lib/a.png". An unresolved folder
            // gives an empty string.
            SPFolder folder = GetSPFolderFromPath(path.Substring(0, path.LastIndexOf("/")));

            if (folder != null)
            {
                StoreFileInSP(folder, name, content);
                return path + name;
            }

            return string.Empty;
        }

        public override string DeleteFile(string path)
        {
            // GetPath locates the containing folder, and the file is then deleted by its full URL
            // through that folder's Files collection.
            string folderPath = GetPath(path);
            SPFolder folder = GetSPFolderFromPath(folderPath);
            if (folder != null)
            {
                SPWeb web = folder.ParentWeb;
                web.AllowUnsafeUpdates = true;
                folder.Files.Delete(path);
                web.Dispose();
            }

            return string.Empty;
        }

        public override string DeleteDirectory(string path)
        {
            SPFolder folder = GetSPFolderFromPath(path);
            if (folder != null)
            {
                SPWeb web = folder.ParentWeb;
                web.AllowUnsafeUpdates = true;
                // The folder is removed through its parent's SubFolders collection, using the path
                // without its trailing slash.
                folder.ParentFolder.SubFolders.Delete(path.TrimEnd('/'));

                web.Dispose();
            }
            
            return string.Empty;
        }

        public override string CreateDirectory(string path, string name)
        {
            // Trimming the slash keeps the new URL free of a double slash: "/site/lib/" with name
            // "new" becomes "/site/lib/new".
            path = path.TrimEnd('/');
            SPFolder folder = GetSPFolderFromPath(path);
            if (folder != null)
            {
                SPWeb web = folder.ParentWeb;
                web.AllowUnsafeUpdates = true;
                folder.SubFolders.Add(path + "/" + name);
                web.Dispose();
            }

            return string.Empty;
        }

        /// <summary>
        /// A folder that cannot be resolved yields true. Otherwise the result is a bitwise test of
        /// the requested flag against the permissions derived from the folder's list.
        /// </summary>
        private bool CheckPermissionsInternal(string folderPath, PathPermissions permToCheck)
        {
            SPFolder folder = GetSPFolderFromPath(folderPath);
            bool result = true;
            if (folder != null)
            {
                if ((GetPermissions(folder) & permToCheck) == 0)
                {
                    result = false;
                }
                SPWeb web = folder.ParentWeb;
                web.Dispose();
            }
            return result;
        }
        public override bool CheckReadPermissions(string folderPath)
        {
            return CheckPermissionsInternal(folderPath, PathPermissions.Read);
        }

        public override bool CheckWritePermissions(string folderPath)
        {
            // Write access is checked as the Upload flag.
            return CheckPermissionsInternal(folderPath, PathPermissions.Upload);
        }

        public override bool CheckDeletePermissions(string folderPath)
        {
            return CheckPermissionsInternal(folderPath, PathPermissions.Delete);
        }

        public override string MoveDirectory(string path, string newPath)
        {
            // The result is a status string: "FolderNotFound" when the folder is not resolved,
            // empty on success, and "NewFolderAlreadyExists" for any exception thrown by MoveTo.
            string result = "FolderNotFound";
            SPFolder folder = GetSPFolderFromPath(path);
            if (folder != null && folder.Exists)
            {
                SPWeb web = folder.ParentWeb;
                web.AllowUnsafeUpdates = true;
                try
                {
                    folder.MoveTo(newPath);
                    result = string.Empty;
                }
                catch (Exception)
                {
                    result = "NewFolderAlreadyExists";
                }
                web.Dispose();
            }

            return result;
        }

        public override string MoveFile(string path, string newPath)
        {
            SPFile file = GetSPFileFromPath(path);
            string result = "FileNotFound";
            if (file != null && file.Exists)
            {
                try
                {
                    SPWeb web = file.ParentFolder.ParentWeb;
                    web.AllowUnsafeUpdates = true;
                    // The overwrite argument is false, so an existing target makes MoveTo throw;
                    // that case, and any other exception, is reported as "NewFileAlreadyExists".
                    file.MoveTo(newPath, false);
                    result = string.Empty;
                }
                catch (Exception)
                {
                    result = "NewFileAlreadyExists";
                }
            }
            return result;
        }

        #region Helper methods

        private FileItem[] GetFiles(SPFolder folder)
        {
            // Only files whose extension passes IsExtensionAllowed are kept.
            ArrayList files = new ArrayList(folder.Files.Count);
            foreach (SPFile file in folder.Files)
            {
                if (IsExtensionAllowed(file.Name))
                {
                    FileItem item = CreateFileItem(file);
                    files.Add(item);
                }
            }
            return files.ToArray(typeof(FileItem)) as FileItem[];
        }

        private FileItem CreateFileItem(SPFile file)
        {
            return new FileItem(file.Name, Path.GetExtension(file.Name), file.Length, file.ServerRelativeUrl, file.ServerRelativeUrl, file.ServerRelativeUrl, GetPermissions(file));
        }

        private DirectoryItem CreateDirectoryItem(SPFolder folder)
        {
            // Directory paths carry a trailing slash, which is the form GetPath and
            // StoreFileInternal split on.
            return new DirectoryItem(folder.Name, folder.ServerRelativeUrl + "/", folder.ServerRelativeUrl + "/", string.Empty,
                GetPermissions(folder), GetFiles(folder), GetFolders(folder)); 
        }

        private DirectoryItem[] GetFolders(SPFolder folder)
        {
            List<DirectoryItem> directories = new List<DirectoryItem>();
            foreach (SPFolder f in folder.SubFolders)
            {
                // System folders are skipped. Each child gets empty file and folder arrays, so one
                // request loads a single level of the tree.
                if (EditorTools.IsNotSystemFolder(f))
                {
                    directories.Add(new DirectoryItem(f.Name, f.ServerRelativeUrl + "/", f.ServerRelativeUrl + "/", string.Empty,
                        GetPermissions(f), new FileItem[0], new DirectoryItem[0]));
                }
            }
            return directories.ToArray();
        }

        private bool IsExtensionAllowed(string fileName)
        {
            // For "Photo.PNG" the pattern is "*.PNG", lowercased to "*.png". It matches an entry
            // of SearchPatterns exactly or through "*.*", so an entry such as "*.PNG" never
            // matches. A file without an extension yields "*".
            string requiredPattern = "*" + Path.GetExtension(fileName);
            return Array.IndexOf(SearchPatterns, "*.*") >= 0 || Array.IndexOf(SearchPatterns, requiredPattern.ToLower()) >= 0;
        }

        private PathPermissions GetPermissions(SPFile file)
        {
            return GetPermissions(file.ParentFolder);
        }

        private PathPermissions GetPermissions(SPFolder folder)
        {
            return GetPermissions(folder.ParentListId, folder.ParentWeb);
        }

        /// <summary>
        /// Read is always granted. Upload and Delete are added when the user holds the list's add
        /// and delete item rights, so a user with add but no delete rights gets Read|Upload.
        /// </summary>
        private PathPermissions GetPermissions(Guid listId, SPWeb web)
        {
            SPList folderList = web.Lists[listId];
            PathPermissions result = PathPermissions.Read;
            if (folderList.DoesUserHavePermissions(SPBasePermissions.AddListItems))
            {
                result |= PathPermissions.Upload;
            }
            if (folderList.DoesUserHavePermissions(SPBasePermissions.DeleteListItems))
            {
                result |= PathPermissions.Delete;
            } 
            return result;
        }

        private SPFolder GetSPFolderFromPath(string path)
        {
            SPFolder result = null;
            SPWeb web = null;
            try
            {
                // Paths starting with "/" are resolved from the site collection. Any other path is
                // taken relative to the current web.
                if (path.StartsWith("/"))
                {
                    SPSite site = SharePointContext.Current.Site;
                    if (path.StartsWith(site.ServerRelativeUrl))
                    {
                        path = path.Remove(0, site.ServerRelativeUrl.Length);
                    }
                    if (path.EndsWith("/"))
                    {
                        path = path.Remove(path.Length - 1);
                    }

                    // Example: with site URL "/sites/a", the path "/sites/a/sub/Docs/img/" becomes
                    // "/sub/Docs/img", which splits into the segments sub, Docs and img.
                    string[] pathFolders = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    string webServerRelativeUrl = site.RootWeb.ServerRelativeUrl;

                    web = site.OpenWeb(webServerRelativeUrl);

                    if (!webServerRelativeUrl.EndsWith("/"))
                    {
                        webServerRelativeUrl += "/";
                    }

                    int counter = 0;

                    // If the last segment is a system folder, null is returned. A path that
                    // reduces to the site root yields no segments; the index then throws, and the
                    // catch returns null.
                    if (EditorTools.IsNotSystemFolder(pathFolders[pathFolders.Length - 1]))
                    {
                        // This opens ever longer web URLs until one no longer exists or the
                        // segments run out. In the example, "/sites/a/sub/" exists and
                        // "/sites/a/sub/Docs/" does not, so the loop stops with counter at 2.
                        while (web.Exists && counter < pathFolders.Length)
                        {
                            webServerRelativeUrl = webServerRelativeUrl + pathFolders[counter++] + "/";
                            web.Dispose();
                            web = site.OpenWeb(webServerRelativeUrl);
                        }
                        web.Dispose();

                        counter--;
                        // Stepping counter back to the last segment that was appended and cutting
                        // it off, "/sites/a/sub/Docs/" becomes "/sites/a/sub/", which is the
                        // deepest web found.
                        webServerRelativeUrl = webServerRelativeUrl.Remove(webServerRelativeUrl.Length - 1 - pathFolders[counter].Length);

                        web = site.OpenWeb(webServerRelativeUrl);
                        web.AllowUnsafeUpdates = true;

                        webServerRelativeUrl = "";
                        // The segments from counter onward form the folder path inside that web,
                        // "Docs/img" in the example.
                        for (int i = counter; i < pathFolders.Length; i++)
                        {
                            webServerRelativeUrl = webServerRelativeUrl + pathFolders[i] + "/";
                        }
                        if (webServerRelativeUrl.EndsWith("/"))
                        {
                            webServerRelativeUrl = webServerRelativeUrl.Remove(webServerRelativeUrl.Length - 1);
                        }

                        result = web.GetFolder(webServerRelativeUrl);
                    }
                    else
                    {
                        web.Dispose();
                        return null;
                    }
                    site.Dispose();
                }

                else
                {
                    web = SharePointContext.Current.Web;
                    web.AllowUnsafeUpdates = true;
                    result = web.GetFolder(path);
                }

                // A folder object that does not exist is reported as null, so callers only need a
                // null check.
                if (result != null && !result.Exists)
                {
                    result = null;
                    if (web != null)
                        web.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure during resolution, including a web that cannot be opened, yields
                // null.
                result = null;
                if (web != null)
                    web.Dispose();
            }


            return result;
        }

        private SPFile GetSPFileFromPath(string path)
        {
            // Each web from the current one up to the root is tried in turn. An ArgumentException
            // moves on to the parent, and the loop ends at the first web that returns a file
            // object or when ParentWeb runs out.
            SPWeb web = SharePointContext.Current.Web;
            web.AllowUnsafeUpdates = true;
            SPFile file = null;
            while (file == null && web != null)
            {
                try
                {
                    web.AllowUnsafeUpdates = true;

                    file = web.GetFile(path);
                }
                catch (ArgumentException)
                { }
                finally
                {
                    web = web.ParentWeb;
                }
            }
            // The returned SPFile may still have Exists false, which is why GetFile and MoveFile
            // check Exists.
            return file;
        }


        private DirectoryItem EmptyDirectoryItem()
        {
            return new DirectoryItem("NOT FOUND", string.Empty, string.Empty, string.Empty, PathPermissions.Read, new FileItem[0], new DirectoryItem[0]);
        }

        private void StoreFileInSP(SPFolder folder, string name, byte[] content)
        {
            SPWeb web = folder.ParentWeb;
            web.AllowUnsafeUpdates = true;

            try
            {
                try
                {
                    // A failed lookup that raises ArgumentException is taken to mean the file does
                    // not exist, so the content is added as a new file. An existing file is
                    // instead checked out, overwritten and checked back in.
                    SPFile file = folder.Files[name];
                    file.CheckOut();
                    file.SaveBinary(content);
                    file.CheckIn("updated by RadEditor");
                }
                catch (ArgumentException)
                {
                    folder.Files.Add(name, content);
                }

                // Publishing runs for both new and updated files, and the web is disposed in the
                // finally block even if storing throws.
                PublishFileChanges(folder, name);
            }
            finally
            {
                web.Dispose();
            }
        }

        private void PublishFileChanges(SPFolder folder, string name)
        {
            SPList list = folder.ParentWeb.Lists[folder.ParentListId];
            try
            {
                // A file that is still checked out is checked in first, because approving or
                // publishing works on a checked-in version.
                if (folder.Files[name].CheckOutType != SPFile.SPCheckOutType.None)
                {
                    folder.Files[name].CheckIn("Updated by RadEditor");
                }

                // When moderation is on, only approval is tried, and only if
                // EnableAutomaticApprove is set. Publishing a minor version is tried only when
                // moderation is off.
                if (list.EnableModeration)
                {
                    if (SharePointContext.Current.Options.EnableAutomaticApprove)
                    {
                        folder.Files[name].Approve("Approved by RadEditor");
                    }
                }
                else if (list.EnableMinorVersions)
                {
                    if (SharePointContext.Current.Options.EnableAutomaticPublish)
                    {
                        folder.Files[name].Publish("Published by RadEditor");
                    }
                }
            }
            catch (Exception)
            { }
        }
        #endregion
    }
}
