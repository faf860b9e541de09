/*
 * Reads and changes the layers of an AutoCAD drawing database: it creates layers on demand, puts
 * entities on them, recolors, unlocks, freezes or thaws layers whose names match a regex, and
 * reports layer colors and locked or hidden layers. Each method starts its own transaction and
 * commits it before returning, so calls share no state but the database. Both SetLayer overloads
 * check the name first, then call GetLayer(db, string), which adds the layer if it is missing, and
 * only then assign the name to the entity. FreezeLayers and ThawLayers both go through
 * ChangeLayerVisibility.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Layer_Functions
{
    public class Layer_Handler
    {
        /// <summary>
        /// Returns the layer name of the entity behind id, or null when the object is not an
        /// Entity.
        /// </summary>
        public static string GetLayer(Database db,
            ObjectId id)
        {
            string layerName = null;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                Entity e = trans.GetObject(id, OpenMode.ForRead) as Entity;
                if (e != null)
                {
                    layerName = e.Layer;
                }
                trans.Commit();
            }
            return layerName;
        }
        public static bool SetLayer(ObjectId id, string layer)
        {
            // A null id has no database, so the call stops here before any transaction is started.
            if (id == ObjectId.Null) return false;

            Database db = id.Database;

            //验证图层是否符合autocad命名规则
            try
            { SymbolUtilityServices.ValidateSymbolName(layer, false); }
            catch { return false; }

            // Stays false when the object is not an Entity; the transaction is still committed in
            // that case.
            bool isSet = false;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                Entity en = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                // GetLayer runs its own transaction nested inside this one and commits the new
                // layer first, so the name exists in the layer table when it is assigned to Layer.
                if (en != null)
                {
                    //获取图层名称
                    en.Layer = GetLayer(db, layer);
                    isSet = true;
                }
                trans.Commit();
            }
            return isSet;
        }

        /// <summary>
        /// 更改实体图层为layer
        /// </summary>
        /// <param name="ent">实体</param>
        /// <param name="layer">图层</param>
        public static bool SetLayer(Entity ent, string layer)
        {
            // Any failure returns false: an invalid name, an entity with no database (ent.Database
            // is null, so GetLayer throws), or an entity the caller has not opened for write.
            try
            {
                Database db = ent.Database;
                //验证图层是否符合autocad命名规则
                SymbolUtilityServices.ValidateSymbolName(layer, false);
                ent.Layer = GetLayer(db, layer);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //检查创建图层
        /// <summary>
        /// 检查创建图层
        /// </summary>
        /// <param name="layername">图层名称</param>
        /// <returns>图层名称</returns>
        public static string GetLayer(Database db, string layername)
        {
            // Does no name checking itself; callers validate first. It returns the name it was
            // given, whether the layer already existed or was just added.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(db.LayerTableId,
                                              OpenMode.ForRead) as LayerTable;
                //图层表中没有该图层则新建
                //Check if there is no such layer as Layername
                if (lt.Has(layername) == false)
                {
                    LayerTableRecord ltd = new LayerTableRecord();
                    ltd.Name = layername;
                    // A layer created here always gets color index 7 and default values for every
                    // other property.
                    ltd.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                    // The table was opened for read and must be upgraded to write before Add.
                    lt.UpgradeOpen();
                    lt.Add(ltd);
                    // Registers the new record with the transaction, so it is kept only if the
                    // transaction commits.
                    trans.AddNewlyCreatedDBObject(ltd, true);
                }
                trans.Commit();
            }
            return layername;
        }

        /// <summary>
        /// 设定图层颜色（正则式用于对比选择图层）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="layerPattern"></param>
        /// <param name="color"></param>
        public static void PaintAllLayers(Database db, Regex layerPattern, Color color)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId layerTableId = db.LayerTableId;
                LayerTable layerTable = (LayerTable)trans.GetObject(layerTableId, OpenMode.ForRead);
                foreach (ObjectId layerId in layerTable)
                {
                    LayerTableRecord layer = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);
                    // IsMatch finds a match anywhere in the name unless the pattern is anchored;
                    // for example "WALL" matches both "A-WALL" and "WALL-OLD", while "^WALL$"
                    // matches only "WALL".
                    if (layerPattern.IsMatch(layer.Name))
                    {
                        layer.UpgradeOpen();
                        layer.Color = color;
                        layer.DowngradeOpen();
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// 解锁所有图层
        /// </summary>
        /// <param name="db"></param>
        public static void UnlockAllLayers(Database db)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId layerTableId = db.LayerTableId;
                LayerTable layerTable = (LayerTable)trans.GetObject(layerTableId, OpenMode.ForRead);
                foreach (ObjectId layerId in layerTable)
                {
                    LayerTableRecord layer = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);
                    // Only locked layers are upgraded to write; unlocked ones stay opened for
                    // read.
                    if (layer.IsLocked)
                    {
                        layer.UpgradeOpen();
                        layer.IsLocked = false;
                    }
                }
                trans.Commit();
            }
        }



        public static void FreezeLayers(Database db, Regex layer_pattern)
        {
            ChangeLayerVisibility(db, layer_pattern, true);
        }
        public static void ThawLayers(Database db, Regex layer_pattern)
        {
            ChangeLayerVisibility(db, layer_pattern, false);
        }
        /// <summary>
        /// Freeze and thaw share this body; is_frozen is the value written to every layer whose
        /// name matches the pattern, save that the current layer, which cannot be frozen, is skipped
        /// when freezing.
        /// </summary>
        private static void ChangeLayerVisibility(Database db, Regex layer_pattern, bool is_frozen)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable table = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                foreach (ObjectId layerId in table)
                {
                    LayerTableRecord layer = trans.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                    // Example: freezing with "^E-" while "E-POWER" is current freezes the other
                    // matching layers and leaves "E-POWER" as it is, but thawing with the same
                    // pattern does thaw "E-POWER".
                    if (layer_pattern.IsMatch(layer.Name) && !(is_frozen && layerId == db.Clayer))
                    {
                        layer.UpgradeOpen();
                        layer.IsFrozen = is_frozen;
                        layer.DowngradeOpen();
                    }
                }
                trans.Commit();
            }
        }

        public static Dictionary<string, System.Tuple<byte, byte, byte>> GetLayerColors(Database db)
        {
            Dictionary<string, System.Tuple<byte, byte, byte>> layersDictionary = new Dictionary<string, System.Tuple<byte, byte, byte>>();
            // A null database returns null rather than an empty dictionary.
            if (db == null) return null;

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId layerTableId = db.LayerTableId;
                LayerTable layerTable = trans.GetObject(layerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId layerId in layerTable)
                {
                    LayerTableRecord layer = trans.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                    string layerName = layer.Name;

                    // ColorValue turns the layer color, including index colors, into RGB; only R,
                    // G and B are kept, and alpha is dropped.
                    System.Drawing.Color layerColor = layer.Color.ColorValue;

                    // Layer names are unique in the table, so this guard only keeps the first
                    // entry. The default comparer is case-sensitive.
                    if (!layersDictionary.ContainsKey(layerName))
                    {
                        System.Tuple<byte, byte, byte> colorTuple = new System.Tuple<byte, byte, byte>(layerColor.R, layerColor.G, layerColor.B);
                        layersDictionary.Add(layerName, colorTuple);
                    }
                }
                trans.Commit();
            }

            return layersDictionary;
        }


        /// <summary>
        /// Returns false when the object is not an Entity or when reading it or its layer throws;
        /// the exception is swallowed.
        /// </summary>
        public static bool IsLayerLocked(ObjectId id)
        {
            Database db = id.Database;


            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    Entity ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null)
                        return false;


                    ObjectId layerId = ent.LayerId;
                    LayerTableRecord layer = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);


                    return layer.IsLocked;
                }
                catch
                {
                }
                finally
                {
                    // The finally block also runs on both return paths inside try, so the
                    // transaction is committed before the using block disposes of it.
                    trans.Commit();
                }
            }


            return false;
        }

        /// <summary>
        /// 获取所有处于锁定状态的图层名称
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static HashSet<string> GetLockedLayers(Database db)
        {
            // Names are added as stored in the table; the result is empty when no layer is locked.
            HashSet<string> lockedLayers = new HashSet<string>();

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // 获取图层表（只读）
                SymbolTable layerTable = (SymbolTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);

                foreach (ObjectId layerId in layerTable)
                {
                    LayerTableRecord layer = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);

                    if (layer.IsLocked)
                    {
                        lockedLayers.Add(layer.Name);
                    }
                }

                trans.Commit();
            }

            return lockedLayers;
        }

        /// <summary>
        /// 获取所有隐藏的图层名称（包括被关闭和冻结的图层）
        /// </summary>
        public static HashSet<string> GetInvisibleLayers(Database db)
        {
            HashSet<string> invisibleLayers = new HashSet<string>();

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // 获取图层表（只读）
                SymbolTable layerTable = (SymbolTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);

                foreach (ObjectId layerId in layerTable)
                {
                    LayerTableRecord layer = (LayerTableRecord)trans.GetObject(layerId, OpenMode.ForRead);

                    // Checks only the off and frozen flags. A layer that is both off and frozen is
                    // added once, through the first branch.
                    if (layer.IsOff)
                    {
                        invisibleLayers.Add(layer.Name); // 图层已关闭（不可见）
                    }
                    else if (layer.IsFrozen)
                    {
                        invisibleLayers.Add(layer.Name); // 图层被冻结（不会渲染）
                    }
                }

                trans.Commit();
            }

            return invisibleLayers;
        }
    }
}
