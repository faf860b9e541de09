// A plain stand-in for the part of AutoCAD's .NET API that this plug-in, its example and its tests
// call: the command attribute, the documents and the command line. It is not the host; the example
// plays the host's part.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a method as a command typed at the command line under its global name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute(string globalName) : Attribute
    {
        public string GlobalName { get; } = globalName;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>An open drawing and its command line.</summary>
    public class Document(Database database)
    {
        public Database Database { get; } = database;
        public Editor Editor { get; } = new Editor();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>The command line, which here is the terminal.</summary>
    public class Editor
    {
        public void WriteMessage(string message) => Console.Write(message);
    }
}
