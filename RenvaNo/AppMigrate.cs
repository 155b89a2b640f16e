/*
 * Brings the database schema up to date in timestamped steps, and fills the usage table with a
 * tree of Markdown help pages when that table is empty. UpdateVersionAsync passes two step methods
 * to Database.UpdateVersionAsync, each with the shared "UpdateTime" key and its own timestamp. The
 * earlier step first runs a helper that creates the chat and usage tables and seeds the usage
 * table from GetDefaultUsageData. It then creates the form and flow tables, and the later step
 * adds a column to the form table. The help text lives in private string constants, one per page,
 * which are linked into a two-level tree by Id and ParentId.
 */
using RenvaNo.Entities;
using Known.Data;

namespace RenvaNo;

/// <summary>
/// Has only static members and keeps no state between calls, so the Database passed into each
/// method carries all the context a step works with.
/// </summary>
public class AppMigrate
{
    /// <summary>
    /// Both steps get the same Database instance and are awaited in turn, so the second step does
    /// not start until the first one's task has completed. If the first step throws, the second
    /// call is not reached.
    /// </summary>
    public static async Task UpdateVersionAsync(Database db)
    {
        // DateTime.Parse follows the current culture, but the "yyyy-MM-dd HH:mm:ss" form used here
        // is read the same way by the usual cultures. The same key, "UpdateTime", is passed to
        // each step together with its own timestamp.
        // The 2026-06-26 step adds the Icon field to SysFormDef, and that table is created by the
        // 2026-06-24 step on the line above. Keep the two calls in this order, and give any new
        // step a later timestamp, so a table always exists before a field is added to it.
        await db.UpdateVersionAsync("UpdateTime", DateTime.Parse("2026-06-24 12:00:00"), Update20260624Async);
        await db.UpdateVersionAsync("UpdateTime", DateTime.Parse("2026-06-26 12:00:00"), Update20260626Async);
    }

    /// <summary>
    /// Runs the seeding helper before it creates the form and flow tables, so a database that goes
    /// through this step also gets the chat and usage tables. UpdateVersionAsync has no call of its
    /// own for that helper; it runs only from here.
    /// </summary>
    private static async Task Update20260624Async(Database db)
    {
        // Awaited first, so an exception from table creation or seeding stops this step before any
        // of the three CreateTableAsync calls below runs.
        await Update20260620Async(db);
        // Creates the table that the later step extends with Icon. Removing or renaming this call
        // would leave that AddTableFieldAsync call with no table created by these migrations.
        await db.CreateTableAsync<SysFormDef>();
        await db.CreateTableAsync<SysFlowDef>();
        await db.CreateTableAsync<SysFlowNode>();
    }

    /// <summary>
    /// Adds one column to SysFormDef and does nothing else. The column is picked through a lambda
    /// on the entity type rather than by a column-name string.
    /// </summary>
    private static async Task Update20260626Async(Database db)
    {
        await db.AddTableFieldAsync<SysFormDef>(f => f.Icon);
    }

    /// <summary>
    /// Creates the chat and usage tables, then seeds the usage table only when a query of it
    /// returns null or no rows. This step therefore does not insert into a usage table that already
    /// holds pages, whether those were seeded earlier or entered by users.
    /// </summary>
    private static async Task Update20260620Async(Database db)
    {
        await db.CreateTableAsync<SysInternalChat>();
        // Both tables are created before anything reads them, because the QueryListAsync call
        // below needs the usage table to exist.
        await db.CreateTableAsync<SysUsage>();

        // Loads every SysUsage row only to test whether the table is empty; how many rows come
        // back decides the outcome, not what they contain.
        var list = await db.QueryListAsync<SysUsage>();
        // Null and an empty list both lead to seeding. Any single row skips all 50 defaults: a
        // table holding one user-added page returns Count 1, and nothing is inserted.
        if (list is not null && list.Count > 0)
            return;

        // 添加使用说明数据
        var defaultData = GetDefaultUsageData();
        // Rows are written in list order, so the 10 top-level entries are inserted before their 40
        // children.
        foreach (var usage in defaultData)
        {
            // Each insert is awaited before the next one starts, so rows are written strictly one
            // after another rather than concurrently.
            await db.InsertAsync(usage);
        }
    }

