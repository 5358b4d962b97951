/*
 * Adds LISP-callable tools to BricsCAD: semi-transparent solid masks drawn over a point list, an
 * image-paste helper, an FTP file upload, and a point lister for several entity types.
 * Create-Transparent-MaskPoly builds an unsaved solid hatch, shows it as transient graphics, and
 * records it in the static _markers collection. ClearTransientGraphics removes and disposes every
 * recorded hatch. It runs when called from LISP, and the CommandEnded hooks that Initialize
 * attaches also run it after REDRAW or REGEN. MI_PutRemoteFile runs its argument, network and
 * login checks in a fixed order before the FTP helpers, and reports the outcome as a one-string
 * LISP list instead of throwing.
 */
using Teigha.Runtime;
using Bricscad.ApplicationServices;
using Teigha.Geometry;

using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using System;
using System.IO;
using Teigha.Colors;
using System.Collections.Generic;

using Teigha.GraphicsInterface;
namespace iutility
{
    /// <summary>
    /// Implements IExtensionApplication, so the host calls Initialize when the assembly loads and
    /// Terminate when it unloads; the [LispFunction] methods below are the entry points LISP code
    /// calls.
    /// </summary>
    public class ExtApp : IExtensionApplication
    {
        /// <summary>
        /// Holds every hatch currently shown as a transient mask. It stays null until the first
        /// mask is created. It is static so the static ClearTransientGraphics can reach it, and it
        /// is shared by all open documents.
        /// </summary>
        static DBObjectCollection _markers;

        public void Initialize()
        {
            // Documents opened after load get the redraw/regen hook through this event. The next
            // lines cover only the document that is active at load time, if one is open.
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
            if (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument != null)
                Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.CommandEnded += Document_CommandEnded;

        }

        /// <summary>
        /// Attaches the same CommandEnded handler to each document opened after load, so every
        /// document can clear the masks.
        /// </summary>
        private void DocumentManager_DocumentCreated(object sender, Bricscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
            e.Document.CommandEnded += Document_CommandEnded;
        }

        /// <summary>
        /// Runs after every command in a hooked document but acts only on REDRAW and REGEN.
        /// </summary>
        private void Document_CommandEnded(object sender, Bricscad.ApplicationServices.CommandEventArgs e)
        {
            // The global name is lowercased before comparing, so "REGEN" and "Regen" both match;
            // the clear then removes masks recorded from any document, because _markers is shared.
            if (e.GlobalCommandName.ToLower() == "redraw" || e.GlobalCommandName.ToLower() == "regen")
            {
                ClearTransientGraphics(null);
            }
        }

