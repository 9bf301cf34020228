/*
 * Wraps the active AutoCAD editor's non-interactive selection calls (select all, crossing polygon,
 * window polygon and crossing window) and turns each result into an ObjectId array. Each method
 * calls the filtered overload when a SelectionFilter is given and the unfiltered one otherwise. It
 * returns null when the result holds no selection set. The methods share no state and can be
 * called in any order.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;

namespace Selection2
{
    class EntitySelector
    {
        //全选
        internal ObjectId[] SelectAllObjectIds(SelectionFilter e)
        {
            // The editor is looked up on every call, so the selection runs against whichever
            // drawing is active at that moment, and an active document must exist.
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            
            if (e != null)
            {
                PromptSelectionResult psr1 = editor.SelectAll(e);
                // Value is null when no selection set was produced, so callers must handle null
                // rather than expect an empty array.
                if (psr1.Value == null)
                    return null;
                SelectionSet sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
            else
            {
                PromptSelectionResult psr1 = editor.SelectAll();
                if (psr1.Value == null)
                    return null;
                SelectionSet sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
        }

        //多线段围选
        internal ObjectId[] SelectCrossingPolygonObjectIds(Point3dCollection pt, SelectionFilter flt)
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            if(flt != null)
            {
                // The points in pt are the polygon's vertices; crossing mode also takes entities
                // that only cross or touch the boundary.
                PromptSelectionResult psr1 = editor.SelectCrossingPolygon(pt, flt);
                if (psr1.Value == null)
                    return null;
                SelectionSet sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
            else
            {
                PromptSelectionResult psr1 = editor.SelectCrossingPolygon(pt);
                if (psr1.Value == null)
                    return null;
                SelectionSet sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
        }

        //多线段选择（不与线段相交）
        internal ObjectId[] SelectWindowPolygonObjectIds(Point3dCollection pt1, SelectionFilter flt)
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult psr1 = null;
            SelectionSet sst1 = null;
            if(flt != null)
            {
                // Window mode takes only entities lying wholly inside the polygon given by pt1,
                // unlike the crossing polygon above.
                psr1 = editor.SelectWindowPolygon(pt1, flt);
                if (psr1.Value == null)
                    return null;
                sst1 = psr1.Value;
                return sst1.GetObjectIds();

            }
            else
            {
                psr1 = editor.SelectWindowPolygon(pt1);
                if (psr1.Value == null)
                    return null;
                sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
        }

        //和线段相交的框选，会选取到线段
        internal ObjectId[] SelectCrossingWindowObjectIds(Point3d pt1, Point3d pt2, SelectionFilter flt)
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult psr1 = null;
            SelectionSet sst1 = null;
            if(flt != null)
            {
                // pt1 and pt2 are opposite corners of the rectangle; entities inside it or
                // crossing its edges are both selected.
                psr1 = editor.SelectCrossingWindow(pt1, pt2, flt);
                if (psr1.Value == null)
                    return null;
                sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
            else
            {
                psr1 = editor.SelectCrossingWindow(pt1, pt2);
                if (psr1.Value == null)
                    return null;
                sst1 = psr1.Value;
                return sst1.GetObjectIds();
            }
        }
        
        
    }
}
