/*
 * Acts as the CAD host for one add-in: args[0] names the add-in DLL and each later argument names
 * a drawing file, and all drawings are read into one document before loading. Main picks the
 * add-in's macro and types each standard-input line into parameter 0 of the running command. After
 * every entry it prints Describe's summary of each drawing, and at end of input it ends the
 * command, then unloads the add-in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;

namespace Example
{
    /// <summary>
    /// Plays the CAD host's part: loads the add-in, opens drawing files and types values into its command.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // UTF-8 without a byte order mark, so non-ASCII command names print and no BOM bytes
            // lead the output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            CommandManager commandManager = new CommandManager();
            Document document = new Document();
            for (int index = 1; index < args.Length; index++)
            {
                document.Drawings.Add(ReadDrawing(args[index]));
            }
            ApplicationEntryPoint addIn = ApplicationEntryPoint.Load(Path.GetFullPath(args[0]), commandManager, document);

            // RunningCommand is set only if the macro's callback executes a command; otherwise the
            // next lines fail on null.
            commandManager.RunMacro("RCAddInSmallCleanCS");
            Command command = commandManager.RunningCommand;
            DoubleParameterItem parameterItem = command.GetParameterItemByID(0);
            Console.WriteLine("{0} - {1}: {2}", command.DisplayName, parameterItem.Name, parameterItem.Description);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                double value;
                // Invariant culture, so "2.5" parses under any locale; anything else, an empty
                // line included, is entered as nothing.
                if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    command.EnterValue(0, value);
                }
                else
                {
                    command.EnterValue(0, null);
                }
                for (int index = 0; index < document.Drawings.Count; index++)
                {
                    // Index + 1 skips the add-in path in args; drawings were added in argument
                    // order.
                    Console.WriteLine("{0}: {1}", args[index + 1], Describe(document.Drawings[index]));
                }
            }
            commandManager.EndCommand();
            addIn.Unload();
        }

        /// <summary>
        /// Reads a drawing file, one shape a line.
        /// </summary>
        private static Drawing ReadDrawing(string path)
        {
            Drawing drawing = new Drawing();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                double[] numbers = new double[words.Length - 1];
                for (int index = 1; index < words.Length; index++)
                {
                    // A word that is not a number throws FormatException and stops reading the
                    // file.
                    numbers[index - 1] = double.Parse(words[index], CultureInfo.InvariantCulture);
                }
                drawing.Shapes.Add(CreateShape(words[0], numbers));
            }
            return drawing;
        }

        /// <summary>
        /// Kind words are case-sensitive; too few numbers for a kind throws
        /// IndexOutOfRangeException, and numbers beyond those used are ignored, except by polyline.
        /// </summary>
        private static Shape CreateShape(string kind, double[] numbers)
        {
            switch (kind)
            {
                case "line":
                    return new LineShape(numbers[0], numbers[1], numbers[2], numbers[3]);
                case "polyline":
                    return new PolylineShape(numbers);
                case "circle":
                    return new CircleShape(numbers[0]);
                case "arc":
                    return new ArcShape(numbers[0]);
                case "ellipse":
                    return new EllipseShape(numbers[0]);
                case "ellipsearc":
                    return new EllipseArcShape(numbers[0]);
                case "point":
                    return new PointShape();
                default:
                    throw new FormatException("Unknown shape: " + kind);
            }
        }

        /// <summary>
        /// Tells how many shapes a drawing holds, and of which kinds.
        /// </summary>
        private static string Describe(Drawing drawing)
        {
            SortedDictionary<string, int> kinds = new SortedDictionary<string, int>();
            foreach (Shape shape in drawing.Shapes)
            {
                string kind = shape.GetType().Name;
                int count;
                // TryGetValue leaves count at 0 for a kind not yet seen, so the first shape of a
                // kind stores 1.
                kinds.TryGetValue(kind, out count);
                kinds[kind] = count + 1;
            }
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, int> kind in kinds)
            {
                parts.Add(kind.Value + " " + kind.Key);
            }
            // For two LineShape and one PointShape this gives "3 shapes (2 LineShape, 1
            // PointShape)", with kinds sorted by type name; an empty drawing gives "0 shapes ()".
            return drawing.Shapes.Count + " shapes (" + string.Join(", ", parts) + ")";
        }
    }
}
