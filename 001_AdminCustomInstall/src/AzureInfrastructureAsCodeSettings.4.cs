/*
 * Removes one element of a Json.NET array by its position and reports whether the removal
 * succeeded.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Web;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {


        private bool RemovestringArrayItem(JArray array, int arrayItem)
        {
            // The token is fetched first because Remove takes the token itself, not an index.
            var item = array[arrayItem];
            return array.Remove(item);
        }

    }

}
