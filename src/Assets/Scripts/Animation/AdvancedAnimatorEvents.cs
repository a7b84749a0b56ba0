using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Hook this up to an animation to have much more control over the sounds, particles, colors, etc
/// than normal animation events.
/// </summary>
[DisallowMultipleComponent]
public class AdvancedAnimatorEvents : MonoBehaviour
{
    /// <summary>
    /// All functions configured for this object, looked up by reference name when calling RunFunction
    /// </summary>
    [SerializeField]
    private List<BaseFunctionData> m_allFunctions;



    /// <summary>
    /// Contains your variables in a string-keyed dictionary for runtime use.
    /// Typically you can just use string/object combinations to store things in here at runtime
    /// and access them later if needed.
    /// </summary>
    private Dictionary<string, object> m_userVariables;

    /// <summary>
    /// Methods resolved at startup for CallFunction entries, keyed by reference name
    /// </summary>
    private Dictionary<string, RuntimeFunctionCallCache> m_functionCallCache;


    // this class is the contents of each "thing" that actually gets run when you call a specific animation event
    // most functions will only use a small number of parameters, but because we have only one of these
    // no matter what kind of function we're trying to run at runtime, at authoring time you need to right click
    // and remove params that you don't need
    //
    // if you add a new parameter type (that is, a new class that derives from NamedParameterHolder) then
    // you must add it to these lists here as well
    [Serializable]
    public class BaseFunctionData
    {
        public FunctionType FunctionType;
        public string ReferenceName;
        public bool ExpandedInGUI;
        public Color ColorInGUI;

        public List<ParameterHolderBool> BoolParams;
        public List<ParameterHolderInt> IntParams;
        public List<ParameterHolderFloat> FloatParams;
        public List<ParameterHolderVector3> Vector3Params;
        public List<ParameterHolderColor> ColorParams;
        public List<ParameterHolderString> StringParams;
        public List<ParameterHolderObject> ObjectParams;

        public BaseFunctionData()
        {
            FunctionType = FunctionType.DoNothing;
            ReferenceName = string.Empty;
            ExpandedInGUI = true;
            ColorInGUI = Color.white;

            // Lists start empty rather than null so the getters and CloneList can iterate them
            // without checks.
            BoolParams = new List<ParameterHolderBool>();
            IntParams = new List<ParameterHolderInt>();
            FloatParams = new List<ParameterHolderFloat>();
            Vector3Params = new List<ParameterHolderVector3>();
            ColorParams = new List<ParameterHolderColor>();
            StringParams = new List<ParameterHolderString>();
            ObjectParams = new List<ParameterHolderObject>();
        }

        public BaseFunctionData(BaseFunctionData bfd)
        {
            FunctionType = bfd.FunctionType;
            ReferenceName = bfd.ReferenceName;
            ExpandedInGUI = bfd.ExpandedInGUI;
            ColorInGUI = bfd.ColorInGUI;
            
            // Every list on the source must be non-null, since CloneList reads Count directly.
            BoolParams = CloneList(bfd.BoolParams);
            IntParams = CloneList(bfd.IntParams);
            FloatParams = CloneList(bfd.FloatParams);
            Vector3Params = CloneList(bfd.Vector3Params);
            ColorParams = CloneList(bfd.ColorParams);
            StringParams = CloneList(bfd.StringParams);
            ObjectParams = CloneList(bfd.ObjectParams);
        }

        /// <summary>
        /// Each holder is copied through Clone, so edits to the copy's holders leave the source
        /// alone. String and Object values inside them are still the same references.
        /// </summary>
        private List<T> CloneList<T>(List<T> list) where T : ICloneable
        {
            List<T> retList = new List<T>();
            for (int i = 0; i < list.Count; i++)
            {
                T clonedObj = (T) list[i].Clone();
                if (clonedObj != null)
                {
                    retList.Add((T) list[i].Clone());
                }
                else
                {
                    Debug.LogError("Failed to clone " + list[i] + " of class " + list[i].GetType());
                }
            }
            return retList;
        }

