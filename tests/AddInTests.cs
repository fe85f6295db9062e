/*
 * Exercises the built add-in through the host stubs: each test loads the DLL into a fresh
 * CommandManager and Document and starts its command through the macro, and most type thresholds
 * into parameter 0. The checks cover registration, which shapes remain in each drawing, undo units
 * closed and localization. AddDrawing builds drawings whose six sized shapes all measure the given
 * size.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;
using Xunit;

namespace RCAddInSmallCleanCS.Tests
{
    /// <summary>
    /// Loads the add-in from its build output as the CAD host does and runs its jobs.
    /// </summary>
    public sealed class AddInTests : IDisposable
    {
        private const string MacroID = "RCAddInSmallCleanCS";

        /// <summary>
        /// Four levels up from the test output is the folder holding src, whose Debug net48 build
        /// must exist before the tests run.
        /// </summary>
        private static readonly string AddInPath = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "../../../../src/bin/Debug/net48/RCAddInSmallCleanCS.dll"));

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with no commands, drawings or
        /// closed undo units.
        /// </summary>
        private readonly CommandManager commandManager = new CommandManager();
        private readonly Document document = new Document();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public AddInTests()
        {
            // Closes the add-in's message boxes, which run their own message loop on this thread.
            timer.Interval = 100;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        [Fact]
        public void LoadingRegistersMacroAndCommandAndUnloadingRemovesThem()
        {
            ApplicationEntryPoint addIn = ApplicationEntryPoint.Load(AddInPath, commandManager, document);
            Assert.True(commandManager.HasMacro(MacroID));
            Assert.True(commandManager.HasCommand("RootPro.AddIn.CreanSmallShapeCommand"));

            DoubleParameterItem parameterItem = StartCommand().GetParameterItemByID(0);
            Assert.Equal("Threshold", parameterItem.Name);
            Assert.False(string.IsNullOrEmpty(parameterItem.Description));
            Assert.Equal(ParameterValueSaveMode.ValueSaveNone, parameterItem.ValueSaveMode);

            addIn.Unload();
            Assert.False(commandManager.HasMacro(MacroID));
            Assert.False(commandManager.HasCommand("RootPro.AddIn.CreanSmallShapeCommand"));
        }

        [Fact]
        public void ThresholdRemovesSmallerShapesFromEveryDrawingInOneUndoStep()
        {
            Drawing small = AddDrawing(1);
            Drawing atThreshold = AddDrawing(2);
            Drawing large = AddDrawing(5);
            ApplicationEntryPoint.Load(AddInPath, commandManager, document);
            Command command = StartCommand();

            // Threshold 2 strips the size-1 drawing down to its point, while the size-2 drawing
            // keeps all seven, so a shape equal to the threshold stays.
            command.EnterValue(0, 2);
            Assert.Single(small.Shapes);
            Assert.IsType<PointShape>(small.Shapes[0]);
            Assert.Equal(7, atThreshold.Shapes.Count);
            Assert.Equal(7, large.Shapes.Count);
            // One undo unit covers the change to all drawings, and the parameter is empty again
            // after the entry is handled.
            Assert.Equal(1, document.UndoManager.ClosedUnits);
            Assert.True(command.GetParameterItemByID(0).IsEmpty);

            // Threshold 6 leaves only points in the two remaining drawings and closes a second
            // undo unit.
            command.EnterValue(0, 6);
            Assert.Single(atThreshold.Shapes);
            Assert.Single(large.Shapes);
            Assert.Equal(2, document.UndoManager.ClosedUnits);
        }

        [Fact]
        public void ThresholdOver100OrNothingRemovesNothing()
        {
            Drawing drawing = AddDrawing(50);
            ApplicationEntryPoint.Load(AddInPath, commandManager, document);
            Command command = StartCommand();

            // Nothing and a value above 100 change no shape and close no undo unit, while 100
            // itself is accepted.
            command.EnterValue(0, null);
            command.EnterValue(0, 100.5);
            Assert.Equal(7, drawing.Shapes.Count);
            Assert.Equal(0, document.UndoManager.ClosedUnits);
            Assert.True(command.GetParameterItemByID(0).IsEmpty);

            command.EnterValue(0, 100);
            Assert.Single(drawing.Shapes);
            Assert.Equal(1, document.UndoManager.ClosedUnits);
        }

        [Fact]
        public void EndingTheCommandDetachesItsHandler()
        {
            ApplicationEntryPoint.Load(AddInPath, commandManager, document);
            // The document holds no drawings, yet each valid entry closes one undo unit, so a
            // count of 2 shows the second entry was handled only once.
            StartCommand().EnterValue(0, 1);
            commandManager.EndCommand();

            StartCommand().EnterValue(0, 1);
            Assert.Equal(2, document.UndoManager.ClosedUnits);
        }

        [Fact]
        public void LanguagePackIsLoadedFromTheAddInFolder()
        {
            ApplicationEntryPoint.Load(AddInPath, commandManager, document);
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // The UI culture selects the zh-CN satellite assembly; it is restored in finally so
            // later code on this thread keeps the old culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            try
            {
                // Asked for by name, the pack is found only through the loaded add-in's resolver.
                Assembly languagePack = Assembly.Load("RCAddInSmallCleanCS.resources, Culture=zh-CN");
                Assert.Equal(Path.Combine(Path.GetDirectoryName(AddInPath), "zh-CN", "RCAddInSmallCleanCS.resources.dll"), languagePack.Location);

                // Loading again under zh-CN registers the macro and command anew under the same
                // IDs, replacing the earlier entries, so the started command carries its localized
                // display name.
                ApplicationEntryPoint.Load(AddInPath, commandManager, document);
                Assert.Equal("清除小图元", StartCommand().DisplayName);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        private Command StartCommand()
        {
            // Like a menu pick; the macro is expected to execute the command, which sets
            // RunningCommand.
            commandManager.RunMacro(MacroID);
            return commandManager.RunningCommand;
        }

        /// <summary>
        /// Adds a drawing with one shape of each kind, each of the given size, and a point.
        /// </summary>
        private Drawing AddDrawing(double size)
        {
            Drawing drawing = new Drawing();
            drawing.Shapes.Add(new LineShape(0, 0, 0, size));
            // Legs of size / 2 along x and then along y total size, as the line above does: for
            // size 2, legs of 1 and 1 give length 2.
            drawing.Shapes.Add(new PolylineShape(0, 0, size / 2, 0, size / 2, size / 2));
            drawing.Shapes.Add(new CircleShape(size));
            drawing.Shapes.Add(new ArcShape(size));
            drawing.Shapes.Add(new EllipseShape(size));
            drawing.Shapes.Add(new EllipseArcShape(size));
            drawing.Shapes.Add(new PointShape());
            document.Drawings.Add(drawing);
            return drawing;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Runs backwards so indexes stay valid if closing removes a form from OpenForms.
            for (int index = Application.OpenForms.Count - 1; index >= 0; index--)
            {
                Application.OpenForms[index].Close();
            }
        }
    }
}