    /// <summary>
    /// Builds the default help tree as a new list on each call: 10 top-level entries with ParentId
    /// "0" and 40 children, each with the Id of a top-level entry as its ParentId. Sort starts
    /// again at 1 under each parent and gives the order among siblings. Only ParentId links a child
    /// to its parent, so Ids such as Usage_Leave or Usage_DALVIVIK do not have to start with their
    /// parent's Id.
    /// </summary>
    private static List<SysUsage> GetDefaultUsageData()
    {
        // The top-level block comes first, then one block of children per parent, in the same
        // order as the parents' Sort values 1 to 9. Usage_UsageMgr, with Sort 10, is the only
        // top-level entry with no children.
        return new List<SysUsage>
        {
            // ============ Level 1: 顶部菜单一级目录 ============
            new SysUsage { Id = "Usage_Overview", Title = "系统概述", ParentId = "0", Content = UsageOverview, Sort = 1 },
            new SysUsage { Id = "Usage_Zonghe", Title = "综合管理", ParentId = "0", Content = UsageZonghe, Sort = 2 },
            new SysUsage { Id = "Usage_OA", Title = "OA办公", ParentId = "0", Content = UsageOA, Sort = 3 },
            new SysUsage { Id = "Usage_XMGL", Title = "项目管理（XMGL）", ParentId = "0", Content = UsageXMGL, Sort = 4 },
            new SysUsage { Id = "Usage_SJGL", Title = "数据管理（SJGL）", ParentId = "0", Content = UsageSJGL, Sort = 5 },
            new SysUsage { Id = "Usage_CZGL", Title = "产值管理（CZGL）", ParentId = "0", Content = UsageCZGL, Sort = 6 },
            new SysUsage { Id = "Usage_FBGL", Title = "分包管理（FBGL）", ParentId = "0", Content = UsageFBGL, Sort = 7 },
            new SysUsage { Id = "Usage_JXGL", Title = "绩效管理（JXGL）", ParentId = "0", Content = UsageJXGL, Sort = 8 },
            new SysUsage { Id = "Usage_SFMX", Title = "收付明细（SFMX）", ParentId = "0", Content = UsageSFMX, Sort = 9 },
            new SysUsage { Id = "Usage_UsageMgr", Title = "使用说明管理", ParentId = "0", Content = UsageMgr, Sort = 10 },

            // ============ Level 2: 顶级菜单的子目录 ============

            // 系统概述子节点
            new SysUsage { Id = "Usage_About", Title = "关于系统", ParentId = "Usage_Overview", Content = UsageAbout, Sort = 1 },
            new SysUsage { Id = "Usage_Login", Title = "登录与退出", ParentId = "Usage_Overview", Content = UsageLogin, Sort = 2 },
            new SysUsage { Id = "Usage_Layout", Title = "界面布局说明", ParentId = "Usage_Overview", Content = UsageLayout, Sort = 3 },

            // 综合管理子节点
            new SysUsage { Id = "Usage_SPGL", Title = "审批管理", ParentId = "Usage_Zonghe", Content = UsageSPGL, Sort = 1 },
            new SysUsage { Id = "Usage_HTGL_Zonghe", Title = "合同管理", ParentId = "Usage_Zonghe", Content = UsageHTGLZonghe, Sort = 2 },
            new SysUsage { Id = "Usage_DALVIVIK", Title = "数据库工具", ParentId = "Usage_Zonghe", Content = UsageDatabaseCenter, Sort = 3 },
            new SysUsage { Id = "Usage_Chat", Title = "站内聊天", ParentId = "Usage_Zonghe", Content = UsageChat, Sort = 4 },

            // OA办公子节点
            new SysUsage { Id = "Usage_OA_Dashboard", Title = "OA申请仪表盘", ParentId = "Usage_OA", Content = UsageOADashboard, Sort = 1 },
            new SysUsage { Id = "Usage_OA_Trip", Title = "出差申请", ParentId = "Usage_OA", Content = UsageOATrip, Sort = 2 },
            new SysUsage { Id = "Usage_OA_Contract", Title = "合同签订（OA）", ParentId = "Usage_OA", Content = UsageOAContract, Sort = 3 },
            new SysUsage { Id = "Usage_OA_DynamicForm", Title = "动态表单", ParentId = "Usage_OA", Content = UsageOADynamicForm, Sort = 4 },
            new SysUsage { Id = "Usage_OA_Expense", Title = "费用报销", ParentId = "Usage_OA", Content = UsageOAExpense, Sort = 5 },
            new SysUsage { Id = "Usage_OA_Meeting", Title = "会议申请", ParentId = "Usage_OA", Content = UsageOAMeeting, Sort = 6 },
            new SysUsage { Id = "Usage_OA_Overtime", Title = "加班申请", ParentId = "Usage_OA", Content = UsageOAOvertime, Sort = 7 },
            new SysUsage { Id = "Usage_OA_Payment", Title = "付款申请", ParentId = "Usage_OA", Content = UsageOAPayment, Sort = 8 },
            new SysUsage { Id = "Usage_OA_Purchase", Title = "采购申请", ParentId = "Usage_OA", Content = UsageOAPurchase, Sort = 9 },
            new SysUsage { Id = "Usage_OA_Recruitment", Title = "招聘申请", ParentId = "Usage_OA", Content = UsageOARecruitment, Sort = 10 },
            new SysUsage { Id = "Usage_OA_Seal", Title = "印章使用", ParentId = "Usage_OA", Content = UsageOASeal, Sort = 11 },
            new SysUsage { Id = "Usage_OA_Vehicle", Title = "车辆使用", ParentId = "Usage_OA", Content = UsageOAVehicle, Sort = 12 },
            new SysUsage { Id = "Usage_Leave", Title = "请假申请", ParentId = "Usage_OA", Content = UsageOALeave, Sort = 13 },

            // 项目管理子节点
            new SysUsage { Id = "Usage_XMGL_HTGL", Title = "合同管理（项目）", ParentId = "Usage_XMGL", Content = UsageXMHTGL, Sort = 1 },
            new SysUsage { Id = "Usage_XMGL_GCLB", Title = "工程列表", ParentId = "Usage_XMGL", Content = UsageXMGCLB, Sort = 2 },

            // 数据管理子节点
            new SysUsage { Id = "Usage_SJGL_HTSJ", Title = "合同数据", ParentId = "Usage_SJGL", Content = UsageSJHTSJ, Sort = 1 },
            new SysUsage { Id = "Usage_SJGL_CZBStats", Title = "产值数据统计", ParentId = "Usage_SJGL", Content = UsageSJCZBStats, Sort = 2 },
            new SysUsage { Id = "Usage_SJGL_CBBStats", Title = "成本数据统计", ParentId = "Usage_SJGL", Content = UsageSJCBBStats, Sort = 3 },

            // 产值管理子节点
            new SysUsage { Id = "Usage_CZGL_CBB", Title = "成本表", ParentId = "Usage_CZGL", Content = UsageCZGLCBB, Sort = 1 },
            new SysUsage { Id = "Usage_CZGL_CZB", Title = "产值表", ParentId = "Usage_CZGL", Content = UsageCZGLCZB, Sort = 2 },
            new SysUsage { Id = "Usage_CZGL_Profit", Title = "项目利润表", ParentId = "Usage_CZGL", Content = UsageCZGLProfit, Sort = 3 },
            new SysUsage { Id = "Usage_CZGL_XMLRB", Title = "项目日历表", ParentId = "Usage_CZGL", Content = UsageCZGLXMLRB, Sort = 4 },
            new SysUsage { Id = "Usage_CZGL_YFZKSJ", Title = "已付账款数据", ParentId = "Usage_CZGL", Content = UsageCZGLYFZKSJ, Sort = 5 },

            // 分包管理子节点
            new SysUsage { Id = "Usage_FBGL_ZZ", Title = "资质管理", ParentId = "Usage_FBGL", Content = UsageFBGLZZ, Sort = 1 },

            // 绩效管理子节点
            new SysUsage { Id = "Usage_JXGL_GCBJX", Title = "工程绩效", ParentId = "Usage_JXGL", Content = UsageJXGCBJX, Sort = 1 },
            new SysUsage { Id = "Usage_JXGL_CB", Title = "工程成本", ParentId = "Usage_JXGL", Content = UsageJXCB, Sort = 2 },

            // 收付明细子节点
            new SysUsage { Id = "Usage_SFMX_LX", Title = "立项信息", ParentId = "Usage_SFMX", Content = UsageSFMXLX, Sort = 1 },
            new SysUsage { Id = "Usage_SFMX_SF", Title = "收付信息", ParentId = "Usage_SFMX", Content = UsageSFMXSF, Sort = 2 },
            new SysUsage { Id = "Usage_SFMX_YFZK", Title = "应付账款", ParentId = "Usage_SFMX", Content = UsageSFMXYFZK, Sort = 3 },
            new SysUsage { Id = "Usage_SFMX_YFZKYB", Title = "应付账款余额", ParentId = "Usage_SFMX", Content = UsageSFMXYFZKYB, Sort = 4 },
            new SysUsage { Id = "Usage_SFMX_YSZK", Title = "应收账款", ParentId = "Usage_SFMX", Content = UsageSFMXYSZK, Sort = 5 },
            new SysUsage { Id = "Usage_SFMX_Aging", Title = "应收账龄", ParentId = "Usage_SFMX", Content = UsageSFMXAging, Sort = 6 },
            new SysUsage { Id = "Usage_SFMX_AgingByKH", Title = "应收账龄（按客户）", ParentId = "Usage_SFMX", Content = UsageSFMXAgingByKH, Sort = 7 },
        };
    }

    /// <summary>
    /// Each help page is a Markdown string with CRLF line breaks; this one is the Content of
    /// Usage_Overview. Seeding stops once the usage table has any row, so editing a constant here
    /// changes only what an empty table receives. Rows already stored keep their old text.
    /// </summary>
    private const string UsageOverview = "# 系统概述\r\n\r\n## 关于本系统\r\n\r\n**亿山成控部信息管理系统（KIMS）** 是一套基于 Known 框架构建的企业级信息管理平台，覆盖办公自动化（OA）、项目管理、产值管理、分包管理、绩效管理、收付管理等多个业务领域。\r\n\r\n## 技术架构\r\n\r\n- 前端/后端：基于 Blazor Server 的 .NET 技术栈\r\n- UI 组件库：AntDesign Blazor\r\n- 数据库：默认 SQLite，支持 MySQL、SQL Server、Oracle、PostgreSQL 等\r\n- 插件架构：模块化开发，支持热插拔\r\n\r\n## 系统特点\r\n\r\n- 纯 C# 全栈开发，前后端统一语言\r\n- 工作流引擎驱动审批流程\r\n- 支持无代码动态表单\r\n- 丰富的导入导出功能（Excel）\r\n- 权限分级管理，数据按组织隔离\r\n- 支持多租户\r\n";

