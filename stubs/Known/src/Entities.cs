// Stand-in for the Known framework: the entity base class and the framework's own tables
// (users, companies, files) that the modules read and write. Written from the callers here.
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Known
{
    /// <summary>
    /// 实体基类，表名为类名，栏位名为属性名。
    /// </summary>
    public class EntityBase
    {
        public EntityBase()
        {
            Id = Utils.GetNextId();
            CreateTime = DateTime.Now;
            IsNew = true;
        }

        [DisplayName("ID")]
        public string Id { get; set; }
        [DisplayName("创建人")]
        public string CreateBy { get; set; }
        [DisplayName("创建时间")]
        public DateTime CreateTime { get; set; }
        public string AppId { get; set; }
        public string CompNo { get; set; }

        /// <summary>
        /// 是否为新增（未保存到数据库）的实体。
        /// </summary>
        [NotMapped]
        public bool IsNew { get; set; }

        /// <summary>
        /// 按 Required 和 MaxLength 特性校验实体。
        /// </summary>
        public Result Validate(Context context = null)
        {
            foreach (var p in GetType().GetProperties())
            {
                var value = p.GetValue(this);
                var name = Utils.GetDisplayName(p);
                if (p.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.RequiredAttribute), true).Length > 0 && string.IsNullOrWhiteSpace(value?.ToString()))
                    return Result.Error($"{name}不能为空！");
                var max = p.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.MaxLengthAttribute), true).FirstOrDefault() as System.ComponentModel.DataAnnotations.MaxLengthAttribute;
                if (max != null && value is string text && text.Length > max.Length)
                    return Result.Error($"{name}不能超过{max.Length}个字符！");
            }
            return Result.Success("");
        }

        /// <summary>
        /// 用另一实体的栏位值填充本实体。
        /// </summary>
        public void FillModel(object info)
        {
            if (info == null)
                return;
            foreach (var p in info.GetType().GetProperties())
            {
                if (p.Name == nameof(IsNew) || !p.CanRead)
                    continue;
                var target = GetType().GetProperty(p.Name);
                if (target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(p.PropertyType))
                    target.SetValue(this, p.GetValue(info));
            }
        }
    }

    /// <summary>
    /// 不映射到数据库栏位的属性。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotMappedAttribute : Attribute { }
}

namespace Known.Entities
{
    /// <summary>
    /// 系统用户。
    /// </summary>
    [DisplayName("用户")]
    public class SysUser : EntityBase
    {
        public string OrgNo { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public string Role { get; set; }
    }

    /// <summary>
    /// 系统角色。
    /// </summary>
    [DisplayName("角色")]
    public class SysRole : EntityBase
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 用户角色关系。
    /// </summary>
    [DisplayName("用户角色")]
    public class SysUserRole : EntityBase
    {
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }

    /// <summary>
    /// 组织架构。
    /// </summary>
    [DisplayName("组织架构")]
    public class SysOrganization : EntityBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 数据字典。
    /// </summary>
    [DisplayName("数据字典")]
    public class SysDictionary : EntityBase
    {
        public string Category { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 系统模块。
    /// </summary>
    [DisplayName("模块")]
    public class SysModule : EntityBase
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// 角色模块关系。
    /// </summary>
    [DisplayName("角色模块")]
    public class SysRoleModule : EntityBase
    {
        public string RoleId { get; set; }
        public string ModuleId { get; set; }
    }

    /// <summary>
    /// 系统配置，如数据库升级版本。
    /// </summary>
    [DisplayName("系统配置")]
    public class SysConfig : EntityBase
    {
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
    }

    /// <summary>
    /// 系统租户（公司）。
    /// </summary>
    [DisplayName("公司")]
    public class SysCompany : EntityBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 系统附件。
    /// </summary>
    [DisplayName("附件")]
    public class SysFile : EntityBase
    {
        public string Category1 { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public string BizId { get; set; }
    }
}
