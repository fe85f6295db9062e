/*
 * Registers two host commands at startup and removes them at shutdown: a macro command, and an
 * interactive command that takes one Double threshold parameter with ID 0. The macro callback only
 * executes the interactive command by its identifier. While that command runs, a parameter-changed
 * handler is attached. When the user enters a value, the handler rejects anything above 100;
 * otherwise it removes small shapes from every drawing of the active document inside one undo unit
 * and reports how many were removed. Setup depends on FinishInitialization calling InternalStartup
 * before the Startup event is raised.
 */
using System;
using System.AddIn;
using System.ComponentModel;
using System.Diagnostics;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;

namespace RCAddInSmallCleanCS
{
    /// <summary>
    /// 程序插件类。
    /// </summary>
    [AddIn("AppAddIn", Version = "1.0", Publisher = "", Description = "")]
    public sealed class AppAddIn : ApplicationEntryPoint 
    {
        /// <summary>
        /// 命令名称。
        /// 
        /// 用来唯一的标识该命令。
        /// </summary>
        private string CleanSmallShapesCommandName = "RootPro.AddIn.CreanSmallShapeCommand";

        /// <summary>
        /// 构造函数。
        /// </summary>
        public AppAddIn()
        {
        }

        /// <summary>
        /// 插件启动事件。
        /// </summary>
        public event EventHandler Startup;

        /// <summary>
        /// 插件卸载事件。
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// 插件启动函数。
        /// </summary>
        /// <param name="sender">事件参数1</param>
        /// <param name="e">事件参数2</param>
        /// <remarks>
        /// 对程序框架进行定制化。
        /// </remarks>
        private void AppAddIn_Startup(object sender, EventArgs e) 
        {
            // Hooked before any Properties.Resources string is read below, so ResolveAssembly can
            // supply a localized resource assembly that default probing does not find.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);

            // 注册命令。
            CommandManager.AddMacroCommand(
                "RCAddInSmallCleanCS",  // 命令ID。
                Properties.Resources.CommandName,    // 命令名称。
                new MacroCommandCallback(CleanSmallShapes));
            
            // 添加菜单命令（CommandBegin+CommandEnd），以便交互式操作图元。
            Command command = CommandManager.AddCommand(CleanSmallShapesCommandName, Properties.Resources.CommandName);
            //                          ↑    ↑
            //                          |    +-- 命令的名称。
            //                          +------- 命令唯一的标识。
            // 定义参数组。例如：相对点，角度，圆的相切点，夹角值等。
            command.ParameterGroups.Add(
                ParameterItemType.Double,                 // 参数值类型。
                0,                                        // 参数组ID。
                Properties.Resources.ThresholdParameterName);  // 参数组名称。
            //                             ↑   ↑   ↑
            //                   参数类型——+   |   +——参数组名称。
            //                                 +——参数组编号
            
            // 参数值类型?整型、浮点型、点值、串值、枚举值。

            // 设置参数项的说明和值的保存方式。
            DoubleParameterItem parameterItem = command.GetParameterItemByID(0) as DoubleParameterItem;
            // The group added above has type Double, so item 0 is cast to DoubleParameterItem to
            // set its description.
            parameterItem.Description = Properties.Resources.ThresholdParameterDescription;
            parameterItem.ValueSaveMode = ParameterValueSaveMode.ValueSaveNone;
            
            // 注册命令开始结束事件的钩子函数。
            command.Begin += new CommandBeginEventHandler(command_Begin);
            // Begin and End together attach command_ParameterChanged only while this command is
            // running, and detach it afterwards.
            command.End += new EventHandler(command_End);
        }

        /// <summary>
        /// 卸载函数。
        /// </summary>
        /// <param name="sender">事件参数1</param>
        /// <param name="e">事件参数2</param>
        /// <remarks>
        /// 当插件被卸载时，该方法被调用。
        /// </remarks>
        private void AppAddIn_Shutdown(object sender, EventArgs e)
        {
            // 清除定制化对象。
            CommandManager.RemoveMacroCommand(new MacroCommandCallback(CleanSmallShapes));
            // Uses the same identifier the interactive command was registered with. The macro is
            // removed above through a fresh delegate to the same method, which compares equal to
            // the registered one because delegate equality checks target and method.
            CommandManager.RemoveCommand(CleanSmallShapesCommandName);
        }
        
