/*
 * Keeps a tree of named volume groups whose leaves wrap AudioSources, and sets each source to its
 * own volume times every ancestor's volume. Awake builds Root with Default, Music and Sfx
 * children. Volume changes and structural edits only mark the mixer dirty, and LateUpdate
 * reapplies all volumes at most once per frame. Group names and sources are each unique, kept so
 * by two lookup maps that removal updates along with the tree. Volume setters reach the mixer
 * through GameMaster.Instance, so that instance must exist before any volume is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioMixer : MonoBehaviour
{
	public const string RootGroupName = "Root";
	public const string DefaultGroupName = "Default";
	public const string MusicGroupName = "Music";
	public const string SfxGroupName = "Sfx";

	/// <summary>
	/// Replaced in Awake; Root is the only group created without a parent.
	/// </summary>
	private AudioGroup m_rootAudioGroup = new AudioGroup(RootGroupName);
	private Dictionary<string, AudioGroup> m_groupMap;
	private Dictionary<AudioSource, AudioLeaf> m_sourceMap;
	/// <summary>
	/// Set by any change and cleared when LateUpdate reapplies volumes.
	/// </summary>
	private bool m_dirty;

	public class AudioGroup
	{
		private List<AudioGroup> m_subgroups;
		private List<AudioLeaf> m_leaves;
		private AudioGroup m_parent;
		private string m_name = string.Empty;
		private float m_volume = 1f;

		public AudioGroup()
		{
			this.m_name = "unnamed";
			this.m_volume = 1f;
			this.m_parent = null;
			this.m_subgroups = new List<AudioGroup>();
			this.m_leaves = new List<AudioLeaf>();
		}

		public AudioGroup(string name)
		{
			this.m_name = name;
			this.m_volume = 1f;
			this.m_parent = null;
			this.m_subgroups = new List<AudioGroup>();
			this.m_leaves = new List<AudioLeaf>();
		}

		public string Name
		{
			get
			{
				return this.m_name;
			}
		}

		public float Volume
		{
			get
			{
				return this.m_volume;
			}
			// Any assignment, even of the same value, schedules a full recompute of the tree.
			set
			{
				this.m_volume = value;
				GameMaster.Instance.AudioMixer.MarkDirty();
			}
		}

		public AudioGroup Parent
		{
			get
			{
				return this.m_parent;
			}
			set
			{
				this.m_parent = value;
			}
		}

		public List<AudioGroup> SubGroups
		{
			get
			{
				return this.m_subgroups;
			}
			set
			{
				this.m_subgroups = value;
			}
		}

		public List<AudioLeaf> Leaves
		{
			get
			{
				return this.m_leaves;
			}
			set
			{
				this.m_leaves = value;
			}
		}
	}

	public class AudioLeaf
	{
		private AudioSource m_audioSource;
		private float m_volume;
		private AudioGroup m_parent;

		public AudioLeaf()
		{
			this.m_audioSource = null;
			this.m_volume = 1f;
			this.m_parent = null;
		}

		public AudioGroup Parent
		{
			get
			{
				return this.m_parent;
			}
			set
			{
				this.m_parent = value;
			}
		}

		public AudioSource AudioSource
		{
			get
			{
				return this.m_audioSource;
			}
			set
			{
				this.m_audioSource = value;
			}
		}

		public float Volume
		{
			get
			{
				return this.m_volume;
			}
			set
			{
				this.m_volume = value;
				GameMaster.Instance.AudioMixer.MarkDirty();
			}
		}
	}

	private void Awake()
	{
		this.m_dirty = true;
		this.m_groupMap = new Dictionary<string, AudioGroup>();
		this.m_sourceMap = new Dictionary<AudioSource, AudioLeaf>();

		this.m_rootAudioGroup = new AudioGroup(RootGroupName);
		this.m_groupMap.Add(this.m_rootAudioGroup.Name, this.m_rootAudioGroup);
		this.CreateGroup(DefaultGroupName, RootGroupName);
		this.CreateGroup(MusicGroupName, RootGroupName);
		this.CreateGroup(SfxGroupName, RootGroupName);
	}

	private void Start ()
	{
	
	}

	private void Update ()
	{
	
	}

	private void LateUpdate()
	{
		if (this.m_dirty == true)
		{
			this.m_dirty = false;
			this.accumulate(this.m_rootAudioGroup, 1f);
		}
	}

	private void accumulate(AudioGroup curr, float cumulativeVolume)
	{
		// Effective volume is the product along the path: root 1, Music 0.5 and leaf 0.8 give a
		// source volume of 0.4. Leaves whose source is null are skipped.
		float newCumulativeVolume = curr.Volume * cumulativeVolume;
		foreach (AudioGroup ag in curr.SubGroups)
		{
			this.accumulate(ag, newCumulativeVolume);
		}

		foreach (AudioLeaf al in curr.Leaves)
		{
			if (al.AudioSource != null)
			{
				al.AudioSource.volume = al.Volume * newCumulativeVolume;
			}
		}
	}

	public void MarkDirty()
	{
		this.m_dirty = true;
	}

	public AudioGroup GetGroup(string name)
	{
		AudioGroup ag = null;
		if (this.m_groupMap.TryGetValue(name, out ag) == true)
		{
			return ag;
		}
		return null;
	}

	public AudioGroup CreateGroup(string name, string parent)
	{
		AudioGroup parentGroup = null;
		AudioGroup testGroup = null;

		this.m_groupMap.TryGetValue(parent, out parentGroup);
		this.m_groupMap.TryGetValue(name, out testGroup);

		// A duplicate name and a missing parent both return null with a warning, and the duplicate
		// check comes first.
		if (testGroup != null)
		{
			Debug.LogWarning("Group " + name + " already exists");
			return null;
		}

		if (parentGroup == null)
		{
			Debug.LogWarning("Could not find parent group " + parent);
			return null;
		}

		AudioGroup ag = new AudioGroup(name);
		ag.Parent = parentGroup;
		parentGroup.SubGroups.Add(ag);
		this.m_groupMap.Add(name, ag);
		this.MarkDirty();
		return ag;
	}

	public void RemoveGroup(string name)
	{
		AudioGroup group = null;
		if (this.m_groupMap.TryGetValue(name, out group) == true)
		{
			this.RemoveGroup(group);
		}
	}

	public void RemoveGroup(AudioGroup group)
	{
		if (group != null)
		{
			// Leaves and child groups are removed from the front until each list is empty, because
			// every removal edits the list being walked; child groups recurse, so the whole
			// subtree leaves the name map.
			while (group.Leaves.Count > 0)
			{
				AudioLeaf al = group.Leaves[0];
				this.RemoveLeaf(al);
			}
			while (group.SubGroups.Count > 0)
			{
				AudioGroup ag = group.SubGroups[0];
				this.RemoveGroup(ag);
			}
			if (group.Parent != null)
			{
				group.Parent.SubGroups.Remove(group);
			}
			this.m_groupMap.Remove(group.Name);
			this.MarkDirty();
		}
	}

	public AudioLeaf CreateLeaf(AudioSource source, float defaultVolume, string group)
	{
		AudioGroup g = this.GetGroup(group);
		if (g == null)
		{
			Debug.LogWarning("Could not find group " + group);
			return null;
		}
		return this.CreateLeaf(source, defaultVolume, g);
	}

	public AudioLeaf CreateLeaf(AudioSource source, float defaultVolume, AudioGroup group)
	{
		if (group == null)
		{
			Debug.LogWarning("Null group");
			return null;
		}

		// A source may sit in only one leaf across the whole tree.
		if (this.m_sourceMap.ContainsKey(source) == true)
		{
			Debug.LogWarning("AudioSource already belongs in tree");
			return null;
		}

		AudioLeaf al = new AudioLeaf();
		al.AudioSource = source;
		// Setting Volume here also marks the mixer dirty, so the new source gets its effective
		// volume on the next LateUpdate.
		al.Volume = defaultVolume;
		al.Parent = group;
		group.Leaves.Add(al);
		this.m_sourceMap.Add(source, al);
		return al;
	}

	public void RemoveLeaf(AudioSource source)
	{
		AudioLeaf al = null;
		if (this.m_sourceMap.TryGetValue(source, out al) == true)
		{
			this.RemoveLeaf(al);
		}
	}

	/// <summary>
	/// The AudioSource keeps the last volume applied to it; removal does not reset it.
	/// </summary>
	public void RemoveLeaf(AudioLeaf al)
	{
		if (al != null)
		{
			this.m_sourceMap.Remove(al.AudioSource);
			if (al.Parent != null)
			{
				al.Parent.Leaves.Remove(al);
			}
			this.MarkDirty();
		}
	}
}
