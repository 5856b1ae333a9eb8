/*
 * Keeps a set of printer settings in static string fields that the whole process shares, and saves
 * them as a small key=value text file. Typed getters turn the stored text into strings, ints or
 * bools, and fall back to a default when a field is empty. Setters store values back as text, with
 * booleans stored as "1" or "0". savetofile writes every field through getdata, and loadfromfile
 * reads the file line by line and overwrites only the fields whose keys it finds. Call
 * loadfromfile before the getters if they should return file values; changes made with the setters
 * reach disk only after savetofile.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace com.velnovio.elredor.webplus.updater
{
    public static class inifile
    {



        // Inicializacion general de valores de configuración


        private static string printertouse = "";
        /// <summary>
        /// Each field holds raw text exactly as it is written to or read from the file. An empty
        /// string means "not set", and each getter turns that case into its own default.
        /// </summary>
        private static string finallines = "";
        private static string useaccents = "";
        private static string usereset = "";
        private static string usecut = "";
        private static string cutcodeset = "";
        private static string printerwidth = "";
        private static string allowimages = "";
        private static string imagefilepath = "";
        private static string uselogo = "";
        private static string b64escimage = "";

        // Funciones get y set


        public static string getprinter ()
        {
            // An empty printer name is reported as "(predeterminada)" rather than as an empty
            // string.
            if (printertouse != "")
                return printertouse;
            else
                return "(predeterminada)";
        }

        public static void setprinter ( string s )
        {
            printertouse = s;
        }

        public static int getfinallines ()
        {
            // An empty field gives 4. Any other text goes to int.Parse, which throws
            // FormatException if the loaded value is not an integer, for example "four".
            if ( finallines != "" )
                return int.Parse ( finallines );
            else
                return 4;
        }

        public static void setfinallines ( int l )
        {
            finallines = l.ToString ();
        }

        public static bool getuseaccents ()
        {
            // Only the exact text "1" counts as true. "0", an empty field, "true" or " 1" all give
            // false, and the other bool getters follow the same rule.
            if ( ( ( useaccents == "" ) ) || ( useaccents != "1" ) )
                return false;
            else return true;
        }

        public static void setuseaccents ( bool b ) {
            // Storing "1"/"0" keeps the value in the form that getuseaccents and loadfromfile
            // expect.
            useaccents = ( b ? "1" : "0" );
        }

        public static bool getusecut ()
        {
            if ( ( ( usecut == "" ) ) || ( usecut != "1" ) )
                return false;
            else return true;
        }

        public static void setusecut ( bool b )
        {
            usecut = ( b ? "1" : "0" );
        }


        public static string getcutcodeset ()
        {
            // An empty field is reported as "(none)".
            if (cutcodeset != "")
                return cutcodeset;
            else
                return "(none)";
        }

        public static void setcutcodeset ( string s )
        {
            cutcodeset = s;
        }

        public static int getprinterwidth ()
        {
            // An empty field gives a width of 32; any other text is parsed the same way as in
            // getfinallines.
            if (printerwidth != "")
                return int.Parse(printerwidth);
            else
                return 32;
        }

        public static void setprinterwidth ( int w )
        {
            printerwidth = w.ToString();
        }

        public static bool getusereset ()
        {
            if ( ( ( usereset == "" ) ) || ( usereset != "1" ) )
                return false;
            else return true;
        }

        /// <summary>
        /// Writes the usereset field, which getusereset reads.
        /// </summary>
        public static void setuserest ( bool b ) {
            usereset = ( b ? "1" : "0" );
        }


        public static bool getallowimages ()
        {
            if ( ( ( allowimages == "" ) ) || ( allowimages != "1" ) )
                return false;
            else return true;
        }

        public static void setallowimages ( bool b ) {
            allowimages = ( b ? "1" : "0" );
        }

        public static void setuselogo ( bool b ) {
            uselogo = ( b ? "1" : "0" );
        }

        public static bool getuselogo ()
        {
            if ( ( ( uselogo == "" ) ) || ( uselogo != "1" ) )
                return false;
            else return true;
        }

        public static string getimagefilepath() {
            // Returned as stored with no default, so it is empty until set or loaded.
            return imagefilepath;
        }

        public static void setimagefilepath ( string s ) {
            imagefilepath = s;
        }

        public static string getb64escimage() {
            return b64escimage;
        }

        public static void setb64escimage ( string s ) {
            b64escimage = s;
        }





        private static string getpath() {
            // Builds the settings path from the running executable, e.g. "app.vshost.exe" becomes
            // "app.vshost.ini" and then "app.ini", so a vshost host process and the plain exe
            // share one file.
            return Process.GetCurrentProcess().MainModule.FileName.Replace( ".exe", ".ini" ).Replace( ".vshost", "" );
        }

        private static string getdata ()
        {
            string s = "";
            // A header line comes first, then one "key=value" line per field. Load matches lines
            // by key, so their order does not matter. Unset fields are written as "key=" and read
            // back as empty, which brings back the getter defaults.
            s += "[WEBPLUS]\n\n";
            s += "printertouse=" + printertouse + "\n";
            s += "finallines=" + finallines + "\n";
            s += "usereset=" + usereset + "\n";
            s += "useaccents=" + useaccents + "\n";
            s += "usecut=" + usecut + "\n";
            s += "cutcodeset=" + cutcodeset + "\n";
            s += "printerwidth=" + printerwidth + "\n";
            s += "allowimages=" + allowimages + "\n";
            s += "imagefilepath=" + imagefilepath + "\n";
            s += "b64escimage=" + b64escimage + "\n";
            s += "uselogo=" + uselogo + "\n";
            return s;
        }

        /// <summary>
        /// Guarda los valores de configuracion al archivo de inicializacion en la ruta por default
        /// </summary>
        /// <returns>Mensaje a mostrar si hubo problemas al guardar</returns>
        public static string savetofile()
        {
            // An empty path tells the overload below to use getpath.
            return savetofile( "" );
        }

        /// <summary>
        /// Lee los valores de configuracion del archivo de inicializacion en la ruta por default
        /// </summary>
        /// <returns>Mensaje a mostrar si hubo problemas al leer</returns>
        public static string loadfromfile()
        {
            // An empty path tells the overload below to use getpath.
            return loadfromfile( "" );
        }

        /// <summary>
        /// Guarda los valores de configuracion al archivo de inicializacion en una ruta dada
        /// </summary>
        /// <param name="s">ruta del archivo a grabar</param>
        /// <returns>Mensaje a mostrar si hubo problemas al guardar</returns>
        public static string savetofile ( string s )
        {
            try
            {
                // The file is first written empty and then written with the full data. Any I/O
                // exception from either call is caught and returned as message text rather than
                // thrown.
                System.IO.File.WriteAllText( s == "" ? getpath() : s, string.Empty );
                System.IO.File.WriteAllText( s == "" ? getpath() : s, getdata() );
            }
            catch ( Exception e )
            {
                return "Error grabando configuración. Error informado por el sistema " + e.Message;
            }
            return "";
        }

        /// <summary>
        /// Lee los valores de configuracion del archivo de inicializacion en una ruta dada
        /// </summary>
        /// <param name="s">ruta del archivo a leer</param>
        /// <returns>Mensaje a mostrar si hubo problemas al leer</returns>
        public static string loadfromfile ( string s )
        {
            string[] lines, keyval;
            

            try
            {
                // The whole file is read at once. A missing or unreadable file goes to the outer
                // catch, and the load stops before any field changes.
                lines = System.IO.File.ReadAllLines( s == "" ? getpath() : s );
                foreach ( string l in lines )
                {
                    // Wrapping each line in its own try means a bad line is skipped and the
                    // remaining lines still load.
                    try
                    {
                        // Split at the first '=' only, so a value may hold '=' (such as base64
                        // padding in b64escimage). Lines with no '=' throw on keyval[1] and are
                        // skipped by the inner catch.
                        keyval = l.Split( new[] { '=' }, 2 );
                        // The key is lowercased and trimmed, so " PrinterToUse =x" matches. The
                        // value is not trimmed, so "usecut= 1" stores " 1" and getusecut returns
                        // false. Unknown keys, including the section header, match no case. If a
                        // key appears twice, the later line wins. Fields whose keys are missing
                        // from the file keep their current values.
                        switch ( keyval[0].ToLower().Trim() )
                        {
                            case "printertouse":
                                printertouse = keyval[1];
                                break;
                            case "finallines":
                                finallines = keyval[1];
                                break;
                            case "usereset":
                                usereset = keyval[1];
                                break;
                            case "useaccents":
                                useaccents = keyval[1];
                                break;
                            case "usecut":
                                usecut = keyval[1];
                                break;
                            case "cutcodeset":
                                cutcodeset = keyval[1];
                                break;
                            case "printerwidth":
                                printerwidth = keyval[1];
                                break;
                            case "allowimages":
                                allowimages = keyval[1];
                                break;
                            case "imagefilepath":
                                imagefilepath = keyval[1];
                                break;
                            case "b64escimage":
                                b64escimage = keyval[1];
                                break;
                            case "uselogo":
                                uselogo = keyval[1];
                                break;
                        }
                    }
                    catch ( Exception )
                    {
                    }
                }
            }
            catch ( Exception e )
            {
                // The message includes the path actually tried, recomputed with getpath when the
                // default was used.
                return "Error leyendo configuracion de " + ( s == "" ? getpath() : s ) + "\nError informado por el sistema: " + e.Message ;
            }
            // An empty string signals success; a non-empty result is the message to show.
            return "";
        }



    }
}
