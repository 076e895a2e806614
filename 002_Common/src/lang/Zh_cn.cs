/*
 * Holds the program's Chinese interface text as one static dictionary that maps lookup keys to
 * display strings. Callers fetch a string by its key. Values containing {0} or {1} are composite
 * format templates meant to be filled through string.Format. An ampersand before a letter marks a
 * WinForms access key, so 打开(&O) shows O underlined as its shortcut. The static field initializer
 * builds the table once, when the class is first accessed. The field is not readonly and the
 * dictionary is mutable, so any caller can replace the whole table or change single entries at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace Common.lang
{
    /// <summary>
    /// Chinesse
    /// </summary>
    static public class Zh_cn
    {
        /// <summary>
        /// Keys are compared with the default case-sensitive ordinal comparer, so Email and email
        /// would be separate entries. Reading a missing key through the indexer throws
        /// KeyNotFoundException, while TryGetValue returns false instead. If a key is added twice,
        /// the collection initializer throws while the type initializes, and that surfaces as
        /// TypeInitializationException on first use of Zh_cn. Inside @"..." strings, \n stays as a
        /// backslash followed by n, and \\ stays as two backslashes. Real line breaks come only
        /// from the concatenated non-verbatim "\n" and "\r\n" pieces. When a template is formatted,
        /// {{ yields a single literal brace.
        /// </summary>
        static public Dictionary<string, string> Default = new Dictionary<string, string>
            {
                {@"categoriesPath", @"New Post,Uncategorized,Friends,Private"},
                {@"categoriesTitle", @"{0}"},
                {@"tagsPath", @"enjoy;save space;blog;post all;Winform"},
                {@"tagsTitle", @"{0}"},
                {@"Email", @"EMail"},
                {@"Homepage", @"主页"},
                {@"Name", @"名称"},
                {@"open", @"打开(&O)"},
                {@"new", @"新文章(&N)"},
                {@"save", @"保存(&S)"},
                {@"quit", @"退出(&Q)"},

                {@"edit", @"编辑(&E)"},
                {@"undo", @"撤销(&U)"},
                {@"cut", @"剪切(&T)"},
                {@"copy", @"复制(&C)"},
                {@"paste", @"粘贴(&P)"},

                {@"manage", @"管理(&M)"},
                {@"author", @"所有人(&O)"},
                {@"login", @"用户登录(&I)"},
                {@"message", @"日志(&L)"},
                {@"authorStore", @"NOTE:文章的名单保存在（%app_data%）的文件夹中，可直接删除之." +"\n"+ "Login Dialog中删除用户,或修改配置文件恢复."},
                {@"lang", @"语言[&A]"},
                {@"config", @"配置(&L)"},
                {@"theme", @"%ProgramFiles%\\{0}\\themes\\"},
                {@"toollbar", @"工具栏"},
                {@"addon", @"插件地址[&G]"},
                {@"addonShareAdress", @"%CommonApplicationData%\\{0}\\LanvadorCSharpEditor"},

                {@"checkupdate", @"检查更新[&E]"},

                {@"title_empty", @"标题为空"},
                {@"uri_empty", @"地址为空"},
                {@"html_empty", @"内容为空"},
                {@"show_label_1", @"Status:"},
                {@"@creat_no_save", @"Author{0},文件尚未保存"},
                {@"@unknown_editing", @"文件正使用外部打开或未知"},

                { @"cancel", @"取消" },
                {@"tip",@"提示"},
                {@"uploadfailed",@"添加失败:{0}" },
                {@"guidTitle", @"请验证和保存"},
                {@"guidText", @"{0}\n请验证和保存文章,再次访问文件需填写自己的验证码(msgid)." +@"\n{1}" },
                {@"cannotFind", @"找不到文章"},
                {@"public", @"公共的"},
                {@"posmessage", @"文章日志"},
                {@"missMSgidError", @"文章的密码已经失效,无法修改已经发布的文章."},
                {@"Modified", @"修改日期"},
                {@"Published", @"发布日期"},
                {@"nohttpm", @"XML-RPC方法调用中没有HTTP(s)的方法"},
                {@"wrongBlogid", @"博客尚为初始化,无法获取认证码"},
                {@"wrongLogin", @"验证错误,请重新登录获取认证密码 use /a 来实现"},
                        
                {@"messageLinkedin", @"使用Linkedin登录来获取本机Id,www.editor-site.example" },
				//------ other stuff ------
				{ @"@messageTextCouldBeLost_1", @"文本可能会丢失.\r\n" },
				{ @"@messageTextCouldBeLost_2", @"文本可能会丢失.\r\n查看块内容..." },
				{ @"textMissing", @"单处或多处文本已经破坏." },
				{ @"notopen", @"只能打开第一级文件" },
				
				// ----- files -----
				{ @"fileNotLocalStore", @"文件必须在本地存储" },
				{ @"fileDoesNotExist", @"文件其存储路径:{0}为空" },
				{ @"noURL", @"无法格式化文件的存储(未发现S()指令)" },
                { @"blogid", @"blogid" },
                { @"postBlogid", @"文章的BlogId" },
				{ @"noInline", @"Block内容内嵌图片时不能处理文章的上传" },
				
				// ----- errors -----
				{ @"netQueryLimit", @"超时（没有获取"+"{0}的无效数据)" },
				{ @"badData", @"不能处理{0}的有效数据" },
				{ @"runtimeLibLoad", @"Loader加载失败." },
				{ @"runtimeLibArg", @"无效DLL方法和参数:{0}" },
				{ @"runtimeLibAttr", @"DLL方法中DLL属性(现实:{0}) (显示:{1})" },
				{ @"runtimeLibRet", @"DLL方法返回无效类型" },			
				{ @"runtimeLibProg", @"DLL运行失败" },
				{ @"addonError", @"文章的已经使用插件处理:{0}" },									
				{ @"addonErrorU", @"文章的已经使用插件处理[下载]:{0}" },
                { @"addonSaveErrorU", @"无法处理文章的[上传]:{0}" },
				{ @"fileNotRemote", @"无法处理远程文件:{0}" },
				{ @"fileNotFound", @"找不到();本地文件：{0}" },
				{ @"fileLocalLibError", @"无法处理文章:{0}" },
				{ @"fileLocalFileWrong", @"文件处理文章处理失败:{0}" },
				{ @"fileLocalFileReadWrong", @"文件[上传]操作失败:{0}" },
				{ @"xmlrpcFailed", @"xml-rpc[{0}] failed: {1}" },
				{ @"xmlrpcErrorM", @"xml-rpc[{0}]其他错误:{1}" },
				{ @"xmlrpcError", @"客户端发回一个无效回答。" +"\n"+ "这意味着你没有完整输入 BlogId {1}并进行验证访问." +"\n"+ "{0}" + "\n验证:{1}" },
				{ @"unknownURL", @"目录应只存在计算机中" },
				{ @"articleRejected", @"文章发布失败" },
				{ @"articleNowrite", @"无法修改文章（可能被管理员拒绝），试着新建一篇." },
				{ @"termsFailed", @"上传分类失败，编辑器无法在云服务器中创建新分类" },
				{ @"pushOKMsg", @"文章内容推送成功" },
				{ @"pushOKTitle", @"1.228.0.9222" },
				{ @"stringRequired", @"字符串丢失" },
				{ @"offlineMode", @"离线模式" },
				{ @"networkError", @"链接异常: {0}" },
				{ @"videoTutorial", "微软wlw论坛视频教程<a href=\"{0}\">原始地址</a>." },
				{ @"codeTutorial", "WinForm. 内部代码窗口 <a href=\"{0}\">原始地址</a>." },
				
				{ @"fileNotFoundQ", @"文件{0}未找到." +"\n"+ "按$0按钮上传更新的文件到服务器后进行出版界面处理实现." +"\n"+ "按$1按钮取消此操作." },
				{ @"insertErrorTitle_M", @"文件处理错误{0}" },
				{ @"insertErrorMessage_Q", @"$0取消插入." +"\n"+ "\n"+ "<注意: 核实插入URL是{0}的服务代码," +"\n"+ "删除现有代码后添加正确的代码快>" },
				{ @"messageToolDLLfile", @"插入代码快被之前被'{0}'使用过,再使用一次请复制{0}到别的文件夹并修改成新名,然后在<插入工具设置>列表中添加." },
				{ @"insertErrorTitle_T", @"工具设置错误{0}" },
				{ @"insertErrorMessage_T", @"$0取消插入." +"\n"+ "请指向有效目录.已被恢复默认的被空白目录." +"\n"+ "需要改变系统目录,请到<工具菜单>=>里修改." },
				{ @"setupErrorTitle_T", @"快捷方式错误: {0}" },
				{ @"setupErrorMessage_T", @"无法处理快捷方式{0},使用Hotkart控件错误" +"\n"+ "请检查该控件是否存在." },
				{ @"changeLayout", @"已自动调整布局去适应质量窗口." },
				{ @"missingDLL_Q", @"没有出现在<工具菜单 = > options = > .NET DLL Paths and Name>中." +"\n"+ "最后创建代码块,确定有一个链接!如果有点击选择按e钮继续操作." },
				{ @"dllErrorTitle", @"错误:{0}" },

				{ @"borderdrop_shaddow", @"边框,阴影: {0}px" },
				{ @"dragdrop_left_top", @"左上拖动实现[{0}]" },
				{ @"dragdrop_no_docking", @"无布局" },

				// ----- toolbar -----
				{ @"tb_idle", @"执行机制，#（{0}）" },
				{ @"scr_scripter", @"编辑文章" },
				{ @"newcategory", @"输入新的分类{0}"},
				{ @"editfromch", @"内容编辑(&E)"},
				{ @"dragCopy", @"拖动副本" },

				// ----- insert tools and the helper function -----
				{ @"insert_none", @"无参数" },
				{ @"prog", @"进度" },
				{ @"insert_db", @"插入CS-MATH-DLL" },
				{ @"click_help", @"三个点就可以打开文件选择并插入，格式“文件路径”+“空格（可选）”+参数+“ERR”（可选）。" },
				{ @"site_help", @"粘贴一个链接的方式启动或激活一个下载项目。这个文件应放置在该应用程序的路径下。" },
				{ @"lang_help", @"语言使用冲突表会话有额外的选项. 默认为 <English>."},
				{ @"word_help", @""},
				{ @"date_help", @""},
				{ @"math_help", @"MATH就像计算器-在窗体中可输入math表达式." +"\n"+ @"注意. 粘贴一个 Tex 解析 公式应开始16个字符为\$ {1}\$." +"\n"+ @"TEX公式见 :" +"\n"+ @"{0}" },
				{ @"prog_help", @"编写一个特殊的格式工具. 如果点击了文件工具支持CS文件输入." +"\n"+ @"请一定看看例子来操作" },
				{ @"tools_help", @"选择一个文件来做为扩展工具的插入格式." +"\n"+ @"注意. {0} 这个优先路径认为是100" },

				// ----- tools dialog -----
				{ @"options", @"选项" },
				{ @"linkTip", @"提示{0} 粘贴图片地址到图片按钮{0}\r\n用双菱角去分开或者更多, \r\n栏目名就是你点击按钮出现的按钮名\r\nmath 或 prog 是从具体代码完成 {{标记" +"\r\n"+ "Word 就是输入的单词{“SNIP_WORT_50-133”, “内容字段 50, 133 字符内” }和通过word方法, {“WORT_30_160 \n”, “30, 160 字符 - 从开始”, \u00AB Word \u00BB, \u009630\u009D, \u009C160 C \u009C}  ..."+ "\r\n" +"日期{ \u00AB用声音文件} 一个参数不同弹出框用bip声音播放." +"\n" +"搜索URL是一个时间默认参数。{“搜索\u00AB日期=1\u00B7 , dh,R,网view.exe 风格格式\"} 用渲染器访问浏览器" },
                { @"lang_header", @"<选择语言 或 region 或 ..." +@" {默认: English}>" +"\n" },
                { @"lang_body", @"这个探测尝试以最低明细排列语言表插入类型 --" +"\n" +@"字符会话 区域语言语言区域这个语言 --" +"\n" + "而在失败情况默认工具约定用默认拉丁语显示工具." +"\n" + "--- General Language region symbols and names --" +"\n" },
                { @"lang_footer", @"--- File Language region symbols and names --" +"\n" +@"excluded or missing table entries are typically -- " +"\n" +@"language ?? or language 'de-??' ... " +"\n" },
				{ @"sample", @"范例" },
                { @"sampleText", "<div style=\"margin:10px 5px;\">insert a.b proposition by \t{a 与 (b)}. missing variables are \n收集到下列工具。" +"\n"+ "\t$a = L & (D) <br/>" +"\n"+ "\t\\forall a,\\exist b \\in \\mathbb{R}, & \\neg A \\Rightarrow\\varnothing\\" +"\n"+ " \tlevel of the default variables differ. {level = \\$}" +"\n" +"Undefined variables will be excluded. {--k,email=};{up_date= SEND_UPDATE({0})}" +"\n"+ "Use {mathplot(){pi}} for plotting ..." +"\n" +"</div>" },
				{ @"faq", @"常见问题" },
                { @"shortcuts", @"常用快捷键" },
				{ @"preview", @"预览块(&E)" },
				{ @"reminder", @"提醒" },
				{ @"r_linkError", @"地址错误 - 请重试" },
				{ @"r_wrongData", @"所有字段内容不能为空，查看你的输入，后重试" },
				{ @"r_shortcuts", @"使用<Alt+" +			 @"快捷键,		格式化-选项卡上方：<注意>" +"\n"+ @"记住什么那的定义可以自定义自主" +"\n"+ @"插入md文件以<插入工具容>列表/数组{ULList,EumList,MenuList}开始," +"\n"+ @"不可被看到." +"\n"+ "\n"+ @"<应用于CS-宏> 参考" +"\n"+ @"选中字符并按<Alt+F>(格式化)..." +"\n"+ @"语言层面 ( 兼CS-macros )" +"\n"+ @"上次插入CS-宏 (命令行上方)" +"\n"+ @"更改插入和插入的模式 могут быть cmd." +"\n"+ @"从文件中载入，CS-Edit 结果和邮件或代码" +"\n"+ @"或邮件 / 查看 CS-Edit" +"\n"+ @"邮件切割" +"\n"+ @"更改模型为 IE-View 展示方式释放HTML内容方式" +"\n"+ @"块内容的标题中释放 CS-Math.com 的帮助" +"\n" +	@"帮助> 有关插入所选的工具快捷菜单" +"\n"+ @"释放工具或录制文件的帮助Ctrl+Alt+T" +"\n"+ @"显示插入工具的代码?连同帮助/" +"\n"+ @"释放 CS-Edit 文章帮助 <.link: [Document-URL]#helpx>"  },
				{ @"regrun_text1", @"-- 注意 --" +"\n"+ @"加密表达式的模式是 第2S() 为了定义自己的扩展工具." +"\n"+ @"到底是定义为UTF-8格式,只能写__ 型变变换型代码." +"\n"+ @"--- 建议 ---" +"\n"+ @"建议撤销 numeric_format 得到" +"\n"+ @"Fraction97技术." +"\n"+ @"避免 clIPBOARD_text_format" +"\n"+ @"注意 ClipBoard 并且, 用你的 Office Project." +"\n"+ @"保存所有" +"\n"+ @"尽量减少 iterations ." +"\n"+ @"尖的 EXCEL 出版" },
                { @"regrun_text2", @"<注意>直接存在提交工具的xml文件路径为：addin.xml 其准确定义路径为赋值开启--" +"\n"+ @"应该被订为 0.5.12 或更高版本." },
                { @"2b3e9e77f54e4c5ea270374fb0598d9d", @"生成的MP3文件不完整: 源文件{0}秒, MP3文件{1}秒" },
                { @"磁盘容量不足！", @"磁盘容量不足！" }


            };

    }
}