    /// <summary>
    /// Short landing text for Usage_Zonghe; the four children seeded under it (approval, contract,
    /// database tool and chat) carry the detailed pages.
    /// </summary>
    private const string UsageZonghe = "# 综合管理\r\n\r\n综合管理模块包含审批管理、合同管理、数据库工具、站内聊天等功能，是系统的核心基础模块。\r\n\r\n通过顶部菜单的【综合】分类可以访问这些功能。\r\n";

    /// <summary>
    /// Content of Usage_OA. Its bullet list names eleven application types, while the tree under
    /// Usage_OA holds 13 child pages, because the dashboard and dynamic-form pages appear in the
    /// tree but not in this list.
    /// </summary>
    private const string UsageOA = "# OA办公\r\n\r\nOA办公模块提供企业日常办公所需的各类申请与审批流程，包括：\r\n\r\n- 出差申请\r\n- 合同签订\r\n- 费用报销\r\n- 会议申请\r\n- 加班申请\r\n- 付款申请\r\n- 采购申请\r\n- 招聘申请\r\n- 印章使用\r\n- 车辆使用\r\n- 请假申请\r\n\r\n所有申请均支持工作流审批（草稿 → 提交 → 审批中 → 通过/退回）。\r\n";

    /// <summary>
    /// Content of Usage_XMGL; its two bullets correspond to the two child entries, Usage_XMGL_HTGL
    /// and Usage_XMGL_GCLB.
    /// </summary>
    private const string UsageXMGL = "# 项目管理（XMGL）\r\n\r\n项目管理模块用于管理工程项目相关的合同信息和工程量清单。\r\n\r\n## 包含子模块\r\n\r\n- **合同管理**：管理项目合同的登记、编辑、导入导出\r\n- **工程列表**：管理工程量清单，支持与产值表比对补差\r\n\r\n菜单路径：【项目管理】\r\n";

    /// <summary>
    /// Content of Usage_SJGL; its three bullets follow the Sort order of the three statistics pages
    /// seeded under it.
    /// </summary>
    private const string UsageSJGL = "# 数据管理（SJGL）\r\n\r\n数据管理模块提供合同数据查看和各类产值/成本数据的统计报表。\r\n\r\n## 包含子模块\r\n\r\n- **合同数据**：按年度/月份统计合同数据\r\n- **产值数据统计**：按不同维度（客户、开票、回款、不含税等）统计产值数据\r\n- **成本数据统计**：按不同维度（含税成本、不含税成本、付款、开票等）统计成本数据\r\n\r\n所有统计报表支持按年份筛选和导出。\r\n";

    /// <summary>
    /// Content of Usage_CZGL; its five bullets follow Sort 1 to 5 of the children under that node,
    /// from the cost table to the paid-accounts page.
    /// </summary>
    private const string UsageCZGL = "# 产值管理（CZGL）\r\n\r\n产值管理模块用于管理项目的产值表和成本表信息。\r\n\r\n## 包含子模块\r\n\r\n- **成本表**：管理各项目成本数据，支持按月导入、批量更新、按月份删除\r\n- **产值表**：管理各项目产值数据，支持按月导入、批量更新、按月份删除\r\n- **项目利润表**：查看各项目利润统计\r\n- **项目日历表**：按月管理项目日历数据\r\n- **已付账款数据**：管理已付账款信息\r\n\r\n";

    /// <summary>
    /// Content of Usage_FBGL, whose only child entry is Usage_FBGL_ZZ.
    /// </summary>
    private const string UsageFBGL = "# 分包管理（FBGL）\r\n\r\n分包管理模块用于管理分包商的资质信息。\r\n\r\n## 包含子模块\r\n\r\n- **资质管理**：登记和管理分包商的资质证书、有效期等信息，支持导入导出\r\n";

    /// <summary>
    /// Content of Usage_JXGL; its two bullets correspond to Usage_JXGL_GCBJX and Usage_JXGL_CB.
    /// </summary>
    private const string UsageJXGL = "# 绩效管理（JXGL）\r\n\r\n绩效管理模块用于管理工程项目的绩效考核和成本核算。\r\n\r\n## 包含子模块\r\n\r\n- **工程绩效**：管理各工程项目的绩效考核数据\r\n- **工程成本**：查看各项目的详细成本构成\r\n";

    /// <summary>
    /// Content of Usage_SFMX; its seven bullets appear in the same order as the seven children,
    /// Sort 1 to 7, from Usage_SFMX_LX to Usage_SFMX_AgingByKH.
    /// </summary>
    private const string UsageSFMX = "# 收付明细（SFMX）\r\n\r\n收付明细模块管理项目的收款、付款相关数据。\r\n\r\n## 包含子模块\r\n\r\n- **立项信息**：管理项目立项数据\r\n- **收付信息**：查看收付款汇总信息\r\n- **应付账款**：管理应付账款明细\r\n- **应付账款余额**：查看应付账款余额汇总\r\n- **应收账款**：管理应收账款明细\r\n- **应收账龄**：查看应收账龄分析\r\n- **应收账龄（按客户）**：按客户维度查看应收账龄分析\r\n";

    /// <summary>
    /// Content of Usage_UsageMgr. The page describes the help tree that these seeded entries make
    /// up, and calls itself part of that pre-seeded help.
    /// </summary>
    private const string UsageMgr = "# 使用说明管理\r\n\r\n本页面就是使用说明管理模块，您当前正在阅读的内容即为系统预置的使用说明。\r\n\r\n## 功能说明\r\n\r\n- **章节树**：左侧以树形结构展示所有使用说明章节\r\n- **内容查看**：点击左侧章节，右侧显示详细内容（支持 Markdown/HTML 格式）\r\n- **新增章节**：点击工具栏【+】按钮添加新章节\r\n- **编辑章节**：选中章节后点击【编辑】修改内容\r\n- **删除章节**：选中章节后点击【删除】（需先删除子章节）\r\n- **图片上传**：编辑内容时可上传图片插入说明中\r\n\r\n## 权限控制\r\n\r\n新增、编辑、删除操作需在系统管理中为用户分配相应权限。\r\n";

    /// <summary>
    /// Content of Usage_About, the first child of Usage_Overview. Its maintenance section describes
    /// automatic table creation and data upgrades, the kind of work UpdateVersionAsync does.
    /// </summary>
    private const string UsageAbout = "# 关于系统\r\n\r\n## 系统名称\r\n\r\n亿山成控部信息管理系统（KIMS）\r\n\r\n## 系统版本\r\n\r\n基于 Known Framework 3.5.8 构建，采用 Blazor Server 架构。\r\n\r\n## 系统用途\r\n\r\n本系统专为成控部设计，覆盖以下业务场景：\r\n\r\n1. **日常办公**：出差、请假、用车、用印、会议、采购等 OA 流程审批\r\n2. **项目管理**：工程合同、工程量清单的管理与维护\r\n3. **产值管理**：按月产值/成本数据录入、统计与分析\r\n4. **分包管理**：分包商资质管理\r\n5. **绩效管理**：工程绩效与成本核算\r\n6. **收付管理**：应收/应付账款管理及账龄分析\r\n\r\n## 系统维护\r\n\r\n- 数据库自动迁移：系统启动时自动执行表结构创建和数据升级\r\n- 日志记录：系统自动记录操作日志和访问日志\r\n";

