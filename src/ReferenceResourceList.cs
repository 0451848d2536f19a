/*
 * Holds an inspector-editable array of objects, with editor buttons that fill it from Resources or
 * empty it, and those buttons also work outside play mode.
 */
using UnityEngine;
using DALVERO.SharedCore.Attributes;

[ExecuteInEditMode]
public class ReferenceResourceList : MonoBehaviour {

    [InspectorButton("PopulateWithAllResources", "Populate with All Resources", true, DirtyObject = true)]
    [InspectorButton("ClearAll", "Clear All Resources", true, DirtyObject = true)]
    public UnityEngine.Object[] resources;

    public void PopulateWithAllResources()
    {
        resources = Resources.LoadAll("");
    }

    public void ClearAll()
    {
        // Assigns an empty array rather than null, so code that reads resources after clearing can
        // still loop over it.
        resources = new UnityEngine.Object[0];
    }
}
