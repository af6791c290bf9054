namespace Telerik.SharePoint.RadEditorFeature
{
    using System;
    using Microsoft.SharePoint;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>
    [CLSCompliant(false), Guid("916fe462-be0d-4a86-ade3-7c1330ba2a81")]
    class RadFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Copies RadEditorList.ascx from the feature folder into the shared CONTROLTEMPLATES
        /// folder, overwriting any earlier copy so reactivation picks up a new template.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // A failure, such as a missing source file or no write access, is passed on, so
            // activation fails rather than going on without the template in place.
            string vpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string strServerControlTemplatePath =	vpath 
                                                    + @"\Microsoft Shared\" 
                                                    + @"web server extensions\12\TEMPLATE\CONTROLTEMPLATES";
            string strPath = properties.Definition.RootDirectory;

            //Copy the list editor control
            File.Copy(strPath + @"\RadEditorList.ascx", strServerControlTemplatePath + @"\RadEditorList.ascx", true);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Removes the template only on uninstall; deactivating leaves it in CONTROLTEMPLATES.
        /// </summary>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // A failed delete is swallowed as well, so uninstall never stops here.
            try
            {
                string vpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                string strServerControlTemplatePath =   vpath 
                                                        + @"\Microsoft Shared\" 
                                                        + @"web server extensions\12\TEMPLATE\CONTROLTEMPLATES";

                //Delete the list editor control
                File.Delete(strServerControlTemplatePath + @"\RadEditorList.ascx");
            }
            catch (Exception)
            {
            }
        }
    }
}