    /// <summary>
    /// Content of Usage_Login, Sort 2 under Usage_Overview. The address and database file name in
    /// the text are plain prose, and no code here reads them.
    /// </summary>
    private const string UsageLogin = "# 登录与退出\r\n\r\n## 登录系统\r\n\r\n1. 打开浏览器访问系统地址（默认 http://localhost:5190）\r\n2. 在登录页面输入用户名和密码\r\n3. 点击【登录】按钮进入系统\r\n\r\n## 首次使用\r\n\r\n首次登录时，系统使用 SQLite 数据库（Sample.db）自动初始化。\r\n默认管理员账户由系统首次运行时自动创建。\r\n\r\n## 退出系统\r\n\r\n- 点击右上角用户头像，选择【退出】\r\n- 或关闭浏览器标签页\r\n\r\n## 密码修改\r\n\r\n登录后可在用户菜单中找到【修改密码】功能，按提示修改密码。\r\n";

    /// <summary>
    /// Content of Usage_Layout. It holds a fenced code block of box-drawing characters, and that
    /// diagram keeps its alignment only when it is rendered in a monospace font.
    /// </summary>
    private const string UsageLayout = "# 界面布局说明\r\n\r\n## 整体布局\r\n\r\n系统采用顶部菜单 + 左侧子菜单 + 右侧内容区的布局模式：\r\n\r\n```\r\n┌─────────────────────────────────────────────────┐\r\n│  系统LOGO  │  顶部主菜单 │  用户信息 │  ｜\r\n├──────────┼─────────────────────────────────┤\r\n│  左侧     │  右侧内容区                      │\r\n│  子菜单   │  （表格/表单/仪表盘等）          │\r\n│           │                                   │\r\n└──────────┴─────────────────────────────────┘\r\n```\r\n\r\n## 顶部菜单\r\n\r\n- 系统名称左侧显示\r\n- 主菜单分类：综合管理、OA办公、项目管理等\r\n- 每个菜单项可展开显示子菜单\r\n\r\n## 内容区域\r\n\r\n- 列表页面：上方为查询条件，中间为工具栏（新增、编辑、删除、导入、导出等），下方为数据表格\r\n- 表单页面：左侧为表单字段，右侧或下方为操作按钮\r\n- 仪表盘页面：卡片式布局展示功能入口\r\n\r\n## 页面元素\r\n\r\n- **查询栏**：可按条件筛选数据\r\n- **表格**：分页显示数据，支持排序和行操作\r\n- **分页**：表格底部分页控件，可调整每页显示条数\r\n- **工具栏**：包含各业务操作按钮\r\n";

    /// <summary>
    /// Content of Usage_SPGL, the first child of Usage_Zonghe. It ends with a numbered list of
    /// steps that uses arrows inside each item.
    /// </summary>
    private const string UsageSPGL = "# 审批管理\r\n\r\n## 功能概述\r\n\r\n审批管理模块提供工作流审批功能，用于自定义审批流程和处理审批任务。\r\n\r\n## 子功能\r\n\r\n### 表单设计\r\n- 支持可视化拖拽设计表单\r\n- 定义表单字段、布局和校验规则\r\n- 表单发布后即可用于审批流程\r\n\r\n### 流程定义\r\n- 设计审批流程节点和流转规则\r\n- 设置各节点审批人/审批组\r\n- 支持条件分支流转\r\n\r\n### 审批任务中心\r\n- 待审批任务列表\r\n- 已审批任务查询\r\n- 审批操作：通过、驳回、加签、转办\r\n\r\n### 动态表单视图\r\n- 查看和处理通过动态表单发起的审批\r\n- 支持附件上传\r\n\r\n## 操作步骤\r\n\r\n1. 管理员设计表单 → 发布\r\n2. 管理员配置流程 → 发布\r\n3. 用户在 OA 模块提交申请\r\n4. 审批人在任务中心审批\r\n5. 流程结束 → 数据归档\r\n";

    /// <summary>
    /// Content of Usage_HTGL_Zonghe. The _Zonghe suffix keeps this Id distinct from
    /// Usage_XMGL_HTGL, the contract page under project management, and Ids must not repeat because
    /// children point at parents by Id.
    /// </summary>
    private const string UsageHTGLZonghe = "# 合同管理（综合）\r\n\r\n## 功能概述\r\n\r\n综合管理模块中的合同管理用于登记和管理公司各类合同信息。\r\n\r\n## 主要功能\r\n\r\n- **新增合同**：登记合同编号、名称、合作方、金额、日期等信息\r\n- **编辑合同**：修改已登记的合同信息\r\n- **删除合同**：删除不再需要的合同记录\r\n- **查询筛选**：按合同编号、名称、合作方、部门等条件筛选\r\n- **导入导出**：支持 Excel 导入导出合同数据\r\n\r\n## 字段说明\r\n\r\n- 合同编号：系统生成或手动输入\r\n- 合同名称：合同全称\r\n- 合作方：对方单位名称\r\n- 合同金额：合同总金额\r\n- 签订日期：合同签订日期\r\n- 所属部门：合同归属部门\r\n- 合同类型：采购/销售/服务等\r\n- 备注：其他补充信息\r\n";

    /// <summary>
    /// Content of Usage_DALVIVIK. The constant's name and the entry's Id differ; the only link
    /// between them is the Content assignment in GetDefaultUsageData.
    /// </summary>
    private const string UsageDatabaseCenter = "# 数据库工具\r\n\r\n## 功能概述\r\n\r\n数据库工具模块提供数据库管理功能，用于查看和管理系统数据库。\r\n\r\n## 主要功能\r\n\r\n- **数据库连接管理**：查看当前数据库连接信息\r\n- **数据表浏览**：查看系统所有数据表结构\r\n- **数据查询**：执行 SQL 查询语句\r\n- **数据维护**：对数据进行基本维护操作\r\n\r\n## 注意事项\r\n\r\n- 数据库工具仅供管理员和有权限的用户使用\r\n- 执行 SQL 操作时请谨慎，避免误操作导致数据丢失\r\n- 建议在操作前备份重要数据\r\n\r\n## 使用场景\r\n\r\n- 系统管理员排查数据问题\r\n- 开发人员调试数据逻辑\r\n- 批量数据修正\r\n";

    /// <summary>
    /// Content of Usage_Chat, the fourth and last child of Usage_Zonghe.
    /// </summary>
    private const string UsageChat = "# 站内聊天\r\n\r\n## 功能概述\r\n\r\n站内聊天模块提供系统内部的即时通讯功能，方便用户之间在线沟通。\r\n\r\n## 主要功能\r\n\r\n- **在线用户列表**：查看当前在线的系统用户\r\n- **发送消息**：选择用户后发送文本消息\r\n- **消息记录**：查看历史聊天记录\r\n- **未读提醒**：新消息提醒\r\n\r\n## 使用方法\r\n\r\n1. 点击左侧【站内聊天】菜单进入聊天界面\r\n2. 在联系人列表中选择要聊天的对象\r\n3. 在底部输入框中输入消息内容\r\n4. 按回车或点击发送按钮发送消息\r\n\r\n## 注意事项\r\n\r\n- 聊天记录保存在系统数据库中\r\n- 仅保存文字消息，不支持文件传输\r\n- 消息实时推送，需保持网络连接\r\n";

