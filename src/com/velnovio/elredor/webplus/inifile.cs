/*
 * Keeps the program's printer and image settings as process-wide static strings, offers typed
 * getters and setters over them, and saves or loads them as key=value lines under a WEBPLUS header
 * in a text file. Getters convert the stored text when read: flags are true only for "1", numbers
 * are parsed, and empty values fall back to defaults. The default file path is the running
 * executable's path with ".exe" replaced by ".ini" and ".vshost" removed. Loading overwrites only
 * the keys found in the file, while saving writes every field.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using com.velnovio.elredor.webplus.updater;

namespace com.velnovio.elredor.webplus
{
    public static class inifile
    {
        private static String printertouse = ""; // printer name to use or "(predeterminada)"
        /// <summary>
        /// Kept as text, and empty means "not set", so getfinallines falls back to 4.
        /// </summary>
        private static String finallines = "";  // num of lines to feed after print
        private static String useaccents = "";
        private static String usereset = ""; // must the printer reset before printing ?
        private static String usecut = "";  // must the printer cut ??
        private static String cutcodeset = ""; // printer cut codes
        private static String printerwidth = ""; // printer width in characters
        private static String allowimages = ""; // allow image prints
        private static String imagefilepath = ""; // location of image files
        private static String uselogo = ""; // print images ?.

        private static String b64escimage = "";
        /// <summary>
        /// Unlike the fields above, these start as null rather than "", and string concatenation in
        /// getdata writes a null value as nothing after the '='.
        /// </summary>
        private static String user;
        private static String pass;

        /// <summary>
        /// An empty name is shown as "(predeterminada)", so callers never receive "" here.
        /// </summary>
        public static String getprinter() { return printertouse == "" ? "(predeterminada)" : printertouse; }
        public static void setprinter(String s) { printertouse = s; }

        /// <summary>
        /// For example, "" gives 4 and a loaded "6" gives 6.
        /// </summary>
        public static Int32 getfinallines() { return (finallines == "") ? 4 : Int32.Parse(finallines); }
        public static void setfinallines(Int32 l) { finallines = l.ToString(); }

        /// <summary>
        /// Only the exact text "1" counts as true, so "0", "", "true" or " 1" all read as false.
        /// </summary>
        public static Boolean getuseaccents() { return (useaccents == "1"); }
        public static void setuseaccents(Boolean b) { useaccents = (b) ? "1" : "0"; }

        public static Boolean getusecut() { return (usecut == "1"); }
        public static void setusecut(Boolean b) { usecut = (b) ? "1" : "0"; }

        /// <summary>
        /// An unset cut code set is reported as "(none)" instead of "".
        /// </summary>
        public static String getcutcodeset() { return cutcodeset == "" ? "(none)" : cutcodeset; }
        public static void setcutcodeset(String s) { cutcodeset = s; }

        /// <summary>
        /// Defaults to 32 characters when no width has been set or loaded.
        /// </summary>
        public static Int32 getprinterwidth() { return (printerwidth == "") ? 32 : int.Parse(printerwidth); }
        public static void setprinterwidth(int w) { printerwidth = w.ToString(); }

        public static Boolean getusereset() { return (usereset == "1"); }
        public static void setuserest(Boolean b) { usereset = (b) ? "1" : "0"; }

        public static Boolean getallowimages() { return (allowimages == "1"); }
        public static void setallowimages(Boolean b) { allowimages = (b) ? "1" : "0"; }

        public static void setuselogo(bool b) { uselogo = (b)?"1":"0";}
        public static bool getuselogo() { return (uselogo == "1"); }

        public static String getimagefilepath() { return imagefilepath; }
        public static void setimagefilepath(String s) { imagefilepath = s; }

        public static String getb64escimage() { return b64escimage; }
        public static void setb64escimage(String s) { b64escimage = s; }

        // get path of ini file
        private static String getpath() { return Process.GetCurrentProcess().MainModule.FileName.Replace(".exe",".ini").Replace(".vshost",""); }

        // get data to save in the ini file
        private static String getdata()
        {
            // Builds the whole file in memory in a fixed key order, so the file can be written in
            // one call.
            String r = "";

            // The loader does not use this header: "[WEBPLUS]" and the blank line after it match
            // no key and fall to the default case.
            r += "[WEBPLUS]\n\n";
            r += "printertouse=" + printertouse + "\n";
            r += "finallines=" + finallines + "\n";
            r += "usereset=" + usereset + "\n";
            r += "useaccents=" + useaccents + "\n";
            r += "usecut=" + usecut + "\n";
            r += "cutcodeset=" + cutcodeset + "\n";
            r += "printerwidth=" + printerwidth + "\n";
            r += "allowimages=" + allowimages + "\n";
            r += "imagefilepath=" + imagefilepath + "\n";
            r += "b64escimage=" + b64escimage + "\n";
            r += "uselogo=" + uselogo + "\n";
            r += "user=" + user + "\n";
            r += "pass=" + pass + "\n";

            return r;
        }

        // save to the disk file, returns "" if everything is ok, or an error description
        public static String savetofile()
        {
            // The empty string tells the overload to use getpath() instead of an explicit file
            // name.
            return savetofile("");
        }

        // load a file from the disk file, return "" if everything is ok, or an error description
        public static String loadfromfile()
        {
            return loadfromfile("");
        }
        
        // save to the given file, returns "" if everything is ok, or an error description
        public static String savetofile(String s)
        {
            try
            {
                // The file is first truncated to empty and then written with the full data, and
                // both calls resolve the same target path.
                File.WriteAllText(s == "" ? getpath() : s, String.Empty);
                File.WriteAllText(s == "" ? getpath() : s, getdata());
            }
            catch (Exception ex)
            {
                // Failures are returned as text rather than thrown, so callers must check for a
                // non-empty result.
                return "Error grabando configuración. Error informado por el sistema " + ex.Message;
            }

            return "";
        }

        // load from the given file, return "" if everything is ok, or an error description
        public static String loadfromfile(String s)
        {
            String[] lines, kvp;
            try
            {
                // A missing or unreadable file throws here and is turned into the error string
                // below, and no field is changed.
                lines = File.ReadAllLines(s == "" ? getpath() : s);

                foreach (String l in lines)
                {
                    // This catch covers a single line. A line with no '=' splits into one element,
                    // so a known key on it throws when kvp[1] is read, and that line is skipped
                    // while the rest still load.
                    try
                    {
                        // Everything after the first '=' is taken as the value.
                        kvp = l.Split(new[] { '=' }, 2);

                        // Only the key is lowercased and trimmed, so "  FinalLines" matches, while
                        // the value keeps its spacing exactly as written.
                        switch (kvp[0].ToLower().Trim())
                        {
                            case "printertouse": printertouse = kvp[1]; break;
                            case "finallines": finallines = kvp[1]; break;
                            case "usereset": usereset = kvp[1]; break;
                            case "useaccents": useaccents = kvp[1]; break;
                            case "usecut": usecut = kvp[1]; break;
                            case "cutcodeset": cutcodeset = kvp[1]; break;
                            case "printerwidth": printerwidth = kvp[1]; break;
                            case "allowimages": allowimages = kvp[1]; break;
                            case "imagefilepath": imagefilepath = kvp[1]; break;
                            case "b64escimage": b64escimage = kvp[1]; break;
                            case "uselogo": uselogo = kvp[1]; break;
                            case "user": user = kvp[1]; break;
                            case "pass": pass = kvp[1]; break;
                            // Unknown keys are ignored, and fields absent from the file keep
                            // whatever value they held before the load.
                            default: break;
                        }
                    } catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                return "Error leyendo configuracion de " + (s == "" ? getpath() : s) + "\nError informado por el sistema: " + ex.Message;
            }

            return "";
        }

        public static String getuser() { return user; }
        public static void setuser(String s) { user = s; }
		
		/// <summary>
		/// Any exception from GeneralHelper.passdecrypt, including one caused by an unset pass,
		/// yields "(sin contraseña)" instead of propagating.
		/// </summary>
		public static String getpassdecrypt() { try { return GeneralHelper.passdecrypt(pass); } catch (Exception) { return "(sin contraseña)"; } }
		/// <summary>
		/// Returns the value exactly as stored or loaded, without passing it through passdecrypt.
		/// </summary>
		public static String getpass() { return pass; }
        public static void setpass(String s) { pass = s; }
    }

}
