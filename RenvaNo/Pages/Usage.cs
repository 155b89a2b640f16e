/*
 * Renders a two-pane help manual: the left pane holds a toolbar and a tree of chapters read from
 * the SysUsage table, and the right pane shows the selected chapter as sanitized HTML or an edit
 * form. On init the page builds the tree, then caches the current user's role module IDs so that
 * BuildRender can check button permissions synchronously. The selected node in `current` and the
 * `_isEditing` flag together decide which right-hand view renders. Tree clicks, new, edit, cancel,
 * save and delete change those two fields and re-render, and save, cancel and delete also rebuild
 * the tree from the database.
 */
using Known;
using Known.Blazor;
using Known.Components;
using Known.Data;
using Known.Entities;
using Known.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenvaNo.Pages;

[Route("/usage")]
[Menu("Usage", "使用说明", "book", 99)]
public class Usage : BasePage
{
    /// <summary>
    /// Replaced by a new model on every LoadTreeAsync call, with the click and change handlers
    /// wired in each time.
    /// </summary>
    private TreeModel tree;
    /// <summary>
    /// Starts as an empty node with no Data, so the first render shows the "select a chapter" hint
    /// until a tree node is clicked.
    /// </summary>
    private MenuInfo current = new MenuInfo();
    /// <summary>
    /// When true and `current` is set, the right pane shows the form instead of the read-only
    /// content.
    /// </summary>
    private bool _isEditing;
    private HashSet<string> _permissions = new HashSet<string>();
    /// <summary>
    /// Stays null when no SysModule row has Code "Usage". The interpolated keys then become
    /// "b__New", "b__Edit" and "b__Delete".
    /// </summary>
    private string _usageModuleId; // 存储使用说明模块ID

    protected override async Task OnInitPageAsync()
    {
        await base.OnInitPageAsync();
        await LoadTreeAsync();
        // 简易权限缓存：加载当前用户角色对应的模块ID到内存，便于在 BuildRender 同步检查权限
        await LoadPermissionsAsync();
    }

    /// <summary>
    /// Collects the ModuleId of every SysRoleModule row for every role the user holds. A failed
    /// query for one role skips only that role, and any other failure leaves the set empty.
    /// </summary>
    private async Task LoadPermissionsAsync()
    {
        _permissions = new HashSet<string>();
        try
        {
            var userId = Context?.CurrentUser?.Id;
            var orgNo = Context?.CurrentUser?.OrgNo;
            // With no user id the set stays empty and the admin shortcut has no user to test, so
            // HasPermission returns false and no toolbar button renders.
            if (string.IsNullOrWhiteSpace(userId)) return;

            using var db = Database.Create();
            // 读取用户角色关系
            var roles = await db.QueryListAsync<SysUserRole>(d => d.UserId == userId);
            if (roles == null || roles.Count == 0) return;

            foreach (var r in roles)
            {
                try
                {
                    var list = await db.QueryListAsync<SysRoleModule>(d => d.RoleId == r.RoleId);
                    if (list != null && list.Count > 0)
                    {
                        foreach (var rm in list)
                        {
                            var code = rm.ModuleId;
                            if (string.IsNullOrWhiteSpace(code)) continue;
                            _permissions.Add(code);
                        }
                        continue;
                    }
                }
                catch { }
            }
        }
        catch
        {
            // 静默失败，保留空权限集合
        }
    }