    /// <summary>
    /// Content of Usage_OA_Dashboard, Sort 1 under Usage_OA. Its card list has eleven entries,
    /// matching the number of application types listed in the UsageOA text.
    /// </summary>
    private const string UsageOADashboard = "# OA申请仪表盘\r\n\r\n## 功能概述\r\n\r\nOA申请仪表盘是OA办公模块的入口页面，以卡片形式展示所有可用的申请类型，方便用户快速发起申请。\r\n\r\n## 卡片列表\r\n\r\n- **报销申请**：费用报销、差旅报销等\r\n- **出差申请**：国内出差、境外出差等\r\n- **用车申请**：公务用车、设备运输等\r\n- **用印申请**：公章、合同章、财务章等\r\n- **加班申请**：工作日加班、周末加班等\r\n- **请假申请**：事假、病假、年假、婚假等\r\n- **合同签订**：采购合同、销售合同、服务合同等\r\n- **采购申请**：物品采购、设备采购、服务采购等\r\n- **招聘申请**：全职、兼职、实习人员招聘\r\n- **会议申请**：会议室预订、会议安排等\r\n- **用款申请**：货款支付、服务费支付等\r\n\r\n## 使用方法\r\n\r\n点击任意卡片即可快速创建对应类型的申请。\r\n也可通过左侧菜单进入具体申请类型的列表页面。\r\n";

    /// <summary>
    /// Content of Usage_OA_Trip. It holds a Markdown status table, and each of its pipe rows
    /// depends on the CRLF breaks around it to stay a separate row.
    /// </summary>
    private const string UsageOATrip = "# 出差申请\r\n\r\n## 功能概述\r\n\r\n出差申请用于员工提交出差请求，经审批后执行出差任务。\r\n\r\n## 操作步骤\r\n\r\n1. 进入出差申请页面，点击【新增】\r\n2. 填写出差信息：\r\n   - 出差编号：自动生成（格式 CC+时间戳）\r\n   - 目的地：出差地点\r\n   - 开始/结束日期：出差时间范围\r\n   - 天数：自动计算\r\n   - 预估金额：差旅费用预估\r\n   - 出差事由：说明出差目的\r\n   - 附件：上传相关文件\r\n3. 点击【保存】保存草稿\r\n4. 确认无误后点击【提交】启动审批流程\r\n\r\n## 状态说明\r\n\r\n| 状态 | 说明 |\r\n|------|------|\r\n| 草稿 | 已保存未提交，可编辑删除 |\r\n| 审批中 | 已提交等待审批 |\r\n| 通过 | 审批通过 |\r\n| 退回 | 审批退回，可修改后重新提交 |\r\n\r\n## 可用操作\r\n\r\n- **新增**：创建出差申请\r\n- **编辑**：修改草稿或退回状态的申请\r\n- **删除**：删除草稿状态的申请\r\n- **提交**：提交审批\r\n- **查看**：查看申请详情\r\n";

    /// <summary>
    /// Content of Usage_OA_Contract. Its entry's title adds an OA tag, which separates it from the
    /// two contract pages under Usage_Zonghe and Usage_XMGL.
    /// </summary>
    private const string UsageOAContract = "# 合同签订（OA审批）\r\n\r\n## 功能概述\r\n\r\n通过OA流程发起合同签订审批，适用于采购合同、销售合同、服务合同等。\r\n\r\n## 操作步骤\r\n\r\n1. 进入合同签订页面，点击【新增】\r\n2. 填写合同信息：\r\n   - 合同编号\r\n   - 合同名称\r\n   - 合同类型\r\n   - 合作方信息\r\n   - 合同金额\r\n   - 签订日期\r\n   - 合同期限\r\n3. 上传合同附件\r\n4. 保存草稿或提交审批\r\n\r\n## 状态流转\r\n\r\n草稿 → 提交 → 审批中 → 通过/退回\r\n\r\n## 注意事项\r\n\r\n- 合同审批需要经过法务/财务等节点审核\r\n- 审批通过后合同方可生效\r\n- 请确保附件清晰完整\r\n";

    /// <summary>
    /// Content of Usage_OA_DynamicForm. It walks through creating and publishing a form and then a
    /// flow before users can submit one.
    /// </summary>
    private const string UsageOADynamicForm = "# 动态表单\r\n\r\n## 功能概述\r\n\r\n动态表单是系统提供的无代码表单功能，管理员可通过审批管理中的表单设计器创建自定义表单，无需编写代码即可实现新的审批流程。\r\n\r\n## 使用前准备\r\n\r\n1. 管理员在【审批管理→表单设计】中创建表单\r\n2. 配置表单字段、布局、校验规则\r\n3. 发布表单\r\n4. 在【审批管理→流程定义】中配置审批流程\r\n5. 发布流程\r\n\r\n## 用户操作\r\n\r\n- 表单发布后自动在 OA 仪表盘中显示为新的申请卡片\r\n- 用户点击卡片填写表单并提交\r\n- 审批人在任务中心处理审批\r\n\r\n## 适用场景\r\n\r\n- 临时性审批需求\r\n- 非标准化业务流程\r\n- 快速原型验证\r\n";

    /// <summary>
    /// Content of Usage_OA_Expense. Like the trip page, it embeds a four-row status table.
    /// </summary>
    private const string UsageOAExpense = "# 费用报销\r\n\r\n## 功能概述\r\n\r\n费用报销用于员工提交各类费用的报销申请，如差旅费、办公费、招待费等。\r\n\r\n## 操作步骤\r\n\r\n1. 进入费用报销页面，点击【新增】\r\n2. 填写报销信息：\r\n   - 报销编号\r\n   - 报销类型：差旅费/办公费/招待费等\r\n   - 报销金额\r\n   - 费用发生日期\r\n   - 费用说明\r\n   - 附件：上传发票等凭证\r\n3. 保存草稿或提交审批\r\n\r\n## 状态说明\r\n\r\n| 状态 | 说明 |\r\n|------|------|\r\n| 草稿 | 可编辑删除 |\r\n| 审批中 | 等待审批 |\r\n| 通过 | 财务已确认 |\r\n| 退回 | 需修改后重新提交 |\r\n\r\n## 注意事项\r\n\r\n- 请务必上传有效的发票或费用凭证\r\n- 报销金额需与实际支出一致\r\n- 不同费用类型可能需要不同的附件\r\n";

    private const string UsageOAMeeting = "# 会议申请\r\n\r\n## 功能概述\r\n\r\n会议申请用于预订会议室和发起会议安排，确保会议室资源的合理分配。\r\n\r\n## 操作步骤\r\n\r\n1. 进入会议申请页面，点击【新增】\r\n2. 填写会议信息：\r\n   - 会议主题\r\n   - 会议日期和时间\r\n   - 预计时长\r\n   - 参会人员\r\n   - 会议室选择\r\n   - 会议议程/备注\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 建议提前预订会议室，避免资源冲突\r\n- 会议结束后请及时释放会议室资源\r\n- 如有设备需求（投影仪、视频会议等），请在备注中说明\r\n";

    private const string UsageOAOvertime = "# 加班申请\r\n\r\n## 功能概述\r\n\r\n加班申请用于员工提交加班请求，记录加班时间和内容。\r\n\r\n## 操作步骤\r\n\r\n1. 进入加班申请页面，点击【新增】\r\n2. 填写加班信息：\r\n   - 加班日期\r\n   - 开始/结束时间\r\n   - 加班时长\r\n   - 加班类型：工作日/周末/节假日\r\n   - 加班事由\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 加班需经部门主管审批\r\n- 加班时长将作为调休或加班费计算的依据\r\n- 法定节假日加班按国家规定执行\r\n";