        /// <summary>
        /// 内部启动函数。
        /// </summary>
        private void InternalStartup()
        {
            // Runs from FinishInitialization just before Startup is raised, so both handlers are
            // attached in time to receive it.
            Startup += new EventHandler(AppAddIn_Startup);
            Shutdown += new EventHandler(AppAddIn_Shutdown);
        }

        /// <summary>
        /// 统一去除绘图中的小对象。
        /// </summary>
        private void CleanSmallShapes()
        {
            // Executing the macro only starts the interactive command; the removal happens later,
            // when the user enters the threshold parameter.
            CommandManager.ExecuteCommand(CleanSmallShapesCommandName);
        }

        /// <summary>
        /// 命令开始操作。
        /// </summary>
        /// <param name="sender">参数1。</param>
        /// <param name="e">参数2。</param>
        private void command_Begin(object sender, CommandBeginEventArgs e)
        {
            // 注册命令参数改变的钩子函数。
            (sender as Command).ParameterChanged += new CommandParameterChangedEventHandler(command_ParameterChanged);
        }

        /// <summary>
        /// 命令结束操作。
        /// </summary>
        /// <param name="sender">参数1。</param>
        /// <param name="e">参数2。</param>
        private void command_End(object sender, EventArgs e)
        {
            // 移除命令参数改变的钩子函数。
            (sender as Command).ParameterChanged -= new CommandParameterChangedEventHandler(command_ParameterChanged);
        }

        /// <summary>
        /// 命令参数被修改时，调用此方法。
        /// </summary>
        /// <param name="sender">事件参数1</param>
        /// <param name="e">事件参数2</param>
        private void command_ParameterChanged(object sender, CommandParameterChangedEventArgs e)
        {
            Document document = ActiveDocument;
            Command command = sender as Command;
            // Only parameter group 0 exists, so e.ParameterID selects the threshold item.
            DoubleParameterItem parameterItem = command.GetParameterItemByID(e.ParameterID) as DoubleParameterItem;

            // 参数值为空时不做处理。
            if (parameterItem.IsEmpty)
            {
                // Leaves the command state unchanged, so an empty entry neither removes shapes nor
                // ends the command.
                return;
            }

            // 检查用户输入的值。
            double cleanValue = parameterItem.Value;
            // The comparison is strict: 150 is rejected and the command is reset, while 100 is
            // accepted. Zero or negative values pass, but nothing can measure below them, so the
            // count is 0.
            if (cleanValue > 100)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.ConfirmMessage1);
                e.CommandState = CommandState.CommandReSet;
                return;
            }

            // Every removal across all drawings falls between BeginUndoUnit and EndUndoUnit, so a
            // single undo restores them all.
            document.UndoManager.BeginUndoUnit();
         
            // 去除小对象。
            int removeCount = DoCleanSmallShapes(cleanValue);

            // 设置继续工作。
            e.CommandState = CommandState.CommandGoBack;

            // 撤销操作单元的结束。
            document.UndoManager.EndUndoUnit();

