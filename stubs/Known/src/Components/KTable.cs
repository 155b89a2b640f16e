// Stand-in for the Known framework: renders a TableModel (query fields, toolbar, AntDesign table
// with row actions, pager). Written from the callers in this repository.
using System.Reflection;
using AntDesign;
using Known.Blazor;
using Microsoft.AspNetCore.Components.Web;

namespace Known.Components;

/// <summary>
/// 表格组件。
/// </summary>
public class KTable<TItem> : ComponentBase where TItem : class, new()
{
    [Parameter] public TableModel<TItem> Model { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Model.View = this;
        if (Model.DefaultQuery != null)
        {
            foreach (var p in Model.DefaultQuery.GetType().GetProperties())
                Model.QueryValues[p.Name] = p.GetValue(Model.DefaultQuery)?.ToString();
        }
        await RefreshAsync();
    }

    /// <summary>
    /// 按当前查询条件重新查询。
    /// </summary>
    public async Task RefreshAsync()
    {
        if (Model.OnQuery == null)
            return;
        try
        {
            Model.Result = await Model.OnQuery(Model.BuildCriteria()) ?? new();
            Model.OnResult?.Invoke();
        }
        catch (Exception ex)
        {
            Model.Page.UI.Error(ex.Message);
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnSearchAsync()
    {
        Model.Criteria.PageIndex = 1;
        await RefreshAsync();
    }

    private async Task OnActionAsync(ActionInfo action, TItem row)
    {
        try
        {
            await Model.InvokeAsync(action.Id, row);
        }
        catch (Exception ex)
        {
            Model.Page.UI.Error((ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kui-table");
        builder.AddContent(2, Model.TopTemplate);
        BuildQuery(builder);
        BuildToolbar(builder);
        BuildTable(builder);
        builder.CloseElement();
    }

    private void BuildQuery(RenderTreeBuilder builder)
    {
        if (Model.QueryColumns.Count == 0)
            return;
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "kui-query");
        foreach (var column in Model.QueryColumns)
        {
            builder.OpenElement(12, "span");
            builder.SetKey(column);
            builder.AddAttribute(13, "class", "kui-query-item");
            builder.AddContent(14, column.Name + "：");
            var value = Model.QueryValues.GetValueOrDefault(column.Id);
            var codes = column.GetCodes();
            if (codes.Count > 0 || column.Type == FieldType.Select)
            {
                if (column.IsQueryAll)
                    codes = [new CodeInfo("", "全部"), .. codes];
                builder.OpenComponent<AntSelectCode>(15);
                builder.AddAttribute(16, "DataSource", (IEnumerable<CodeInfo>)codes);
                builder.AddAttribute(17, "Value", value ?? "");
                builder.AddAttribute(18, "Style", "width:160px");
                builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.QueryValues[column.Id] = v));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Input<string>>(20);
                builder.AddAttribute(21, "Value", value);
                builder.AddAttribute(22, "Style", "width:160px");
                builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.QueryValues[column.Id] = v));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.OpenComponent<KButton>(24);
        builder.AddAttribute(25, nameof(KButton.Name), "查询");
        builder.AddAttribute(26, nameof(KButton.Icon), "search");
        builder.AddAttribute(27, nameof(KButton.Type), (ButtonType?)ButtonType.Primary);
        builder.AddAttribute(28, nameof(KButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchAsync));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        if (Model.Toolbar.Items.Count == 0)
            return;
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "kui-toolbar");
        foreach (var item in Model.Toolbar.Items)
        {
            builder.OpenComponent<KButton>(32);
            builder.SetKey(item);
            builder.AddAttribute(33, nameof(KButton.Name), item.Name);
            builder.AddAttribute(34, nameof(KButton.Icon), item.Icon);
            builder.AddAttribute(35, nameof(KButton.Type), (ButtonType?)ButtonType.Primary);
            builder.AddAttribute(36, nameof(KButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActionAsync(item, null)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<TItem>>(40);
        builder.AddAttribute(41, "DataSource", (IEnumerable<TItem>)Model.Result.PageData);
        builder.AddAttribute(42, "Total", Model.Result.TotalCount);
        builder.AddAttribute(43, "HidePagination", true);
        builder.AddAttribute(44, "Size", TableSize.Small);
        builder.AddAttribute(45, "Bordered", true);
        builder.AddAttribute(46, "ScrollX", "max-content");
        builder.AddAttribute(47, "SelectedRows", (IEnumerable<TItem>)Model.SelectedRows);
        builder.AddAttribute(48, "SelectedRowsChanged", EventCallback.Factory.Create<IEnumerable<TItem>>(this, rows => Model.SelectedRows = rows.ToList()));
        builder.AddAttribute(49, "ChildContent", (RenderFragment<TItem>)(row => b => BuildColumns(b, row)));
        builder.CloseComponent();

        if (Model.ShowPager && Model.Result.TotalCount > 0)
        {
            builder.OpenComponent<Pagination>(50);
            builder.AddAttribute(51, "Class", "kui-pager");
            builder.AddAttribute(52, "Total", Model.Result.TotalCount);
            builder.AddAttribute(53, "Current", Model.Criteria.PageIndex);
            builder.AddAttribute(54, "PageSize", Model.Criteria.PageSize);
            builder.AddAttribute(55, "ShowTotal", (OneOf.OneOf<Func<PaginationTotalContext, string>, RenderFragment<PaginationTotalContext>>?)(Func<PaginationTotalContext, string>)(c => $"共 {c.Total} 条"));
            builder.AddAttribute(56, "OnChange", EventCallback.Factory.Create<PaginationEventArgs>(this, async e =>
            {
                Model.Criteria.PageIndex = e.Page;
                Model.Criteria.PageSize = e.PageSize;
                await RefreshAsync();
            }));
            builder.CloseComponent();
        }
    }

    private void BuildColumns(RenderTreeBuilder builder, TItem row)
    {
        if (Model.Toolbar.Items.Any(t => t.Id == "DeleteM"))
        {
            builder.OpenComponent<Selection>(0);
            builder.CloseComponent();
        }
        foreach (var item in Model.Columns.Where(c => c.Column.IsVisible))
        {
            var column = item.Column;
            builder.OpenComponent<Column<string>>(1);
            builder.SetKey(column);
            builder.AddAttribute(2, "Title", column.Name);
            if (column.Width > 0)
                builder.AddAttribute(3, "Width", column.Width.ToString());
            if (column.Fixed == "left" || column.Fixed == "right")
                builder.AddAttribute(4, "Fixed", (ColumnFixPlacement?)(column.Fixed == "left" ? ColumnFixPlacement.Left : ColumnFixPlacement.Right));
            builder.AddAttribute(5, "Align", column.Align?.ToLower() switch { "center" => ColumnAlign.Center, "right" => ColumnAlign.Right, _ => ColumnAlign.Left });
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(b =>
            {
                if (item.CellTemplate != null)
                {
                    item.CellTemplate(b, row);
                }
                else if (column.IsViewLink && Model.FormType != null)
                {
                    b.OpenElement(0, "a");
                    b.AddAttribute(1, "class", "kui-link");
                    b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Model.ViewForm(row)));
                    b.AddContent(3, FormatValue(column, column.Property?.GetValue(row)));
                    b.CloseElement();
                }
                else
                    b.AddContent(0, FormatValue(column, column.Property?.GetValue(row)));
            }));
            builder.CloseComponent();
        }
        if (Model.Actions.Count > 0)
        {
            builder.OpenComponent<ActionColumn>(7);
            builder.AddAttribute(8, "Title", "操作");
            builder.AddAttribute(9, "Fixed", (ColumnFixPlacement?)ColumnFixPlacement.Right);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
            {
                foreach (var action in Model.Actions)
                {
                    b.OpenElement(11, "a");
                    b.SetKey(action);
                    b.AddAttribute(12, "class", "kui-link");
                    b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActionAsync(action, row)));
                    b.AddContent(14, action.Name);
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }

    private static string FormatValue(ColumnInfo column, object value)
    {
        var codes = column.GetCodes();
        if (codes.Count > 0 && value != null)
            return codes.FirstOrDefault(c => c.Code == value.ToString())?.Name ?? value.ToString();
        return value switch
        {
            null => "",
            bool b => b ? "是" : "否",
            DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm"),
            _ => value.ToString()
        };
    }
}