    /// <summary>
    /// Content of Usage_OA_Payment. Its status flow is written as one line of arrows rather than as
    /// a table.
    /// </summary>
    private const string UsageOAPayment = "# 付款申请\r\n\r\n## 功能概述\r\n\r\n付款申请（用款申请）用于发起对供应商或合作方的付款请求。\r\n\r\n## 操作步骤\r\n\r\n1. 进入付款申请页面，点击【新增】\r\n2. 填写付款信息：\r\n   - 收款方信息\r\n   - 付款金额\r\n   - 付款用途\r\n   - 关联合同（如有）\r\n   - 付款方式\r\n   - 付款截止日期\r\n   - 附件：合同、发票等\r\n3. 提交审批\r\n\r\n## 状态流程\r\n\r\n草稿 → 部门审批 → 财务审批 → 总经理审批 → 付款完成\r\n\r\n## 注意事项\r\n\r\n- 大额付款需要多级审批\r\n- 请上传相关合同和发票作为付款依据\r\n- 付款信息请仔细核对，避免错误\r\n";

    private const string UsageOAPurchase = "# 采购申请\r\n\r\n## 功能概述\r\n\r\n采购申请用于发起物品、设备或服务的采购请求。\r\n\r\n## 操作步骤\r\n\r\n1. 进入采购申请页面，点击【新增】\r\n2. 填写采购信息：\r\n   - 采购物品/服务名称\r\n   - 规格型号\r\n   - 数量\r\n   - 预估单价/总价\r\n   - 需求部门\r\n   - 期望到货日期\r\n   - 用途说明\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 请尽量详细填写规格参数\r\n- 大额采购需附供应商比价单\r\n- 紧急采购请在备注中标注\r\n";

    private const string UsageOARecruitment = "# 招聘申请\r\n\r\n## 功能概述\r\n\r\n招聘申请用于发起人员招聘需求，提交给人力资源部门安排招聘。\r\n\r\n## 操作步骤\r\n\r\n1. 进入招聘申请页面，点击【新增】\r\n2. 填写招聘信息：\r\n   - 招聘岗位\r\n   - 招聘人数\r\n   - 岗位职责\r\n   - 任职要求\r\n   - 薪资范围\r\n   - 招聘类型：全职/兼职/实习\r\n   - 到岗日期\r\n   - 招聘原因：新增/离职补充等\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 请明确岗位职责和任职资格\r\n- 招聘申请需经部门负责人审批\r\n- 审批通过后由人事部门开展招聘\r\n";

    private const string UsageOASeal = "# 印章使用\r\n\r\n## 功能概述\r\n\r\n印章使用申请用于申请使用公司公章、合同章、财务章等印章。\r\n\r\n## 操作步骤\r\n\r\n1. 进入用印申请页面，点击【新增】\r\n2. 填写用印信息：\r\n   - 印章类型：公章/合同章/财务章/法人章等\r\n   - 用印文件名称\r\n   - 用印事由\r\n   - 用印数量\r\n   - 是否外带\r\n   - 预计归还时间（外带时）\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 用印申请需经相关负责人审批\r\n- 印章外带需特别审批\r\n- 用印文件需与申请内容一致\r\n- 用印完毕后需及时归还\r\n";

    private const string UsageOAVehicle = "# 车辆使用\r\n\r\n## 功能概述\r\n\r\n车辆使用申请用于申请公司公务车辆的使用。\r\n\r\n## 操作步骤\r\n\r\n1. 进入用车申请页面，点击【新增】\r\n2. 填写用车信息：\r\n   - 用车日期和时间\r\n   - 预计归还时间\r\n   - 目的地\r\n   - 用车事由\r\n   - 乘车人数\r\n   - 车型要求（如有）\r\n3. 提交审批\r\n\r\n## 注意事项\r\n\r\n- 公务用车需提前申请\r\n- 用车完毕后需记录行驶里程\r\n- 遵守公司车辆管理规定\r\n- 发生违章由用车人负责处理\r\n";

    /// <summary>
    /// Content of Usage_Leave. Its Id does not follow the Usage_OA_ prefix of its siblings, yet its
    /// ParentId places it as the thirteenth and last child of Usage_OA.
    /// </summary>
    private const string UsageOALeave = "# 请假申请\r\n\r\n## 功能概述\r\n\r\n请假申请用于员工提交各类请假请求，如事假、病假、年假、婚假等。\r\n\r\n## 操作步骤\r\n\r\n1. 进入请假申请页面，点击【新增】\r\n2. 填写请假信息：\r\n   - 请假类型：事假/病假/年假/婚假/产假/丧假等\r\n   - 开始/结束日期\r\n   - 请假天数\r\n   - 请假事由\r\n   - 附件：病假证明等（如适用）\r\n3. 提交审批\r\n\r\n## 状态说明\r\n\r\n| 状态 | 说明 |\r\n|------|------|\r\n| 草稿 | 可编辑删除 |\r\n| 审批中 | 等待主管审批 |\r\n| 通过 | 请假已批准 |\r\n| 退回 | 审批未通过 |\r\n\r\n## 注意事项\r\n\r\n- 病假需附医院证明\r\n- 年假需考虑部门工作安排\r\n- 请假超过一定天数需上级领导审批\r\n";

    /// <summary>
    /// Content of Usage_XMGL_HTGL, Sort 1 under Usage_XMGL. Its field list and numbered steps are
    /// separate Markdown sections.
    /// </summary>
    private const string UsageXMHTGL = "# 合同管理（项目管理）\r\n\r\n## 功能概述\r\n\r\n项目管理模块中的合同管理用于管理各工程项目的合同信息，包括合同登记、编辑、删除、查询、导入导出等功能。\r\n\r\n## 主要功能\r\n\r\n- **新增**：登记新的项目合同\r\n- **编辑**：修改已有合同信息\r\n- **删除/批量删除**：删除合同记录\r\n- **查询**：按条件筛选合同数据\r\n- **导入**：从 Excel 导入合同数据\r\n- **导出**：导出合同数据到 Excel\r\n- **批量更新**：通过 Excel 批量更新已有合同\r\n\r\n## 字段说明\r\n\r\n- 合同编号：项目合同的唯一编号\r\n- 项目编号：关联的项目编号\r\n- 项目名称：项目全称\r\n- 合作方：合作单位名称\r\n- 合同金额\r\n- 签订日期\r\n- 所属部门\r\n- 合同类型\r\n- 备注\r\n\r\n## 操作方法\r\n\r\n1. 点击【新增】打开新增表单\r\n2. 填写合同相关信息\r\n3. 可上传附件\r\n4. 点击保存完成登记\r\n5. 在表格中选中行可进行编辑/删除操作\r\n";

    /// <summary>
    /// Content of Usage_XMGL_GCLB. It has its own section on the reconciliation feature with the
    /// output-value table.
    /// </summary>
    private const string UsageXMGCLB = "# 工程列表\r\n\r\n## 功能概述\r\n\r\n工程列表（工程量管理）用于管理各工程项目的工程量清单数据。\r\n\r\n## 主要功能\r\n\r\n- **新增**：录入新的工程量项\r\n- **编辑**：修改已有的工程量数据\r\n- **删除/批量删除**：删除工程量项\r\n- **查询**：按条件筛选工程量数据\r\n- **导入/批量更新**：从 Excel 导入数据\r\n- **导出**：导出数据到 Excel\r\n- **比对补差**：与产值表进行数据比对，自动补录缺失项目\r\n\r\n## 比对补差功能\r\n\r\n比对补差是工程列表的特色功能，自动将工程量数据与产值表数据进行比对，发现缺失项目并自动补充，确保数据一致性。\r\n\r\n## 操作方法\r\n\r\n1. 点击【新增】录入工程量项\r\n2. 填写项目信息\r\n3. 可上传附件\r\n4. 定期点击【比对补差】保持数据同步\r\n";

