// Stand-in for the Known framework: the RenderTreeBuilder extensions and element builder that the
// pages build their UI with. Written from the callers in this repository.
using System.Linq.Expressions;
using AntDesign;
using Known.Blazor;
using Known.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Known.Extensions
{
    /// <summary>
    /// 组件参数构建器。
    /// </summary>
    public class ComponentRenderer<T>(RenderTreeBuilder builder) where T : IComponent
    {
        private readonly Dictionary<string, object> parameters = [];

        /// <summary>
        /// 设置组件参数。
        /// </summary>
        public ComponentRenderer<T> Set<TValue>(Expression<Func<T, TValue>> selector, TValue value)
        {
            parameters[Utils.GetProperty(selector).Name] = value;
            return this;
        }

        /// <summary>
        /// 输出组件。
        /// </summary>
        public void Build() => builder.Component(typeof(T), parameters);
    }

    /// <summary>
    /// HTML元素构建器。
    /// </summary>
    public class ElementBuilder(RenderTreeBuilder builder, string name)
    {
        private readonly Dictionary<string, object> attributes = [];

        public ElementBuilder Class(string className) { attributes["class"] = className; return this; }
        public ElementBuilder Style(string style) { attributes["style"] = style; return this; }
        public ElementBuilder OnClick(EventCallback<MouseEventArgs> onClick) { attributes["onclick"] = onClick; return this; }

        /// <summary>
        /// 输出元素及其子内容。
        /// </summary>
        public void Child(Action child)
        {
            builder.OpenElement(0, name);
            builder.AddMultipleAttributes(1, attributes);
            child?.Invoke();
            builder.CloseElement();
        }

        /// <summary>
        /// 输出元素及其文本。
        /// </summary>
        public void Child(string text) => Child(() => builder.AddContent(0, text));
    }

    /// <summary>
    /// 组件构建扩展方法。
    /// </summary>
    public static class RenderExtension
    {
        public static ElementBuilder Div(this RenderTreeBuilder builder) => new(builder, "div");
        public static ElementBuilder Div(this RenderTreeBuilder builder, string className) => new ElementBuilder(builder, "div").Class(className);
        public static void Div(this RenderTreeBuilder builder, string className, Action child) => builder.Div(className).Child(child);
        public static void Div(this RenderTreeBuilder builder, string className, string text) => builder.Div(className).Child(text);
        public static ElementBuilder Span(this RenderTreeBuilder builder) => new(builder, "span");
        public static void Span(this RenderTreeBuilder builder, string text) => builder.Span().Child(text);
        public static void Span(this RenderTreeBuilder builder, string className, string text) => builder.Span().Class(className).Child(text);

        /// <summary>输出文本。</summary>
        public static void Text(this RenderTreeBuilder builder, string text) => builder.AddContent(0, text);

        /// <summary>输出HTML标记。</summary>
        public static void Markup(this RenderTreeBuilder builder, string markup) => builder.AddMarkupContent(0, markup);

        /// <summary>输出片段。</summary>
        public static void Fragment(this RenderTreeBuilder builder, RenderFragment fragment) => builder.AddContent(0, fragment);

        /// <summary>
        /// 输出标签。
        /// </summary>
        public static void Tag(this RenderTreeBuilder builder, string text, string color = null)
        {
            builder.OpenComponent<Tag>(0);
            if (!string.IsNullOrEmpty(color))
                builder.AddAttribute(1, "Color", (OneOf.OneOf<TagColor, string>)color);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>输出图标。</summary>
        public static void Icon(this RenderTreeBuilder builder, string icon)
        {
            if (string.IsNullOrWhiteSpace(icon))
                return;
            builder.OpenComponent<Icon>(0);
            builder.AddAttribute(1, "Type", icon);
            builder.CloseComponent();
        }

        /// <summary>输出可点击的图标和文本。</summary>
        public static void Icon(this RenderTreeBuilder builder, string icon, string text, EventCallback<MouseEventArgs> onClick) =>
            builder.Span().Class("kui-icon-link").OnClick(onClick).Child(() => builder.IconName(icon, text));

        /// <summary>输出图标和文本。</summary>
        public static void IconName(this RenderTreeBuilder builder, string icon, string name)
        {
            builder.Icon(icon);
            builder.Span(name);
        }

        /// <summary>
        /// 输出按钮，type 为 primary、default 等。
        /// </summary>
        public static void Button(this RenderTreeBuilder builder, string text, EventCallback<MouseEventArgs> onClick, string type = null)
        {
            builder.OpenComponent<KButton>(0);
            builder.AddAttribute(1, nameof(KButton.Name), text);
            builder.AddAttribute(2, nameof(KButton.Type), (ButtonType?)(type == "primary" ? ButtonType.Primary : ButtonType.Default));
            builder.AddAttribute(3, nameof(KButton.OnClick), onClick);
            builder.CloseComponent();
        }

        /// <summary>输出表单按钮栏。</summary>
        public static void FormAction(this RenderTreeBuilder builder, Action child, string className = null) => builder.Div(className ?? "kui-form-action", child);

        /// <summary>输出表单页容器。</summary>
        public static void FormPage(this RenderTreeBuilder builder, Action child) => builder.Div("kui-form-page", child);

        /// <summary>输出带标题的分组框。</summary>
        public static void GroupBox(this RenderTreeBuilder builder, string title, Action child) => builder.Div("kui-group-box", () =>
        {
            builder.Div("kui-group-title", title);
            child?.Invoke();
        });

        /// <summary>输出表单模型的所有字段。</summary>
        public static void Form<TItem>(this RenderTreeBuilder builder, FormModel<TItem> model) where TItem : class, new() =>
            FieldBuilder.BuildRows(builder, model, model.Rows);

        /// <summary>输出该行所属表单的所有字段。</summary>
        public static void Form<TItem>(this RenderTreeBuilder builder, FormRow<TItem> row) where TItem : class, new() =>
            FieldBuilder.BuildRows(builder, row.Form, row.Form.Rows);

        /// <summary>输出表格模型。</summary>
        public static void Table<TItem>(this RenderTreeBuilder builder, TableModel<TItem> model) where TItem : class, new()
        {
            builder.OpenComponent<KTable<TItem>>(0);
            builder.AddAttribute(1, nameof(KTable<TItem>.Model), model);
            builder.CloseComponent();
        }

        /// <summary>输出带标签的多行文本框。</summary>
        public static void TextArea(this RenderTreeBuilder builder, string label, InputModel<string> model)
        {
            builder.OpenComponent<DataItem>(0);
            builder.AddAttribute(1, nameof(DataItem.Label), label);
            builder.AddAttribute(2, nameof(DataItem.ChildContent), (RenderFragment)(b =>
            {
                b.OpenComponent<AntTextArea>(0);
                b.AddAttribute(1, "Value", model.Value);
                b.AddAttribute(2, "ValueChanged", model.ValueChanged);
                b.AddAttribute(3, "Rows", model.Rows);
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>开始输出组件。</summary>
        public static ComponentRenderer<T> Component<T>(this RenderTreeBuilder builder) where T : IComponent => new(builder);

        /// <summary>输出指定类型和参数的组件。</summary>
        public static void Component(this RenderTreeBuilder builder, Type type, Dictionary<string, object> parameters)
        {
            builder.OpenComponent(0, type);
            builder.AddMultipleAttributes(1, parameters);
            builder.CloseComponent();
        }
    }
}
