/*
 * Serves script-callable child lists for a hierarchy. GetChildren reads a list cached under the
 * context key. On a miss it builds entries pairing display text with a new GUID value, then caches
 * them so repeat calls for that key return the same items until the cache evicts them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace ControlToolkitExtended.WebExample
{
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
	public class HierarchicData : System.Web.Services.WebService
	{
		[WebMethod]
		[System.Web.Script.Services.ScriptMethod]
		public string[] GetChildren(string contextKey)
		{
			List<string> value = null;

			value = Context.Cache["GetChildren" + contextKey] as List<string>;
			if (value == null)
			{
				value = new List<string>();
				var r = new Random();
				// The upper bound is exclusive, so a key gets 0 to 19 children, and 0 yields an
				// empty array.
				int number = r.Next(0, 20);
				for (int i = 0; i < number; i++)
                    value.Add(AjaxControlToolkit.AutoCompleteExtender.CreateAutoCompleteItem("child for " + contextKey + " " + i, Guid.NewGuid().ToString("N")));

				Context.Cache["GetChildren" + contextKey] = value;
			}

			return value.ToArray();
		}
	}
}
