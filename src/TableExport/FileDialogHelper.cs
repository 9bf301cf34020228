/*
 * Builds an AutoCAD table from a delimited text file, writes the entities inside a polygon to a
 * new drawing file, and shows save or open file dialogs. Both the table and the export methods
 * first check a shared license flag and return null or nothing when it is off. The table builder
 * takes its column count from the first line and fills rows one line at a time. The export zooms
 * to the polygon's bounds, selects objects inside it, then copies them into a fresh database saved
 * at the given path.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Forms;
using System.IO;
using TableExport;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Colors;

namespace TableExport{
	class FileDialogHelper{
		public FileDialogHelper(){}
		// 构造表块
		// 参数：行数，左上角的点，数据文件，分隔符，文字高度
		public Table CreateTableFromCsv(int i, Point3d tp, string lastOpenFile, char js, double htxt){
			if(!Tools.LicenseCheck.canuse) return null;
			// The file is closed however the table building ends.
			using(StreamReader sr=new StreamReader(lastOpenFile))
			{
				// The first line fixes the column count, so "a,b,c" split on ',' gives three
				// columns.
				string rds=sr.ReadLine().Trim();
				string[] rd=rds.Split(js);
				Table table=new Table();
				// set position
				table.Position =tp;
				table.NumRows = i;
				table.NumColumns = rd.Length;
				// Widths and heights scale with text height: htxt 2.5 gives columns 30 wide, rows
				// 3 high, and a first column 5 wide.
				table.SetColumnWidth(1 * htxt * 12);
				table.SetRowHeight(1 * htxt * 1.2);
				table.SetTextHeight(htxt, 0);
				table.SetColumnWidth(0, htxt * 2);
				
				//向表格插入值
				for (int h = 0; h < i; h++)
				{
					//k为列
					for (int k = 0; k < rd.Length; k++)
					{
						// The inner loop uses the current line's field count, so each row takes
						// the fields of its own line.
						table.SetTextString(h, k, rd[k]);
					}
					//如果读取到最后一行
					try{
						// Past the last line ReadLine returns null, Trim throws and the catch
						// keeps rd, so with two lines and i=4, rows 2 and 3 repeat line two.
						rds=sr.ReadLine().Trim();
						rd=rds.Split(js);
					}
					catch{}
				}
				// The returned table is already part of the current space.
				CadTools.DrawingDatabase.AddEntityToCurrentSpace(table);
				sr.Close();
				return table;
			}
		} 
		// 保存文件
		public void ExportEntitiesToDrawing(Point3dCollection p3dc, string filename, SelectionFilter sf){
			if(!Tools.LicenseCheck.canuse) return;
			CornerTypes.CornerPair bounds=new CornerTypes.CornerPair();
			bounds=PolylineTools.PolylineUtilities.GetBoundingBox(p3dc);
			// Window-polygon selection works on what is on screen, so the view is zoomed to the
			// polygon's bounding box first.
			PlotSettings.CommandRunner.ZoomWindow(bounds.Min, bounds.Max);
		//将图形块中的所有对象（已选中）保存到一个新的dwg文件中
			Selection2.EntitySelector selector=new Selection2.EntitySelector();
			ObjectId[] objIds=selector.SelectWindowPolygonObjectIds(p3dc,sf);
			// When selection yields null, no file is written and no message is shown.
			if(objIds==null) return;
			Database Db = HostApplicationServices.WorkingDatabase;
			ObjectIdCollection btrs=new ObjectIdCollection(objIds);
			//写块
			Database wblockdb=new Database();
			try{
				// Objects are copied with bounds.Min as the base point, and duplicate records are
				// replaced.
				Db.Wblock(wblockdb,btrs,bounds.Min,DuplicateRecordCloning.Replace);
				
				// The new drawing is written in the AC1021 format.
				wblockdb.SaveAs(filename, DwgVersion.AC1021);
				wblockdb.CloseInput(true);
			}finally{
				//释放内存
				wblockdb.Dispose();
			}
			// Db is the open drawing's own database, so it stays open.
			Tools.GetXX.WriteMessage(Protection.ProtectionGuard.DecodeBase64Text("8l0QYp9S3U9YWzBSIAA=")+filename);
		}
		
		public string PromptForFilePath(string mode, string extension){
			// Any other value of mode returns an empty string, as does cancelling either dialog.
			if(mode==Protection.ProtectionGuard.DecodeBase64Text("UwBhAHYAZQA="))
			{
				Autodesk.AutoCAD.Windows.SaveFileDialog dialog=new Autodesk.AutoCAD.Windows.SaveFileDialog(Protection.ProtectionGuard.DecodeBase64Text("3U9YW4dl9k4wUi4ALgAuAA=="),Protection.ProtectionGuard.DecodeBase64Text("bQB5AGQAdwBnADEALgBkAHcAZwA="),extension,Protection.ProtectionGuard.DecodeBase64Text("UwBhAHYAZQBNAHkARgBpAGwAZQA="),Autodesk.AutoCAD.Windows.SaveFileDialog.SaveFileDialogFlags.DefaultIsFolder);
				// The extension passed in is the dialog's file filter.
				DialogResult resultType =dialog.ShowDialog();
				
				if(resultType!=DialogResult.OK) return "";
				return dialog.Filename;
			}else if(mode==Protection.ProtectionGuard.DecodeBase64Text("TwBwAGUAbgA="))
			{
				// The open dialog starts with no default file name.
				Autodesk.AutoCAD.Windows.OpenFileDialog dialog=new Autodesk.AutoCAD.Windows.OpenFileDialog(Protection.ProtectionGuard.DecodeBase64Text("U2IAX4dl9k4uAC4ALgA="),"",extension,Protection.ProtectionGuard.DecodeBase64Text("TwBwAGUAbgBNAHkARgBpAGwAZQA="),Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.DoNotTransferRemoteFiles);
				DialogResult resultType =dialog.ShowDialog();
				
				if(resultType!=DialogResult.OK) return "";
				return dialog.Filename;
			}
			return "";
		}
	}
}