        public void Terminate()
        {
        }
        /// <summary>
        /// Builds a solid, filled hatch over the polygon given by verts and returns it without
        /// adding it to any database; the caller owns it. It needs at least three points, and the
        /// first three must be distinct and not on one line so a plane can be formed. A temporary
        /// closed polyline serves as the hatch boundary and is erased again inside the caller's
        /// transaction. Fewer than three points yields null.
        /// </summary>
        private Hatch CreateFromVertices(Transaction tr, BlockTableRecord btr, Point3dCollection verts, int clr, double per)
        {
            if (verts.Count > 2)
            {
                Vector3d v1 = (verts[1] - verts[0]);
                Vector3d v2 = (verts[2] - verts[0]);

                Point3d origin = verts[0];

                // The normal of the plane through the first three points comes from the two unit
                // edge vectors leaving verts[0].
                Plane plane = new Plane(origin, v1.DivideBy(v1.Length), v2.DivideBy(v2.Length));
                // Only the origin and normal are kept. The 2D vertex coordinates are then measured
                // in this plane's axes, relative to verts[0].
                plane = new Plane(origin, plane.Normal);

                Polyline pline = new Polyline();
                pline.Normal = plane.Normal;

                foreach (Point3d pt in verts)
                {
                    // For points in the XY plane, such as (10,5,0), (20,5,0) and (20,15,0), the
                    // converted vertices are (0,0), (10,0) and (10,10). The outline is built
                    // around the origin, not at its true place.
                    Point2d pt2d = pt.Convert2d(plane);
                    // Zero bulge and zero widths give straight, thin segments between consecutive
                    // points.
                    pline.AddVertexAt(pline.NumberOfVertices, pt2d, 0, 0, 0);
                }
                // Closing the polyline makes it a valid closed boundary loop for the hatch.
                pline.Closed = true;

                ObjectIdCollection boundaryIds = new ObjectIdCollection();
                // AppendLoop with HatchLoopTypes.Default takes object ids, so the boundary must
                // live in the block table record to get one.
                boundaryIds.Add(btr.AppendEntity(pline));
                tr.AddNewlyCreatedDBObject(pline, true);

                Hatch hatch = new Hatch();
                hatch.Normal = pline.Normal;
                // The SOLID pattern fills the whole enclosed area instead of drawing hatch lines.
                hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
                hatch.ColorIndex = clr;
                // per is a transparency percentage mapped to an alpha byte: per 0 gives 255
                // (opaque), per 20 gives 204, per 100 gives 0. Values below 0 or above 100 push
                // the result outside 0–255, and Convert.ToByte throws.
                hatch.Transparency = new Transparency(Convert.ToByte(255 * (100 - per) / 100));
                hatch.AppendLoop(HatchLoopTypes.Default, boundaryIds);

                // The boundary is needed only while the loop is built. Erasing it in the same
                // transaction means the commit leaves nothing new in model space.
                pline.Erase();

                // Computes the fill geometry now, so the hatch can be drawn as a transient without
                // ever being opened in a database.
                hatch.EvaluateHatch(true);

                // Moves the hatch from the origin-based coordinates back to verts[0]. In the
                // example above, the triangle shifts by (10,5,0) to its real place.
                Matrix3d mat = Matrix3d.Displacement(origin - Point3d.Origin);
                hatch.TransformBy(mat);

                return hatch;
            }
            return null;
        }

        /// <summary>
        /// Called from LISP as (Create-Transparent-MaskPoly (list pt1 pt2 pt3 ...) color percent).
        /// It draws a transient, semi-transparent mask that is not saved with the drawing and lasts
        /// until ClearTransientGraphics runs.
        /// </summary>
        [LispFunction("Create-Transparent-MaskPoly")]
        public void Create_Transparent_MaskPoly(ResultBuffer rbfArgs)
        {
            // Get the current document and database, and start a transaction
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;

            // A call with no arguments gives an empty array, which fails the list test and the
            // four-value test, so only the error message is written.
            TypedValue[] vals = rbfArgs == null ? new TypedValue[0] : rbfArgs.AsArray();
            List<Point3d> pts = new List<Point3d>();

            // The expected arguments are (list of points) color percent. The list end must sit
            // third from last, in front of the two numbers.
            if (vals.Length > 2 && vals[0].TypeCode == (int)LispDataType.ListBegin && vals[vals.Length - 3].TypeCode == (int)LispDataType.ListEnd)
            {
                // Only points that appear while a list is open are collected. The flag drops at
                // the first ListEnd, so points after it are ignored.
                bool isCollecting = false;
                foreach (TypedValue arg in vals)
                {
                    if (arg.TypeCode == (int)LispDataType.ListBegin)
                    {
                        isCollecting = true;
                    }
                    else if (arg.TypeCode == (int)LispDataType.ListEnd)
                    {
                        isCollecting = false;
                    }

                    // Non-point items inside the list, such as numbers, are skipped rather than
                    // rejected.
                    if (isCollecting && arg.TypeCode == (int)LispDataType.Point3d)
                    {
                        pts.Add((Point3d)arg.Value);
                    }
                }
            }
            else if (vals.Length != 4)
            {
                acDocEd.WriteMessage("\nError: arguement missing");
                return;
            }

            // The color index and percentage are always read from the last two values. If the list
            // test failed but exactly four values were passed, pts stays empty, CreateFromVertices
            // returns null and nothing is drawn. A LISP real given as the color is rounded by
            // Convert.ToInt32.
            int color = Convert.ToInt32(vals[vals.Length - 2].Value);
            double percent = Convert.ToDouble(vals[vals.Length - 1].Value);
            // Created on first use; ClearTransientGraphics tests for null, so clearing before any
            // mask exists does nothing.
            if (_markers == null)
            {
                _markers = new DBObjectCollection();
            }
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable acBlkTbl;
                acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                                        OpenMode.ForRead) as BlockTable;

