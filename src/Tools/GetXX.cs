using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Protection;

namespace Tools
{
    /// <summary>
    /// Prompt helpers on the active document's editor. Cancelled prompts give the sentinels
    /// Dcancer and Pcancer, which the callers compare with.
    /// </summary>
    static class GetXX
    {
        // The same literal that PolylineMarker.InsertRandomPoints compares with after formatting
        // with "0.00".
        public static readonly double Dcancer = double.Parse(ProtectionGuard.DecodeBase64Text("MQAyADMANAA1ADYANwA4ADkALgAxADIA"));

        // A point no user picks or types; point loops end when they get it.
        public static readonly Point3d Pcancer = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);

        private static Editor CurrentEditor()
        {
            return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
        }

        // args holds the message and, optionally, the default value.
        public static double GetDouble(object[] args)
        {
            if (args.Length > 1)
                return GetDouble(Convert.ToString(args[0]), Convert.ToDouble(args[1]));
            return GetDouble(Convert.ToString(args[0]));
        }

        public static double GetDouble(string message)
        {
            return GetDouble(message, 0);
        }

        public static double GetDouble(string message, double defaultValue)
        {
            // The messages already show their default, so Enter is taken as None and mapped to
            // the default here rather than through the options' default value.
            PromptDoubleOptions options = new PromptDoubleOptions(message);
            options.AllowNone = true;
            PromptDoubleResult result = CurrentEditor().GetDouble(options);
            if (result.Status == PromptStatus.OK)
                return result.Value;
            if (result.Status == PromptStatus.None)
                return defaultValue;
            return Dcancer;
        }

        public static Point3d PickPoint(string message)
        {
            PromptPointOptions options = new PromptPointOptions(message);
            options.AllowNone = true;
            return PickPoint(options);
        }

        public static Point3d PickPointFromBase(string message, Point3d basePoint)
        {
            PromptPointOptions options = new PromptPointOptions(message);
            options.AllowNone = true;
            options.UseBasePoint = true;
            options.BasePoint = basePoint;
            return PickPoint(options);
        }

        private static Point3d PickPoint(PromptPointOptions options)
        {
            // Enter and Cancel both give Pcancer.
            PromptPointResult result = CurrentEditor().GetPoint(options);
            if (result.Status == PromptStatus.OK)
                return result.Value;
            return Pcancer;
        }

        // Returns the picked entity, opened for read, when its type is type1 or type2; with both
        // null any entity is returned. Otherwise, and on Enter or Cancel, null.
        public static Entity PickEntity(string message, Type type1, Type type2)
        {
            PromptEntityOptions options = new PromptEntityOptions(message);
            PromptEntityResult result = CurrentEditor().GetEntity(options);
            if (result.Status != PromptStatus.OK)
                return null;
            Entity entity = CadTools.DrawingDatabase.GetEntity(result.ObjectId);
            if (type1 == null && type2 == null)
                return entity;
            Type type = entity.GetType();
            if (type == type1 || type == type2)
                return entity;
            return null;
        }

        // The reply, or "" when the prompt is cancelled.
        public static string GetString(string message)
        {
            PromptResult result = CurrentEditor().GetString(message);
            if (result.Status != PromptStatus.OK)
                return "";
            return result.StringResult;
        }

        public static void WriteMessage(string text)
        {
            CurrentEditor().WriteMessage(text);
        }

        // The ids the user selects, filtered when a filter is given, or null when nothing is
        // selected.
        public static ObjectId[] SelectByFilter(string message, SelectionFilter filter)
        {
            Editor editor = CurrentEditor();
            PromptSelectionOptions options = new PromptSelectionOptions();
            options.MessageForAdding = message;
            PromptSelectionResult result;
            if (filter != null)
                result = editor.GetSelection(options, filter);
            else
                result = editor.GetSelection(options);
            if (result.Status != PromptStatus.OK || result.Value == null)
                return null;
            return result.Value.GetObjectIds();
        }

        // The ids of the given type among the entities selected before the command (the pickfirst
        // set), or null when there are none. prompt is not used: the only caller passes false
        // and asks for its own pick when this returns null.
        public static ObjectIdCollection SelectImpliedByType(bool prompt, Type type)
        {
            PromptSelectionResult result = CurrentEditor().SelectImplied();
            if (result.Status != PromptStatus.OK || result.Value == null)
                return null;
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (ObjectId id in result.Value.GetObjectIds())
            {
                if (CadTools.DrawingDatabase.GetEntity(id).GetType() == type)
                    ids.Add(id);
            }
            if (ids.Count == 0)
                return null;
            return ids;
        }
    }
}
