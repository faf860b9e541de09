using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Layer_Functions
{
    /// <summary>
    /// Class containing commands available from the AutoCAD command-line.
    /// </summary>
    /// <remarks>
    /// Each function with the CommandMethod attribute can be invoked from the AutoCAD command-line.
    /// </remarks>
    public class Commands
    {
        /// <summary>
        /// Test
        /// </summary>
        [CommandMethod("TEST")]
        public void cmd_test()
        {
            // Uses whichever drawing is active when the command runs; there is no check for a null
            // document.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;            

            // The transaction only wraps the message, so committing it changes nothing in the
            // drawing.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ed.WriteMessage("hello, developer!\n");
                trans.Commit();
            }   
        }
    }
}