        /// <summary>
        /// Lists are searched in a fixed order (bool, int, float, Vector3, Color, string, object),
        /// so a name present in two lists resolves to the earlier type. When no list holds the
        /// name, value ends as null from the last lookup.
        /// </summary>
        public bool Get(string name, out object value)
        {
            if (GetObjectHelper<ParameterHolderBool, bool>(name, BoolParams, false, out value))
                return true;
            if (GetObjectHelper<ParameterHolderInt, int>(name, IntParams, 0, out value))
                return true;
            if (GetObjectHelper<ParameterHolderFloat, float>(name, FloatParams, 0.0f, out value))
                return true;
            if (GetObjectHelper<ParameterHolderVector3, Vector3>(name, Vector3Params, Vector3.zero, out value))
                return true;
            if (GetObjectHelper<ParameterHolderColor, Color>(name, ColorParams, Color.white, out value))
                return true;
            if (GetObjectHelper<ParameterHolderString, string>(name, StringParams, string.Empty, out value))
                return true;
            if (GetObjectHelper<ParameterHolderObject, UnityEngine.Object>(name, ObjectParams, null, out value))
                return true;

            return false;
        }

        public bool GetBool(string name, bool defaultValue)
        {
            return GetHelper<ParameterHolderBool, bool>(name, BoolParams, defaultValue);
        }

        public int GetInt(string name, int defaultValue)
        {
            return GetHelper<ParameterHolderInt, int>(name, IntParams, defaultValue);
        }

        public float GetFloat(string name, float defaultValue)
        {
            return GetHelper<ParameterHolderFloat, float>(name, FloatParams, defaultValue);
        }

        public Vector3 GetVector3(string name, Vector3 defaultValue)
        {
            return GetHelper<ParameterHolderVector3, Vector3>(name, Vector3Params, defaultValue);
        }

        public Color GetColor(string name, Color defaultValue)
        {
            return GetHelper<ParameterHolderColor, Color>(name, ColorParams, defaultValue);
        }

        public string GetString(string name, string defaultValue)
        {
            return GetHelper<ParameterHolderString, string>(name, StringParams, defaultValue);
        }

        public void SetString(string name, string value)
        {
            SetHelper<ParameterHolderString, string>(name, StringParams, value);
        }

        public UnityEngine.Object GetObject(string name, UnityEngine.Object defaultValue)
        {
            return GetHelper<ParameterHolderObject, UnityEngine.Object>(name, ObjectParams, defaultValue);
        }

        public T GetObject<T>(string name, T defaultValue) where T : UnityEngine.Object
        {
            // When the name exists but holds something that is not a T, this returns null rather
            // than defaultValue.
            return GetHelper<ParameterHolderObject, UnityEngine.Object>(name, ObjectParams, defaultValue) as T;
        }

        public void SetObject<T>(string name, T value) where T : UnityEngine.Object
        {
            SetHelper<ParameterHolderObject, UnityEngine.Object>(name, ObjectParams, value);
        }

