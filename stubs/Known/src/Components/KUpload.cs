// Stand-in for the Known framework: the upload component, reading the chosen files into
// FileDataInfo items in the browser session (Blazor's InputFile, styled as an AntDesign button).
using Microsoft.AspNetCore.Components.Forms;

namespace Known.Components;

/// <summary>
/// 附件上传组件。
/// </summary>
public class KUpload : ComponentBase
{
    private readonly List<FileDataInfo> files = [];
    private string error;

    [Parameter] public string Value { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsButton { get; set; }
    [Parameter] public bool IsImage { get; set; }
    [Parameter] public int MaxCount { get; set; }

    private int Max => MaxCount > 0 ? MaxCount : 1;
    [Parameter] public int? MaxSize { get; set; }
    [Parameter] public string Accept { get; set; }
    [Parameter] public string HintText { get; set; }
    [Parameter] public Func<List<FileDataInfo>, Task> OnFilesChanged { get; set; }

    private async Task OnChangeAsync(InputFileChangeEventArgs e)
    {
        error = null;
        var max = Max;
        var maxBytes = (MaxSize ?? 50) * 1024L * 1024L;
        if (max == 1)
            files.Clear();
        foreach (var file in e.GetMultipleFiles(max))
        {
            if (file.Size > maxBytes)
            {
                error = $"文件{file.Name}超过{MaxSize ?? 50}M";
                continue;
            }
            using var stream = file.OpenReadStream(maxBytes);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            files.Add(new FileDataInfo { Name = file.Name, Size = file.Size, Type = file.ContentType, Bytes = ms.ToArray() });
        }
        while (files.Count > max)
            files.RemoveAt(0);
        if (OnFilesChanged != null)
            await OnFilesChanged(files.ToList());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "kui-upload");
        if (!ReadOnly)
        {
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "ant-btn ant-btn-default");
            builder.AddContent(4, IsButton ? "选择文件" : "上传");
            builder.OpenComponent<InputFile>(5);
            builder.AddAttribute(6, "style", "display:none");
            builder.AddAttribute(7, "multiple", Max > 1);
            if (!string.IsNullOrEmpty(Accept) || IsImage)
                builder.AddAttribute(8, "accept", Accept ?? "image/*");
            builder.AddAttribute(9, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChangeAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(HintText))
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "kui-hint");
            builder.AddContent(12, HintText);
            builder.CloseElement();
        }
        foreach (var file in files)
        {
            builder.OpenElement(13, "div");
            builder.AddContent(14, file.Name);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(error))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "kui-error");
            builder.AddContent(17, error);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
