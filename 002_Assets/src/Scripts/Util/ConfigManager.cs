using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WeldaTor;

/// <summary>
/// The game's configs: those shipped in Resources, those the server sends (kept encrypted under
/// persistentDataPath/Configs, where the loaders look first), and the encrypted files of the user.
/// </summary>
public static class ConfigManager {

    public static string data_server = "http://dataserver.example/";

    // the app's own key for its saved files
    static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("WeldaTor.FistOfJesus.configs"));

    //--------------------------------------------------------------------------
    public static void SaveEncryptedConfig(string path, string data) {

        // Aes.Create makes a fresh random IV each time. The file is base64 of the 16-byte IV
        // followed by the ciphertext, which is the layout LoadEncryptedConfig reads back.
        using (Aes aes = Aes.Create()) {
            aes.Key = key;
            byte[] plain = Encoding.UTF8.GetBytes(data);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            byte[] file = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(file, 0);
            cipher.CopyTo(file, aes.IV.Length);

            // Server configs can name subfolders, so the folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Convert.ToBase64String(file));
        }
    }

    //--------------------------------------------------------------------------
    // null when the file is missing or can't be read back
    public static string LoadEncryptedConfig(string path) {

        // Any failure gives null with a warning: a missing file, bad base64, a file shorter than
        // the IV, or a wrong key or padding.
        try {
            byte[] file = Convert.FromBase64String(File.ReadAllText(path));
            using (Aes aes = Aes.Create()) {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(file, iv, 16);
                return Encoding.UTF8.GetString(aes.CreateDecryptor(key, iv).TransformFinalBlock(file, 16, file.Length - 16));
            }
        }
        catch (Exception e) {
            Debug.LogWarning(":CONFIG: can't read " + path + ": " + e.Message);
            return null;
        }
    }

    //--------------------------------------------------------------------------
    // a config shipped with the game ("offers/current_offers.json"), null if there is none
    public static string ReadConfigFile(string relPath) {

        // Resources paths carry no extension, so ".json" is dropped.
        TextAsset asset = Resources.Load(Path.ChangeExtension(relPath, null), typeof(TextAsset)) as TextAsset;
        return asset != null ? asset.text : null;
    }

    //--------------------------------------------------------------------------
    // the shipped configs of a folder, as paths for JSON.ReadFromFile ("perks/base.json")
    public static IEnumerable<string> ListConfigsOnDir(string dir) {

        List<string> configs = new List<string>();
        foreach (TextAsset asset in Resources.LoadAll(dir)) {
            configs.Add(dir + "/" + asset.name + ".json");
        }
        // Ordinal sorting keeps the order the same under any culture.
        configs.Sort(StringComparer.Ordinal);
        return configs;
    }

    //--------------------------------------------------------------------------
    public static void RequestServerConfigs() {

        // A static class can't run coroutines, so it borrows GameManager's.
        GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(DoRequestServerConfigs());
    }

    // asks for the configs newer than the user's config_version; the server answers
    // {"config_version": v, "configs": {"offers/current_offers.json": {...}, ...}}
    static IEnumerator DoRequestServerConfigs() {

        WWWForm form = new WWWForm();
        form.AddField("cmd", "requestconfigs");
        form.AddField("config_version", GameManager.game_user.config_version);
        WWW _sync = new WWW(data_server, form);
        yield return _sync;
        // On error, config_version stays as it was, so the next request asks for the same configs
        // again.
        if (!string.IsNullOrEmpty(_sync.error)) {
            Debug.Log(":CONFIG: Error -> " + _sync.error);
            yield break;
        }

        JSON answer = new JSON();
        answer.serialized = _sync.text;
        JSON configs = answer.ToJSON("configs");
        // GetFullPath keeps the trailing separator, so a sibling folder whose name only starts
        // with Configs fails the prefix check below.
        string dir = Path.GetFullPath(Application.persistentDataPath + "/Configs/");
        foreach (string relPath in configs.Keys) {
            // a key that leads out of the Configs folder is not written
            string path = Path.GetFullPath(dir + relPath);
            if (!path.StartsWith(dir, StringComparison.Ordinal)) {
                continue;
            }
            SaveEncryptedConfig(path, configs.ToJSON(relPath).serialized);
        }
        // The version moves on only after every config has been written.
        if (answer.ContainsKey("config_version")) {
            GameManager.game_user.config_version = answer.ToString("config_version");
        }
    }
}
