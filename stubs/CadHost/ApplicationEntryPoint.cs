// Stands in for the CAD host program's API: loading an add-in and its active document.
using System;
using System.Collections.Generic;
using System.Reflection;
using RootPro.RootProCAD.Command;

namespace RootPro.RootProCAD
{
    /// <summary>
    /// Base class of an add-in that the CAD host loads.
    /// </summary>
    public abstract class ApplicationEntryPoint
    {
        public CommandManager CommandManager { get; private set; }

        public Document ActiveDocument { get; private set; }

        public string AddInFullPath { get; private set; }

        protected abstract string PrimaryCookie { get; }

        /// <summary>
        /// Host: loads the add-in from its DLL's full path, as the CAD host does.
        /// </summary>
        public static ApplicationEntryPoint Load(string addInFullPath, CommandManager commandManager, Document document)
        {
            foreach (Type type in Assembly.LoadFrom(addInFullPath).GetTypes())
            {
                if (type.IsSubclassOf(typeof(ApplicationEntryPoint)))
                {
                    ApplicationEntryPoint addIn = (ApplicationEntryPoint)Activator.CreateInstance(type);
                    addIn.CommandManager = commandManager;
                    addIn.ActiveDocument = document;
                    addIn.AddInFullPath = addInFullPath;
                    addIn.FinishInitialization();
                    return addIn;
                }
            }
            throw new ArgumentException("No add-in in " + addInFullPath);
        }

        /// <summary>
        /// Host: unloads the add-in.
        /// </summary>
        public void Unload()
        {
            OnShutdown();
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnShutdown()
        {
        }
    }

    /// <summary>
    /// A document of drawings, with one undo manager.
    /// </summary>
    public sealed class Document
    {
        public List<Drawing> Drawings { get; } = new List<Drawing>();

        public UndoManager UndoManager { get; } = new UndoManager();
    }

    /// <summary>
    /// Groups changes into undo steps; counts the steps closed.
    /// </summary>
    public sealed class UndoManager
    {
        private bool open;

        public int ClosedUnits { get; private set; }

        public void BeginUndoUnit()
        {
            open = true;
        }

        public void EndUndoUnit()
        {
            if (open)
            {
                open = false;
                ClosedUnits++;
            }
        }
    }

    /// <summary>
    /// One drawing of a document.
    /// </summary>
    public sealed class Drawing
    {
        public ShapeCollection Shapes { get; } = new ShapeCollection();
    }

    /// <summary>
    /// The shapes of a drawing, walked one after another.
    /// </summary>
    public sealed class ShapeCollection : List<Shape>
    {
        /// <summary>
        /// Gives the first shape for null, else the one after shape; null after the last.
        /// </summary>
        public Shape GetNextShape(Shape shape)
        {
            int index = shape == null ? 0 : IndexOf(shape) + 1;
            return index < Count ? this[index] : null;
        }
    }
}
