/*
 * Builds the edit form for a flow definition and loads the enabled form definitions once at init
 * to fill the form selector. When a new flow picks a form, the form's code and name are copied
 * into the flow.
 */
using Known.Blazor;
using RenvaNo.Entities;
using RenvaNo.Services;
using Known;
using System.Linq.Expressions;

namespace RenvaNo.Pages;

class FlowDefForm : BaseForm<SysFlowDef>
{
    private IApprovalService Service = null!;
    private List<SysFormDef>? FormDefs;

    protected override async Task OnInitFormAsync()
    {
        await base.OnInitFormAsync();
        Service = await CreateServiceAsync<IApprovalService>();
        FormDefs = await Service.GetEnabledFormDefsAsync();

        Model.SmallLabel = true;
        // Code can be edited only while creating, so a saved flow keeps its code.
        Model.AddRow().AddColumn(f => f.Code, c => c.ReadOnly = !Model.IsNew);
        Model.AddRow().AddColumn(f => f.Name);
        Model.AddRow().AddColumn(f => f.FormDefId, c =>
        {
            c.Type = FieldType.ComboBox;
            c.Category = nameof(SysFlowDef.FormDefId);
            c.Codes = FormDefs?.Select(f => new CodeInfo(f.Id, f.Name)).ToList();
        });
        Model.AddRow().AddColumn(f => f.Description, c => c.Type = FieldType.TextArea);
        Model.OnFieldChanged = field =>
        {
            if (field != nameof(SysFlowDef.FormDefId)) return;
            // Existing records and cleared selections are skipped, so choosing another form while
            // editing never overwrites code or name.
            if (!Model.IsNew || string.IsNullOrWhiteSpace(Model.Data.FormDefId)) return;
            var formDef = FormDefs?.FirstOrDefault(f => f.Id == Model.Data.FormDefId);
            if (formDef == null) return;
            Model.Data.Code = formDef.Code;
            Model.Data.Name = formDef.Name;
        };
    }
}
