/*
 * Builds the edit form for a form definition, with an icon picker, a page-route selector, a
 * description and an enabled or disabled status. For a new record, choosing a route fills the code
 * and name from FormRouteHelper.
 */
using Known.Blazor;
using RenvaNo.Entities;
using RenvaNo.Helpers;
using Known;
using System.Linq.Expressions;

namespace RenvaNo.Pages;

class FormDefForm : BaseForm<SysFormDef>
{
    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Model.SmallLabel = true;
        Model.AddRow().AddColumn(f => f.Code, c => c.ReadOnly = !Model.IsNew);
        Model.AddRow().AddColumn(f => f.Name).AddColumn(f => f.Icon, c => { c.Type = FieldType.Custom; c.CustomField = "IconPicker"; });
        Model.AddRow().AddColumn(f => f.PageUrl, c =>
        {
            c.Type = FieldType.ComboBox;
            c.Codes = FormRouteHelper.GetRoutes();
            // The route may be left blank; the placeholder says a dynamic form is then used.
            c.Placeholder = "选择页面路由，留空使用动态表单";
        });
        Model.AddRow().AddColumn(f => f.Description, c => c.Type = FieldType.TextArea);
        Model.AddRow().AddColumn(f => f.Status, c =>
        {
            c.Type = FieldType.ComboBox;
            c.Codes = [new CodeInfo("Enabled", "启用"), new CodeInfo("Disabled", "停用")];
        });
        Model.OnFieldChanged = field =>
        {
            if (field != nameof(SysFormDef.PageUrl)) return;
            if (!Model.IsNew || string.IsNullOrWhiteSpace(Model.Data.PageUrl)) return;
            var code = FormRouteHelper.GetCodeByRoute(Model.Data.PageUrl);
            // Each value is set only when it is not blank, so a route with no known code or name
            // keeps what the user typed.
            if (!string.IsNullOrWhiteSpace(code)) Model.Data.Code = code;
            var name = FormRouteHelper.GetNameByRoute(Model.Data.PageUrl);
            if (!string.IsNullOrWhiteSpace(name)) Model.Data.Name = name;
        };
    }
}
