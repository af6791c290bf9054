/*
 * Adds a web.config handler entry for the web resource endpoint when the feature installs, and
 * removes it when the feature uninstalls. On install it registers an EnsureChildNode modification
 * in the farm content service under a fixed owner string, saves it, then applies it. On uninstall
 * it removes every registered modification with that same owner, and saves and reapplies only if
 * something was removed.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
namespace Telerik.SharePoint
{
    /// <summary>
    /// This class handles events raised during feature installation and uninstallation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("6b075d6f-8221-4692-b77a-c3dcc19fbdc5")]
    public class HandlerFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Install tags its entry with this value and uninstall finds entries by it. If the value
        /// changes, uninstall will not remove entries added under the old one.
        /// </summary>
        private const string modificationOwner = "Telerik RadControls";

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            base.FeatureInstalled(properties);
            SPWebService contentService = SPWebService.ContentService;
            if (contentService != null)
            {
                SPWebConfigModification modification = new SPWebConfigModification();
                modification.Owner = modificationOwner;
                modification.Path = "configuration/system.webServer/handlers";
                // Name is an XPath relative to Path that must pick out exactly the node written by
                // Value. EnsureChildNode uses it to check whether the node already exists and to
                // find the node again on removal, so its attribute values must match those in
                // Value.
                modification.Name = "add[@name='Telerik.Web.UI.WebResource.axd_*'][@path='Telerik.Web.UI.WebResource.axd'][@verb='*'][@type='Telerik.Web.UI.WebResource, Telerik.Web.UI, Version=2013.1.220.35, Culture=neutral, PublicKeyToken=121fae78165ba3d4'][@preCondition='integratedMode']";
                modification.Value = "<add name='Telerik.Web.UI.WebResource.axd_*' path='Telerik.Web.UI.WebResource.axd' verb='*' type='Telerik.Web.UI.WebResource, Telerik.Web.UI, Version=2013.1.220.35, Culture=neutral, PublicKeyToken=121fae78165ba3d4' preCondition='integratedMode'/>";
                modification.Sequence = 0;
                modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

                contentService.WebConfigModifications.Add(modification);
                // Update saves the modification collection to the farm configuration.
                // ApplyWebConfigModifications then writes the entries into the web.config files,
                // so it needs the saved state.
                contentService.Update();
                contentService.ApplyWebConfigModifications();
            }
        }
        
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            SPWebService contentService = SPWebService.ContentService;
            if (contentService != null)
            {
                Collection<SPWebConfigModification> webConfigModifications = contentService.WebConfigModifications;
                if (webConfigModifications != null)
                {
                    bool removedItems = false;
                    // Walks backwards so that removing an item does not shift the entries still to
                    // be visited. For example, with three items, removing index 2 leaves indexes 0
                    // and 1 unchanged.
                    for (int i = webConfigModifications.Count - 1; i >= 0; i--)
                    {
                        if (webConfigModifications[i] != null)
                        {
                            if (webConfigModifications[i].Owner == modificationOwner)
                            {
                                webConfigModifications.Remove(webConfigModifications[i]);
                                removedItems = true;
                            }
                        }
                    }

                    // When no entry had this owner, saving and reapplying are skipped, so
                    // web.config is not rewritten.
                    if (removedItems)
                    {
                        contentService.Update();
                        contentService.ApplyWebConfigModifications();
                    }
                }
            }

            // The base method runs only after the owned entries have been removed and applied.
            base.FeatureUninstalling(properties);
        }
      
    }
}
