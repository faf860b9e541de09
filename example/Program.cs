// Plays the host's part: opens a drawing, makes it the active document and runs the plug-in's TEST
// command the way the host finds it, then calls the layer functions as a caller would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Layer_Functions;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// Builds one drawing and makes it active before the command runs. It then gives WALL, DOOR and
// GLASS one state each: locked, off and frozen. It prints what each layer function returns as
// later steps paint, unlock, freeze and thaw.
Database db = new Database(true, true);
Application.DocumentManager.MdiActiveDocument = new Document(db);
// Single throws unless exactly one public method carries the TEST command name.
MethodInfo command = typeof(Commands).Assembly.GetTypes().SelectMany(type => type.GetMethods())
    .Single(method => method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == "TEST");
// Activator needs a public parameterless constructor, and the null argument list suits only a
// command without parameters.
command.Invoke(Activator.CreateInstance(command.DeclaringType), null);

foreach (string name in new[] { "WALL", "DOOR", "GLASS" })
    Layer_Handler.GetLayer(db, name);
using (Transaction trans = db.TransactionManager.StartTransaction())
{
    // Layer 0, the current layer, gets false for all three flags, since freezing it would throw.
    foreach (ObjectId id in (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead))
    {
        LayerTableRecord layer = (LayerTableRecord)trans.GetObject(id, OpenMode.ForWrite);
        layer.IsLocked = layer.Name == "WALL";
        layer.IsOff = layer.Name == "DOOR";
        layer.IsFrozen = layer.Name == "GLASS";
    }
    trans.Commit();
}
// Both lines start on layer 0 and are not open.
ObjectId first = db.AddDBObject(new Line());
ObjectId second = db.AddDBObject(new Line());

Console.WriteLine($"SetLayer(first line, \"WALL\"): {Layer_Handler.SetLayer(first, "WALL")}");
using (Transaction trans = db.TransactionManager.StartTransaction())
{
    // The entity overload needs the line open for write, because the Layer setter throws
    // otherwise; ROOF is not a layer yet.
    Entity line = (Entity)trans.GetObject(second, OpenMode.ForWrite);
    Console.WriteLine($"SetLayer(second line open for write, \"ROOF\"): {Layer_Handler.SetLayer(line, "ROOF")}");
    trans.Commit();
}
Console.WriteLine($"GetLayer(db, second line): {Layer_Handler.GetLayer(db, second)}");
Console.WriteLine($"IsLayerLocked(first line): {Layer_Handler.IsLayerLocked(first)}");
Console.WriteLine($"GetLockedLayers: {Names(Layer_Handler.GetLockedLayers(db))}");
Console.WriteLine($"GetInvisibleLayers: {Names(Layer_Handler.GetInvisibleLayers(db))}");
// Layer 0 misses the anchored pattern and keeps index 7, so it prints 0 (255, 255, 255); a layer
// painted index 1 prints (255, 0, 0).
Layer_Handler.PaintAllLayers(db, new Regex("^(WALL|ROOF)$"), Color.FromColorIndex(ColorMethod.ByAci, 1));
Console.WriteLine($"GetLayerColors after PaintAllLayers(^(WALL|ROOF)$, red): {Colors()}");
Layer_Handler.UnlockAllLayers(db);
Console.WriteLine($"GetLockedLayers after UnlockAllLayers: {Names(Layer_Handler.GetLockedLayers(db))}");
// The current layer falls outside the pattern, so nothing asks it to freeze.
Layer_Handler.FreezeLayers(db, new Regex("^(WALL|ROOF)$"));
Console.WriteLine($"GetInvisibleLayers after FreezeLayers(^(WALL|ROOF)$): {Names(Layer_Handler.GetInvisibleLayers(db))}");
Layer_Handler.ThawLayers(db, new Regex("^(GLASS|WALL)$"));
Console.WriteLine($"GetInvisibleLayers after ThawLayers(^(GLASS|WALL)$): {Names(Layer_Handler.GetInvisibleLayers(db))}");

// Local functions in top-level statements can be called above their declaration; an empty list
// prints (none).
string Names(IEnumerable<string> names) => names.Any() ? string.Join(", ", names) : "(none)";
string Colors() => string.Join(", ", Layer_Handler.GetLayerColors(db).Select(layer => $"{layer.Key} {layer.Value}"));
