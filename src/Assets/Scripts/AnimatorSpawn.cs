/*
 * Handles animation events that clone a prefab next to this object and may then reshape the clone
 * or delete objects. Spawn reads the event's string: text starting with "{" is parsed as JSON
 * whose keys drive placement, scaling, reparenting, rotation, tinting, child toggling and
 * destruction, while any other text is a comma list of up to three offsets. Values inside the JSON
 * pass through the Convert helpers, which swap an entry such as "extern2" for element 2 of the
 * inspector lists externalFloats or externalStrings. Named transforms are resolved by
 * FindTransform, which walks comma-separated child paths from this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorSpawn : MonoBehaviour {

    /// <summary>
    /// Prefix that marks a value as an index into externalFloats or externalStrings instead of a
    /// literal.
    /// </summary>
    private const string EXTERN_KEY = "extern";
    /// <summary>
    /// Separator for both the plain offset form of the event string and child paths such as
    /// "Arm,Hand".
    /// </summary>
    private const string DELIMITER = ",";

    /// <summary>
    /// Values that a JSON entry can reference as "extern0", "extern1" and so on.
    /// </summary>
    public List<float> externalFloats = new List<float>();
    public List<string> externalStrings = new List<string>();

	/// <summary>
	/// The JSON keys run in a fixed order, so later keys win: "matchPosition" and
	/// "matchChildPosition" overwrite "position", and "rotation" is applied after any reparenting,
	/// so its angles are local to the final parent. In every vector or colour list, missing
	/// trailing entries keep the clone's current value, e.g. "position":[1,2] sets x=1 and y=2 and
	/// leaves z.
	/// </summary>
	public void Spawn(AnimationEvent e)
    {
        if (string.IsNullOrEmpty(e.stringParameter) == false)
        {
            if (e.stringParameter.Substring(0, 1) == "{")
            {
                Dictionary<string, object> dict = MiniJSON.Json.Deserialize(e.stringParameter) as Dictionary<string, object>;
                // A clone is made only when the event carries a GameObject; without one, only the
                // "destroy" key below still runs.
                if (e.objectReferenceParameter != null && e.objectReferenceParameter is GameObject)
                {
                    GameObject clone = Instantiate(e.objectReferenceParameter) as GameObject;
                    // The clone starts as a sibling of this object, and worldPositionStays false
                    // keeps the prefab's local values relative to that parent.
                    if (transform.parent != null)
                        clone.transform.SetParent(transform.parent, false);
                    if (dict.ContainsKey("position"))
                    {
                        float[] position = ConvertToFloatArray(dict["position"] as List<object>);
                        clone.transform.position = new Vector3(position.Length > 0 ? position[0] : clone.transform.position.x, position.Length > 1 ? position[1] : clone.transform.position.y, position.Length > 2 ? position[2] : clone.transform.position.z);
                    }
                    if (dict.ContainsKey("scale"))
                    {
                        float[] scale = ConvertToFloatArray(dict["scale"] as List<object>);
                        clone.transform.localScale = new Vector3(scale.Length > 0 ? scale[0] : clone.transform.localScale.x, scale.Length > 1 ? scale[1] : clone.transform.localScale.y, scale.Length > 2 ? scale[2] : clone.transform.localScale.z);
                    }
                    // Because worldPositionStays is false, the clone keeps its local position,
                    // scale and rotation numbers, so a world "position" set above is then measured
                    // from the new parent.
                    if (dict.ContainsKey("parent"))
                    {
                        clone.transform.SetParent(FindTransform(ConvertToString(dict["parent"].ToString())), false);
                    }
                    if (dict.ContainsKey("matchPosition"))
                    {
                        clone.transform.position = FindTransform(ConvertToString(dict["matchPosition"].ToString())).position;
                    }
                    if (dict.ContainsKey("matchChildPosition"))
                    {
                        clone.transform.position = FindTransform(ConvertToString(dict["matchChildPosition"].ToString())).position;
                    }
                    if (dict.ContainsKey("rotation"))
                    {
                        float[] rotation = ConvertToFloatArray(dict["rotation"] as List<object>);
                        clone.transform.localEulerAngles = new Vector3(rotation.Length > 0 ? rotation[0] : clone.transform.localEulerAngles.x, rotation.Length > 1 ? rotation[1] : clone.transform.localEulerAngles.y, rotation.Length > 2 ? rotation[2] : clone.transform.localEulerAngles.z);
                    }
                    if (dict.ContainsKey("color"))
                    {
                        float[] color = ConvertToFloatArray(dict["color"] as List<object>);
                        // A ParticleSystem takes precedence over a SpriteRenderer; a clone with
                        // neither component ignores the colour.
                        if (clone.GetComponent<ParticleSystem>() != null)
                        {
                            clone.GetComponent<ParticleSystem>().startColor = new UnityEngine.Color(color.Length > 0 ? color[0] : clone.GetComponent<ParticleSystem>().startColor.r, color.Length > 1 ? color[1] : clone.GetComponent<ParticleSystem>().startColor.g, color.Length > 2 ? color[2] : clone.GetComponent<ParticleSystem>().startColor.b, color.Length > 3 ? color[3] : clone.GetComponent<ParticleSystem>().startColor.a);
                        }
                        else if (clone.GetComponent<SpriteRenderer>() != null)
                        {
                            clone.GetComponent<SpriteRenderer>().color = new UnityEngine.Color(color.Length > 0 ? color[0] : clone.GetComponent<SpriteRenderer>().color.r, color.Length > 1 ? color[1] : clone.GetComponent<SpriteRenderer>().color.g, color.Length > 2 ? color[2] : clone.GetComponent<SpriteRenderer>().color.b, color.Length > 3 ? color[3] : clone.GetComponent<SpriteRenderer>().color.a);
                        }
                    }
                    // Each listed child flips its active state, so naming a child twice leaves it
                    // as it was; unknown names are skipped.
                    if (dict.ContainsKey("toggleChild"))
                    {
                        string[] toggleChild = ConvertToStringArray(dict["toggleChild"] as List<object>);
                        foreach (string s in toggleChild)
                        {
                            Transform child = clone.transform.FindChild(s);
                            if (child != null)
                            {
                                child.gameObject.SetActive(!child.gameObject.activeSelf);
                            }
                        }
                    }
                }
                // Accepts either one name or a list. Entries run from last to first, and "this"
                // destroys this object and stops the loop, so entries listed before it are not
                // processed; other names are looked up as children of this object.
                if (dict.ContainsKey("destroy"))
                {
                    string[] destroy;
                    if (dict["destroy"] is List<object>)
                        destroy = ConvertToStringArray(dict["destroy"] as List<object>);
                    else
                        destroy = new string[] { dict["destroy"].ToString() };
                    for (int i = destroy.Length - 1; i >= 0; i--)
                    {
                        if (destroy[i] == "this")
                        {
                            Destroy(gameObject);
                            break;
                        }
                        Transform child = transform.FindChild(destroy[i]);
                        if (child != null)
                            Destroy(child.gameObject);
                    }
                }
            }
            else
            {
                // Plain form: e.g. "0,1.5" gives offset (0, 1.5, 0), which is added to this
                // object's local position, so the clone sits beside it under the same parent.
                GameObject clone = Instantiate(e.objectReferenceParameter) as GameObject;
                if (transform.parent != null)
                    clone.transform.SetParent(transform.parent, false);
                string[] strParams = e.stringParameter.Split(DELIMITER.ToCharArray());
                // The string[] from Split is passed as object[] through array covariance.
                float[] offset = ConvertToFloatArray(strParams);
                clone.transform.localPosition = transform.localPosition + new Vector3(offset.Length > 0 ? offset[0] : 0, offset.Length > 1 ? offset[1] : 0, offset.Length > 2 ? offset[2] : 0);
            }
        }
    }

    /// <summary>
    /// "parent" returns the parent when there is one; with no parent it falls through to a child
    /// search. Any other value is a comma path from this transform, and a path that isn't fully
    /// found yields the deepest transform matched, or this transform if even the first name misses.
    /// </summary>
    private Transform FindTransform(string s)
    {
        if (s == "parent" && transform.parent != null)
            return transform.parent;
        else if (s == "this")
            return transform;
        return FindNestedChild(transform, ConvertStringToList(s));
    }

    /// <summary>
    /// Matches tree[0] against direct children only and removes matched names from the list, so the
    /// caller's list is consumed. For path ["a","x"] where "a" exists but has no child "x", the
    /// call recurses into "a", finds nothing and returns "a" when returnOriginalIfNotFound is true,
    /// or null otherwise. Only the first child with a matching name is followed.
    /// </summary>
    private Transform FindNestedChild(Transform t, List<string> tree, bool returnOriginalIfNotFound)
    {
        if (tree.Count == 0)
        {
            return (returnOriginalIfNotFound == true) ? t : null;
        }
        else
        {
            foreach (Transform child in t)
            {
                if (child.name == tree[0])
                {
                    tree.RemoveAt(0);
                    return (tree.Count == 0) ? child : FindNestedChild(child, tree, returnOriginalIfNotFound);
                }
            }
        }
        return (returnOriginalIfNotFound == true) ? t : null;
    }

    private Transform FindNestedChild(Transform t, List<string> tree)
    {
        return FindNestedChild(t, tree, true);
    }

    /// <summary>
    /// "a,b" gives ["a","b"]; empty segments are kept, so "a,,b" gives ["a","","b"].
    /// </summary>
    private List<string> ConvertStringToList(string s)
    {
        List<string> list = new List<string>();
        if (s.Contains(DELIMITER) == false)
        {
            list.Add(s);
        }
	    else
	    {
            string[] arr = s.Split(DELIMITER.ToCharArray());
            foreach (string str in arr)
            {
                list.Add(str);
            }
        }
        return list;
    }

    /// <summary>
    /// An entry starting with "extern" whose remaining text parses as an index within
    /// externalStrings is replaced by that string; "extern7" with three strings, or "externX", is
    /// kept as written.
    /// </summary>
    private string[] ConvertToStringArray(List<object> array)
    {
        string[] arr = new string[array.Count];
        for (int i = 0; i < array.Count; i++)
        {
            string val = array[i].ToString();
            if (val.IndexOf(EXTERN_KEY) == 0)
            {
                int externKey;
                int externIndex = int.TryParse(val.Substring(EXTERN_KEY.Length), out externKey) ? externKey : -1;
                if (externIndex != -1 && externIndex < externalStrings.Count)
                {
                    arr[i] = externalStrings[externIndex];
                }
                else
                {
                    arr[i] = val;
                }
            }
            else
            {
                arr[i] = val;
            }
        }
        return arr;
    }

    private string[] ConvertToStringArray(object[] array)
    {
        List<object> list = new List<object>();
        foreach (var o in array)
        {
            list.Add(o);
        }
        return ConvertToStringArray(list);
    }

    /// <summary>
    /// Wraps one value so it gets the same "extern" lookup as list entries.
    /// </summary>
    private string ConvertToString(object s)
    {
        List<object> list = new List<object>();
        list.Add(s);
        return ConvertToStringArray(list)[0];
    }

    /// <summary>
    /// Works like the string version, but literals go through float.TryParse and anything
    /// unparseable becomes 0, so an unresolved "extern5" also becomes 0. JSON numbers are turned
    /// into text first and parsed again here.
    /// </summary>
    private float[] ConvertToFloatArray(List<object> array)
    {
        float[] arr = new float[array.Count];
        for (int i = 0; i < array.Count; i++)
        {
            string val = array[i].ToString();
            if (val.IndexOf(EXTERN_KEY) == 0)
            {
                int externKey;
                int externIndex = int.TryParse(val.Substring(EXTERN_KEY.Length), out externKey) ? externKey : -1;
                if (externIndex != -1 && externIndex < externalFloats.Count)
                {
                    arr[i] = externalFloats[externIndex];
                }
                else
                {
                    float externFloat;
                    arr[i] = float.TryParse(val, out externFloat) ? externFloat : 0;
                }
            }
            else
            {
                float externFloat;
                arr[i] = float.TryParse(val, out externFloat) ? externFloat : 0;
            }
        }
        return arr;
    }

    private float[] ConvertToFloatArray(object[] array)
    {
        List<object> list = new List<object>();
        foreach (var o in array)
        {
            list.Add(o);
        }
        return ConvertToFloatArray(list);
    }

    private float ConvertToFloat(object s)
    {
        List<object> list = new List<object>();
        list.Add(s);
        return ConvertToFloatArray(list)[0];
    }
}