        // the helper funcs aren't strictly necessary, we could have just left all this in the getter/setter funcs
        // but they're here to help reduce repetition in case we wanted to change the data model
        private R GetHelper<T, R>(string name, List<T> list, R defaultValue) where T : NamedParameterHolder
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Matching is exact and case-sensitive, and only the first holder with a given
                // name is ever read.
                if (list[i].Name == name)
                {
                    return (list[i] as ParameterHolder<R>).Value;
                }
            }
            return defaultValue;
        }

        private bool GetObjectHelper<T, R>(string name, List<T> list, R defaultValue, out object value) where T : NamedParameterHolder
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Name == name)
                {
                    ParameterHolder<R> ph = list[i] as ParameterHolder<R>;
                    value = ph.Value;
                    return true;
                }
            }
            value = defaultValue;
            return false;
        }

        private void SetHelper<T, R>(string name, List<T> list, R value) where T : NamedParameterHolder, new()
        {
            // This overwrites the first holder with this name and appends a new one only when none
            // exists, so setting never adds a second holder for the same name.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Name == name)
                {
                    (list[i] as ParameterHolder<R>).Value = value;
                    return;
                }
            }

            T obj = new T();
            obj.Name = name;
            (obj as ParameterHolder<R>).Value = value;
            list.Add(obj);
        }
    }

    public class ParameterSpecification
    {
        /// <summary>
        /// The name of the parameter. This should be unique per parameter and not be an empty string
        /// </summary>
        public string Name;
        /// <summary>
        /// A display name to use for the var. This does not have to be unique and would just be for makign results nicer.
        /// </summary>
        public string DisplayName;
        /// <summary>
        /// The type of the value the parameter holds.
        /// </summary>
        public Type Type;
    }

    public class FunctionSpecifications
    {
        public FunctionType FunctionType;
        /// <summary>
        /// All of the parameters that this function prefab uses
        /// </summary>
        public List<ParameterSpecification> ParameterSpecs;

        public FunctionSpecifications()
        {
            FunctionType = FunctionType.DoNothing;
            ParameterSpecs = new List<ParameterSpecification>();
        }

        public FunctionSpecifications(FunctionType functionType)
        {
            FunctionType = functionType;
            ParameterSpecs = new List<ParameterSpecification>();
        }

        public bool ContainsNamedParameter(string name)
        {
            for (int i = 0; i < ParameterSpecs.Count; i++)
            {
                if (ParameterSpecs[i].Name == name)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Wraps the C# representation of a method for cached runtime access. Since this isn't serializable,
    /// this allows us to only run a method lookup once then be able to look it up extremely quickly
    /// </summary>
    private class RuntimeFunctionCallCache
    {
        /// <summary>
        /// Entries are stored only after a successful lookup, so MethodInfo is set on every cached
        /// entry.
        /// </summary>
        public MethodInfo MethodInfo;

        /// <summary>
        /// Number of parameters the method should take in, as it is designated at authoring time
        /// </summary>
        public int NumParameters;
    }

    /// <summary>
    /// Describes the parameters each FunctionType expects. These names must match the strings the
    /// Function* handlers look up, since values are found by exactly these names. CallFunction
    /// lists only its three fixed names. Its method arguments are extra entries named "0", "1" and
    /// so on.
    /// </summary>
    public static List<FunctionSpecifications> CreateFunctionSpecs()
    {
        List<FunctionSpecifications> specs = new List<FunctionSpecifications>();

        FunctionSpecifications fd;
        
        fd = new FunctionSpecifications(FunctionType.DoNothing);
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.PlaySound);
        AddParamSpec(fd, "AudioClip", typeof(AudioClip));
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.SpawnPrefab);
        AddParamSpec(fd, "Prefab", typeof(GameObject));   // the prefab we'll use
        AddParamSpec(fd, "PrefabPath", typeof(string));    // if no prefab, the path to load
        AddParamSpec(fd, "PrefabPathSuffixVar", typeof(string));                 // addition string concatenated with prefab path
        AddParamSpec(fd, "InstanceName", typeof(string));                        // optional name to give to the instance after it is spawned (useful for destroy)
        AddParamSpec(fd, "DestroyPreviousInstances", typeof(bool));              // whether or not to destroy the instances of this object that are in the new parent A "state" for this instance is a parent && an instance name. This matches instances names of existing children of the parent, and if within the same state, the children are destroyed.
        AddParamSpec(fd, "ParentTransform", typeof(Transform));             // new parent of instance
        AddParamSpec(fd, "ParentTransformPath", typeof(string));                 // new parent of instance as string, searches within this object's children
        AddParamSpec(fd, "MatchTargetTransform", typeof(Transform));        // optionally match position/rotation/scale of this transform
        AddParamSpec(fd, "MatchTargetTransformPath", typeof(string));            // optionally match position/rotation/scale of this transform as a string, but search within this object's children.
        AddParamSpec(fd, "Colorize", typeof(bool));                              // whether or not to colorize the instance
        AddParamSpec(fd, "Color", typeof(Color));                           // color to set on instance if Colorize is true and there's no ColorVar
        AddParamSpec(fd, "ColorVar", typeof(string));                            // color to set on instance if Colorize is  true (the variable name)
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.DestroyObject);
        AddParamSpec(fd, "Path", typeof(string));                                // path to find from this Object's transform
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.CallFunction);
        AddParamSpec(fd, "TargetObject", typeof(GameObject));                    // the object to find the script to call on
        AddParamSpec(fd, "TargetComponent", typeof(Component));       // the target object to call for
        AddParamSpec(fd, "TargetMethod", typeof(string));                        // the specific method to call on the component
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.BattleCameraShake);
        AddParamSpec(fd, "Intensity", typeof(float));
        AddParamSpec(fd, "Duration", typeof(float));
        specs.Add(fd);

        fd = new FunctionSpecifications(FunctionType.GeneralShake);
        AddParamSpec(fd, "TargetShaker", typeof(Shaker));
        AddParamSpec(fd, "Intensity", typeof(float));
        AddParamSpec(fd, "Duration", typeof(float));
        specs.Add(fd);

        return specs;
    }

    private static void AddParamSpec(FunctionSpecifications functionSpecs, string newParamName, Type newParamType)
    {
        ParameterSpecification ps = new ParameterSpecification();
        ps.Name = newParamName;
        ps.DisplayName = newParamName;
        ps.Type = newParamType;

        functionSpecs.ParameterSpecs.Add(ps);
    }

    /// <summary>
    /// Provides the list of functions currently on this behavior. This list is configurable in the editor
    /// </summary>
    public List<BaseFunctionData> Functions
    {
        get { return m_allFunctions; }
        set { m_allFunctions = value; }
    }

    private void Awake()
    {
        m_userVariables = new Dictionary<string, object>();
        m_functionCallCache = new Dictionary<string, RuntimeFunctionCallCache>();

        // cache the first invocation of all function calls
        if (m_allFunctions != null)
        {
            for (int i = 0; i < m_allFunctions.Count; i++)
            {
                BaseFunctionData function = m_allFunctions[i];
                if (function.FunctionType == FunctionType.CallFunction)
                {
                    RuntimeFunctionCallCache cacheData = new RuntimeFunctionCallCache();

                    GameObject targetGo = function.GetObject<GameObject>("TargetObject", null);
                    Component targetObject = function.GetObject<Component>("TargetComponent", null);
                    string methodString = function.GetString("TargetMethod", string.Empty);
                    // Entries missing the GameObject, the component or the method string are
                    // skipped here without a warning, and FunctionCallFunction ignores them the
                    // same way.
                    if (targetGo != null && targetObject != null && !string.IsNullOrEmpty(methodString))
                    {
                        // The method string has the form name!Type!Type, each type written as its
                        // full name. "SetSpeed!System.Single!System.Boolean" matches only a
                        // SetSpeed taking (float, bool), and "Reset" with no separator matches
                        // only a parameterless Reset.
                        string[] paramData = methodString.Split(new char[] { '!' });

                        string methodName = paramData[0];

                        // GetMethods with no binding flags returns public methods only, so
                        // non-public methods on the component are never found.
                        MethodInfo[] allMethods = targetObject.GetType().GetMethods();
                        MethodInfo targetMethod = null;
                        for (int j = 0; j < allMethods.Length; j++)
                        {
                            if (allMethods[j].Name == methodName)
                            {
                                ParameterInfo[] paramInfo = allMethods[j].GetParameters();
                                bool paramMatch = paramInfo.Length == paramData.Length - 1;
                                if (paramMatch)
                                {
                                    for (int k = 0; k < paramInfo.Length; k++)
                                    {
                                        // This is an exact string match on the full type name, so
                                        // "float" or "Single" never matches System.Single.
                                        if (paramInfo[k].ParameterType.FullName != paramData[k + 1])
                                        {
                                            paramMatch = false;
                                            break;
                                        }
                                    }

                                }

                                if (paramMatch)
                                {
                                    // The first method in reflection order whose parameter count
                                    // and type names all match is cached, and the search stops
                                    // there.
                                    targetMethod = allMethods[j];
                                    break;
                                }
                            }
                        }
                        if (targetMethod != null)
                        {
                            cacheData.MethodInfo = targetMethod;
                            // For example, "SetSpeed!System.Single" gives 1, so each call reads
                            // one argument, the parameter named "0".
                            cacheData.NumParameters = paramData.Length - 1;
                            // The cache is keyed by reference name, so a second CallFunction entry
                            // with the same reference name makes Dictionary.Add throw. The cache
                            // is built only here, so entries assigned later through Functions, or
                            // TargetMethod values changed at runtime, are never picked up.
                            m_functionCallCache.Add(function.ReferenceName, cacheData);
                        }
                        else
                        {
                            Debug.LogWarning("Method call init failed: No method found matching persistent-method " + methodString);
                        }
                    }
                }
            }
        }
    }

    public void SetUserVariable(string key, object value)
    {
        m_userVariables[key] = value;
    }

    // this func runs the specified reference 
    public void RunFunction(string referenceName)
    {
        // Redirect components on this object see the event first. If one takes it, nothing in
        // m_allFunctions runs for the original name. Redirect targets come back through this
        // method, so they are checked against the redirect sets again.
        AnimatorEventRedirect[] redirects = GetComponents<AnimatorEventRedirect>();
        if (redirects != null)
        {
            foreach (AnimatorEventRedirect redirect in redirects)
            {
                if (redirect.RunRedirect(referenceName))
                {
                    return;
                }
            }
        }

        BaseFunctionData funcData = null;
        // The first entry with a matching reference name wins, and later entries with the same
        // name are never run by name.
        for (int i = 0; i < m_allFunctions.Count; i++)
        {
            if (m_allFunctions[i].ReferenceName == referenceName)
            {
                funcData = m_allFunctions[i];
                break;
            }
        }

        if (funcData != null)
        {
            switch (funcData.FunctionType)
            {
                case FunctionType.DoNothing:
                    FunctionDoNothing(funcData);
                    break;
                case FunctionType.PlaySound:
                    FunctionPlaySound(funcData);
                    break;
                case FunctionType.SpawnPrefab:
                    FunctionSpawnPrefab(funcData);
                    break;
                case FunctionType.DestroyObject:
                    FunctionDestroyObject(funcData);
                    break;
                case FunctionType.CallFunction:
                    FunctionCallFunction(funcData);
                    break;
                case FunctionType.BattleCameraShake:
                    FunctionBattleCameraShake(funcData);
                    break;
                case FunctionType.GeneralShake:
                    FunctionGeneralShake(funcData);
                    break;
                default:
                    Debug.LogWarning( "FunctionType " + funcData.FunctionType + " is not mapped to a function yet");
                    break;
            }
        }
        else
        {
            Debug.LogWarning("No function found with reference name: '" + referenceName + "' in object: '" + gameObject.name + "'");
        }
    }

    // run the "do nothing" function
    private void FunctionDoNothing(BaseFunctionData bfd)
    {
        // nothing here @_@
    }

    // play the specified sound on the default sfx player
    private void FunctionPlaySound(BaseFunctionData bfd)
    {
        AudioClip clip = bfd.GetObject("AudioClip", null) as AudioClip;
        if (clip != null)
        {
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(clip);
        }
    }

    // spawns a prefab as a child of this object, optionally coloring it
    private void FunctionSpawnPrefab(BaseFunctionData bfd)
    {
        GameObject prefab = bfd.GetObject("Prefab", null) as GameObject;
        string prefabPath = bfd.GetString("PrefabPath", string.Empty);
        string prefabPathSuffixVar = bfd.GetString("PrefabPathSuffixVar", string.Empty);
        string instanceName = bfd.GetString("InstanceName", string.Empty);
        bool destroyPreviousInstances = bfd.GetBool("DestroyPreviousInstances", false);
        Transform parentTransform = bfd.GetObject("ParentTransform", null) as Transform;
        string parentTransformPath = bfd.GetString("ParentTransformPath", string.Empty);
        Transform matchTargetTransform = bfd.GetObject("MatchTargetTransform", null) as Transform;
        string matchTargetTransformPath = bfd.GetString("MatchTargetTransformPath", string.Empty);
        bool colorize = bfd.GetBool("Colorize", false);
        Color color = bfd.GetColor("Color", Color.white);
        string colorVar = bfd.GetString("ColorVar", string.Empty);

        // try to load the prefab if it wasn't explicitly defined
        GameObject loadedPrefab = prefab;
        // An assigned Prefab takes precedence, and PrefabPath with its suffix is used only when
        // Prefab is empty.
        if (prefab == null)
        {
            string realPrefabPath = prefabPath;
            // prefab path that we got from text may have additions coming from runtime variables.
            // check if we have the variable set, otherwise just ignore it
            object var;
            if (!string.IsNullOrEmpty(prefabPathSuffixVar) && m_userVariables.TryGetValue(prefabPathSuffixVar, out var))
            {
                // if the variable is a string, append information onto the path
                if (var is string)
                {
                    // For example, PrefabPath "Effects/Hit" with the suffix variable holding
                    // "Fire" loads "Effects/HitFire". A variable of any other type leaves the path
                    // unchanged.
                    realPrefabPath += (string)var;
                }
            }

            // Resources.Load takes a path relative to a Resources folder, without extension. A
            // path that loads nothing yields null, and the spawn is skipped below.
            loadedPrefab = Resources.Load<GameObject>(realPrefabPath);
        }

        // if we couldn't get an object to instantiate, no reason to keep going
        if (loadedPrefab == null)
        {
            return;
        }


        // determine the parent to put the newly created functionality
        Transform parent = parentTransform;
        // A non-empty ParentTransformPath overrides ParentTransform even when the path is not
        // found. The parent then falls back to this object, not to ParentTransform.
        if (!string.IsNullOrEmpty(parentTransformPath))
        {
            parent = transform.FindChild(parentTransformPath);
        }
        if (parent == null)
        {
            // default to the object that this script belongs to
            parent = transform;
        }

        // determine what to match when instantiating
        Transform matchTarget = matchTargetTransform;
        // This follows the same precedence as the parent, but a path that is not found leaves no
        // match target, so the prefab keeps its own local transform.
        if (!string.IsNullOrEmpty(matchTargetTransformPath))
        {
            matchTarget = transform.FindChild(matchTargetTransformPath);
        }

        // look for instances in the destination and destroy them
        if ( destroyPreviousInstances && !string.IsNullOrEmpty(instanceName) )
        {
            // Only direct children of the chosen parent are compared by name. Destruction is
            // deferred to the end of the frame, so childCount and the indices stay stable in this
            // loop. It runs before instantiation, so the new instance is never matched.
            for ( int i = 0; i < parent.childCount; i++ )
            {
                Transform child = parent.GetChild(i);
                if ( child.name == instanceName )
                {
                    UnityEngine.Object.DestroyObject(child.gameObject);
                }
            }
        }

        GameObject instantiatedGo = GameUtil.InstantiateScale(loadedPrefab);
        // Passing false keeps the prefab's local position, rotation and scale, now relative to the
        // new parent.
        instantiatedGo.transform.SetParent(parent, false);
        // match target transform if provided
        if ( matchTarget != null )
        {
            // Local values are copied, so the instance lines up with the match target only when
            // both share the same parent space.
            instantiatedGo.transform.localPosition = matchTarget.localPosition;
            instantiatedGo.transform.localRotation = matchTarget.localRotation;
            instantiatedGo.transform.localScale    = matchTarget.localScale;
        }

        if ( !string.IsNullOrEmpty(instanceName) )
        {
            instantiatedGo.name = instanceName;
        }

        if ( colorize )
        {
            // see if color was overridden as a runtime variable
            Color actualColor = color;
            object var;
            if (!string.IsNullOrEmpty(colorVar) && m_userVariables.TryGetValue(colorVar, out var))
            {
                // The variable must hold a boxed Color, and any other type leaves the authored
                // color.
                if (var is Color)
                {
                    actualColor = (Color)var;
                }
            }

            ParticleSystem ps = instantiatedGo.GetComponent<ParticleSystem>();
            SpriteRenderer sr = instantiatedGo.GetComponent<SpriteRenderer>();
            // Only components on the spawned root object are tinted, and a ParticleSystem takes
            // precedence over a SpriteRenderer.
            if (ps != null)
            {
                ps.startColor = actualColor;
            }
            else if (sr != null)
            {
                sr.color = actualColor;
            }
        }
    }

    // destroys a target object
    private void FunctionDestroyObject(BaseFunctionData bfd)
    {
        string path = bfd.GetString("Path", string.Empty);

        // sanity checks
        if (!string.IsNullOrEmpty(path))
        {
            // descend the path to find the target to destroy
            Transform target = transform.FindChild(path);

            if (target != null)
            {
                UnityEngine.Object.DestroyObject(target.gameObject);
            }
        }
    }

    // calls a function on another object
    private void FunctionCallFunction(BaseFunctionData bfd)
    {
        GameObject go = bfd.GetObject("TargetObject", null) as GameObject;
        Component target = bfd.GetObject("TargetComponent", null) as Component;
        string methodString = bfd.GetString("TargetMethod", string.Empty);

        if (go != null && target != null && !string.IsNullOrEmpty(methodString))
        {
            RuntimeFunctionCallCache cacheData;
            if (    m_functionCallCache.TryGetValue(bfd.ReferenceName, out cacheData) 
                 && cacheData != null && cacheData.MethodInfo != null)
            {
                List<object> paramValues = new List<object>();
                for ( int j = 0; j < cacheData.NumParameters; j++ )
                {
                    object val;
                    // Arguments are read by position. Argument j is the parameter whose name is
                    // its index ("0", "1", ...), and it may sit in any typed list. Each value's
                    // type must suit the method's parameter, or Invoke throws.
                    if (!bfd.Get(string.Empty + j, out val))
                    {
                        Debug.LogWarning("Method call failed for referenceName " + bfd.ReferenceName + ": Could not find parameter " + j);
                        return;
                    }
                    paramValues.Add(val);
                }

                // The method runs on the component. TargetObject only has to be non-null.
                cacheData.MethodInfo.Invoke(target, paramValues.ToArray());
            }
            else
            {
                Debug.LogWarning("Could not call method for referenceName " + bfd.ReferenceName + " since initialization failed to load the method");
            }
        }
    }

    // shakes the battle camera of the simulation this object belongs to
    private void FunctionBattleCameraShake(BaseFunctionData bfd)
    {
        // have to crawl up to see if this object is inside a battle
        SimulationMaster simMaster = null;
        // This checks this object first, then each ancestor, stopping at the first
        // SimulationMaster or past the root.
        for (Transform t = transform; t != null && simMaster == null; simMaster = t.GetComponent<SimulationMaster>(), t = t.parent) ;

        if (simMaster == null)
        {
            Debug.LogWarning("SimulationMaster not found - cannot camera shake unless in simulation");
            return;
        }

        Shaker target = simMaster.BattleUI.CameraShaker;

        float intensity = bfd.GetFloat("Intensity", 0.0f);
        float duration = bfd.GetFloat("Duration", 0.0f);

        // A duration of zero or less falls back to the intensity-only overload.
        if (duration > 0.0f)
        {
            target.PlayShakeWithIntensityAndDuration(intensity, duration);
        }
        else
        {
            target.PlayShakeWithIntensity(intensity);
        }
    }

    // shakes the given shaker
    private void FunctionGeneralShake(BaseFunctionData bfd)
    {
        Shaker target = bfd.GetObject("TargetShaker", null) as Shaker;

        float intensity = bfd.GetFloat("Intensity", 0.0f);
        float duration = bfd.GetFloat("Duration", 0.0f);

        if (target != null)
        {
            if (duration > 0.0f)
            {
                target.PlayShakeWithIntensityAndDuration(intensity, duration);
            }
            else
            {
                target.PlayShakeWithIntensity(intensity);
            }
        }
    }

    // This is all serialized data pretty much

    /// <summary>
    /// The type of function that is provided this prefab data
    /// </summary>
    public enum FunctionType
    {
        /// <summary>
        /// Unity stores enum fields by integer value, so inserting or reordering members changes
        /// the type of entries already authored.
        /// </summary>
        DoNothing,
        CallFunction,
        PlaySound,
        SpawnPrefab,
        DestroyObject,
        BattleCameraShake,
        GeneralShake
    }

    /// <summary>
    /// wrapper to allow polymorphism with subclasses below
    /// </summary>
    [Serializable]
    public class NamedParameterHolder : ICloneable
    {
        public string Name;

        public NamedParameterHolder()
        {
            this.Name = string.Empty;
        }

        public NamedParameterHolder(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The base class clones to a plain NamedParameterHolder, and only ParameterHolderCR
        /// subclasses clone to their own type.
        /// </summary>
        public virtual object Clone()
        {
            return new NamedParameterHolder(this.Name);
        }
    }

    /// <summary>
    /// typed base class for serialized field dropdown in editor that will display this class
    /// </summary>
    [Serializable]
    public class ParameterHolder<T> : NamedParameterHolder
    {
        public T Value;

        public ParameterHolder()
            : base()
        {
            Value = default(T);
        }

        public ParameterHolder(string name)
            : base(name)
        {
            Value = default(T);
        }
        public ParameterHolder(string name, T val)
            : base(name)
        {
            Value = val;
        }
    }

    /// <summary>
    /// Boilerplate class that simply lets us reduce the number of classes we need to create below, not necessary
    /// to have since the editor still gets access to the raw type information.
    /// 
    /// 
    /// CR = curiously recurring template pattern.
    /// http://en.wikipedia.org/wiki/Curiously_Recurring_Template_Pattern
    /// </summary>
    [Serializable]
    public class ParameterHolderCR<T, W> : ParameterHolder<T> where W : ParameterHolder<T>, new()
    {
        public ParameterHolderCR()
        {
        }

        public ParameterHolderCR(string name)
            : base(name)
        {
        }

        public ParameterHolderCR(string name, T val)
            : base(name, val)
        {
        }

        /// <summary>
        /// clones into a new instance of the concrete holder type
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // new W() builds the concrete subclass, so a cloned ParameterHolderBool is again a
            // ParameterHolderBool and passes the cast in CloneList.
            W newInstance = new W();
            newInstance.Name = Name;
            newInstance.Value = Value;
            return newInstance;
        }
    }





    [Serializable]
    public class ParameterHolderBool : ParameterHolderCR<bool, ParameterHolderBool>
    {
        public ParameterHolderBool()
        {
        }
    }

    [Serializable]
    public class ParameterHolderInt : ParameterHolderCR<int, ParameterHolderInt>
    {
        public ParameterHolderInt()
        {
        }
    }

    [Serializable]
    public class ParameterHolderFloat : ParameterHolderCR<float, ParameterHolderFloat>
    {
        public ParameterHolderFloat()
        {
        }
    }

    [Serializable]
    public class ParameterHolderVector3 : ParameterHolderCR<Vector3, ParameterHolderVector3>
    {
        public ParameterHolderVector3()
        {
        }
    }

    [Serializable]
    public class ParameterHolderColor : ParameterHolderCR<Color, ParameterHolderColor>
    {
        public ParameterHolderColor()
        {
            // default(Color) is transparent black, so new color parameters start white to match
            // the getters' white default.
            Value = Color.white;
        }
    }

    [Serializable]
    public class ParameterHolderString : ParameterHolderCR<string, ParameterHolderString>
    {
        public ParameterHolderString()
        {
            // Starts empty rather than null, matching the empty-string default GetString uses.
            Value = string.Empty;
        }
    }

    [Serializable]
    public class ParameterHolderObject : ParameterHolderCR<UnityEngine.Object, ParameterHolderObject>
    {
        public ParameterHolderObject()
        {
        }
    }
}
