// Stand-in for the Known framework: user, install, upload and helper types that the modules
// call. Written from the callers in this repository.
using System.ComponentModel;
using System.Reflection;
using Known.Entities;

namespace Known
{
    /// <summary>
    /// 当前用户信息。
    /// </summary>
    public class UserInfo
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string AppId { get; set; }
        public string CompNo { get; set; }
        public string CompName { get; set; }
        public string OrgNo { get; set; }
        public string OrgName { get; set; }
        public string Role { get; set; }

        /// <summary>
        /// 是否为管理员。
        /// </summary>
        public bool IsAdmin() => UserName == SignIn.AdminName;
    }

    /// <summary>
    /// 上传的文件数据。
    /// </summary>
    public class FileDataInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// 带附件的表单提交信息。
    /// </summary>
    public class UploadInfo<T>
    {
        public UploadInfo() { }
        public UploadInfo(T model) => Model = model;

        public T Model { get; set; }
        public Dictionary<string, List<FileDataInfo>> Files { get; set; } = [];
    }

    /// <summary>
    /// 待保存的附件，文件存放于上传路径下的 类型/业务ID 目录。
    /// </summary>
    public class AttachFile
    {
        public AttachFile(FileDataInfo file, string typeName, string bizId = null)
        {
            File = file;
            Category1 = typeName;
            FileName = $"{Utils.GetNextId()}{System.IO.Path.GetExtension(file.Name)}";
            FilePath = System.IO.Path.Combine(typeName ?? "Files", bizId ?? "", FileName);
        }

        public FileDataInfo File { get; }
        public string Category1 { get; }
        public string FileName { get; }
        public string FilePath { get; }

        /// <summary>
        /// 保存文件，path 为物理路径，默认为上传路径下的 FilePath。
        /// </summary>
        public async Task SaveAsync(string path = null)
        {
            path ??= Config.GetUploadPath(FilePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            await System.IO.File.WriteAllBytesAsync(path, File.Bytes ?? []);
        }

        /// <summary>
        /// 删除附件的物理文件，files 为上传路径下的相对路径。
        /// </summary>
        public static void DeleteFiles(List<string> files)
        {
            foreach (var item in files ?? [])
            {
                var path = Config.GetUploadPath(item);
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
        }
    }

    /// <summary>
    /// 通用工具方法。
    /// </summary>
    public static class Utils
    {
        public static string GetGuid() => Guid.NewGuid().ToString("N");
        public static string GetNextId() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// 按前缀和当前最大单号取得下一个单号，如 prefix0001 的下一个为 prefix0002。
        /// </summary>
        public static string GetMaxFormNo(string prefix, string maxNo)
        {
            var no = 1;
            if (!string.IsNullOrEmpty(maxNo) && maxNo.Length > prefix.Length && int.TryParse(maxNo[prefix.Length..], out var last))
                no = last + 1;
            var length = string.IsNullOrEmpty(maxNo) ? 4 : Math.Max(4, maxNo.Length - prefix.Length);
            return prefix + no.ToString().PadLeft(length, '0');
        }

        /// <summary>
        /// 将对象转换为指定类型，失败时返回默认值。
        /// </summary>
        public static T ConvertTo<T>(object value, T defaultValue = default)
        {
            var result = ConvertType(typeof(T), value);
            return result == null ? defaultValue : (T)result;
        }

        internal static object ConvertType(Type type, object value)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return null;
            if (target.IsInstanceOfType(value))
                return value;
            var text = value.ToString();
            try
            {
                if (target == typeof(string))
                    return text;
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                if (target.IsEnum)
                    return int.TryParse(text, out var n) ? Enum.ToObject(target, n) : Enum.Parse(target, text, true);
                if (target == typeof(bool))
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                if (target == typeof(DateTime))
                    return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                return System.Convert.ChangeType(value is IConvertible ? value : text, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 取得属性选择表达式（如 c => c.Name）所选的属性。
        /// </summary>
        internal static PropertyInfo GetProperty(System.Linq.Expressions.LambdaExpression selector)
        {
            var body = selector.Body is System.Linq.Expressions.UnaryExpression unary ? unary.Operand : selector.Body;
            return (PropertyInfo)((System.Linq.Expressions.MemberExpression)body).Member;
        }

        internal static string GetDisplayName(MemberInfo member)
        {
            var attr = member.GetCustomAttribute<DisplayNameAttribute>(true);
            return attr?.DisplayName ?? member.Name;
        }

        internal static FieldType GetFieldType(Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(bool)) return FieldType.Switch;
            if (target == typeof(DateTime)) return FieldType.Date;
            if (target.IsEnum) return FieldType.Select;
            if (target == typeof(int) || target == typeof(long) || target == typeof(decimal) || target == typeof(double) || target == typeof(float))
                return FieldType.Number;
            return FieldType.Text;
        }
    }
}

namespace Known.Models
{
    /// <summary>
    /// 安装信息。
    /// </summary>
    public class InstallInfo
    {
        public string CompNo { get; set; }
        public string CompName { get; set; }
        public string AdminName { get; set; }
    }

    /// <summary>
    /// 系统信息。
    /// </summary>
    public class SystemInfo
    {
        public string CompNo { get; set; }
        public string CompName { get; set; }
        public string AppName { get; set; }
    }
}

namespace Known.Extensions
{
    /// <summary>
    /// 附件扩展方法。
    /// </summary>
    public static class FileExtension
    {
        /// <summary>
        /// 取得字典的值，不存在时返回空。
        /// </summary>
        public static object GetValue(this IDictionary<string, object> dict, string key) =>
            dict != null && dict.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// 取得表单中指定字段的待保存附件。
        /// </summary>
        public static List<AttachFile> GetAttachFiles(this Dictionary<string, List<FileDataInfo>> files, string key, string typeName, string bizPath = null)
        {
            if (files == null || !files.TryGetValue(key, out var items) || items == null || items.Count == 0)
                return null;
            return items.Select(f => new AttachFile(f, typeName, bizPath)).ToList();
        }
    }
}

namespace Known.Pages.Home
{
    /// <summary>
    /// 首页图表数据。
    /// </summary>
    public class ChartDataInfo { }
}
