/*
 * Three on/off options for a SharePoint context, each kept in ViewState under its own property
 * name; each getter returns true until its setter stores a value, so a new instance has all three
 * enabled.
 */
using System.ComponentModel;
using System.Web.UI;

namespace Telerik.SharePoint
{
    [
    ParseChildren(true),
    PersistChildren(false),
    TypeConverter(typeof(ExpandableObjectConverter))
    ]

    public class SPContextOptions : Telerik.Web.StateManager
    {
        public SPContextOptions()
        {
        }

        [DefaultValue(true)]
        public bool DisplayNotFoundLibraries
        {
            // An unset entry reads as null and the ?? turns it into true, while a stored false is
            // kept as false.
            get { return (bool)(ViewState["DisplayNotFoundLibraries"] ?? true); }
            set { ViewState["DisplayNotFoundLibraries"] = value; }
        }

        [DefaultValue(true)]
        public bool EnableAutomaticApprove
        {
            get { return (bool)(ViewState["EnableAutomaticApprove"] ?? true); }
            set { ViewState["EnableAutomaticApprove"] = value; }
        }

        [DefaultValue(true)]
        public bool EnableAutomaticPublish
        {
            get { return (bool)(ViewState["EnableAutomaticPublish"] ?? true); }
            set { ViewState["EnableAutomaticPublish"] = value; }
        }
    }
}
