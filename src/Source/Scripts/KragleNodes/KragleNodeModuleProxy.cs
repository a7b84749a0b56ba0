using System;


/// <summary>
/// A placeholder node used to generate a specific KragleNode instance 
/// for a module that was hydrated after the Kragle graph instance was generated.
/// </summary>
public class KragleNodeModuleProxy : KragleNode
{
    // Definition of the module to create.
    protected KragleModuleDefinition m_moduleDefinition;

    /// <summary>
    /// Default constructor, does nothing
    /// </summary>
    public KragleNodeModuleProxy() : base()
    {
    }

    /// <summary>
    /// The proxy only stores this definition; nothing in this class builds the module from it.
    /// </summary>
    public KragleModuleDefinition ModuleDefinition
    {
        get { return m_moduleDefinition; }
        set { m_moduleDefinition = value; }
    }

    /// <summary>
    /// State Get; Called whenever a KragleGraph wants to re-instantiate this node.  
    /// The ever-present <paramref name="definition"/> can be used to alter how the node reconstructs itself
    /// </summary>
    /// <param name="environment">Environment for which this node was created</param>
    /// <param name="definition">Definition used to obtain this node</param>
    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        // Reconstruct leaves m_moduleDefinition untouched, so a definition assigned earlier
        // survives; only Cleanup clears it.
        base.Reconstruct(environment, definition);
    }

    /// <summary>
    /// State Set; Called before a KragleGraph deletes this node.  
    /// Use this to clean up any "global state" or other objects
    /// </summary>
    public override void Cleanup()
    {
        m_moduleDefinition = null;

        base.Cleanup();
    }
}
