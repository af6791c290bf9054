/*
 * An obsolete alias that adds nothing to SPRadEditor.
 */
using System;
using System.Web.UI;

namespace Telerik.SharePoint
{
	[Obsolete("Please use the SPRadEditor class instead")]
	public class MOSSRadEditor : SPRadEditor
	{
		public MOSSRadEditor() :
			base()
		{
		}

	}
}