    /// <summary>
    /// Returns false for a blank code. It returns true for an admin, then for an exact match in the
    /// cached set, then for a match on the first two underscore-separated parts.
    /// </summary>
    private bool HasPermission(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return false;

        // 管理员快速通过
        if (Context?.CurrentUser?.IsAdmin() == true) return true;
        if (_permissions == null) return false;

        // 精确匹配
        if (_permissions.Contains(code)) return true;

        // 兼容存储为模块ID（如 'b_<moduleId>_New'）或模块代码（如 'b_Usage_New'）的情况
        try
        {
            // For example, "b_Usage_New" splits into ["b","Usage","New"], giving the short key
            // "b_Usage". A code such as "b_a_b_New" yields "b_a", because only parts[0] and
            // parts[1] are used.
            var parts = code.Split('_');
            if (parts.Length >= 3)
            {
                // parts[1] 可能是模块ID；只有模块本身的权限不代表拥有按钮权限
                var moduleFromCode = parts[1];

                // 也支持全局快捷: prefix_module（如 'b_<moduleId>' 或 'b_Module'）
                var shortKey = parts[0] + "_" + moduleFromCode;
                if (_permissions.Contains(shortKey)) return true;
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// The tree data list holds only a synthetic root with Id "0". Every chapter hangs beneath it
    /// through Children links, not as an entry in the list.
    /// </summary>
    private async Task LoadTreeAsync()
    {
        using var db = Database.Create();
        var usages = await db.QueryListAsync<RenvaNo.Entities.SysUsage>();
        var data = new List<MenuInfo>();
        var root = new MenuInfo { Id = "0", Name = "使用说明", Icon = "book", Sort = 0 };
        data.Add(root);

        if (usages != null && usages.Count > 0)
        {
            var nodes = new Dictionary<string, MenuInfo>();
            // Chapters with an empty ParentId are pointed at the root id "0" before linking.
            foreach (var u in usages.OrderBy(m => m.Sort))
            {
                var node = new MenuInfo
                {
                    Id = u.Id,
                    ParentId = string.IsNullOrEmpty(u.ParentId) ? "0" : u.ParentId,
                    Name = u.Title,
                    Icon = "file",
                    Sort = u.Sort,
                    Data = u
                };
                // Keyed by Id, so a duplicate Id overwrites the earlier row and only the last one
                // appears in the tree.
                nodes[node.Id] = node;
            }

            // Iterating in Sort order means children are appended to each parent already sorted. A
            // node whose parent is missing from the loaded rows is attached to the root rather
            // than dropped.
            foreach (var node in nodes.Values.OrderBy(m => m.Sort))
            {
                if (node.ParentId == "0" || !nodes.ContainsKey(node.ParentId))
                {
                    node.ParentId = root.Id;
                    root.Children.Add(node);
                }
                else
                {
                    nodes[node.ParentId].Children.Add(node);
                }
            }
        }

        tree = new TreeModel
        {
            ExpandRoot = true,
            Data = data,
            OnNodeClick = OnTreeClickAsync,
            OnModelChanged = OnTreeChangedAsync
        };

        // 查找使用说明模块的ID
        try
        {
            // Reuses the same connection. The found Id supplies the second permission key form
            // used throughout the page.
            var module = await db.QueryAsync<SysModule>(d => d.Code == "Usage");
            if (module != null)
            {
                _usageModuleId = module.Id;
            }
        }
        catch
        {
            // 如果查询失败，保持为null
        }
    }

    protected override void BuildRender(RenderTreeBuilder builder)
    {
        builder.Div("kui-usage", () =>
        {
            builder.Div("left", () =>
            {
                builder.Div("toolbar", () =>
                {
                    // Each button is shown if either key form passes, e.g. "b_Usage_New" or
                    // "b_<module id>_New". The action methods repeat the same check when clicked.
                    bool hasNew = HasPermission("b_Usage_New") || HasPermission($"b_{_usageModuleId}_New");
                    if (hasNew)
                    {
                        builder.Span().Class("kui-btn").Child(() =>
                        {
                            builder.Icon("plus", "新增", this.Callback<MouseEventArgs>((e) => NewUsage()));
                        });
                    }

                    bool hasEdit = HasPermission("b_Usage_Edit") || HasPermission($"b_{_usageModuleId}_Edit");
                    if (hasEdit)
                    {
                        builder.Span().Class("kui-btn").Child(() =>
                        {
                            builder.Icon("edit", "修改", this.Callback<MouseEventArgs>((e) => EditUsage()));
                        });
                    }

                    bool hasDelete = HasPermission("b_Usage_Delete") || HasPermission($"b_{_usageModuleId}_Delete");
                    if (hasDelete)
                    {
                        builder.Span().Class("kui-btn danger").Child(() =>
                        {
                            builder.Icon("delete", "删除", this.Callback<MouseEventArgs>((e) => DeleteUsage()));
                        });
                    }
                });

                builder.Component<AntTree>()
                       .Set(c => c.Model, tree)
                       .Build();
            });

            builder.Div("right", () =>
            {
                if (_isEditing && current != null)
                {
                    // DataAs yields null for a node that carries no SysUsage, such as the root. In
                    // that case a blank record is created whose parent is that node's Id.
                    var usage = current.DataAs<RenvaNo.Entities.SysUsage>();
                    if (usage == null)
                    {
                        usage = new RenvaNo.Entities.SysUsage();
                        usage.ParentId = current.Id == "0" ? "0" : current.Id;
                    }

                    var model = new FormModel<RenvaNo.Entities.SysUsage>(this)
                    {
                        SmallLabel = true,
                        Data = usage
                    }
                    .AddRow().AddColumn(c => c.Title)
                    .AddRow().AddColumn(c => c.Content)
                    .AddRow().AddColumn(c => c.Sort);
                    // Uploaded images are appended as img tags to the Content of the chapter held
                    // in `current`. See OnUploadImages.
                    builder.Component<KUpload>()
                           .Set(c => c.IsImage, true)
                           .Set(c => c.OnFilesChanged, OnUploadImages)
                           .Build();
                    builder.Form(model);

                    builder.Div("form-actions", () =>
                    {
                        builder.Span().Class("kui-btn primary").Child(() =>
                        {
                            // The save handler captures the `usage` instance built in this render
                            // pass.
                            builder.Icon("save", "保存", this.Callback<MouseEventArgs>(async (e) => await SaveUsageAsync(usage)));
                        });

                        builder.Span().Class("kui-btn").Child(() =>
                        {
                            builder.Icon("close", "取消", this.Callback<MouseEventArgs>((e) => CancelEdit()));
                        });
                    });
                }
                else if (current != null && current.Data != null)
                {
                    // A node without usable data falls back to the placeholder text "(无内容)".
                    var usage = current.DataAs<RenvaNo.Entities.SysUsage>();
                    string content = usage?.Content ?? "(无内容)";
                    builder.Div("kui-markdown", () =>
                    {
                        // Scripts and event handlers are removed; text, images and styles stay.
                        builder.AddMarkupContent(0, new Ganss.Xss.HtmlSanitizer().Sanitize(content));
                    });
                }
                else
                {
                    builder.Div("kui-empty", () =>
                    {
                        builder.Text("请选择左侧章节查看内容");
                    });
                }
            });
        });
    }

    /// <summary>
    /// Reorders the siblings of the selected node by Sort, then hands the same model back to the
    /// tree.
    /// </summary>
    private Task<TreeModel> OnTreeChangedAsync()
    {
        // 确保每个父节点的子节点总是按 Sort 排序
        if (current != null && current.Parent != null)
        {
            current.Parent.Children = current.Parent.Children.OrderBy(m => m.Sort).ToList();
        }

        tree.Data = tree.Data;
        return Task.FromResult(tree);
    }

    /// <summary>
    /// Only the selection changes; `_isEditing` is left as it is, so clicking another node while
    /// editing shows the form for that node.
    /// </summary>
    private Task OnTreeClickAsync(MenuInfo item)
    {
        current = item;
        return StateChangedAsync();
    }

    /// <summary>
    /// Builds a new chapter in memory and opens the form. Nothing is written to the database until
    /// SaveUsageAsync runs.
    /// </summary>
    private void NewUsage()
    {
        // 权限检查（新增）
        if (!(HasPermission("b_Usage_New") || HasPermission($"b_{_usageModuleId}_New")))
        {
            UI.Error("没有新增权限");
            return;
        }
        // 如果没有选中章节，或者选中的是虚拟根节点（Id="0"），则以使用说明为父节点新增
        if (current == null || current.Id == "0")
        {
            // Selecting the root or nothing is normalised to a fresh root node, so the new chapter
            // becomes top-level with ParentId "0".
            current = new MenuInfo { Id = "0", Name = "使用说明", Icon = "book", Sort = 0 };
        }

        var usage = new RenvaNo.Entities.SysUsage();
        usage.Id = Utils.GetNextId();
        // With a chapter selected, e.g. Id "42", the new record becomes its child with ParentId
        // "42".
        usage.ParentId = current?.Id == "0" ? "0" : current?.Id;
        usage.CreateBy = Context?.CurrentUser?.UserName ?? "system";
        usage.CreateTime = System.DateTime.Now;

        // `current` is replaced by a node that is not in the tree. Because Title is still null
        // here, the name falls back to "新章节".
        current = new MenuInfo
        {
            Id = usage.Id,
            ParentId = usage.ParentId,
            Name = usage.Title ?? "新章节",
            Icon = "file",
            Data = usage
        };
        _isEditing = true;
        StateChangedAsync();
    }

    private void EditUsage()
    {
        // The root and nodes without data are rejected before the permission check.
        if (current == null || current.Data == null || current.Id == "0")
        {
            UI.Warning("请选择要编辑的章节");
            return;
        }
        if (!(HasPermission("b_Usage_Edit") || HasPermission($"b_{_usageModuleId}_Edit")))
        {
            UI.Error("没有编辑权限");
            return;
        }
        _isEditing = true;
        StateChangedAsync();
    }

    private void CancelEdit()
    {
        _isEditing = false;
        // 重新加载以恢复界面
        LoadTreeAsync().ContinueWith(t => StateChangedAsync());
    }

    private async Task SaveUsageAsync(RenvaNo.Entities.SysUsage usage)
    {
        try
        {
            // Either the edit or the new permission is enough to save, in either key form.
            if (!(HasPermission("b_Usage_Edit") || HasPermission($"b_{_usageModuleId}_Edit") || HasPermission("b_Usage_New") || HasPermission($"b_{_usageModuleId}_New")))
            {
                UI.Error("没有保存权限");
                return;
            }
            using var db = Database.Create();
            // Normally the Id is already set by NewUsage or loaded from the database; this only
            // covers a record that reaches here without one.
            if (string.IsNullOrWhiteSpace(usage.Id))
            {
                usage.Id = Utils.GetNextId();
            }

            // Keeps an existing creator and creation time, so editing a chapter does not overwrite
            // them. Only missing values (null creator, default DateTime) are filled.
            usage.CreateBy = usage.CreateBy ?? Context?.CurrentUser?.UserName ?? "system";
            usage.CreateTime = usage.CreateTime == default(System.DateTime) ? System.DateTime.Now : usage.CreateTime;

            await db.SaveAsync(usage);
            UI.Success("保存成功");
            _isEditing = false;
            // Rebuilding the tree makes the saved title and position appear. `current` still
            // points at the pre-save node object.
            await LoadTreeAsync();
            await StateChangedAsync();
        }
        catch (System.Exception ex)
        {
            UI.Error(ex.Message);
        }
    }

    /// <summary>
    /// Does nothing unless files were given and the selected node carries a SysUsage. Each file is
    /// saved and reported on its own, so one failure does not stop the rest.
    /// </summary>
    private async Task OnUploadImages(List<FileDataInfo> files)
    {
        if (files == null || files.Count == 0) return;
        var usage = current?.DataAs<RenvaNo.Entities.SysUsage>();
        if (usage == null) return;

        foreach (var file in files)
        {
            try
            {
                // Files are grouped under "Usage" and the chapter Id, or a new GUID when the
                // chapter has no Id yet.
                var attach = new AttachFile(file, "Usage", usage.Id ?? Utils.GetGuid());
                string uploadPath = Config.GetUploadPath(attach.FilePath);
                await attach.SaveAsync(uploadPath);

                var url = "/" + Config.GetFileUrl(attach.FilePath);
                usage.Content = (usage.Content ?? string.Empty) + "\n<img src=\"" + url + "\" style=\"max-width:100%;margin:8px 0;\" />\n";
            }
            catch (System.Exception ex)
            {
                UI.Error(ex.Message);
            }
        }

        await StateChangedAsync();
    }

    /// <summary>
    /// Validates the selection and permission first, then defers the actual delete to the
    /// confirmation callback.
    /// </summary>
    private void DeleteUsage()
    {
        if (current == null || current.Id == "0")
        {
            UI.Warning("请选择要删除的章节");
            return;
        }

        if (!(HasPermission("b_Usage_Delete") || HasPermission($"b_{_usageModuleId}_Delete")))
        {
            UI.Error("没有删除权限");
            return;
        }

        UI.Confirm($"确定要删除章节 [{current.Name}] 吗？", async () =>
        {
            try
            {
                using var db = Database.Create();
                // A record that is already gone is reported as deleted, and the tree is refreshed
                // to drop it.
                var usage = await db.QueryByIdAsync<RenvaNo.Entities.SysUsage>(current.Id);
                if (usage == null)
                {
                    UI.Success("已删除");
                    await LoadTreeAsync();
                    await StateChangedAsync();
                    return;
                }

                // 检查是否存在子章节
                var children = await db.QueryListAsync<RenvaNo.Entities.SysUsage>(d => d.ParentId == current.Id);
                // Only childless chapters can be deleted; the user must remove or move the
                // children first.
                if (children != null && children.Count > 0)
                {
                    UI.Warning("存在子章节，不能删除，请先删除子章节或移动子章节。");
                    return;
                }

                var rows = await db.DeleteAsync<RenvaNo.Entities.SysUsage>(current.Id);
                // Zero affected rows is reported as a failure and leaves the tree unchanged.
                if (rows > 0)
                {
                    UI.Success("删除成功");
                    await LoadTreeAsync();
                    await StateChangedAsync();
                }
                else
                {
                    UI.Error("删除失败");
                }
            }
            catch (System.Exception ex)
            {
                UI.Error(ex.Message);
            }
        });
    }
}
