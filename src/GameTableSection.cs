/*
 * Plain data holders that describe a game table: a source with a footer height and sections keyed
 * by type, and each section's header text, row count, heights and header prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameTableSource
{
	public float FooterHeight { get; set; }
	public Dictionary<GameSectionType, GameTableSection> Sections { get; set; }
}

public class GameTableSection
{
	public string Header { get; set; }
	public int NumberRows { get; set; }
	public float HeaderHeight { get; set; }
	public float SectionHeight { get; set; }
	public float WebSectionHeight { get; set; }
    public GameObject HeaderPrefab { get; set; }
}
