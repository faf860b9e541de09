/*
 * Checks the layer functions against in-memory drawings, with each test building its own through
 * Drawing. Drawing adds the named layers with GetLayer, then lets a callback set each layer's
 * flags or colour inside one transaction. Results are read back through the same functions, as RGB
 * byte triples, lists of names, or true and false for success. The command test finds TEST by its
 * attribute, as the host does, and captures what it writes to the terminal.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Layer_Functions.Tests
{
    public class Layer_HandlerTests
    {
        /// <summary>
        /// Index 7, the colour of every new layer, reads as white; index 1 reads as red.
        /// </summary>
        private static readonly Tuple<byte, byte, byte> White = Tuple.Create<byte, byte, byte>(255, 255, 255);
        private static readonly Tuple<byte, byte, byte> Red = Tuple.Create<byte, byte, byte>(255, 0, 0);

        /// <summary>A drawing with layer "0" and the named layers; edit gets each layer open for write.</summary>
        private static Database Drawing(string[] layers, Action<LayerTableRecord> edit = null)
        {
            // Layer 0 exists from the start and is the current layer.
            Database db = new Database(true, true);
            foreach (string name in layers)
                Layer_Handler.GetLayer(db, name);
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead))
                    edit?.Invoke((LayerTableRecord)trans.GetObject(id, OpenMode.ForWrite));
                trans.Commit();
            }
            return db;
        }

        [Fact]
        public void TestCommandWritesToTheCommandLine()
        {
            Application.DocumentManager.MdiActiveDocument = new Document(Drawing([]));
            MethodInfo command = typeof(Commands).Assembly.GetTypes().SelectMany(type => type.GetMethods())
                .Single(method => method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == "TEST");
            // Console output is global, so the old writer goes back in finally even when the
            // command throws, and later tests print to the terminal again.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The command line writes messages unchanged, so the captured text is exactly what the
            // command wrote.
            Assert.Equal("hello, developer!\n", output.ToString());
        }

        [Fact]
        public void GetLayerMakesAMissingLayerOnce()
        {
            Database db = Drawing([]);
            Assert.Equal("WALL", Layer_Handler.GetLayer(db, "WALL"));
            // A second call finds the layer instead of adding another, which the two keys below
            // confirm.
            Assert.Equal("WALL", Layer_Handler.GetLayer(db, "WALL"));
            var colors = Layer_Handler.GetLayerColors(db);
            Assert.Equal(["0", "WALL"], colors.Keys);
            Assert.Equal(White, colors["WALL"]);
        }

        [Fact]
        public void SetLayerByIdMovesTheEntityToANewLayer()
        {
            Database db = Drawing([]);
            ObjectId line = db.AddDBObject(new Line());
            Assert.True(Layer_Handler.SetLayer(line, "WALL"));
            Assert.Equal("WALL", Layer_Handler.GetLayer(db, line));

            // A null id and a name holding a vertical bar both give false, and neither moves the
            // line nor adds a layer.
            Assert.False(Layer_Handler.SetLayer(ObjectId.Null, "DOOR"));
            Assert.False(Layer_Handler.SetLayer(line, "A|B"));
            Assert.Equal("WALL", Layer_Handler.GetLayer(db, line));
            Assert.Equal(["0", "WALL"], Layer_Handler.GetLayerColors(db).Keys);
        }

        [Fact]
        public void SetLayerOfAnEntityNeedsItOpenForWriteInADrawing()
        {
            Database db = Drawing([]);
            ObjectId id = db.AddDBObject(new Line());
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // The Layer setter throws for a name the drawing lacks, so true here means
                // SetLayer added WALL first.
                Entity line = (Entity)trans.GetObject(id, OpenMode.ForWrite);
                Assert.True(Layer_Handler.SetLayer(line, "WALL"));
                Assert.Equal("WALL", line.Layer);
                Assert.False(Layer_Handler.SetLayer(line, "A<B"));
                trans.Commit();
            }
            // A line in no drawing and a line open only for read are both expected to give false.
            Assert.False(Layer_Handler.SetLayer(new Line(), "DOOR"));
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                Assert.False(Layer_Handler.SetLayer((Entity)trans.GetObject(id, OpenMode.ForRead), "DOOR"));
            }
            Assert.Equal("WALL", Layer_Handler.GetLayer(db, id));
        }

        [Fact]
        public void PaintAllLayersPaintsOnlyMatchingLayers()
        {
            Database db = Drawing(["WALL", "DOOR"]);
            // The pattern is anchored only at the start, so any name beginning with W is painted.
            Layer_Handler.PaintAllLayers(db, new Regex("^W"), Color.FromColorIndex(ColorMethod.ByAci, 1));
            var colors = Layer_Handler.GetLayerColors(db);
            Assert.Equal(Red, colors["WALL"]);
            Assert.Equal(White, colors["DOOR"]);
        }

        [Fact]
        public void UnlockAllLayersUnlocksEveryLayer()
        {
            Database db = Drawing(["WALL", "DOOR"], layer => layer.IsLocked = true);
            Layer_Handler.UnlockAllLayers(db);
            Assert.Empty(Layer_Handler.GetLockedLayers(db));
        }

        [Fact]
        public void FreezeAndThawLayersChangeOnlyMatchingLayers()
        {
            Database db = Drawing(["WALL", "DOOR"], layer => layer.IsFrozen = layer.Name == "DOOR");
            Layer_Handler.FreezeLayers(db, new Regex("^W"));
            // Order sorts the names, so the check holds whatever order they come back in.
            Assert.Equal(["DOOR", "WALL"], Layer_Handler.GetInvisibleLayers(db).Order());
            Layer_Handler.ThawLayers(db, new Regex("^W"));
            Assert.Equal(["DOOR"], Layer_Handler.GetInvisibleLayers(db));
            // The pattern also matches layer 0, the current layer, whose IsFrozen setter throws;
            // the test expects no throw and layer 0 left unlisted.
            Layer_Handler.FreezeLayers(db, new Regex(".*"));
            Assert.Equal(["DOOR", "WALL"], Layer_Handler.GetInvisibleLayers(db).Order());
        }

        [Fact]
        public void GetLayerColorsGivesEachLayersRgb()
        {
            // Index 8 is grey 128, so WALL reads (128, 128, 128) while layer 0 keeps index 7.
            Database db = Drawing(["WALL"], layer => layer.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)(layer.Name == "WALL" ? 8 : 7)));
            var colors = Layer_Handler.GetLayerColors(db);
            Assert.Equal(2, colors.Count);
            Assert.Equal(White, colors["0"]);
            Assert.Equal(Tuple.Create<byte, byte, byte>(128, 128, 128), colors["WALL"]);
            // A null drawing gives null rather than an empty dictionary.
            Assert.Null(Layer_Handler.GetLayerColors(null));
        }

        [Fact]
        public void IsLayerLockedReadsTheLayerOfAnEntity()
        {
            Database db = Drawing(["WALL"], layer => layer.IsLocked = layer.Name == "WALL");
            ObjectId onWall = db.AddDBObject(new Line());
            Layer_Handler.SetLayer(onWall, "WALL");
            Assert.True(Layer_Handler.IsLayerLocked(onWall));
            // A new line sits on layer 0, which is unlocked, and the layer table is not an entity,
            // so both give false.
            Assert.False(Layer_Handler.IsLayerLocked(db.AddDBObject(new Line())));
            Assert.False(Layer_Handler.IsLayerLocked(db.LayerTableId));
        }

        [Fact]
        public void LockedAndInvisibleLayersAreListed()
        {
            Database db = Drawing(["WALL", "DOOR", "GLASS", "ROOF"], layer =>
            {
                layer.IsLocked = layer.Name == "WALL";
                layer.IsOff = layer.Name is "DOOR" or "ROOF";
                layer.IsFrozen = layer.Name is "GLASS" or "ROOF";
            });
            Assert.Equal(["WALL"], Layer_Handler.GetLockedLayers(db));
            // ROOF is both off and frozen, yet it is expected only once in the invisible list.
            Assert.Equal(["DOOR", "GLASS", "ROOF"], Layer_Handler.GetInvisibleLayers(db).Order());
        }
    }
}
