/*
 * Gathers the namespace imports for the project's Razor components. The Execute method has an
 * empty body.
 */
using Known;
using Known.Components;
using Known.Pages;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using AntDesign;

namespace RenvaNo;

public class _Imports
{
    protected void Execute()
    {
    }
}
