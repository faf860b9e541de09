// A plain stand-in for the part of AutoCAD's .NET API that this plug-in, its example and its tests
// call: a drawing held in memory with its objects, its layer table and transactions. There is no
// undo: what a transaction writes stays, whether it is committed or only disposed.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    /// <summary>Names an object of a drawing; the default value is <see cref="Null"/>.</summary>
    public readonly record struct ObjectId
    {
        internal ObjectId(Database database, int index)
        {
            Database = database;
            Index = index;
        }

        public static ObjectId Null => default;
        public Database Database { get; }
        internal int Index { get; }
    }

    public class Database
    {
        private readonly List<DBObject> objects = new List<DBObject>();

        /// <summary>A drawing whose layer table holds layer "0", its current layer.</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            LayerTableId = AddDBObject(new LayerTable());
            using (Transaction trans = TransactionManager.StartTransaction())
            {
                Clayer = ((LayerTable)trans.GetObject(LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "0" });
            }
        }

        public ObjectId LayerTableId { get; }
        public ObjectId Clayer { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public ObjectId AddDBObject(DBObject obj)
        {
            objects.Add(obj);
            obj.Database = this;
            return obj.Id = new ObjectId(this, objects.Count - 1);
        }

        internal DBObject this[ObjectId id] => objects[id.Index];
        internal LayerTable LayerTable => (LayerTable)this[LayerTableId];
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>
    /// Opens objects; Commit and Dispose close them again, giving back to each the open state it had
    /// before, so that a nested transaction leaves its outer one's objects as they were.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly List<(DBObject Obj, OpenMode? Before)> opened = new List<(DBObject, OpenMode?)>();

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.Database == null)
                throw new ArgumentException("The id names no object.", nameof(id));
            DBObject obj = id.Database[id];
            Open(obj, mode);
            return obj;
        }

        /// <summary>Takes in an object just added to the drawing, open for write.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) Open(obj, OpenMode.ForWrite);
        }

        public void Commit() => Dispose();

        public void Dispose()
        {
            for (int i = opened.Count - 1; i >= 0; i--)
                opened[i].Obj.OpenedAs = opened[i].Before;
            opened.Clear();
        }

        private void Open(DBObject obj, OpenMode mode)
        {
            opened.Add((obj, obj.OpenedAs));
            if (obj.OpenedAs != OpenMode.ForWrite) obj.OpenedAs = mode;
        }
    }

    /// <summary>
    /// An object in a drawing can be changed only while it is open for write; one in no drawing yet
    /// can always be changed.
    /// </summary>
    public abstract class DBObject
    {
        internal OpenMode? OpenedAs;
        internal ObjectId Id;

        public Database Database { get; internal set; }

        public void UpgradeOpen() => OpenedAs = OpenMode.ForWrite;
        public void DowngradeOpen() => OpenedAs = OpenMode.ForRead;

        protected void Set<T>(ref T field, T value)
        {
            AssertWriteEnabled();
            field = value;
        }

        protected void AssertWriteEnabled()
        {
            if (Database != null && OpenedAs != OpenMode.ForWrite)
                throw new InvalidOperationException("The object is not open for write.");
        }
    }

    public abstract class Entity : DBObject
    {
        private string layer = "0";

        /// <summary>The entity's layer's name, which must be one of its drawing's layers.</summary>
        public string Layer
        {
            get => layer;
            set
            {
                if (Database != null && !Database.LayerTable.Has(value))
                    throw new ArgumentException($"The drawing has no layer \"{value}\".");
                Set(ref layer, value);
            }
        }

        public ObjectId LayerId => Database?.LayerTable.Find(layer)?.Id ?? ObjectId.Null;
    }

    /// <summary>An entity with no geometry.</summary>
    public class Line : Entity
    {
    }

    public abstract class SymbolTable : DBObject
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        public IEnumerator<ObjectId> GetEnumerator() => records.Select(record => record.Id).GetEnumerator();

        public bool Has(string name) => Find(name) != null;

        public ObjectId Add(SymbolTableRecord record)
        {
            AssertWriteEnabled();
            records.Add(record);
            return Database.AddDBObject(record);
        }

        internal SymbolTableRecord Find(string name) =>
            records.Find(record => string.Equals(record.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class LayerTable : SymbolTable
    {
    }

    public abstract class SymbolTableRecord : DBObject
    {
        private string name;

        public string Name { get => name; set => Set(ref name, value); }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private bool isLocked, isFrozen, isOff;

        public Color Color { get => color; set => Set(ref color, value); }
        public bool IsLocked { get => isLocked; set => Set(ref isLocked, value); }
        public bool IsFrozen
        {
            get => isFrozen;
            set
            {
                if (value && Database?.Clayer == Id)
                    throw new InvalidOperationException("The current layer cannot be frozen.");
                Set(ref isFrozen, value);
            }
        }
        public bool IsOff { get => isOff; set => Set(ref isOff, value); }
    }

    public static class SymbolUtilityServices
    {
        private static readonly char[] Forbidden = "<>/\\\":;?*,=`".ToCharArray();

        /// <summary>Throws for a null or empty name, or one holding a character names may not hold.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Forbidden) >= 0 || (!allowVerticalBar && name.Contains('|')))
                throw new ArgumentException($"\"{name}\" is not a valid symbol name.");
        }
    }
}
