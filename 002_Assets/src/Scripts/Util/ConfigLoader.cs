/*
 * Copies configuration between JSON files and a GameObject's components. On enable, each name in
 * configList gets ".json" appended and is read, and every top-level key is treated as a component
 * type name on the same GameObject. ModelInfo entries are split by value type into typed setters,
 * and SkeletalSpriteOverride entries are added as a sprite package followed by DoDefaults. Any
 * other component is filled through JSON.LoadFromJSON. SaveToJSON does the reverse: it dumps every
 * component that has at least one field into one JSON object keyed by type name and writes it to a
 * file.
 */
using UnityEngine;
using System.Collections.Generic;
using WeldaTor;

using System.IO;
using System.Linq;


public class ConfigLoader : MonoBehaviour {

    public string[] configList;
    static Dictionary<string, int> cd;

    private void OnEnable() {

        // With no configList set, enabling loads nothing.
        if (configList != null) {
            foreach (string s in configList) {
                LoadFromJSON(gameObject, s);
            }
        }
    }

    //--------------------------------------------------------------------------
    public static void LoadFromJSON(GameObject _go, string filename) {

        JSON jsonConfig = JSON.ReadFromFile(filename + ".json");
        foreach (string k in jsonConfig.Keys) {

            // GetComponent with a string looks up a component by its type name. Keys with no
            // matching component on this object are skipped.
            Component comp = _go.GetComponent(k);
            if (comp != null) {

                //----------------------------------------------------------
                // Get the component's json
                //----------------------------------------------------------
                JSON jsonComp = jsonConfig[k] as JSON;
                // Entries whose value is not a JSON object give null from the cast and are
                // ignored.
                if (jsonComp != null) {

                    if (k == "ModelInfo") {
                        ModelInfo mod = _go.GetComponent<ModelInfo>();
                        if (mod) {

                            // The ModelInfo entry is grouped by value type. For example, {"float":
                            // {"health": 100}} leads to SetFloat("health", 100).
                            foreach (string _tipo in jsonComp.fields.Keys)
                            {
                                JSON jsonTipo = jsonComp[_tipo] as JSON;
                                if (jsonTipo != null)
                                {
                                    foreach (string key in jsonTipo.fields.Keys)
                                    {
                                        // A group name other than the six handled here matches no
                                        // case, so its keys are silently ignored.
                                        switch (_tipo)
                                        {
                                            case "bool": mod.SetFlag(key, jsonTipo.ToBoolean(key)); break;
                                            case "int": mod.SetInt(key, jsonTipo.ToInt(key)); break;
                                            case "float": mod.SetFloat(key, jsonTipo.ToFloat(key)); break;
                                            case "string": mod.SetString(key, jsonTipo.ToString(key)); break;
                                            // Vectors are stored as strings in the file and parsed
                                            // into Vector2 or Vector3 here.
                                            case "vec2": mod.SetVec2(key, JSON.parseVector2(jsonTipo.ToString(key))); break;
                                            case "vec3": mod.SetVec3(key, JSON.parseVector3(jsonTipo.ToString(key))); break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (k == "SkeletalSpriteOverride") {
                        SkeletalSpriteOverride sp_override = _go.GetComponent<SkeletalSpriteOverride>();
                        if (sp_override) {

                            sp_override.AddSpritePackage(jsonComp);
                            // Defaults are applied only after the package has been added, so they
                            // take the newly added sprites into account.
                            sp_override.DoDefaults();
                        }
                    }
                    else {

                        //----------------------------------------------------------
                        // Call deserialization function
                        //----------------------------------------------------------
                        JSON.LoadFromJSON(comp, jsonComp);
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public static void SaveToJSON(GameObject _go, string filename) {

        //----------------------------------------------------------
        // Get all components, usefull for scripts
        //----------------------------------------------------------
        Component[] comps = _go.GetComponents<Component>();

        //----------------------------------------------------------
        // Create a JSON object for save it to the end
        //----------------------------------------------------------
        JSON json = new JSON();

        //----------------------------------------------------------
        // Get json from all components
        //----------------------------------------------------------
        foreach(Component comp in comps) {

            // Every component is dumped, including built-in ones such as Transform. Those that
            // produce no fields are left out of the file.
            JSON jsonComp = JSON.DumpToJSON(comp);
            if (jsonComp.fields.Count > 0)
            { 
                // Entries are keyed by the runtime type name, the same form of key that
                // LoadFromJSON matches with GetComponent.
                json[comp.GetType().Name] = jsonComp;
            }
        }

        // The file is overwritten, not appended to. The file name is used exactly as given,
        // whereas loading appends ".json".
        StreamWriter sw = new StreamWriter(filename, false);
        sw.WriteLine(json.serialized_beauty);
        sw.Close();
    }
}