    private const string UsageSJHTSJ = "# 合同数据\r\n\r\n## 功能概述\r\n\r\n合同数据页面以表格形式展示所有合同的汇总数据，支持按条件筛选和导出。\r\n\r\n## 主要功能\r\n\r\n- **查看**：按年度/月份查看合同数据\r\n- **筛选**：按时间段、部门等条件筛选\r\n- **导出**：支持导出选中、当前页、查询结果或全部数据\r\n\r\n## 数据来源\r\n\r\n合同数据来源于项目管理模块中登记的合同信息，自动汇总展示。\r\n\r\n## 导出格式\r\n\r\n支持导出为 Excel 文件，方便进一步分析和存档。\r\n";

    private const string UsageSJCZBStats = "# 产值数据统计\r\n\r\n## 功能概述\r\n\r\n产值数据统计模块提供多维度的产值数据统计报表，帮助管理层了解产值完成情况。\r\n\r\n## 统计维度\r\n\r\n- **按客户统计**：按客户维度汇总产值数据\r\n- **按开票统计**：按开票情况统计产值\r\n- **按回款统计**：按回款情况统计产值\r\n- **按不含税统计**：不含税产值统计\r\n- **明细查看**：点击各项可查看详细数据\r\n\r\n## 主要功能\r\n\r\n- 选择年份查看对应年度数据\r\n- 各维度统计报表切换查看\r\n- 数据导出\r\n\r\n## 使用场景\r\n\r\n- 月度/年度产值分析\r\n- 客户产值贡献分析\r\n- 开票回款进度跟踪\r\n";

    private const string UsageSJCBBStats = "# 成本数据统计\r\n\r\n## 功能概述\r\n\r\n成本数据统计模块提供多维度的成本数据统计报表，帮助管理层掌握成本控制情况。\r\n\r\n## 统计维度\r\n\r\n- **按含税成本统计**：含税成本汇总\r\n- **按不含税成本统计**：不含税成本汇总\r\n- **按付款统计**：按付款情况统计成本\r\n- **按开票统计**：按开票情况统计成本\r\n- **明细查看**：点击各项可查看详细数据\r\n\r\n## 主要功能\r\n\r\n- 选择年份查看对应年度数据\r\n- 各维度统计报表切换查看\r\n- 数据导出\r\n\r\n## 使用场景\r\n\r\n- 月度/年度成本分析\r\n- 项目成本控制监控\r\n- 成本异常预警\r\n";

    /// <summary>
    /// Content of Usage_CZGL_CBB. It names its table in parentheses and, like the output-value page
    /// below, describes deletion by month.
    /// </summary>
    private const string UsageCZGLCBB = "# 成本表\r\n\r\n## 功能概述\r\n\r\n成本表（CBBInfo）用于管理各项目的成本数据，按月录入和维护。\r\n\r\n## 主要功能\r\n\r\n- **新增**：添加新的成本记录\r\n- **编辑**：修改已有成本数据\r\n- **删除**：删除单条成本记录\r\n- **批量删除**：支持按月份批量删除数据\r\n- **导入**：从 Excel 导入成本数据\r\n- **批量更新**：通过 Excel 批量更新已有数据\r\n- **导出**：导出数据到 Excel\r\n\r\n## 字段说明\r\n\r\n- 年月：数据所属月份\r\n- 成本编号\r\n- 项目名称\r\n- 供应商\r\n- 成本性质\r\n- 合同金额\r\n- 核定金额\r\n- 含税/不含税金额\r\n- 已付款金额\r\n- 已开票金额\r\n- 本年/本月发生额\r\n\r\n## 月份删除功能\r\n\r\n支持单独删除指定月份（1月~12月）的全部数据，方便月度数据重置。\r\n";

    /// <summary>
    /// Content of Usage_CZGL_CZB, Sort 2 under Usage_CZGL. It follows the same section layout as
    /// the cost table page above.
    /// </summary>
    private const string UsageCZGLCZB = "# 产值表\r\n\r\n## 功能概述\r\n\r\n产值表（CZBInfo）用于管理各项目的产值数据，按月录入和维护。\r\n\r\n## 主要功能\r\n\r\n- **新增**：添加新的产值记录\r\n- **编辑**：修改已有产值数据\r\n- **删除**：删除单条产值记录\r\n- **批量删除**：支持按月份批量删除数据\r\n- **导入**：从 Excel 导入产值数据\r\n- **批量更新**：通过 Excel 批量更新已有数据\r\n- **导出**：导出数据到 Excel\r\n\r\n## 字段说明\r\n\r\n- 年月：数据所属月份\r\n- 产值编号\r\n- 项目名称\r\n- 客户信息\r\n- 合同金额\r\n- 核定产值\r\n- 开票金额\r\n- 回款金额\r\n- 本年/本月发生额\r\n\r\n## 月份删除功能\r\n\r\n支持单独删除指定月份（1月~12月）的全部数据。\r\n";

    /// <summary>
    /// Content of Usage_CZGL_Profit. It lists the dimensions of the profit view as a plain bullet
    /// list.
    /// </summary>
    private const string UsageCZGLProfit = "# 项目利润表\r\n\r\n## 功能概述\r\n\r\n项目利润表展示各项目的利润情况，自动汇总产值和成本数据计算利润。\r\n\r\n## 数据维度\r\n\r\n- 项目名称\r\n- 项目产值总额\r\n- 项目成本总额\r\n- 项目利润总额\r\n- 利润率\r\n\r\n## 主要功能\r\n\r\n- 按年份/月份筛选查看\r\n- 按项目维度汇总\r\n- 利润数据导出\r\n\r\n## 使用场景\r\n\r\n- 管理层查看各项目盈利情况\r\n- 项目成本效益分析\r\n- 经营决策参考\r\n";

    private const string UsageCZGLXMLRB = "# 项目日历表\r\n\r\n## 功能概述\r\n\r\n项目日历表按月管理项目的日历数据，记录重要日期和节点信息。\r\n\r\n## 主要功能\r\n\r\n- 按月查看项目日历\r\n- 新增日历记录\r\n- 编辑日历项\r\n- 删除日历项\r\n\r\n## 适用场景\r\n\r\n- 记录项目关键节点日期\r\n- 管理项目里程碑\r\n- 跟踪项目进度时间线\r\n";

    private const string UsageCZGLYFZKSJ = "# 已付账款数据\r\n\r\n## 功能概述\r\n\r\n已付账款数据（YFZKSJ）用于管理已经支付的账款信息，记录各项目的付款情况。\r\n\r\n## 主要功能\r\n\r\n- 查看已付款记录\r\n- 按项目/时间段筛选\r\n- 数据导出\r\n\r\n## 字段说明\r\n\r\n- 项目名称\r\n- 收款方\r\n- 付款金额\r\n- 付款日期\r\n- 付款方式\r\n- 备注\r\n";