                // Open the Block table record Model space for write
                BlockTableRecord acBlkTblRec;
                // Model space is opened for write because CreateFromVertices appends and then
                // erases its temporary boundary polyline there.
                acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                OpenMode.ForWrite) as BlockTableRecord;

                Point3dCollection pt3dCol = new Point3dCollection();
                foreach (Point3d pt3d in pts)
                {
                    pt3dCol.Add(pt3d);
                }

                TransientManager tm = TransientManager.CurrentTransientManager;

                // The points are passed in the order the LISP list gave them, which fixes the
                // polygon's edge order.
                Hatch hatch = CreateFromVertices(acTrans, acBlkTblRec, pt3dCol, color, percent);
                if (hatch != null)
                {
                    IntegerCollection intCollection = new IntegerCollection();

                    // The hatch is shown only through the transient manager. It is display-only
                    // and not part of the drawing database.
                    tm.AddTransient(hatch, TransientDrawingMode.DirectShortTerm, 0, intCollection);
                    // Recording the hatch is what lets ClearTransientGraphics erase it from the
                    // display and dispose it later.
                    _markers.Add(hatch);

                }

                // Committing applies the append and the erase of the boundary polyline together;
                // the hatch itself is unaffected because it was never added.
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Callable from LISP as (ClearTransientGraphics) and from the REDRAW/REGEN hook. It is
        /// static so the hook can call it with no instance. The argument is not read, so the hook
        /// passes null.
        /// </summary>
        [LispFunction("ClearTransientGraphics")]
        public static void ClearTransientGraphics(ResultBuffer rbfArgs)
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection intCol = new IntegerCollection();
            if (_markers != null)
            {
                foreach (DBObject dbo in _markers)
                {
                    tm.EraseTransient(dbo, intCol);
                    // The hatches never entered a database, so disposing them here ends their
                    // life; nothing may use them after the clear.
                    dbo.Dispose();
                }
                // Emptying the collection keeps a second clear from erasing or disposing the same
                // objects again.
                _markers.Clear();
            }
        }

        /// <summary>
        /// Called from LISP as (insole "image-file" insertion-point). It copies the image onto a
        /// canvas 5 pixels wider and taller, puts the result on the clipboard as PNG, and writes
        /// InsOLE.scr to paste and place it. It returns the working folder path as LISP text.
        /// </summary>
        [LispFunction("insole")]
        public ResultBuffer insole(ResultBuffer rbfArgs)
        {
            // There is no argument check. A missing argument or one of the wrong type throws from
            // the indexing or the Point3d cast.
            TypedValue[] vals = rbfArgs.AsArray();
            string filepath = Convert.ToString(vals[0].Value);
            Point3d inspoint = (Point3d)vals[1].Value;
            // The working folder sits under the common application data folder and is created on
            // first use; img.png and InsOLE.scr are overwritten on each call.
            string ocad = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "CADPower\\InsOLE");
            if (!System.IO.Directory.Exists(ocad))
                System.IO.Directory.CreateDirectory(ocad);
            string tmpImage = ocad + "\\img.png";
            // A failure to delete the old image, such as a locked file, is swallowed; the Save
            // below then determines whether the call can go on.
            try
            {
                if (System.IO.File.Exists(tmpImage))
                    System.IO.File.Delete(tmpImage);
            }
            catch (System.Exception)
            {

            }
            System.Drawing.Image pImage = new System.Drawing.Bitmap(filepath);
            // A new Bitmap of this size is 32-bit ARGB with all pixels transparent, so the extra
            // 5-pixel strip on the right and bottom stays empty.
            System.Drawing.Bitmap paddedImage = new System.Drawing.Bitmap(pImage.Width + 5, pImage.Height + 5);
            // DrawImage at a point scales by the source's resolution. Matching the resolution
            // draws the source at one canvas pixel per source pixel.
            paddedImage.SetResolution(pImage.HorizontalResolution, pImage.VerticalResolution);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(paddedImage))
            {
                g.TranslateTransform(0, pImage.Height);
                g.TranslateTransform(0, -pImage.Height);
                g.DrawImage(pImage, new System.Drawing.PointF(0f, 0f));
            }
            // Disposing the source releases the lock that Bitmap(filepath) holds on the input
            // file.
            pImage.Dispose();

            paddedImage.Save(tmpImage, System.Drawing.Imaging.ImageFormat.Png);
            paddedImage.Dispose();

            // Image.FromFile locks img.png, so the image is copied into memory and disposed. The
            // clipboard image is then built from the memory stream, which must stay open while
            // that image lives.
            System.Drawing.Image tImage = System.Drawing.Image.FromFile(tmpImage);
            MemoryStream outStream = new MemoryStream();
            tImage.Save(outStream, System.Drawing.Imaging.ImageFormat.Png);
            tImage.Dispose();
            // Rewinds the stream after writing so FromStream reads the PNG from its first byte.
            outStream.Position = 0;
            System.Windows.Forms.Clipboard.SetImage(System.Drawing.Image.FromStream(outStream));

            // The script runs PASTECLIP, answers its point prompts with the insertion point and
            // that point offset by +100 in X and Y, then moves the last entity from its group-10
            // point to the insertion point. For an insertion point (12.5,3) it writes 12.50,3.00
            // and 112.50,103.00.
            using (FileStream fs = new FileStream(ocad + "\\InsOLE.scr", FileMode.Create))
            using (var swr = new StreamWriter(fs))
            {
                swr.WriteLine("PASTECLIP");
                // Coordinates are written with two decimals and a decimal point, whatever the
                // culture.
                swr.WriteLine(inspoint.X.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "," + inspoint.Y.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                swr.WriteLine((inspoint.X + 100).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "," + (inspoint.Y + 100).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                // (entlast) names the entity just pasted. Its DXF group 10 point is the move base
                // point, so that point ends exactly on the insertion point.
                swr.WriteLine("(command \"._move\" (entlast) \"\" (cdr (assoc 10 (entget (entlast)))) \"" + inspoint.X.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "," + inspoint.Y.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\")");
            }

            // The caller gets the folder path and can find InsOLE.scr there.
            return new ResultBuffer(new TypedValue((int)LispDataType.Text, ocad));
        }

        /// <summary>
        /// Called from LISP as (MI_PutRemoteFile file ftp-url user password mode), where mode 0
        /// refuses to overwrite, 1 overwrites and 2 appends. Every outcome after the arguments are
        /// read comes back as a list holding one string, either a success text or one starting
        /// "Error". Checks run in a fixed order: each argument, URL syntax, local file, ftp scheme,
        /// network, mode, then login.
        /// </summary>
        [LispFunction("MI_PutRemoteFile")]
        public ResultBuffer MI_PutRemoteFile(ResultBuffer rbfArgs)
        {
            // AsArray runs outside any try, so a call with no arguments at all throws instead of
            // returning an error list.
            TypedValue[] vals = rbfArgs.AsArray();

            string filepath, hosturl, username, password;
            // Only one return path runs, so this buffer always ends up holding exactly one
            // ListBegin, one text and one ListEnd.
            ResultBuffer rb = new ResultBuffer();
            // A missing argument makes the index throw, and the catch turns that into an error
            // naming the first missing argument.
            try { filepath = Convert.ToString(vals[0].Value); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, filename")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            try { hosturl = Convert.ToString(vals[1].Value); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp url")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            try { username = Convert.ToString(vals[2].Value); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp username")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            try { password = Convert.ToString(vals[3].Value); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp password")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            int filemode = -1;
            // A LISP real is rounded, so 1.6 becomes mode 2; text that is not numeric lands in the
            // catch.
            try { filemode = Convert.ToInt32(vals[4].Value); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }

            Uri hitURL;
            try { hitURL = new Uri(hosturl); }
            catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp url")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }

            System.IO.FileInfo fi = new System.IO.FileInfo(filepath);

            if (!fi.Exists) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: file not exists " + fi.FullName)); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            if (hitURL.Scheme != Uri.UriSchemeFtp) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid FTP URL")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            if (!IsNetworkAvailable()) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Internet Not available")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            // The mode range is checked only after the file, scheme and network checks, so a bad
            // mode can be reported as one of those errors first.
            if (filemode != 0 && filemode != 1 && filemode != 2) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            // Only the URL's host is used here, so the login is tried against the server root, not
            // the folder in the URL.
            if (!isValidConnection(hitURL.Host, username, password)) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: ftp connection could not be established")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }

            string localdir = hitURL.LocalPath;

            // Existence is tested at the URL plus the local file name. Any failure of that test
            // counts as "not there" and leads to a plain upload.
            if (CheckIfFileExistsOnServer(hosturl + "/" + fi.Name, username, password))
            {
                if (filemode == 0) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: file already exists " + hosturl)); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                else if (filemode == 1)
                {
                    // The remote file is deleted before the upload, so if Upload then fails, the
                    // server is left without either version.
                    try { DeleteFile(hosturl + "/" + fi.Name, username, password); Upload(hitURL.Host, username, password, localdir, fi.FullName); rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, hosturl + "/" + fi.Name + " - File Upload success")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                    catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error : " + hosturl + "/" + fi.Name + " - File Upload Overwrite failed")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                }
                else if (filemode == 2)
                {
                    // The scheme was verified earlier, so AppendFileOnServer cannot take its false
                    // return here; failures arrive as exceptions and become the error text.
                    try { AppendFileOnServer(new Uri(hosturl + "/" + fi.Name), username, password, fi.FullName); rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, hosturl + "/" + fi.Name + " - File Append success")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                    catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error : " + hosturl + "/" + fi.Name + " - File Append failed")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                }
                else { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }

            }
            else
            {
                // Upload shows its own errors in a message box, then throws.
                try { Upload(hitURL.Host, username, password, localdir, fi.FullName); rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, hosturl + "/" + fi.Name + " - File Upload success")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
                catch (System.Exception) { rb.Add(new TypedValue((int)LispDataType.ListBegin)); rb.Add(new TypedValue((int)LispDataType.Text, "Error : " + hosturl + "/" + fi.Name + " - File Upload failed")); rb.Add(new TypedValue((int)LispDataType.ListEnd)); return rb; }
            }


        }
        /// <summary>
        /// Sends an FTP DELE for the full file URL and returns the server's status text. A refusal
        /// surfaces as a WebException from GetResponse, which the caller catches.
        /// </summary>
        private string DeleteFile(string url, string UserId, string Password)
        {
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)
            System.Net.WebRequest.Create(url);
            request.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
            request.Credentials = new System.Net.NetworkCredential(UserId, Password);
            using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse())
            {
                return response.StatusDescription;
            }

        }
        /// <summary>
        /// Uses the FTP SIZE command as an existence probe: a successful reply means the file
        /// exists. A 550 reply and any other WebException both return false, so an unreachable
        /// server looks the same as a missing file.
        /// </summary>
        private bool CheckIfFileExistsOnServer(string url, string UserId,
                    string Password)
        {
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)
            System.Net.WebRequest.Create(url);
            request.Credentials = new System.Net.NetworkCredential(UserId, Password);
            request.Method = System.Net.WebRequestMethods.Ftp.GetFileSize;
            try
            {
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();
                // The probe needs no response body, so the response is closed at once to release
                // the connection.
                response.Close();
                return true;
            }
            catch (System.Net.WebException ex)
            {
                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)ex.Response;
                if (response != null && response.StatusCode ==
                System.Net.FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return false;
                }
            }
            return false;
        }

        public bool DoesFtpDirectoryExist(string host, string localdir, string UserId, string Password)
        {
            bool exists = false;

            try
            {
                System.Net.FtpWebRequest ftpRequest = (System.Net.FtpWebRequest)
                System.Net.WebRequest.Create("ftp://" + host + localdir);

                // The message box blocks until the user dismisses it, before the request is even
                // sent.
                System.Windows.Forms.MessageBox.Show("ftp://" + host + localdir);
                ftpRequest.Credentials = new System.Net.NetworkCredential(UserId, Password);
                ftpRequest.Method = System.Net.WebRequestMethods.Ftp.ListDirectoryDetails;
                using (System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)ftpRequest.GetResponse())
                {
                    exists = true;
                }
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Response != null && ((System.Net.FtpWebResponse)ex.Response).StatusCode ==
                System.Net.FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return false;
                }
            }
            return exists;
        }

        /// <summary>
        /// Listing the server root with the credentials serves as the login test.
        /// </summary>
        private bool isValidConnection(string host, string user, string password)
        {
            // Get the object used to communicate with the server.
            try
            {
                // The listing result is discarded; only whether it succeeds matters. Exceptions
                // other than WebException are not caught and reach the caller.
                System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create("ftp://" + host);
                request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new System.Net.NetworkCredential(user, password);
                request.GetResponse().Close();
            }
            catch (System.Net.WebException)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Tests only whether a fixed public host name resolves through DNS; the FTP server is not
        /// contacted. Any exception, including a name-resolution failure, yields false.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            try
            {
                System.Net.Dns.GetHostByName("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads the file to the exact serverUri with STOR. It returns false only for a non-ftp
        /// URI and otherwise returns true or throws. The file is read as text and sent as its UTF-8
        /// bytes, so ContentLength is the encoded byte count, which can differ from the file size
        /// on disk.
        /// </summary>
        public static bool UploadFileOnServer(Uri serverUri, string ftpusername, string ftppassword, string fileName)
        {
            if (serverUri.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }


            // Get the object used to communicate with the server.
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(serverUri);
            request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;

            // Copy the contents of the file to the request stream.
            System.IO.StreamReader sourceStream = new System.IO.StreamReader(fileName);
            // The whole file is held in memory as one byte array before sending.
            byte[] fileContents = System.Text.Encoding.UTF8.GetBytes(sourceStream.ReadToEnd());
            sourceStream.Close();
            request.ContentLength = fileContents.Length;
            request.Credentials = new System.Net.NetworkCredential(ftpusername, ftppassword);
            System.IO.Stream requestStream = request.GetRequestStream();
            requestStream.Write(fileContents, 0, fileContents.Length);
            requestStream.Close();

            System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();

            // The server's status line is written to the console only; it does not affect the
            // return value.
            Console.WriteLine("Append status: {0}", response.StatusDescription);

            response.Close();
            return true;
        }

        /// <summary>
        /// Same flow as UploadFileOnServer but with APPE, so the bytes are added to the end of the
        /// remote file. The same UTF-8 text re-encoding applies to the content.
        /// </summary>
        public static bool AppendFileOnServer(Uri serverUri, string ftpusername, string ftppassword, string fileName)
        {
            if (serverUri.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }
            // Get the object used to communicate with the server.
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(serverUri);
            request.Method = System.Net.WebRequestMethods.Ftp.AppendFile;

            // Copy the contents of the file to the request stream.
            System.IO.StreamReader sourceStream = new System.IO.StreamReader(fileName);
            byte[] fileContents = System.Text.Encoding.UTF8.GetBytes(sourceStream.ReadToEnd());
            sourceStream.Close();
            request.ContentLength = fileContents.Length;
            request.Credentials = new System.Net.NetworkCredential(ftpusername, ftppassword);
            System.IO.Stream requestStream = request.GetRequestStream();
            requestStream.Write(fileContents, 0, fileContents.Length);
            requestStream.Close();

            System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();

            Console.WriteLine("Append status: {0}", response.StatusDescription);

            response.Close();
            return true;
        }

        private void Upload(string hostname, string ftpusername, string ftppassword, string ftpdir, string filename)
        {
            System.IO.FileInfo objFile = new System.IO.FileInfo(filename);

            string address = @"ftp://" + hostname + "/" + ftpdir + "/" + objFile.Name;
            System.Windows.Forms.MessageBox.Show(address);
            System.Net.FtpWebRequest objFTPRequest = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri(address));
            objFTPRequest.Credentials = new System.Net.NetworkCredential(ftpusername, ftppassword);
            // With KeepAlive off, the control connection is closed once this request ends rather
            // than kept for reuse.
            objFTPRequest.KeepAlive = false;
            objFTPRequest.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
            // Binary mode sends the bytes as they are, matching ContentLength, which is the file's
            // size on disk.
            objFTPRequest.UseBinary = true;
            objFTPRequest.ContentLength = objFile.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            System.IO.FileStream objFileStream = objFile.OpenRead();
            System.IO.Stream objStream = null;
            try
            {
                objStream = objFTPRequest.GetRequestStream();
                // Read returns 0 only at end of file, which ends the loop. A short read just sends
                // fewer bytes in that round.
                contentLen = objFileStream.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    objStream.Write(buff, 0, contentLen);
                    contentLen = objFileStream.Read(buff, 0, buffLength);
                }
                objStream.Close();
                objFileStream.Close();
            }
            catch (System.Exception ex)
            {
                if (objStream != null) objStream.Close();
                objFileStream.Close();
                System.Windows.Forms.MessageBox.Show(ex.Message, "Upload Error");
                // A bare throw keeps the original exception and stack trace for the caller's
                // catch.
                throw;
            }
        }

        /// <summary>
        /// Called from LISP as (PL_plist) to pick an entity, or (PL_plist ename) to use a given
        /// one. It returns a list of points: lightweight polyline vertices, 2D or 3D polyline
        /// vertex positions, line endpoints, 3D face corners, or spline control points. Any other
        /// object, or a cancelled pick, gives an empty result. Exceptions are printed with their
        /// stack trace and give null.
        /// </summary>
        [LispFunction("PL_plist")]
        public static ResultBuffer getpointlist(ResultBuffer rb)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            try
            {
                TypedValue[] vals = new TypedValue[0];
                if (rb != null)
                {
                    vals = rb.AsArray();
                }
                ResultBuffer result = new ResultBuffer();
                Database db = acDoc.Database;
                ObjectId objId = ObjectId.Null;
                bool selectObj = false;
                if (vals.Length == 0)
                {
                    // If the pick is cancelled or fails, selectObj stays false and the empty
                    // result is returned.
                    PromptEntityResult per = ed.GetEntity("Select a polyline");
                    if (per.Status == PromptStatus.OK)
                    {
                        objId = per.ObjectId;
                        selectObj = true;
                    }
                }
                else
                {
                    // An argument that is not an entity name makes the cast throw; the outer catch
                    // prints the error and returns null.
                    objId = (ObjectId)vals[0].Value;
                    selectObj = true;
                }
                if (selectObj)
                {
                    // The transaction only reads, but it is committed rather than aborted at the
                    // end.
                    Transaction tr = db.TransactionManager.StartTransaction();
                    using (tr)
                    {
                        DBObject obj = tr.GetObject(objId, OpenMode.ForRead);
                        Polyline pl = obj as Polyline;
                        if (pl != null)
                        {
                            int nVertices = pl.NumberOfVertices;
                            result.Add(new TypedValue((int)LispDataType.ListBegin));

                            for (int i = 0; i < nVertices; i++)
                            {
                                // GetPoint3dAt returns each vertex in world coordinates, including
                                // the polyline's elevation.
                                Point3d pt = pl.GetPoint3dAt(i);
                                result.Add(new TypedValue((int)LispDataType.Point3d, pt));
                            }
                            result.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else
                        {
                            Polyline2d pl2d = obj as Polyline2d;
                            if (pl2d != null)
                            {
                                result.Add(new TypedValue((int)LispDataType.ListBegin));
                                // Enumerating a 2D or 3D polyline yields the object ids of its
                                // vertex subentities, in order.
                                foreach (ObjectId vid in pl2d)
                                {
                                    Vertex2d v = (Vertex2d)tr.GetObject(vid, OpenMode.ForRead);
                                    result.Add(new TypedValue((int)LispDataType.Point3d, v.Position));
                                }
                                result.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                            else
                            {
                                Polyline3d pl3d = obj as Polyline3d;
                                if (pl3d != null)
                                {
                                    result.Add(new TypedValue((int)LispDataType.ListBegin));
                                    foreach (ObjectId vid in pl3d)
                                    {
                                        PolylineVertex3d v = (PolylineVertex3d)tr.GetObject(vid, OpenMode.ForRead);
                                        result.Add(new TypedValue((int)LispDataType.Point3d, v.Position));
                                    }
                                    result.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                                else
                                {
                                    Line ln = obj as Line;
                                    if (ln != null)
                                    {
                                        result.Add(new TypedValue((int)LispDataType.ListBegin));
                                        result.Add(new TypedValue((int)LispDataType.Point3d, ln.StartPoint));
                                        result.Add(new TypedValue((int)LispDataType.Point3d, ln.EndPoint));
                                        result.Add(new TypedValue((int)LispDataType.ListEnd));
                                    }
                                    else
                                    {
                                        Face n3DF = obj as Face;
                                        if (n3DF != null)
                                        {
                                            result.Add(new TypedValue((int)LispDataType.ListBegin));
                                            result.Add(new TypedValue((int)LispDataType.Point3d, n3DF.GetVertexAt(0)));
                                            result.Add(new TypedValue((int)LispDataType.Point3d, n3DF.GetVertexAt(1)));
                                            result.Add(new TypedValue((int)LispDataType.Point3d, n3DF.GetVertexAt(2)));
                                            try
                                            {
                                                // A failure reading the fourth corner is ignored, so
                                                // the list may hold three points.
                                                result.Add(new TypedValue((int)LispDataType.Point3d, n3DF.GetVertexAt(3)));
                                            }
                                            catch (System.Exception)
                                            {
                                            }
                                            result.Add(new TypedValue((int)LispDataType.ListEnd));
                                        }
                                        else
                                        {
                                            Spline spl = obj as Spline;
                                            if (spl != null)
                                            {
                                                result.Add(new TypedValue((int)LispDataType.ListBegin));
                                                // Control points are returned, not fit points, so
                                                // the points need not lie on the curve.
                                                for (int i = 0; i < spl.NumControlPoints; i++)
                                                {
                                                    result.Add(new TypedValue((int)LispDataType.Point3d, spl.GetControlPointAt(i)));
                                                }
                                                result.Add(new TypedValue((int)LispDataType.ListEnd));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        tr.Commit();
                    }
                }
                return result;
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nError: " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
    }
}
