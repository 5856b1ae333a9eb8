/*
 * Tests the settings classes of the updater and of webplus, whose getters and setters are static,
 * so a value set in one test is still there in the next. Each round trip sets values, saves them
 * to a temp file, clears them in memory and loads the file back. The password test builds a stored
 * password itself with Encrypt and checks that webplus reads it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using updater = com.velnovio.elredor.webplus.updater;
using webplus = com.velnovio.elredor.webplus;

// Never call savetofile() or loadfromfile() without a path: under Mono it is the runtime itself.
public class SettingsTests
{
    [Fact]
    public void UpdaterSettingsRoundTripKeepsValuesHoldingEquals()
    {
        string path = Path.GetTempFileName();
        updater.inifile.setb64escimage("QUI=");
        updater.inifile.setfinallines(7);
        updater.inifile.setusecut(true);
        // An empty string from savetofile and loadfromfile is what the asserts take as success.
        Assert.Equal("", updater.inifile.savetofile(path));
        // Clearing the values before loading makes the checks below pass only if they came from
        // the file and not from memory.
        updater.inifile.setb64escimage("");
        updater.inifile.setfinallines(0);
        updater.inifile.setusecut(false);
        Assert.Equal("", updater.inifile.loadfromfile(path));
        // The stored value ends in '=', so this shows that reading the file does not cut a value
        // at its own '=' sign.
        Assert.Equal("QUI=", updater.inifile.getb64escimage());
        Assert.Equal(7, updater.inifile.getfinallines());
        Assert.True(updater.inifile.getusecut());
    }

    [Fact]
    public void WebplusSettingsDefaultsFlagsAndRoundTrip()
    {
        // Defaults before any load.
        Assert.Equal("(predeterminada)", webplus.inifile.getprinter());
        Assert.Equal(4, webplus.inifile.getfinallines());
        Assert.Equal(32, webplus.inifile.getprinterwidth());
        Assert.False(webplus.inifile.getuseaccents());

        // Only "1" counts as true.
        webplus.inifile.setuseaccents(true);
        Assert.True(webplus.inifile.getuseaccents());
        webplus.inifile.setuseaccents(false);
        Assert.False(webplus.inifile.getuseaccents());

        // The same round trip as the updater test, now with a user name and a flag that is saved
        // as "1" or something else.
        string path = Path.GetTempFileName();
        webplus.inifile.setb64escimage("QUI=");
        webplus.inifile.setuser("ana");
        webplus.inifile.setuseaccents(true);
        Assert.Equal("", webplus.inifile.savetofile(path));
        webplus.inifile.setb64escimage("");
        webplus.inifile.setuser("");
        webplus.inifile.setuseaccents(false);
        Assert.Equal("", webplus.inifile.loadfromfile(path));
        Assert.Equal("QUI=", webplus.inifile.getb64escimage());
        Assert.Equal("ana", webplus.inifile.getuser());
        Assert.True(webplus.inifile.getuseaccents());
    }

    [Fact]
    public void StoredPassReadsBackAsPassword()
    {
        // The test passes only if webplus decrypts with the same key that updater.GeneralHelper
        // holds.
        webplus.inifile.setpass(Encrypt("contraseña=1"));
        Assert.Equal("contraseña=1", webplus.inifile.getpassdecrypt());

        // A value that is not Base64 gives the fixed text "(sin contraseña)".
        webplus.inifile.setpass("no es base64");
        Assert.Equal("(sin contraseña)", webplus.inifile.getpassdecrypt());
    }

    // The stored form: Base64 of the IV followed by the AES encryption under SHA-256 of the key constant.
    static string Encrypt(string password)
    {
        // The key is read by reflection from a private static field of the updater, so both sides
        // use one constant.
        string key = (string)typeof(updater.GeneralHelper).GetField("_PASSKEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        byte[] plain = Encoding.UTF8.GetBytes(password);
        using (Aes aes = Aes.Create())
        {
            // SHA-256 gives 32 bytes, so AES runs with a 256-bit key, and Aes.Create makes a new
            // random 16-byte IV.
            aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            // With the default CBC mode and PKCS7 padding, "contraseña=1" is 13 UTF-8 bytes and
            // pads to 16. Those 16 bytes plus the IV make 32 bytes, which is 44 Base64 characters.
            return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }
    }
}