            // 向用户返回结果值。
            System.Windows.Forms.MessageBox.Show(
                string.Format(Properties.Resources.ConfirmMessage2, removeCount),
                Properties.Resources.CommandName,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// 去除小对象。
        /// </summary>
        /// <param name="cleanValue">
        /// 判断小图元的值。
        /// </param>
        /// <returns>
        /// 去除小对象的个数。
        /// </returns>
        private int DoCleanSmallShapes(double cleanValue)
        {
            // Holds the total across all drawings, which is the number shown in the result
            // message.
            int cleanShapeCount = 0;
            Document document = ActiveDocument;

            // 从各个绘图中删除小图元。
            int drawingCount = document.Drawings.Count;
            for (int index = 0; index < drawingCount; index++)
            {
                Drawing drawing = document.Drawings[index];
                // Shapes are collected first and removed after the walk. GetNextShape continues
                // from the previous shape, so removing shapes inside the loop would make it
                // continue from one already gone.
                System.Collections.ArrayList shapeCleanList = new System.Collections.ArrayList();
                Shape shape = null;
                // Passing null returns the first shape, and a null result ends the walk.
                while ((shape = drawing.Shapes.GetNextShape(shape)) != null)
                {
                    if (IsCleanShape(shape, cleanValue))
                    {
                        shapeCleanList.Add(shape);
                    }
                }

                // 删除小对象。
                foreach (Shape cleanShape in shapeCleanList)
                {
                    drawing.Shapes.Remove(cleanShape);
                    cleanShapeCount++;
                }
            }

            return cleanShapeCount;
        }

        /// <summary>
        /// 判断该图元是否为小对象。
        /// </summary>
        /// <param name="shape">
        /// 图元对象。
        /// </param>
        /// <param name="cleanValue">
        /// 判断小图元的值。
        /// </param>
        /// <returns>
        /// 如果为小图元则返回true，否则为false。
        /// </returns>
        private bool IsCleanShape(Shape shape, double cleanValue)
        {
            // Each supported type is tested against the threshold with a strict less-than. With
            // cleanValue 5, a line of length 4.9 is removed, but a circle of radius exactly 5 is
            // kept.
            if (shape is LineShape)
            {
                return (shape as LineShape).Length < cleanValue;
            }   
            else if (shape is PolylineShape)
            {
                return (shape as PolylineShape).Length < cleanValue;
            }
            else if (shape is CircleShape)
            {
                return (shape as CircleShape).Radius < cleanValue;
            }
            else if (shape is ArcShape)
            {
                return (shape as ArcShape).Radius < cleanValue;
            }
            else if (shape is EllipseShape)
            {
                // Ellipses and elliptical arcs are measured only by their major radius, so a thin
                // ellipse with major radius 6 survives a threshold of 5.
                return (shape as EllipseShape).MajorRadius < cleanValue;
            }
            else if (shape is EllipseArcShape)
            {
                return (shape as EllipseArcShape).MajorRadius < cleanValue;
            }

            // Any shape type not listed above is never removed.
            return false;
        }

        /// <summary>
        /// 解决应用程序程序集加载问题。
        /// </summary>
        /// <param name="sender">事件参数1。</param>
        /// <param name="args">事件参数2。</param>
        /// <returns>程序集对象。</returns>
        private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Parses the requested display name into name, version, culture and key, so they can
            // be compared.
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(args.Name);

            //  先判断该程序集是否已经处于应用程序域中。
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Assemblies already loaded in the domain are returned first, before anything is
                // loaded from disk.
                if (System.Reflection.AssemblyName.ReferenceMatchesDefinition(assemblyName, assembly.GetName()))
                {
                    return assembly;
                }
            }

            // 如果该程序集为本地化程序集（语言包），而且是当前的语言。
            if (assemblyName.Name.EndsWith(".resources") && 
                assemblyName.CultureName.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name, 
                StringComparison.OrdinalIgnoreCase))
            {
                // The path is built from the add-in's own folder. For a request named
                // RCAddInSmallCleanCS.resources with culture ja, it becomes <add-in
                // folder>\ja\RCAddInSmallCleanCS.resources.dll.
                string assemblyPath = System.IO.Path.GetDirectoryName(AddInFullPath);
                assemblyPath = System.IO.Path.Combine(assemblyPath, assemblyName.CultureName);
                assemblyPath = System.IO.Path.Combine(assemblyPath, assemblyName.Name + ".dll");
                if (System.IO.File.Exists(assemblyPath))
                {
                    try
                    {
                        // A load failure is swallowed, and the method falls through to return
                        // null, leaving the runtime's default handling in effect.
                        return System.Reflection.Assembly.LoadFrom(assemblyPath);
                    }
                    catch
                    {
                    }
                }
            }

            // 不能识别该程序集。
            return null;
        }

        /// <summary>
        /// 启动时的初始化处理。
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// 完成初始化，并引发启动事件。
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // The base class initializes first. InternalStartup must then attach AppAddIn_Startup
            // before Startup is raised, or the commands would never be registered.
            base.FinishInitialization();
            OnStartup();
            InternalStartup();
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 引发卸载事件。
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // Shutdown is raised before base.OnShutdown, so the commands are removed while the
            // base add-in state is still in place.
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
            base.OnShutdown();
        }

        /// <summary>
        /// 插件的主标识。
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get
            {
                // Returns a fixed string that matches the name in the AddIn attribute on this
                // class.
                return "AppAddIn";
            }
        }
    }
}
