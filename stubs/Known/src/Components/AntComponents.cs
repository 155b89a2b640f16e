// Stand-in for the Known framework: the Ant* and K* components that the pages use, as thin
// subclasses or wrappers of AntDesign components. Written from the callers in this repository.
using AntDesign;
using Known.Blazor;
using Microsoft.AspNetCore.Components.Web;

namespace Known.Components;

/// <summary>文本输入框。</summary>
public class AntInput : Input<string> { }

/// <summary>多行文本框。</summary>
public class AntTextArea : TextArea { }

/// <summary>数值输入框。</summary>
public class AntDecimal : InputNumber<decimal?>
{
    /// <summary>只读时不可输入。</summary>
    [Parameter] public bool ReadOnly { get => Disabled; set => Disabled = value; }
}

/// <summary>日期选择框。</summary>
public class AntDatePicker : DatePicker<DateTime?> { }

/// <summary>代码表下拉框，值为代码，显示名称。</summary>
public class AntSelectCode : Select<string, CodeInfo>
{
    public AntSelectCode()
    {
        ValueName = nameof(CodeInfo.Code);
        LabelName = nameof(CodeInfo.Name);
        AllowClear = true;
    }
}

/// <summary>栅格行。</summary>
public class AntRow : Row { }

/// <summary>字符串表格列。</summary>
public class StringColumn : Column<string> { }

/// <summary>
/// 可编辑表格列：表格为查看模式时显示 Value，否则显示编辑内容。
/// </summary>
public class TableColumn : Column<string>
{
    [Parameter] public object Value { get; set; }
    [CascadingParameter(Name = "KIsView")] public bool IsView { get; set; }

    protected override void OnParametersSet()
    {
        if (IsView)
            ChildContent = b => b.AddContent(0, Value);
        base.OnParametersSet();
    }
}

/// <summary>
/// 表格，IsView 为真时列显示为只读。
/// </summary>
public class AntTable<TItem> : Table<TItem>
{
    [Parameter] public bool IsView { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<bool>>(0);
        builder.AddAttribute(1, "Name", "KIsView");
        builder.AddAttribute(2, "Value", IsView);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)base.BuildRenderTree);
        builder.CloseComponent();
    }
}

/// <summary>
/// 表单项：标签加内容，Span 为栅格宽度。
/// </summary>
public class DataItem : ComponentBase
{
    [Parameter] public int Span { get; set; } = 24;
    [Parameter] public string Label { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool NoForm { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"ant-col ant-col-{Span} kui-form-item");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", Required ? "kui-label required" : "kui-label");
        builder.AddContent(4, Label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "kui-control");
        builder.AddContent(7, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>标题。</summary>
public class KTitle : ComponentBase
{
    [Parameter] public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "kui-title");
        builder.AddContent(2, Text);
        builder.CloseElement();
    }
}

/// <summary>按钮。</summary>
public class KButton : ComponentBase
{
    [Parameter] public string Name { get; set; }
    [Parameter] public string Icon { get; set; }
    [Parameter] public string Style { get; set; }
    [Parameter] public bool Danger { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public ButtonType? Type { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddAttribute(1, nameof(Button.Icon), Icon);
        builder.AddAttribute(2, nameof(Button.Style), Style);
        builder.AddAttribute(3, nameof(Button.Danger), Danger);
        builder.AddAttribute(4, nameof(Button.Disabled), Disabled);
        builder.AddAttribute(5, nameof(Button.Type), Type ?? ButtonType.Default);
        builder.AddAttribute(6, nameof(Button.OnClick), OnClick);
        builder.AddAttribute(7, nameof(Button.ChildContent), (RenderFragment)(b => b.AddContent(0, Name)));
        builder.CloseComponent();
    }
}

/// <summary>
/// 表单容器：表单内容、明细列表和保存/关闭按钮。
/// </summary>
public class AntForm<TItem> : ComponentBase where TItem : class, new()
{
    [Parameter] public FormModel<TItem> Form { get; set; }
    [Parameter] public bool ShowAction { get; set; }
    [Parameter] public RenderFragment<TItem> ChildContent { get; set; }
    [Parameter] public RenderFragment ListContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Form?.SmallLabel == true ? "kui-form kui-small" : "kui-form");
        if (ChildContent != null && Form?.Data != null)
            builder.AddContent(2, ChildContent(Form.Data));
        builder.AddContent(3, ListContent);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "kui-form-action");
        if (ShowAction)
        {
            builder.OpenComponent<KButton>(6);
            builder.AddAttribute(7, nameof(KButton.Name), "保存");
            builder.AddAttribute(8, nameof(KButton.Type), (ButtonType?)ButtonType.Primary);
            builder.AddAttribute(9, nameof(KButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Form.SaveAsync()));
            builder.CloseComponent();
        }
        builder.OpenComponent<KButton>(10);
        builder.AddAttribute(11, nameof(KButton.Name), "关闭");
        builder.AddAttribute(12, nameof(KButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Form.CloseAsync()));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// 多选框组，值为代码数组；表单中改变时写回同ID的字段。
/// </summary>
public class AntCheckboxGroup : ComponentBase
{
    [Parameter] public string Id { get; set; }
    [Parameter] public string[] Value { get; set; }
    [Parameter] public List<CodeInfo> Codes { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<string[]> ValueChanged { get; set; }
    [CascadingParameter(Name = "KSetField")] public Action<string, object> SetField { get; set; }

    private async Task OnChangedAsync(string[] values)
    {
        Value = values;
        SetField?.Invoke(Id, values);
        await ValueChanged.InvokeAsync(values);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CheckboxGroup<string>>(0);
        builder.AddAttribute(1, "Value", Value ?? []);
        builder.AddAttribute(2, "Disabled", Disabled);
        builder.AddAttribute(3, "Options", (OneOf.OneOf<CheckboxOption<string>[], string[]>)(Codes ?? []).Select(c => new CheckboxOption<string> { Value = c.Code, Label = c.Name }).ToArray());
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnChangedAsync));
        builder.CloseComponent();
    }
}

/// <summary>
/// 树组件，节点为 TreeModel 的菜单信息。
/// </summary>
public class AntTree : ComponentBase
{
    [Parameter] public TreeModel Model { get; set; }

    private async Task OnClickAsync(TreeEventArgs<MenuInfo> e)
    {
        if (Model.OnNodeClick != null)
            await Model.OnNodeClick(e.Node.DataItem);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Tree<MenuInfo>>(0);
        builder.AddAttribute(1, "DataSource", (IEnumerable<MenuInfo>)Model.Data);
        builder.AddAttribute(2, "TitleExpression", (Func<TreeNode<MenuInfo>, string>)(n => n.DataItem.Name));
        builder.AddAttribute(3, "KeyExpression", (Func<TreeNode<MenuInfo>, string>)(n => n.DataItem.Id));
        builder.AddAttribute(4, "ChildrenExpression", (Func<TreeNode<MenuInfo>, IEnumerable<MenuInfo>>)(n => n.DataItem.Children));
        builder.AddAttribute(5, "IsLeafExpression", (Func<TreeNode<MenuInfo>, bool>)(n => n.DataItem.Children.Count == 0));
        builder.AddAttribute(6, "DefaultExpandAll", Model.ExpandRoot);
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<TreeEventArgs<MenuInfo>>(this, OnClickAsync));
        builder.CloseComponent();
    }
}