    /// <summary>
    /// Content of Usage_FBGL_ZZ, the only page seeded under Usage_FBGL.
    /// </summary>
    private const string UsageFBGLZZ = "# 资质管理\r\n\r\n## 功能概述\r\n\r\n资质管理（ZZGL）用于管理分包商的企业资质信息，包括资质证书的登记、审核和跟踪。\r\n\r\n## 主要功能\r\n\r\n- **新增**：登记分包商资质信息\r\n- **编辑**：修改资质信息\r\n- **删除**：删除资质记录\r\n- **查询**：按条件筛选资质信息\r\n- **导入**：从 Excel 导入资质数据\r\n- **导出**：导出资质数据到 Excel\r\n\r\n## 字段说明\r\n\r\n- 分包商名称\r\n- 资质类型\r\n- 资质等级\r\n- 资质编号\r\n- 发证机关\r\n- 发证日期\r\n- 有效期限\r\n- 资质附件\r\n- 备注\r\n\r\n## 注意事项\r\n\r\n- 请及时更新即将到期的资质\r\n- 资质证书附件需清晰可辨\r\n- 分包商资质变更需重新登记\r\n";

    private const string UsageJXGCBJX = "# 工程绩效\r\n\r\n## 功能概述\r\n\r\n工程绩效（GCBJX）用于管理各工程项目的绩效考核数据。\r\n\r\n## 主要功能\r\n\r\n- 查看各工程项目的绩效评分\r\n- 按项目/时间筛选\r\n- 绩效数据维护\r\n\r\n## 考核维度\r\n\r\n- 项目进度完成情况\r\n- 项目质量达标情况\r\n- 成本控制情况\r\n- 安全管理情况\r\n- 客户满意度\r\n\r\n## 使用场景\r\n\r\n- 季度/年度绩效评估\r\n- 项目团队考核\r\n- 绩效改进跟踪\r\n";

    /// <summary>
    /// Content of Usage_JXGL_CB. The abbreviation in parentheses inside the text is part of the
    /// page and does not match the entry's Id.
    /// </summary>
    private const string UsageJXCB = "# 工程成本\r\n\r\n## 功能概述\r\n\r\n工程成本（GCBCZCB）用于查看各工程项目的详细成本构成数据。\r\n\r\n## 主要功能\r\n\r\n- 查看各项目成本明细\r\n- 按项目/时间筛选\r\n- 成本数据导出\r\n\r\n## 成本分类\r\n\r\n- 人工成本\r\n- 材料成本\r\n- 机械使用费\r\n- 分包成本\r\n- 管理费\r\n- 其他直接费用\r\n\r\n## 使用场景\r\n\r\n- 项目成本核算\r\n- 成本构成分析\r\n- 成本控制决策\r\n";

    private const string UsageSFMXLX = "# 立项信息\r\n\r\n## 功能概述\r\n\r\n立项信息（LX）用于管理项目的立项数据，记录项目的初始信息和预算。\r\n\r\n## 主要功能\r\n\r\n- **新增**：录入新项目立项信息\r\n- **编辑**：修改立项信息\r\n- **删除**：删除立项记录\r\n- **查询**：按条件筛选\r\n- **导出**：导出数据\r\n\r\n## 字段说明\r\n\r\n- 立项编号\r\n- 项目名称\r\n- 立项金额\r\n- 立项日期\r\n- 项目负责人\r\n- 立项说明\r\n- 备注\r\n";

    private const string UsageSFMXSF = "# 收付信息\r\n\r\n## 功能概述\r\n\r\n收付信息（SF）用于查看项目的收款和付款汇总信息。\r\n\r\n## 主要功能\r\n\r\n- 按项目查看收付汇总\r\n- 按时间筛选\r\n- 数据导出\r\n\r\n## 展示内容\r\n\r\n- 项目收款总额\r\n- 项目付款总额\r\n- 收付差额\r\n- 按年度/月度汇总\r\n";

    private const string UsageSFMXYFZK = "# 应付账款\r\n\r\n## 功能概述\r\n\r\n应付账款（YFZK）管理公司对供应商的应付账款明细。\r\n\r\n## 主要功能\r\n\r\n- **新增**：登记应付账款\r\n- **编辑**：修改应付信息\r\n- **删除**：删除应付记录\r\n- **查询**：按供应商/项目筛选\r\n- **导入**：从 Excel 导入数据\r\n- **导出**：导出数据到 Excel\r\n\r\n## 字段说明\r\n\r\n- 供应商名称\r\n- 应付金额\r\n- 已付金额\r\n- 未付金额\r\n- 应付日期\r\n- 付款截止日\r\n- 关联项目\r\n- 状态：未付/部分付/已付清\r\n";

    private const string UsageSFMXYFZKYB = "# 应付账款余额\r\n\r\n## 功能概述\r\n\r\n应付账款余额（YFZKYB）展示各供应商的应付账款余额汇总。\r\n\r\n## 主要功能\r\n\r\n- 按供应商查看应付余额\r\n- 余额汇总统计\r\n- 数据导出\r\n\r\n## 展示内容\r\n\r\n- 供应商名称\r\n- 应付总额\r\n- 已付总额\r\n- 未付余额\r\n- 账龄分析\r\n";

    private const string UsageSFMXYSZK = "# 应收账款\r\n\r\n## 功能概述\r\n\r\n应收账款（YSZK）管理公司对客户的应收账款明细。\r\n\r\n## 主要功能\r\n\r\n- **新增**：登记应收账款\r\n- **编辑**：修改应收信息\r\n- **删除**：删除应收记录\r\n- **查询**：按客户/项目筛选\r\n- **导入**：从 Excel 导入数据\r\n- **导出**：导出数据到 Excel\r\n\r\n## 字段说明\r\n\r\n- 客户名称\r\n- 应收金额\r\n- 已收金额\r\n- 未收金额\r\n- 应收日期\r\n- 收款截止日\r\n- 关联项目\r\n- 状态：未收/部分收/已收清\r\n";

    /// <summary>
    /// Content of Usage_SFMX_Aging. Its aging buckets are listed as six bullets, from within 30
    /// days to over 365 days.
    /// </summary>
    private const string UsageSFMXAging = "# 应收账龄\r\n\r\n## 功能概述\r\n\r\n应收账龄（YSZKAging）分析应收账款的时间分布，评估回款风险。\r\n\r\n## 主要功能\r\n\r\n- 查看各客户的应收账龄分布\r\n- 按账龄区间统计\r\n- 数据导出\r\n\r\n## 账龄区间\r\n\r\n- 30天以内\r\n- 31-60天\r\n- 61-90天\r\n- 91-180天\r\n- 181-365天\r\n- 365天以上\r\n\r\n## 使用场景\r\n\r\n- 应收账款回收管理\r\n- 客户信用评估\r\n- 坏账风险预警\r\n";

    /// <summary>
    /// Content of Usage_SFMX_AgingByKH, Sort 7 and the last child of Usage_SFMX. It closes the 50
    /// default entries built by GetDefaultUsageData.
    /// </summary>
    private const string UsageSFMXAgingByKH = "# 应收账龄（按客户）\r\n\r\n## 功能概述\r\n\r\n应收账龄（按客户）以客户为维度展示应收账款的账龄分布情况。\r\n\r\n## 主要功能\r\n\r\n- 按客户查看账龄明细\r\n- 各账龄区间金额统计\r\n- 数据导出\r\n\r\n## 与应收账龄的区别\r\n\r\n- 应收账龄：按应收账款明细展示\r\n- 按客户：以客户为主体，汇总展示该客户下所有应收的账龄情况\r\n\r\n## 使用场景\r\n\r\n- 客户应收账款综合分析\r\n- 重点客户回款跟踪\r\n- 客户信用等级调整参考\r\n";
}
