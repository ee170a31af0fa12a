/*
 * Debug harness that loads a JSON text resource into an AJFile, indexes the first package's models
 * by Id, and logs sample data: per-namespace variable counts, the model count, the first Dialogue,
 * the first DialogueFragment with its speaker looked up in the index, one fixed object's color,
 * and the first Instruction's expression.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class TestArticyJSON : MonoBehaviour
{
    public Dictionary<string, AJObj> ObjectsList;

    // Start is called before the first frame update
    void Start()
    {
        TextAsset jsonFile = Resources.Load<TextAsset>("JSON/Fantasy");
        AJFile GDF = JsonConvert.DeserializeObject<AJFile>(jsonFile.text);

        // Only Packages[0] is read; models in any other package are neither indexed nor logged.
        List<AJObj> ObjectsList_jsonL = GDF.Packages[0].Models;

        ObjectsList = new Dictionary<string, AJObj>();

        foreach (AJObj item in ObjectsList_jsonL)
        {
            // Add throws on a duplicate Id, which ends Start before any logging.
            ObjectsList.Add(item.Properties.Id, item);
        }

        foreach (AJNamespace _namespace in GDF.GlobalVariables)
        {
            Debug.Log(_namespace.Namespace + _namespace.Variables.Count);
        }

        Debug.Log("Models "+GDF.Packages[0].Models.Count);

        foreach (AJObj item in GDF.Packages[0].Models)
        {
            if (item.Type == "Dialogue")
            {
                Debug.Log("first dialogue dn " + item.Properties.DisplayName);
                break;
            }
        }

        foreach (AJObj item in GDF.Packages[0].Models)
        {
            if (item.Type == "DialogueFragment")
            {
                Debug.Log("first dialogue frag speaker " + item.Properties.Speaker);
                Debug.Log("first dialogue frag color " + item.Properties.Text);
                Debug.Log("first dialogue frag color " + item.Properties.Color);
                // Speaker holds an object Id, so this lookup throws if that speaker is not among
                // the first package's models.
                Debug.Log("first dialogue frag speaker name " + ObjectsList[item.Properties.Speaker].Properties.DisplayName);
                break;
            }
        }

        Debug.Log("some dialogue frag color " + ObjectsList["0x100000000000254"].Properties.Color);


        foreach (AJObj item in GDF.Packages[0].Models)
        {
            if (item.Type == "Instruction")
            {
                Debug.Log("first inst expres " + item.Properties.Expression);
                break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
